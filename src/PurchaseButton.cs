/*
 * Button that asks for confirmation before setting one saved value to another, and stays enabled
 * only while the value at saveKey is below the one at targetSaveKey.
 */
using UnityEngine;

public class PurchaseButton : MonoBehaviour
{
    public int amount;
    public CurrencyType currencyType;
    public string header;
    public string message;
    public string icon;
    public string popupMessage;

    public string saveKey; //the key to change when currency mod
    public string targetSaveKey; //the cost to change for

    protected virtual void Start()
    {
        int saveValue = MonoSingleton<SaveManager>.Instance.Get<int>(saveKey);
        OnModified(saveValue);

        // Keeps the enabled state current whenever saveKey is set.
        Messenger.AddListener<int>("Set_" + saveKey, OnModified);
    }

    public void OnClick()
    {
        PurchaseConfirmData data = new PurchaseConfirmData()
        {
            amount = amount,
            icon = icon,
            type = currencyType,
            message = Utils.Localize(message), 
            header = Utils.Localize(header) + "?",
            callback = OnAccept,
        };

        Messenger.Broadcast(popupMessage, data);
    }

    protected virtual void OnAccept()
    {
        Messenger.Broadcast("EnableInput");

        int amount = Messenger.Request<int>("Get_" + targetSaveKey);
        // This broadcast also reaches this button's own OnModified: with saveKey at 2 and target 5
        // it is enabled; after accepting, 5 < 5 is false, so it disables.
        Messenger.Broadcast("Set_" + saveKey, amount);
        Messenger.Broadcast("SaveData");
    }

    void OnModified(int current)
    {
        int amount = MonoSingleton<SaveManager>.Instance.Get<int>(targetSaveKey);
        GetComponent<UIButton>().isEnabled = current < amount;
    }
}
