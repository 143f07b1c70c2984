/*
 * Sends message through Messenger's float overload with param's value as read on entry, then
 * finishes in the same frame without keeping any state.
 */
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
	[Tooltip("Broadcast a message with a float parameter")]
	[ActionCategory("Tutorial")]
	public class BroadcastFloat : FsmStateAction
	{
		[Tooltip("Message to broadcast")]
		[RequiredField]
		public FsmString message;

		[RequiredField]
		public FsmFloat param;

		public override void OnEnter()
		{
			Messenger.Broadcast<float>(this.message.Value, this.param.Value);
			base.Finish();
		}
	}
}
