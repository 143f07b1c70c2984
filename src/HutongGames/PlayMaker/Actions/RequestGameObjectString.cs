using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory("Tutorial")]
	[Tooltip("Request a game object with a string parameter")]
	public class RequestGameObjectString : FsmStateAction
	{
		// Message to send
        [RequiredField]
		[Tooltip("Message to broadcast")]
		public FsmString message;
		
        // Where to store the result
        [RequiredField]
		public FsmGameObject storeValue;

        [RequiredField]
		public FsmString param;
		
		// Store the result also in this as a string
		public FsmString objectName;
		
		/// <summary>
		/// Same as RequestGameObject, but passes param with the request; the name copy needs a
		/// returned object and a bound objectName.
		/// </summary>
		public override void OnEnter()
		{
			GameObject go = Messenger.Request<GameObject, string>(message.Value, param.Value);
			storeValue.Value = go;

            if (go && objectName != null && objectName.UsesVariable)
			{
				objectName.Value = go.name;
			}
			
			Finish();
		}
	}
}
