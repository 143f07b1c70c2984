/*
 * Raises a saved level by amount when a purchase is accepted.
 */
using UnityEngine;

public class UpgradeButton : PurchaseButton
{
    protected override void Start()
    {
    }

    protected override void OnAccept()
    {
        Messenger.Broadcast("EnableInput");
        int currentLevel = Messenger.Request<int>("Get_" + targetSaveKey);
        // Level 2 with amount 1 writes 3 under both keys before saving.
        int newLevel = currentLevel + amount;
        Messenger.Broadcast<int>("Set_" + targetSaveKey, newLevel);
        Messenger.Broadcast<int>("Set_" + saveKey, newLevel);
        Messenger.Broadcast("SaveData");
    }
}
