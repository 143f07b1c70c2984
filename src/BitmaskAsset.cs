/*
 * Keeps one on/off flag per database entry in a single saved string, read and written through the
 * delegates hooked onto each BitmaskData. On each level load it attaches those delegates. It then
 * loads a saved string marked with a trailing 'G'. Without one, it builds a fresh string and
 * copies any flags from an older int save under bitmaskSaveEntry.
 */
using UnityEngine;
using System;
using System.Linq;

public abstract class BitmaskAsset<T> : DatabaseAsset<T> where T : BitmaskData, new()
{
    public string bitmaskSaveEntry;

    private BitmaskString bitmaskString;
    private string saveKey;
    private string SaveKey
    {
        get
        {
            if (string.IsNullOrEmpty(saveKey))
            {
                // The key is built once and cached. For example, bitmaskSaveEntry "Cases" gives
                // "Cases_B".
                saveKey = string.Format("{0}_B", bitmaskSaveEntry);
            }
            return saveKey;
        }
    }

    private static BitmaskAsset<T> asset;
    /// <summary>
    /// Reads the instance stored by Init, one per closed type T. The loop stops before the final
    /// character, which is the format marker checked in OnLevelWasLoaded.
    /// </summary>
    public static bool IsAnySet
    {
        get
        {
            // rather than maintain a static save key ... we can use the string maintained in the data itself
            string saveString = BitmaskAsset<T>.asset.bitmaskString.Text;
            for (int i = 0; i < saveString.Length - 1; ++i)
            {
                if (saveString[i] != '0') return true;
            }
            return false;
        }
    }

    protected override void Init()
    {
        base.Init();
        // Each generic BitmaskAsset<T> has its own static field, so each data type remembers its
        // own asset.
        asset = this;
    }

    protected virtual void OnLevelWasLoaded(int level)
    {

        // The hooks are added on each level load. Until this runs, IsSet and Set on the entries
        // have no handler.
        foreach (var data in All)
        {
            data.bitmaskCheck += CheckBitmask;
            data.bitmaskSet += SetBitmask;
        }
        string key = SaveKey;
        string saveString = SaveManager.Instance.Get<string>(key);

        if (!string.IsNullOrEmpty(saveString))
        {
            // Only a saved string ending in 'G' is taken as the current format. Anything else
            // falls through to building a new one.
            if (saveString[saveString.Length - 1] == 'G')
            {
                bitmaskString = new BitmaskString(saveString);
                return;
            }
        }

        int dataCount = instance.Values.Count();

        // create new bitmask
        bitmaskString = new BitmaskString(dataCount);

        // migrate old bitmask
        int oldMask = SaveManager.Instance.Get<int>(bitmaskSaveEntry);
        // A non-zero legacy int means older progress exists. Each entry's bit, 1 << index, is
        // copied into the new string.
        if (oldMask != 0)
        {
            // set flags from old mask
            foreach (var data in All)
            {
                bitmaskString.Set(data.index, (oldMask & data.BitFlag) != 0);
            }

            // save
            SaveManager.Instance.Set(this.saveKey, bitmaskString.Text);
        }
    }

    private bool CheckBitmask(BitmaskData data)
    {
        return bitmaskString.IsSet(data.index);
    }

    private void SetBitmask(BitmaskData data, bool on)
    {
        bitmaskString.Set(data.index, on);
        // Each change is written to SaveManager at once, under the "_B" key.
        SaveManager.Instance.Set(this.SaveKey, bitmaskString.Text);
    }
}
