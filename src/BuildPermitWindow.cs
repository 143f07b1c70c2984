/*
 * Shows the build-permit upgrade: the room count against the current maximum and the blueprints
 * needed for the next capacity step, and lets the player spend them to raise the maximum.
 * blueprintLevels is an ordered list of capacity steps. Refresh finds the step matching the
 * current maximum and stores the one after it in nextBPLvl, which Upgrade and BuyMissingBluePrints
 * then use.
 */
using UnityEngine;

public class BuildPermitWindow : MonoBehaviour
{
    public UIButton acceptButton;
    public GameObject hardCurrency;
    public UILabel currentRooms;
    public UILabel currentPermits;
    public UILabel nextMax;
    public UILabel neededHC;
    public UILabel maxLabel;
    public UITable bottomTable;
    public UISprite checkMark;
    int hardCurrencyCost;
    /// <summary>
    /// Ordered capacity steps; the first one is the starting maximum.
    /// </summary>
    public BlueprintLevel[] blueprintLevels;
    BlueprintLevel nextBPLvl;
    bool maxed;

    [System.Serializable]
    public struct BlueprintLevel
    {
        public int roomCapacity;
        public int requiredBlueprints;
    }

    void Start()
    {
        Messenger.AddListener("OpenBuildPermit", Refresh);

        // A maximum of zero means none was ever set, so it starts at the first step.
        if (Messenger.Request<int>("Get_MaxRooms") == 0)
        {
            Messenger.Broadcast<int>("Set_MaxRooms", blueprintLevels[0].roomCapacity);
        }
    }

    /// <summary>
    /// Relies on nextBPLvl from the last Refresh: spends that step's blueprints, raises the maximum
    /// to its capacity, saves and redraws.
    /// </summary>
    public void Upgrade()
    {
        Messenger.Broadcast<int>("Mod_Blueprints", -nextBPLvl.requiredBlueprints);
        Messenger.Broadcast<int>("Set_MaxRooms", nextBPLvl.roomCapacity);
        Messenger.Broadcast("RefreshRoomMenu");
        Messenger.Broadcast("CloseBuildPermit");
        Messenger.Broadcast("BuildPermitUpgraded");
        Messenger.Broadcast("SaveData");
        Refresh();
    }

    public void TryBuyMissingBluePrints()
    {
    }

    /// <summary>
    /// Sets the blueprint count to exactly the requirement and reopens the window, whose listener
    /// runs Refresh.
    /// </summary>
    void BuyMissingBluePrints()
    {
        Messenger.Broadcast<int>("Set_Blueprints", nextBPLvl.requiredBlueprints);
        Messenger.Broadcast("SaveData");
        Messenger.Broadcast("OpenBuildPermit");
    }

    void Refresh()
    {
        int rooms = Messenger.Request<int>("RoomCount");
        int maxRooms = Messenger.Request<int>("Get_MaxRooms");
        int bl = Messenger.Request<int>("Get_Blueprints");

        currentRooms.text = string.Format("{0}/{1}", rooms, maxRooms);

        // Example with capacities 10, 15 and 20: a maximum of 15 matches index 1, so the next step
        // is 20. A maximum of 20, or one matching no step, reaches the last index and marks the
        // window maxed.
        for (int i = 0; i < blueprintLevels.Length; i++)
        {
            if (i == blueprintLevels.Length - 1)
            {
                maxed = true;
                break;
            }

            if (blueprintLevels[i].roomCapacity == maxRooms)
            {
                nextBPLvl = blueprintLevels[i + 1];
                break;
            }
        }

        if (!maxed)
        {
            nextMax.text = nextBPLvl.roomCapacity.ToString();
            currentPermits.text = string.Format("{0}/{1}", bl, nextBPLvl.requiredBlueprints);

            if (bl >= nextBPLvl.requiredBlueprints)
            {
                hardCurrency.SetActive(false);
                checkMark.gameObject.SetActive(true);
                acceptButton.isEnabled = true;
            }
            else
            {
                hardCurrency.SetActive(true);
                checkMark.gameObject.SetActive(false);
                acceptButton.isEnabled = false;
                // Each missing blueprint costs 5, e.g. 8 needed with 5 held gives 15.
                hardCurrencyCost = (nextBPLvl.requiredBlueprints - bl) * 5;
                neededHC.text = hardCurrencyCost.ToString();
            }
        }
        else
        {
            acceptButton.gameObject.SetActive(false);
            hardCurrency.SetActive(false);
            checkMark.gameObject.SetActive(false);
            currentPermits.transform.parent.gameObject.SetActive(false);
            nextMax.text = maxRooms.ToString();
            maxLabel.text = Utils.Localize("MaxedRooms");
        }

        bottomTable.Reposition();
        // Removes any iTween component left on the accept button.
        iTween t = acceptButton.GetComponent<iTween>();

        if (t)
        {
            Destroy(t);
        }
    }
}
