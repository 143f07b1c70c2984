/*
 * Waits for an int save value to change, listening both to the key-specific message "Set_" plus
 * key and to the generic SetInt message, which is filtered by key. Each change stores the value
 * when storeValue is set, then sends sendEvent or, without one, finishes.
 */
namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory("Tutorial")]
	[Tooltip("Listen for changes to a Save Manager Int property")]
	public class SaveIntChanged : FsmStateAction
	{
		// SaveKey to listen for
        [RequiredField]
		public FsmString key;
		
		// Store the value
        [UIHint(UIHint.Variable)]
		public FsmInt storeValue;

		// Event to listen for
		public FsmEvent sendEvent;

		public override void OnEnter()
		{
			Messenger.AddListener<int>("Set_" + key.Value, OnChanged1);
			Messenger.AddListener<string, int>("SetInt", OnChanged);
		}

		void OnChanged(string _key, int value)
		{
			if (_key == key.Value)
			{
				OnChanged1(value);
			}
		}

		void OnChanged1(int value)
		{
			if (storeValue != null)
			{
				storeValue.Value = value;
			}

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
			Messenger.RemoveListener<string, int>("SetInt", OnChanged);
			// The message name is rebuilt from key.Value, so the key must not change while the
			// state is active or the name will not match the one added.
			Messenger.RemoveListener<int>("Set_" + key.Value, OnChanged1);
		}
	}
}
