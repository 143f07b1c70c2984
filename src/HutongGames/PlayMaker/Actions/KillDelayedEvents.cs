/*
 * PlayMaker state action that, on entering its state, cancels the state machine's queued delayed
 * events and then finishes at once.
 */
using HutongGames.PlayMaker;
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory(ActionCategory.StateMachine)]
	[Tooltip("Kill all queued delayed events. Delayed events are 'fire and forget', but sometimes this can cause problems.")]
	[Note("Kill all queued delayed events.")]
	public class KillDelayedEvents : FsmStateAction
	{
		public KillDelayedEvents()
		{
		}

		public override void OnEnter()
		{
            Fsm.KillDelayedEvents();
            Finish();
		}
	}
}
