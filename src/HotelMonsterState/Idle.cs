/*
 * Standing-still state that plays the idle loop and orders the sprite by height.
 */
using UnityEngine;
using DG.Tweening;

namespace HotelMonsterState
{
	public class Idle : Base
	{
		protected HotelMonster moi;

		public Idle()
		{
		}

		public override void Enter(HotelMonster monster)
		{
			monster.SetAnimation("idle", true);
			moi = monster;

			SetSortingOrderBasedOnState();
		}

		/// <summary>
		/// A y of 1.5 gives order -150, so lower monsters draw on top.
		/// </summary>
		public override void SetSortingOrderBasedOnState()
		{
			if (moi)
				moi.SetSortingOrder((int)(moi.transform.position.y * -100));
		}

		public override void Exit(HotelMonster monster)
		{
		}
	}
}
