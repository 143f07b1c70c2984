using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory("Tutorial")]
	[Tooltip("Request a game object")]
	public class RequestGameObject : FsmStateAction
	{
		// Message to send
        [RequiredField]
		[Tooltip("Message to broadcast")]
		public FsmString message;
		
        // Where to store the result
        [RequiredField]
		public FsmGameObject storeValue;
		
		// Store the result also in this as a string
		public FsmString objectName;
		
		/// <summary>
		/// Stores the returned object; its name is copied only when an object came back and
		/// objectName is bound to a variable.
		/// </summary>
		public override void OnEnter()
		{
			GameObject go = Messenger.Request<GameObject>(message.Value);
			storeValue.Value = go;

            if (go && objectName != null && objectName.UsesVariable)
			{
				objectName.Value = go.name;
			}
			
			Finish();
		}
	}
}
