/*
 * Sends message through Messenger's int overload with param's value as read on entry, then
 * finishes in the same frame without keeping any state.
 */
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
	[Tooltip("Broadcast a message with a string parameter")]
	[ActionCategory("Tutorial")]
	public class BroadcastInt : FsmStateAction
	{
		[Tooltip("Message to broadcast")]
		[RequiredField]
		public FsmString message;

		[RequiredField]
		public FsmInt param;

		public override void OnEnter()
		{
			Messenger.Broadcast<int>(this.message.Value, this.param.Value);
			base.Finish();
		}
	}
}
