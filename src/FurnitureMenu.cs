/*
 * Shows the furniture grid for the room being decorated, with every entry point reached through
 * Messenger events. Opening the menu selects the "bed" tag tab. OpenTab then recomputes each tag
 * tab's icon, colour and new-item badge from the room's slots and the furniture database, and
 * rebuilds the grid. filterType and filterValue are the shared state that every PopulateMenu call
 * reads: "tag" and "theme" list database furniture with stock, while "boxed" lists a single key.
 * selectedTab and each tab's hasSlot, written by OpenTab, decide which tab icon looks selected and
 * whether items are dimmed.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;

/// <summary>
/// A UI menu that shows furniture available to be purchased
/// </summary>
public class FurnitureMenu : MonoBehaviour
{
	public UIGrid itemGrid;
	public UIGrid tabsGrid;
	public UIGrid filterGrid;
	public string filterType;
	public string filterValue;
	public List<OtherFurnitureMenuItem> otherMenuItems;
	public OtherFurnitureMenuItem otherMenuItem;
    public UILabel noFurnitureLabel;
    public UIScrollView scrollView;

	private StringBuilder sb = new StringBuilder();
	private FurnitureFilter[] themeFilters;
	private FurnitureFilter[] tagFilters;
    private FurnitureFilter selectedTab;

    private void Awake()
    {
		// Filters are gathered only once, so tabs must already be children of these grids when the
		// menu wakes. tagFilters[0] serves as the default tab wherever no tab is selected.
		themeFilters = filterGrid.GetComponentsInChildren<FurnitureFilter>();
        tagFilters = tabsGrid.GetComponentsInChildren<FurnitureFilter>();
        ResetScroll();
    }

    private void Start()
    {
        // Each message maps to one method below. FurnitureReleased reruns the whole tab refresh
        // and repopulate, so counts and slot states follow furniture being placed.
        Messenger.AddListener("ResetFurnitureMenuScroll", ResetScroll);
        Messenger.AddListener("OpenDecorate", OnOpen);
        Messenger.AddListener("ClosedDecorate", OnClose);
        Messenger.AddListener("BoxUpFurniture", PopulateMenu);
        Messenger.AddListener<string>("ShowBoxedFurniture", ShowBoxedFurniture);
        Messenger.AddListener("OpenFurnitureFilters", ActivateThemeFilters);
        Messenger.AddListener("FurnitureReleased", OpenTab);
    }

    /// <summary>
    /// Relies on showNoFurniture and hasSlot having been computed by OpenTab for the current room.
    /// It only records the tab and adjusts labels; it does not repopulate the grid.
    /// </summary>
    private void SelectTab(FurnitureFilter tab)
    {
        selectedTab = tab;
        if (tab.showNoFurniture)
        {
            // For a tab whose value is "chair", this localizes the key "FurniturePlural_chair" and
            // inserts the result into the NoFurnitureTab format string.
            string typeStr = Utils.Localize(string.Format("FurniturePlural_{0}", tab.value));
            noFurnitureLabel.text = string.Format(Utils.Localize("NoFurnitureTab"), typeStr);
            noFurnitureLabel.gameObject.SetActive(true);
        }
        else
        {
            noFurnitureLabel.gameObject.SetActive(false);
        }
        if (!tab.hasSlot)
        {
            // The header is rebuilt from title rather than appended to, so repeated calls do not
            // stack the suffix.
            tab.HeaderLabel.text = string.Format("{0} - {1}", tab.title, Utils.Localize("NoSlotInRoom"));
        }
        SetTabIcon();
    }

    private void SetTabIcon()
    {
        foreach (FurnitureFilter f in tagFilters)
        {
            bool isSelectedTab = selectedTab == f;
            // With no tab selected, the first tag tab is drawn as selected.
            bool isNothingSelected = selectedTab == null && f == tagFilters[0];
            if (isSelectedTab || isNothingSelected)
            {
                f.sprite.spriteName = f.selectedSprite.name;
            }
            else
            {
                f.sprite.spriteName = f.deselectedSprite.name;
            }
        }
    }

	/// <summary>
	/// Returns after refreshing badges but before touching slot highlights, tab colours or the grid
	/// when there is no current room.
	/// </summary>
	private void OpenTab()
	{
        RefreshIndicators();
        HotelRoom currentRoom = Messenger.Request<HotelRoom>("GetCurrentHotelRoom");
        if (currentRoom == null)
        {
            return;
        }
        currentRoom.HighlightSlots(filterValue);

        FurnitureSlot[] slots = currentRoom.slots.GetComponentsInChildren<FurnitureSlot>();
        // slotTags is a lazy query, so it is re-enumerated for every Contains call in the loop
        // below.
        IEnumerable<string> slotTags = slots.Select(s => s.furnitureTag);

        Color noFurInSlotColor = new Color(0.1f, 0.1f, 0.1f, 0.2f);
        Color hasFurInSlotColor = new Color(0.5f, 0.5f, 0.5f, 1);
        Color hasNoSlotColor = new Color(1f, 1f, 1f, 0.2f);

        foreach (FurnitureFilter f in tagFilters)
        {
            // True when any database entry with this tag has a Quantity above zero; the current
            // room plays no part in this check.
            bool hasFurnitureInRoom = DatabaseAsset<FurnitureData>.Where(e => e.tag == f.value && e.Quantity > 0).Any();
            bool hasSlotInRoom = slotTags.Contains(f.value);
            f.hasSlot = hasSlotInRoom;
            UISprite iconSprite = f.transform.FindChild("Icon").GetComponent<UISprite>();

            bool isSelectedTab = selectedTab == f;
            bool isNothingSelected = selectedTab == null && f == tagFilters[0];
            // The icon is reset to white first, so a tab that has a slot and has furniture keeps
            // full colour.
            iconSprite.color = Color.white;

            if (isSelectedTab || isNothingSelected)
            {
                f.sprite.spriteName = f.selectedSprite.name;
            }
            else
            {
                f.sprite.spriteName = f.deselectedSprite.name;
            }

            f.showNoFurniture = !hasFurnitureInRoom;

            // Four outcomes: slot with furniture stays white; slot without furniture gets
            // hasFurInSlotColor; no slot with furniture gets hasNoSlotColor; neither gets
            // noFurInSlotColor.
            if (hasSlotInRoom)
            {
                if (!hasFurnitureInRoom)
                {
                    iconSprite.color = hasFurInSlotColor;
                    print(f.value + " has slot, no furniture");
                }
            }
            else
            {
                iconSprite.color = hasNoSlotColor;
                if (!hasFurnitureInRoom)
                {
                    iconSprite.color = noFurInSlotColor;
                    print(f.value + " has no slot, no furniture");
                }
                else
                {
                    print(f.value + " has no slot, has furniture");
                }
            }

            // If the tab currently being filtered has nothing in stock, a click is simulated on
            // the first tab so the menu moves away from an empty list.
            if (!hasFurnitureInRoom && filterValue == f.value)
            {
                tagFilters[0].SendMessage("OnClick");
            }
        }

        // The grid is rebuilt after the loop so it sees the freshly set hasSlot values.
        PopulateMenu();
    }

    /// <summary>
    /// Only themes that FurnitureAsset.HasTheme accepts stay visible. Their badge is only switched
    /// on or off, with no count written, depending on whether any furniture in the theme is new.
    /// </summary>
    private void ActivateThemeFilters()
    {
        foreach (FurnitureFilter f in themeFilters)
        {
            if (FurnitureAsset.HasTheme(f.value))
            {
                f.gameObject.SetActive(true);
                bool hasNewFurnitureInTheme = DatabaseAsset<FurnitureData>.Where(furn => furn.theme == f.value && furn.IsNew).Any();
                if (hasNewFurnitureInTheme)
                {
                    f.numberLabel.gameObject.SetActive(true);
                }
                else
                {
                    f.numberLabel.gameObject.SetActive(false);
                }

            }
            else
            {
                f.gameObject.SetActive(false);
            }
        }
        // The grid is laid out again after visibility changes.
        filterGrid.Reposition();
    }

    private void OnClose()
    {
        if (selectedTab != null)
        {
            selectedTab.Deselect();
        }

        Messenger.Broadcast("EndDecorate");
        Messenger.Broadcast("ZoomOutFromRoom");
        Messenger.Broadcast("DeselectCurrentRoom");
    }

    /// <summary>
    /// The count includes new unlocked items with zero quantity, but the badge appears only if at
    /// least one new item is also in stock. For example, three new unlocked beds with one of them
    /// owned shows "3", while three new unowned beds show no badge.
    /// </summary>
    private void RefreshIndicators()
    {
        foreach (FurnitureFilter f in tagFilters)
        {
            List<FurnitureData> furnitureInTag = DatabaseAsset<FurnitureData>.Where(e => e.tag == f.value && e.unlocked).ToList();
            if (furnitureInTag.Any())
            {
                if (furnitureInTag.Any(e => e.IsNew && e.Quantity > 0))
                {
                    int newFurnitureInTag = furnitureInTag.Count(e => e.IsNew);
                    f.numberLabel.gameObject.SetActive(true);
                    f.numberLabel.text = newFurnitureInTag.ToString();
                    // continue skips the hide below; every other path ends with the badge hidden.
                    continue;
                }
            }

            f.numberLabel.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Requires GetCurrentHotelRoom to return a room, since the result is used without a check.
    /// </summary>
    public void OnOpen()
    {
        HotelRoom currentRoom = Messenger.Request<HotelRoom>("GetCurrentHotelRoom");
        currentRoom.OnDecorate();
        Messenger.Broadcast<GameObject, Vector3>("ZoomInOnRoom", currentRoom.gameObject, new Vector3(1.3f, -0.5f, 0));

        filterGrid.Reposition();

        // Each opening resets the filter to the bed tag, whatever was shown last time.
        filterType = "tag";
        filterValue = "bed";

        // The grid is filled before the tab is selected, then OpenTab fills it again once hasSlot
        // is known for the room.
        PopulateMenu();
        foreach (FurnitureFilter filter in tagFilters)
        {
            if (filter.value == filterValue)
            {
                selectedTab = filter;
                filter.Select();
                filter.SendMessage("OnActivate");
                break;
            }

        }
        OpenTab();
    }

    /// <summary>
    /// Rebuilds the grid from filterType and filterValue. Any other filterType leaves the grid as
    /// it is apart from clearing the extra items. The menu object is activated first.
    /// </summary>
    public void PopulateMenu()
    {
        gameObject.SetActive(true);

        // Extra items for furniture in other rooms come from an earlier theme view; they are
        // destroyed and the list cleared so they do not accumulate.
        foreach (OtherFurnitureMenuItem i in otherMenuItems)
        {
            i.gameObject.SetActive(false);
            Destroy(i.gameObject);
        }
        otherMenuItems.Clear();

        if (filterType == "tag" || filterType == "theme")
        {
            IEnumerable<FurnitureData> furnitureInFilter = null;

            // The tag tab matching filterValue, or null when none matches, as with the theme
            // filter.
            FurnitureFilter filter = tagFilters.SingleOrDefault(f => f.value == filterValue);

            // Items are grouped by currency in the order "hard", "third", "soft", each group
            // sorted by cost from high to low. An in-stock item with any other CurrencyType does
            // not appear.
            if (filterType == "tag")
            {
                // If furniture type filter - grouped by currency, sorted by price
                furnitureInFilter =
                    DatabaseAsset<FurnitureData>.Where(f => f.tag == filterValue && f.Quantity > 0 && f.CurrencyType == "hard").OrderByDescending(f => f.Cost);
                furnitureInFilter = furnitureInFilter.Concat(DatabaseAsset<FurnitureData>.Where(f => f.tag == filterValue && f.Quantity > 0 && f.CurrencyType == "third").OrderByDescending(f => f.Cost));
                furnitureInFilter = furnitureInFilter.Concat(DatabaseAsset<FurnitureData>.Where(f => f.tag == filterValue && f.Quantity > 0 && f.CurrencyType == "soft").OrderByDescending(f => f.Cost));
            }
            else if (filterType == "theme")
            {
                // If furniture theme filter - shows all furniture in theme
                furnitureInFilter = DatabaseAsset<FurnitureData>.Where(f => f.theme == filterValue && f.Quantity > 0).OrderByDescending(f => f.Cost).ThenBy(f => f.tag);
            }

            Utils.PopulateGrid(furnitureInFilter, itemGrid, (FurnitureData f, Transform t) =>
                {
                    FurnitureMenuItem itemSetter = t.GetComponent<FurnitureMenuItem>();
                    itemSetter.SetKey(f.key);
                    itemSetter.name = f.key;
                    itemSetter.Refresh();
                    // filter is null in the theme view, so theme items are always fully shown and
                    // draggable. Under a tag tab with no slot in the room, items are
                    // half-transparent and their collider is off, so they cannot be dragged.
                    if (filter != null && !filter.hasSlot)
                    {
                        itemSetter.thumbnail.alpha = 0.5f;
                        itemSetter.border.alpha = 0.5f;
                        itemSetter.GetComponent<Collider>().enabled = false;
                    }
                    else
                    {
                        itemSetter.thumbnail.alpha = 1f;
                        itemSetter.border.alpha = 1f;
                        itemSetter.GetComponent<Collider>().enabled = true;
                    }
                }, null);

            // Adds an item for each placed furniture in this theme that belongs to a room other
            // than the current one, after the database items.
            if (filterType == "theme")
            {
                GameObject[] hotelFurnitures = GameObject.FindGameObjectsWithTag("HotelFurniture");
                HotelRoom currentRoom = Messenger.Request<HotelRoom>("GetCurrentHotelRoom");
                foreach (GameObject go in hotelFurnitures)
                {
                    HotelFurniture hf = go.GetComponent<HotelFurniture>();
                    if (hf.hotelRoom != currentRoom && hf.Theme == filterValue)
                    {
                        // Scale is reset after reparenting so the item is not distorted by the
                        // grid's transform.
                        OtherFurnitureMenuItem omi = Instantiate(otherMenuItem, itemGrid.transform.position, default(Quaternion)) as OtherFurnitureMenuItem;
                        omi.transform.parent = itemGrid.transform;
                        omi.transform.localScale = new Vector3(1, 1, 1);
                        omi.name = hf.key;
                        omi.furnitureKey = hf.key;
                        omi.room = hf.hotelRoom;
                        omi.furniture = hf;
                        omi.Refresh();
                        otherMenuItems.Add(omi);
                    }
                }
            }
        }
        else if (filterType == "boxed")
        {
            // Only shows the boxed furniture with the given key
            IEnumerable<FurnitureData> furnitureInFilter =
                DatabaseAsset<FurnitureData>.Where(f => f.key == filterValue);
            // Entries with zero quantity leave their grid cell unset.
            Utils.PopulateGrid(furnitureInFilter, itemGrid, (FurnitureData f, Transform t) =>
                {
                    if (f.Quantity > 0)
                    {
                        FurnitureMenuItem itemSetter = t.GetComponent<FurnitureMenuItem>();
                        itemSetter.SetKey(f.key);
                        itemSetter.name = f.key;
                        itemSetter.Refresh();
                    }
                }, null);
        }
        // Resets the layout and scroll once all items, including the extra ones, are in the grid.
        ResetScroll();
        Messenger.Broadcast("FurnitureMenuRefreshed");
    }

    private void ResetScroll()
    {
        itemGrid.Reposition();
        scrollView.ResetPosition();
    }

    /// <summary>
    /// Switches the view to a single furniture key and replaces the header text and icon with the
    /// fixed boxed-up values.
    /// </summary>
    private void ShowBoxedFurniture(string furnitureKey)
    {
        filterType = "boxed";
        filterValue = furnitureKey;

        UILabel title = transform.FindChild("Header/Title").GetComponent<UILabel>();
        title.text = "boxed up";
        UISprite icon = transform.FindChild("Header/Icon").GetComponent<UISprite>();
        icon.spriteName = "Icon_box_up";
        icon.MakePixelPerfect();
        PopulateMenu();
        ResetScroll();
    }
}
