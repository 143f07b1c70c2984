/*
 * Fires falseEvent on entry and then finishes.
 */
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory("Application")]
	public class IsIOS : FsmStateAction
	{
		public FsmEvent trueEvent;

		public FsmEvent falseEvent;

		public override void OnEnter()
		{
			base.Fsm.Event(this.falseEvent);
			base.Finish();
		}
	}
}
