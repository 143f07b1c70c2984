/*
 * Sends message through Messenger's string overload with param's value as read on entry, then
 * finishes in the same frame without keeping any state.
 */
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
	[Tooltip("Broadcast a message with a string parameter")]
	[ActionCategory("Tutorial")]
	public class BroadcastString : FsmStateAction
	{
		[Tooltip("Message to broadcast")]
		[RequiredField]
		public FsmString message;

		[RequiredField]
		public FsmString param;

		public override void OnEnter()
		{
			Messenger.Broadcast<string>(this.message.Value, this.param.Value);
			base.Finish();
		}
	}
}
