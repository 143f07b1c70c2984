/*
 * Tweens the target object to end's position plus endOffset with the given ease, delay and
 * duration, optionally snapping it to start's position plus startOffset first. With finishEvent
 * set, the action runs until the move completes, then sends the event and finishes; without it,
 * the action finishes at once while the move continues.
 */
using DG.Tweening;
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory("DOTWeen")]
	public class MoveToTarget : FsmStateAction
	{
		public FsmGameObject target;
		public FsmGameObject start;
		public FsmVector3 startOffset;
		public FsmGameObject end;
		public FsmVector3 endOffset;
		public FsmFloat delay;
		public FsmEvent finishEvent;
		public FsmFloat duration;
		public Ease ease = DG.Tweening.Ease.InOutQuad;

		private Tween tween;

		public override void OnEnter()
		{
			tween = null;
			if (!start.IsNone)
			{
				target.Value.transform.position = start.Value.transform.position + startOffset.Value;
			}
			// When end is unset, no tween is created and tween stays null.
			if (!end.IsNone)
			{
				tween = target.Value.transform.DOMove(
					end.Value.transform.position + endOffset.Value, duration.Value).SetEase(ease).SetDelay(delay.Value).OnComplete(
						() =>
						{
							// Execute the supplied event, then finish.
							if (finishEvent != null)
							{
								Fsm.Event(finishEvent);
								Finish();
							}
						});
			}
			if (finishEvent == null)
			{
				Finish();
			}
		}

		public override void OnExit()
		{
			// A move that the state waits on ends with the state.
			if (finishEvent != null && tween != null && tween.IsActive())
			{
				tween.Kill();
			}
			// Cleared so that the next entry starts without a tween reference.
			tween = null;
		}
	}
}
