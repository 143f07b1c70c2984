/*
 * Asks the Messenger for an int answer to message, stores it in storeValue and finishes in the
 * same frame.
 */
namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory("Tutorial")]
	[Tooltip("Request an int")]
	public class RequestInt : FsmStateAction
	{
		// Message to send
        [RequiredField]
		[Tooltip("Message to broadcast")]
		public FsmString message;
		
        // Where to store the result
        [RequiredField]
		public FsmInt storeValue;
		
		public override void OnEnter()
		{
			storeValue.Value = Messenger.Request<int>(message.Value);
			Finish();
		}
	}
}
