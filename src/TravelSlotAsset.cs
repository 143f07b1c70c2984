/*
 * A travel slot unlockable with a fixed title key and a fixed grey button thumbnail;
 * TravelSlotAsset is its database.
 */
using System;

[Serializable]
public class TravelSlotData : UnlockableData
{
	public override string Title
	{
		get
		{
			return "TravelSlot";
		}
	}

	public override string Thumbnail
	{
		get
		{
			return "Blank_button_grey";
		}
	}
}
public class TravelSlotAsset : UnlockableAsset<TravelSlotData>
{
	public override TravelSlotData DefaultEntry()
	{
		return new TravelSlotData();
	}
}
