/*
 * Asks Messenger for a bool answer to "IsTutorialComplete" about the template and fires
 * completedEvent or notCompletedEvent. It never calls Finish, so the fired event is what moves the
 * state on.
 */
namespace HutongGames.PlayMaker.Actions
{
	[Tooltip("Checks if this tutorial has been completed"), ActionCategory("Tutorial")]
	public class IsTutorialComplete : FsmStateAction
	{
		[RequiredField]
		public FsmTemplate template;

		[RequiredField]
		public FsmEvent completedEvent;

		[RequiredField]
		public FsmEvent notCompletedEvent;

		public override void OnEnter()
		{
			bool complete = Messenger.Request<bool, FsmTemplate>("IsTutorialComplete", this.template);
			if (complete)
			{
				base.Fsm.Event(this.completedEvent);
			}
			else
			{
				base.Fsm.Event(this.notCompletedEvent);
			}
		}
	}
}
