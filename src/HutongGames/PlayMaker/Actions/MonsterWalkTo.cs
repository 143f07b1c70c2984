/*
 * Puts a HotelMonster into a Walking state at the given speed. Without finishEvent the action
 * finishes at once while the walk goes on; with it, the action waits for the walk's callback to
 * fire finishEvent.
 */
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory("Monster"), Tooltip("Move a monster to a position")]
	public class MonsterWalkTo : FsmStateAction
	{
		public FsmGameObject monster;

		public FsmGameObject target;

		/// <summary>
		/// Added in world space: a target at (2,0,0) with offset (0,1,0) gives a destination of
		/// (2,1,0).
		/// </summary>
		public Vector3 offset;

		public FsmFloat speed;

		public FsmEvent finishEvent;

		public bool horizontalFirst;

		public override void OnEnter()
		{
			HotelMonster component = this.monster.Value.GetComponent<HotelMonster>();
			if (component != null)
			{
				component.WalkSpeed = this.speed.Value;
				if (this.finishEvent == null)
				{
					component.SetState(new HotelMonsterState.Walking(this.target.Value.transform.position + this.offset, this.horizontalFirst, null));
					base.Finish();
				}
				else
				{
					component.SetState(new HotelMonsterState.Walking(this.target.Value.transform.position + this.offset, this.horizontalFirst, new EventDelegate.Callback(this.SendEvent)));
				}
			}
			else
			{
				// An object without a HotelMonster component finishes without moving.
				base.Finish();
			}
		}

		private void SendEvent()
		{
			base.Fsm.Event(this.finishEvent);
		}
	}
}
