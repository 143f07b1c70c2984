/*
 * A detective case whose per-clue progress is packed into one int saved under saveKey. Each clue
 * takes six consecutive bits. Bits 30 and 31 hold the first-lead flags. GetStatus decodes the int
 * into cached ClueStatus objects, and callers change those objects. SaveStatus then packs them
 * back. SaveMask reads the stored value fresh on each access.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class CaseData : BitmaskData
{
    public string title;
    public int unlockLevel;
    public int cost;
    public string saveKey;
    public string icon;
    public string monsterKey;
    public List<string> clues;
    public string mythicalTheme;
    public string firstClueOpenFSM;
    public string firstClueKey;

    private List<ClueStatus> statusList;
    public List<ClueStatus> GetStatus()
    {
        // The cache is dropped and rebuilt when it is missing or holds fewer entries than there
        // are clues.
        if (statusList == null || statusList.Count < clues.Count)
        {
            statusList = new List<ClueStatus>();
        }

        // save flag for performance reasons
        int loadMask = SaveMask;

        for (int i = 0; i < clues.Count; ++i)
        {
            bool create = false;

            // fetch clue state and initiate clue reference
            int bitRef = i * BIT_OFFSET;
            ClueStatus status;
            // Existing ClueStatus objects are reused. Only their flags are refreshed from the
            // mask, so callers keep the same references across calls.
            if (statusList.Count < i + 1)
            {
                status = new ClueStatus();
                status.clue = DatabaseAsset<ClueData>.Get(clues[i]);
                create = true;
            }
            else status = statusList[i];

            // find flags
            int mask = 1 << bitRef;

            // Clue i reads bits 6i to 6i+5 in the order unlocked, magnify, clueometer, robot,
            // found-next, new. For example, clue 2 uses bits 12 to 17.
            status.unlocked = (mask & loadMask) != 0;
            mask <<= 1;

            status.magnifyLead = (mask & loadMask) != 0;
            mask <<= 1;

            status.clueometerLead = (mask & loadMask) != 0;
            mask <<= 1;

            status.robotLead = (mask & loadMask) != 0;
            mask <<= 1;

            status.foundNextClue = (mask & loadMask) != 0;
            mask <<= 1;

            status.isNew = (mask & loadMask) != 0;

            if (create) statusList.Add(status);
        }

        return statusList;
    }

    /// <summary>
    /// SaveStatus writes the whole int and keeps only the first-lead bits. The '&amp; 31' wraps clue 5's
    /// flags onto bits 0 to 3.
    /// </summary>
    public void SaveStatus()
    {
        // Calling GetStatus ensures there is a list to pack.
        if (statusList == null) GetStatus();

        // The new mask starts from only the stored bits 30 and 31, so the first-lead flags survive
        // a rewrite of the clue bits.
        int mask = SaveMask & ((1 << 30) | (1 << 31));
        for (int i = 0; i < statusList.Count; ++i)
        {
            ClueStatus status = statusList[i];
            int shift = i * BIT_OFFSET;
            if (status.unlocked) mask |= 1 << (shift & 31);
            if (status.magnifyLead) mask |= 1 << ((shift + 1) & 31);
            if (status.clueometerLead) mask |= 1 << ((shift + 2) & 31);
            if (status.robotLead) mask |= 1 << ((shift + 3) & 31);
            if (status.foundNextClue) mask |= 1 << ((shift + 4) & 31);
            if (status.isNew) mask |= 1 << ((shift + 5) & 31);
        }
        Save(mask);
    }

    /// <summary>
    /// There are six flags per clue, matching the six shifts in GetStatus and SaveStatus.
    /// </summary>
    private const int BIT_OFFSET = 6;

    public int SaveMask
    {
        get
        {
            return SaveManager.Instance.Get<int>(saveKey);
        }
    }

    public int Progress
    {
        get
        {
            int progress = 0;
            // Progress decodes the mask afresh through GetStatus and counts the clues with the
            // unlocked bit set.
            var clues = GetStatus();
            for (int i = 0; i < clues.Count; ++i)
            {
                if (clues[i].unlocked) ++progress;
            }
            return progress;
        }
    }

    /// <summary>
    /// MUST BE DENORMALIZED, E.G. 0 THROUGH 31
    /// </summary>
    private bool IsRelativeBitSet(int shift)
    {
        int mask = SaveMask;
        // Shift 31 gives int.MinValue. The test still works because it only checks for non-zero.
        int bit = 1 << shift;
        return (mask & bit) != 0;
    }

    /// <summary>
    /// MUST BE DENORMALIZED, E.G. 0 THROUGH 31
    /// </summary>
    private void SetRelativeBit(int shift)
    {
        int mask = SaveMask;
        // The bit is ORed into the stored mask and saved at once. No other bits change.
        mask |= 1 << (shift & 31);
        SaveManager.Instance.Set(this.saveKey, mask);
    }

    public bool UnlockedFirstLead
    {
        get
        {
            // Bit 30 is outside the per-clue packing and is kept by SaveStatus.
            return IsRelativeBitSet(30);
        }
        set
        {
            // Assigning false does nothing, so this flag can be set but never cleared here.
            if (value)
            {
                SetRelativeBit(30);
            }
        }
    }

    public bool SeenFirstLead
    {
        get
        {
            return IsRelativeBitSet(31);
        }
        set
        {
            if (value)
            {
                SetRelativeBit(31);
            }
        }
    }

    public void Save()
    {
        // Writes the currently stored mask back unchanged.
        Save(SaveMask);
    }

    public void Save(int mask)
    {
        SaveManager.Instance.Set(saveKey, mask);
    }

}
