/*
 * Lists furniture placed in rooms other than the current one, as a tab of the furniture menu. A
 * click, or an "OpenFurnitureTab" message whose two arguments match this tab's type and value,
 * runs OnActivate. OnActivate writes the filter strings into the furniture menu, deactivates every
 * existing grid child and adds one menu item for each "HotelFurniture"-tagged object in another
 * room. It records each new item in the menu's otherMenuItems list and then lays the grid out
 * again.
 */
using UnityEngine;
using System.Collections.Generic;

public class OtherRoomsFilter : MenuTab
{

    public FurnitureMenu furnitureMenu;
    public OtherFurnitureMenuItem menuItem;
    /// <summary>
    /// Matched against OpenFurnitureTab arguments; these are the same strings OnActivate writes
    /// into the menu's filter.
    /// </summary>
    private string type = "otherRooms";
    private string value = "all";

    void Awake()
    {
       
    }

    // Use this for initialization
    void Start()
    {
        Messenger.AddListener<string, string>("OpenFurnitureTab", OpenFurnitureTab);
    }

    void OnClick()
    {
        base.OnClick();
        OnActivate();
    }

    void OnActivate()
    {
        base.OnActivate();
        furnitureMenu.filterType = "otherRooms";
        furnitureMenu.filterValue = "all";

        GridObject room = Messenger.Request<GridObject>("GetCurrentRoom");

        UIGrid itemGridUI = itemGrid.GetComponent<UIGrid>();

        // With no current room the grid is left untouched, although the filter fields above have
        // already been set.
        if(room)
        {
            List<Transform> items = itemGridUI.GetChildList();
            foreach(Transform item in items)
            {
                item.gameObject.SetActive(false);
            }

            GameObject[] furnitureArray = GameObject.FindGameObjectsWithTag("HotelFurniture");
            foreach(GameObject furniture in furnitureArray)
            {
                HotelFurniture thisFurniture = furniture.GetComponent<HotelFurniture>();
                // Furniture whose hotelRoom is null also differs from the current room, so it is
                // listed too.
                if(thisFurniture.hotelRoom != room)
                {
                    OtherFurnitureMenuItem menu = Instantiate(menuItem, itemGrid.transform.position, new Quaternion()) as OtherFurnitureMenuItem;
                    // Reparenting keeps world scale, so the local scale is reset to 1 afterwards
                    // to match the grid's own scale.
                    menu.transform.parent = itemGrid.transform;
                    menu.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
                    // The furniture key serves both as the GameObject name and as the item's
                    // lookup key.
                    menu.name = thisFurniture.key;
                    menu.furnitureKey = thisFurniture.key;
                    menu.room = thisFurniture.hotelRoom;
                    menu.furniture = thisFurniture;
                    menu.Refresh();

                    furnitureMenu.otherMenuItems.Add(menu);
                }
            }

            itemGridUI.Reposition();
        }
    }

    void OpenFurnitureTab(string type, string value)
    {
        // Both strings must match; for example ("otherRooms", "all") activates this tab, while
        // ("otherRooms", "beds") does not.
        if(this.type == type && this.value == value)
        {
            OnActivate();
        }
    }
}
