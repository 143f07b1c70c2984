/*
 * Supplies a blank AmenitiesData as this unlockable asset's default entry.
 */
using UnityEngine;

public class AmenitiesAsset : UnlockableAsset<AmenitiesData>
{
    public override AmenitiesData DefaultEntry()
    {
        return new AmenitiesData();
    }
}
