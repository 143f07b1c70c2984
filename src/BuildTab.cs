/*
 * A build-menu tab that is locked below a player level and broadcasts its selection when clicked,
 * so the other tabs switch to the deselected sprite. The static current field records the last
 * clicked tab, and OnSelect on every tab compares itself against it.
 */
using UnityEngine;

public class BuildTab : MonoBehaviour
{
    static BuildTab current;

    public string tab;
    public UIButton button;
    public UISprite icon;
    public GameObject lockIcon;
    public int unlockLevel;
    bool locked;

    void Start()
    {
        Messenger.AddListener("BuildTabSelected", OnSelect);
        Messenger.AddListener<string>("BuildTabOpened", OnTabOpened);
        Messenger.AddListener<int>("LevelUp", OnLevelUp);

        // Applies the lock state for the current level at start, since LevelUp only reports later
        // changes.
        OnLevelUp(Messenger.Request<int>("Get_Level"));
    }

    void OnDestroy()
    {
        Messenger.RemoveListener("BuildTabSelected", OnSelect);
        Messenger.RemoveListener<string>("BuildTabOpened", OnTabOpened);
        Messenger.RemoveListener<int>("LevelUp", OnLevelUp);
    }

    void OnLevelUp(int l)
    {
        locked = l < unlockLevel;
        lockIcon.gameObject.SetActive(locked);
        icon.alpha = locked ? 0.5f : 1f;
    }

    void OnClick()
    {
        if (!locked)
        {
            current = this;
            button.normalSprite = "tab_null";
            Messenger.Broadcast("BuildTabSelected");
            Messenger.Broadcast(tab + "_TabSelect");
        }
        else
        {
            // Only the Boxed and Facades tabs have unlock text; any other locked tab shows an
            // empty description.
            string desc = string.Empty;

            if (tab == "Boxed")
            {
                desc = string.Format(Utils.Localize("BoxedUnlockAt"));
            }

            if (tab == "Facades")
            {
                desc = string.Format(Utils.Localize("FacadesUnlockAt"), BuildMenu.FACADE_UNLOCK_PLAYER_LEVEL);
            }

            Messenger.Broadcast("SetToolTip", new ToolTipInfo { title = Utils.Localize("UnlocksAtTitle"), desc = desc, target = gameObject.transform, side = ToolTipInfo.Side.Left });
        }
    }

    void OnSelect()
    {
        if (current != this)
        {
            button.normalSprite = "tab_deselected";
        }
    }

    /// <summary>
    /// Opens this tab from a broadcast naming it through the same click path, so a locked tab shows
    /// its tooltip instead.
    /// </summary>
    void OnTabOpened(string t)
    {
        if (t == tab)
        {
            OnClick();
        }
    }
}
