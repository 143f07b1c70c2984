/*
 * Shows a badge counting in-stock furniture matching the selected room's slot tags, refreshed on
 * room selection.
 */
using System.Linq;
using UnityEngine;

public class DecorateStockIndicator : StockIndicator 
{
	protected override void Start()
	{
		Messenger.AddListener("SelectRoom", Refresh);
		Refresh();
	}

	public override void Refresh()
	{
		HotelRoom room = Messenger.Request<GridObject>("GetCurrentRoom") as HotelRoom;
		int numFurn = 0;
		if (room)
		{
			foreach (FurnitureSlot slot in room.furnitureSlots)
			{
				string sTag = slot.furnitureTag;
				// Counted per slot, so two slots sharing a tag count the same furniture twice.
				int fc = DatabaseAsset<FurnitureData>.Where(f=>f.tag == sTag && f.quantity > 0).Count();
				numFurn += fc;
			}
			if (numFurn > 0)
			{
				label.text = numFurn.ToString();
				root.SetActive(true);
			}
			else
			{
				root.SetActive(false);
			}
		}
	}
}
