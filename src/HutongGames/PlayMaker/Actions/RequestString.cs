/*
 * Asks the Messenger for a string answer to message, stores it in storeValue and finishes in the
 * same frame.
 */
namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory("Tutorial")]
	[Tooltip("Request a string")]
	public class RequestString : FsmStateAction
	{
		// Message to send
        [RequiredField]
		[Tooltip("Message to broadcast")]
		public FsmString message;
		
        // Where to store the result
        [RequiredField]
		public FsmString storeValue;
		
		public override void OnEnter()
		{
			storeValue.Value = Messenger.Request<string>(message.Value);
			Finish();
		}
	}
}
