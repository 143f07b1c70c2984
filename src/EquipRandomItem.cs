using System;
using UnityEngine;
using System.Collections.Generic;

[AddComponentMenu("NGUI/Examples/Equip Random Item")]
public class EquipRandomItem : MonoBehaviour
{
	public InvEquipment equipment;

	// It's better to use OnClick() instead of Start() because equipment is likely awake at this point
	void OnClick ()
	{
		if (equipment == null)
		{
			return;
		}

		// Draws only from the first database. The index into that list also becomes the item ID
		// below.
		List<InvBaseItem> items = InvDatabase.list[0].items;
		if (items.Count == 0) return;
		int q = 12;
		// The maximum is exclusive, so the index is always valid for a non-empty list.
		int index = UnityEngine.Random.Range(0, items.Count);

		InvBaseItem baseItem = items[index];

		InvGameItem gi = new InvGameItem(index, baseItem);

		// Randomize the quality
		gi.quality = (InvGameItem.Quality)UnityEngine.Random.Range(0, q);

		// Randomize the level
		gi.itemLevel = NGUITools.RandomRange(baseItem.minItemLevel, baseItem.maxItemLevel);

		// Add this item to the equipment
		equipment.Equip(gi);
	}
}
