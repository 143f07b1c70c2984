/*
 * A bitmask database of store filters, where each entry also carries a firstAccessDialogue string.
 */
using System;

[Serializable]
public class StoreFilterData : BitmaskData
{
	public string firstAccessDialogue;
}
public class StoreFilterAsset : BitmaskAsset<StoreFilterData>
{
	public override StoreFilterData DefaultEntry()
	{
		return new StoreFilterData();
	}
}
