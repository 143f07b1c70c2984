/*
 * Gives this GameObject one equipment item per listed ID with random quality and level, adding an
 * InvEquipment if none exists, then removes this component even when the list is empty.
 */
using System;
using UnityEngine;

[AddComponentMenu("NGUI/Examples/Equip Items")]
public class EquipItems : MonoBehaviour
{
	public int[] itemIDs;

	void Start ()
	{
		if (itemIDs != null && itemIDs.Length > 0)
		{
			InvEquipment eq = GetComponent<InvEquipment>();
			if (eq == null) eq = gameObject.AddComponent<InvEquipment>();
			// Random.Range with int bounds excludes the maximum, so quality gets a value from 0 to
			// 11.
			int q = 12;

			for (int i = 0, imax = itemIDs.Length; i < imax; ++i)
			{
				int id = itemIDs[i];
				InvBaseItem item = InvDatabase.FindByID(id);

				if (item != null)
				{
					InvGameItem gi = new InvGameItem(id, item);
					
					// Randomize the quality
					gi.quality = (InvGameItem.Quality)UnityEngine.Random.Range(0, q);

					// Randomize the level
					gi.itemLevel = NGUITools.RandomRange(item.minItemLevel, item.maxItemLevel);
					
					// Add this item to the equipment
					eq.Equip(gi);
				}
				else Debug.LogWarning("Can't resolve the item ID of " + id);
			}
		}

		// Done, and goodbye
		Destroy(this);
	}
}
