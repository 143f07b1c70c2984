/*
 * Fills a confirmation popup from a ConfirmMythicalPower message and announces OpenMythicalPopup.
 * The message's callback is kept until Confirm runs it.
 */
using UnityEngine;

public class MythicalPopup : MonoBehaviour
{
    public UISprite icon;
    public UILabel title;
    public UILabel desc;
    public UILabel time;

    EventDelegate.Callback cb;

    void Awake()
    {
        Messenger.AddListener<ConfirmInfo>("ConfirmMythicalPower", Open);
    }

    void OnDestroy()
    {
        Messenger.RemoveListener<ConfirmInfo>("ConfirmMythicalPower", Open);
    }

    void Open(ConfirmInfo info)
    {
        title.text = info.title;
        desc.text = info.desc;
        time.text = Utils.SecondsToFormattedTime(info.buildTime);
        cb = info.callback;
        icon.spriteName = info.icon;
        icon.MakePixelPerfect();
        Messenger.Broadcast("OpenMythicalPopup");
    }

    public void Confirm()
    {
        // Runs the callback from the latest Open. Before any Open, cb is null and this throws.
        cb.Invoke();
    }
}
