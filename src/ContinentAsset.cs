/*
 * A BitmaskAsset database of ContinentData; new entries start as a fresh ContinentData.
 */
using UnityEngine;

public class ContinentAsset : BitmaskAsset<ContinentData>
{
    public override ContinentData DefaultEntry()
    {
        return new ContinentData();
    }
}
