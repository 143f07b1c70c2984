/*
 * An unlockable database of KitchenMenuData; new entries start as a fresh KitchenMenuData.
 */
using UnityEngine;

public class KitchenMenuAsset : UnlockableAsset<KitchenMenuData>
{
    public override KitchenMenuData DefaultEntry()
    {
        return new KitchenMenuData();
    }
}
