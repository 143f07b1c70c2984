/*
 * Adds the room's paintNeeded amount to the named paint colour's quantity and finishes.
 * Preconditions: room must hold a HotelRoom component and paintColour must name a database entry,
 * as neither lookup is checked.
 */
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
	[Tooltip("Give player the amount of paint needed to paint a room"), ActionCategory("Tutorial")]
	public class GiveRequiredPaint : FsmStateAction
	{
		public FsmString paintColour;

		public FsmGameObject room;

		public override void OnEnter()
		{
			HotelRoom component = this.room.Value.GetComponent<HotelRoom>();
			int paintNeeded = component.roomData.paintNeeded;
			PaintColourData paintColourData = DatabaseAsset<PaintColourData>.Get(this.paintColour.Value);
			paintColourData.ModifyQuantity(paintNeeded);
			base.Finish();
		}
	}
}
