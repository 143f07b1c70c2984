/*
 * Sends the message name through Messenger with no arguments and finishes in the same frame.
 */
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
	[Tooltip("Broadcast a message")]
	[ActionCategory("Tutorial")]
	public class Broadcast : FsmStateAction
	{
		[Tooltip("Message to broadcast")]
		public FsmString message;

		public override void OnEnter()
		{
			Messenger.Broadcast(this.message.Value);
			base.Finish();
		}
	}
}
