/*
 * Before the base Start runs, sets lowestLevel to the smallest unlock level among furniture whose
 * tag matches this button's tag; with no matches, lowestLevel keeps its inspector value.
 */
using System.Collections.Generic;
using System.Linq;

public class StoreFurnitureTabButton : StoreTabButton
{
	protected override void Start ()
	{
		List<FurnitureData> all = new List<FurnitureData>();
		
		all.AddRange(DatabaseAsset<FurnitureData>.All.Where(f => f.tag == tag).OrderBy(f => f.levelUnlocked).ToList());
		
		if (all.Count > 0)
			lowestLevel = all.FirstOrDefault().levelUnlocked;
		
		base.Start();
	}
}
