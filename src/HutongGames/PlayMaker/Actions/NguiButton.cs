/*
 * Adds a delegate to a UIButton's onClick list on state entry and removes it on exit; a click
 * sends sendEvent or, when none is set, finishes the action.
 */
namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory("NGUI")]
	[Tooltip("Listen for NGUI button click")]
	public class NguiButton : FsmStateAction
	{
		// UIButton to listen for click
        [RequiredField]
		[Tooltip("Game object that has a UIButton component")]
		public FsmGameObject button;

		public FsmEvent sendEvent;

        private UIButton uiButton;

        private EventDelegate del;

		public override void OnEnter()
		{
            // The button and delegate are looked up on first entry only, so every entry and exit
            // adds and removes the same delegate instance.
            if (uiButton == null)
            {
                uiButton = button.Value.GetComponent<UIButton>();
                del = new EventDelegate(OnEvent);
            }

			uiButton.onClick.Add(del);
		}

		void OnEvent()
		{
            if (sendEvent == null)
            {
                Finish();
            }
            else
            {
				Fsm.Event(sendEvent);
            }
		}

		public override void OnExit()
		{
			// Remove listners when exiting state.
			uiButton.onClick.Remove(del);
		}
	}
}
