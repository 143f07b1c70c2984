/*
 * Sets the lock level to the lowest unlock level among furniture tagged with meta whose theme is
 * not temporary, then lets the base class store meta and update the lock.
 */
using System.Linq;
public class StoreFilterButton : StoreLockedByLevel 
{
	public override void Init (string meta, int playerLevel)
	{
		level = DatabaseAsset<FurnitureData>
			.Where (f => f.tag == meta && !DatabaseAsset<ThemeData>.Get(f.theme).temp)
				.OrderBy (f => f.levelUnlocked).FirstOrDefault ().levelUnlocked;
		
		base.Init (meta, playerLevel);
	}
}
