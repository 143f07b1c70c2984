/*
 * Stores the bool the Messenger returns for message in storeValue; with everyFrame the request
 * repeats in OnUpdate, otherwise the action finishes after the first answer.
 */
namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory("Tutorial")]
	[Tooltip("Request a boolean")]
	public class RequestBool : FsmStateAction
	{
		// Message to send
        [RequiredField]
		[Tooltip("Message to broadcast")]
		public FsmString message;
		
        // Where to store the result
        [RequiredField]
		public FsmBool storeValue;
		
        // Repeat every frame?
		public bool everyFrame;
		
		public override void OnEnter()
		{
			storeValue.Value = Messenger.Request<bool>(message.Value);
			if (!everyFrame)
			{
				Finish();
			}
		}
		
		/// <summary>
		/// Keeps storeValue current each frame while the action is still running.
		/// </summary>
		public override void OnUpdate()
		{
			storeValue.Value = Messenger.Request<bool>(message.Value);
		}
	}
}
