/*
 * A filter tab in the build menu: activating it writes its value into the shared RoomMenu filter,
 * then refreshes and rescrolls the menu. The menu is found once by the name BuildMenu and kept in
 * a static field used by every filter.
 */
using UnityEngine;

public class BuildTabFilter : MenuTab
{
    static RoomMenu buildTabMenu;
    public GameObject indicator;
    public UILabel stockLabel;
    public Texture2D disabledSprite;
    public string type;
    public string value;

    void Awake()
    {
        if (!buildTabMenu)
        {
            buildTabMenu = GameObject.Find("BuildMenu").GetComponent<RoomMenu>();
        }
    }

    protected override void Start()
    {
        base.Start();
        Messenger.AddListener<string, string>("OpenBuildTab", OpenBuildTab);
    }

    void OnDestroy()
    {
        Messenger.RemoveListener<string, string>("OpenBuildTab", OpenBuildTab);
    }

    protected override void OnActivate()
    {
        base.OnActivate();
        buildTabMenu.filterValue = value;
        buildTabMenu.RefreshMenu();
        buildTabMenu.SendMessage("ResetScroll");
    }

    /// <summary>
    /// Clicks this tab only when both type and value match.
    /// </summary>
    void OpenBuildTab(string type, string value)
    {
        if (this.type == type && this.value == value)
        {
            OnClick();
        }
    }
}
