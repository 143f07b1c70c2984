/*
 * Fills the build menu's item table for one of four tabs, Rooms, Facades, Amenities and Boxed, and
 * keeps per-tab badges and a total new-item count current. Messages open the current or a named
 * tab. OpenTab gates Facades and Boxed behind player level, fills the table, remembers the tab and
 * recounts. RefreshTabCounts adds up the placements left for guest rooms, new facades in stock and
 * boxed rooms, then broadcasts the total.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

public class BuildMenu : MonoBehaviour
{
    public UILabel header;
    public UISprite headerIcon;

    public UITable itemGrid;
    public UIScrollView scrollView;

    public UILabel roomIndicator;
	public UILabel amenityIndicator;
    public UILabel boxedIndicator;
    public UILabel facadeIndicator;

    public GameObject divider;
    public LockedToolTip toolTip;
    public UICenterOnChild centerOnChild;

    private string currentTab;
    private int totalNew;
    private BuildMenuItem selected;
    public static int FACADE_UNLOCK_PLAYER_LEVEL = 8;

    void Start()
    {
        currentTab = "Rooms";

        Messenger.AddListener("PopulateBuildMenu", OpenDefault);
        Messenger.AddListener("RefreshBuildMenu", OpenDefault);
        Messenger.AddListener("OpenBuild", OpenDefault);
        Messenger.AddListener<string>("OpenBuildTab", OpenTab);
        Messenger.AddListener("OnBaseLayer", RefreshTabCounts);
        RefreshTabCounts();

        // Centering is switched on only to jump to a new room in OpenTab, and switched off once it
        // finishes.
        centerOnChild.onFinished += () => { centerOnChild.enabled = false; };
    }

    /// <summary>
    /// Reopens whichever tab was last shown, starting from Rooms, with the scroll position reset.
    /// </summary>
    void OpenDefault()
    {
        scrollView.ResetPosition();
        OpenTab(currentTab);
    }

    void OnOpenFacades()
    {
        gameObject.SetActive(true);
        OpenTab("Facades");
        Messenger.Broadcast<string>("BuildTabOpened", "Facades");
        scrollView.ResetPosition();
    }

    void RefreshTabCounts()
    {
        int newItems = 0;
        totalNew = 0;
        RoomLimitData limitData;
        //---------------------- Rooms ----------------------//
        int currentPlayerLevel = Messenger.Request<int, string>("GetInt", "Level");
        var roomList = DatabaseAsset<RoomData>.Where(r => r.tag == "guest").OrderBy(r => r.LevelUnlocked);

        foreach (var r in roomList)
        {
            limitData = RoomLimitsAsset.Get(r);
            // Adds the placements still allowed for each room. With a limit of 3 and 1 placed this
            // adds 2, and a room over its limit lowers the sum.
            newItems = newItems + (limitData.GetCurrentLimit() - r.Count);
        }

        roomIndicator.gameObject.SetActive(newItems > 0);
        if (newItems > 0) roomIndicator.text = newItems.ToString();
        totalNew = totalNew + newItems;

        //---------------------- Facades ----------------------//
        var nextFacade = DatabaseAsset<FacadeData>.All.OrderBy(f => f.LevelUnlocked).FirstOrDefault();
        if (currentPlayerLevel < nextFacade.LevelUnlocked)
        {
            facadeIndicator.gameObject.SetActive(false);
        }
        else
        {
            newItems = DatabaseAsset<FacadeData>.Where(r => r.IsNew && r.Quantity > 0).Count();
            facadeIndicator.gameObject.SetActive(newItems > 0);
            if (newItems > 0) facadeIndicator.text = newItems.ToString();
            totalNew = totalNew + newItems;
        }
        //---------------------- Boxed ----------------------//
        if (currentPlayerLevel < 10)
        {
            boxedIndicator.gameObject.SetActive(false);
        }
        else
        {
            var boxedRooms = Messenger.Request<IEnumerable<HotelRoom>>("GetBoxedRooms");
            newItems = boxedRooms.Count();
            boxedIndicator.gameObject.SetActive(newItems > 0);
            if (newItems > 0) boxedIndicator.text = newItems.ToString();
            totalNew = totalNew + newItems;
        }
        
        Messenger.Broadcast<int>("BuildMenuNewCount", totalNew);
	}

    public void OpenTab(string tab)
    {
        // A locked tab returns before anything changes, so the current tab, the table and the
        // counts stay as they were.
        if (tab == "Facades" && Messenger.Request<int>("Get_Level") < FACADE_UNLOCK_PLAYER_LEVEL)
        {
            return;
        }else if (tab == "Boxed"  && Messenger.Request<int, string>("GetInt", "Level") < 10)
        {
            return;
        }

        int numCurrent = Messenger.Request<int>("RoomCount");

        header.text = Utils.Localize(tab);
        // Leaving the Facades tab deselects the current room.
        if (currentTab == "Facades" && tab != "Facades") { Messenger.Broadcast("DeselectCurrentRoom"); }

        if (tab == "Rooms")
        {
            var allRooms = DatabaseAsset<RoomData>.Where(r => r.tag == "guest").OrderBy(r => r.LevelUnlocked);
            headerIcon.spriteName = allRooms.FirstOrDefault().RewardTypeIcon;
            divider.SetActive(true);

            Transform newRoom = null;
            var index = 0;
            Utils.PopulateTable<RoomData>(allRooms, "Divider", itemGrid, (r, t) =>
            {		
                var menuItem = t.GetComponent<BuildMenuItem>();
                menuItem.Set(r);

                // index counts the items placed so far. A new room at position 3 or later is
                // remembered, and the last such room wins, so the list centers on it.
                if (r.IsNew&& index > 2)
                {
                    newRoom = itemGrid.transform.Find(r.key);
                }

                index++;
            });

            if (newRoom != null )
            {
                centerOnChild.enabled = true;
				centerOnChild.CenterOn(newRoom);
            }
            
        }
        else if (tab == "Facades")
        {
            var allFacades = DatabaseAsset<FacadeData>.All.OrderBy(f => f.LevelUnlocked);
            headerIcon.spriteName = allFacades.FirstOrDefault().RewardTypeIcon;
            divider.SetActive(false);

            Utils.PopulateTable<FacadeData>(allFacades, "Divider", itemGrid, (f, t) =>
            {
                var menuItem = t.GetComponent<BuildMenuItem>();
                menuItem.Set(f);
            });
            
        }
        else if (tab == "Amenities")
        {
            var allRooms = DatabaseAsset<RoomData>.Where(r => r.tag == "service" && !string.IsNullOrEmpty(r.prefabName)).OrderBy(r => r.LevelUnlocked);
            headerIcon.spriteName = allRooms.FirstOrDefault().RewardTypeIcon;
			divider.SetActive(false);

			Utils.PopulateTable<RoomData>(allRooms, "Divider", itemGrid, (r, t) =>
			                             {
				var menuItem = t.GetComponent<BuildMenuItem>();
				// Amenity items are set through SetAmenityCapReached instead of Set.
				menuItem.SetAmenityCapReached(r);
			});
        }
        else if (tab == "Boxed")
        {
            var boxedRooms = Messenger.Request<IEnumerable<HotelRoom>>("GetBoxedRooms");
            headerIcon.spriteName = "Icon_box_up";
            divider.SetActive(false);

            Utils.PopulateTable<HotelRoom>(boxedRooms, "Divider", itemGrid, (r, t) =>
            {
                var menuItem = t.GetComponent<BuildMenuItem>();
                menuItem.Set(r);
            });
        }

        headerIcon.MakePixelPerfect();
        // The scroll is reset only on a real tab change, so OpenTab on the same tab keeps the
        // scroll position.
        if (currentTab != tab) 
        {
            currentTab = tab;
            scrollView.ResetPosition();
        }
        // Counts are recomputed after every fill, so the badges match the table just shown.
        RefreshTabCounts();
    }
}
