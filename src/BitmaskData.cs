/*
 * A database entry whose on/off state lives in its owning BitmaskAsset. IsSet and Set call the
 * delegates that asset attaches. BitFlag is the legacy int bit for this index, for example index 3
 * gives 8.
 */
using UnityEngine;

public abstract class BitmaskData : BaseData
{
    public BitmaskCheck bitmaskCheck;
    public BitmaskSet bitmaskSet;

    public bool IsSet
    {
        get
        {
            return bitmaskCheck(this);
        }
    }

    public void Set(bool on)
    {
        bitmaskSet(this, on);
    }

    public int BitFlag
    {
        get
        {
            return 1 << index;
        }
    }
}
