/*
 * Sends message through Messenger's GameObject overload with param's current object as the single
 * argument, then finishes in the same frame without keeping any state.
 */
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory("Tutorial")]
	[Tooltip("Broadcast a message with a GameObject parameter")]
	public class BroadcastGameObject : FsmStateAction
	{
		[RequiredField]
		[Tooltip("Message to broadcast")]
		public FsmString message;

		[RequiredField]
		public FsmGameObject param;

		public override void OnEnter()
		{
			Messenger.Broadcast<GameObject>(this.message.Value, this.param.Value);
			base.Finish();
		}
	}
}
