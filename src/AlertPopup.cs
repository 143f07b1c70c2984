/*
 * Fills a popup with localized header and body text, an icon and an optional time label, then
 * broadcasts "OpenAlert". Three Messenger events with different argument lists all end in the
 * four-argument Open. A callback supplied through "AlertPopupCB" is held until "ClosedAlert"
 * reaches Close, which runs it once and clears it.
 */
using UnityEngine;

public class AlertPopup : MonoBehaviour 
{
	public UILabel header;
	public ColorizedLabel body;
	public UISprite icon;
	public UILabel time;
	public UISprite bg;

    private EventDelegate.Callback cb;

    private float defaultBottomRel;
    private float defaultBottomAbs;

    public float timeBottomAbs = -102;

	#region MonoBehaviour
	void Start()
	{
		Messenger.AddListener<string, string, string, EventDelegate.Callback>("AlertPopupCB", Open);
        Messenger.AddListener<string, string, string>("AlertPopup", Open);
		Messenger.AddListener<string, string, string, int>("AlertPopupTime", Open);
		Messenger.AddListener("ClosedAlert", Close);

		Messenger.MarkAsPermanent("AlertPopupCB");
		Messenger.MarkAsPermanent("AlertPopup");
		Messenger.MarkAsPermanent("AlertPopupTime");
        Messenger.MarkAsPermanent("OpenAlert");
        Messenger.MarkAsPermanent("ClosedAlert");

        cb = null;

        // Captured in the same Start that subscribes Open, so the default is known before any
        // popup can open.
        defaultBottomRel = bg.bottomAnchor.relative;
        defaultBottomAbs = bg.bottomAnchor.absolute;
	}

    void Open(string _header, string _body, string _icon)
    {
        Open(_header, _body, _icon, 0);
    }

	void Open(string _header, string _body, string _icon, int _sec)
	{
        cb = null;
        header.text = Utils.Localize(_header);
        body.text = Utils.Localize(_body);
        icon.spriteName = _icon;
        icon.MakePixelPerfect();

		// If we're showing a time
		if (_sec > 0)
		{
			time.gameObject.SetActive(true);
			time.text = Utils.SecondsToFormattedTime(_sec, false, 0f, 2);
            // Moves the background's bottom edge to timeBottomAbs while keeping its current
            // relative anchor. The else branch restores the captured default.
            bg.bottomAnchor.Set(bg.bottomAnchor.relative, timeBottomAbs);
		}
		else 
		{
			time.gameObject.SetActive(false);
            bg.bottomAnchor.Set(bg.bottomAnchor.relative, defaultBottomAbs);
		}

		Messenger.Broadcast("OpenAlert");
	}

    void Open(string _header, string _body, string _icon, EventDelegate.Callback _cb)
    {
        // That call clears cb, so the callback has to be stored after it returns.
        Open(_header, _body, _icon);
        this.cb = _cb;
    }

	public void Close()
	{
		if (cb != null)
		{
			cb.Invoke();
            cb = null;
		}
	}
	#endregion
}
