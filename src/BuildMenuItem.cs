/*
 * Builds one entry of a draggable build menu for a room type, a facade or an existing hotel room,
 * and turns a drag out of the menu into a placed object. Each public Set overload calls the shared
 * Set(UnlockableData, bool), which clears the facade, room and rData fields, and then stores its
 * own source afterwards, so at most one of the three is non-null. Dragged picks its spawn path
 * from whichever one is set. The locked and maxReached flags computed in the setters decide
 * colours, icons and whether clicks, drags and the collider are allowed.
 */
using UnityEngine;
using System.Text;
using System.Linq;

public class BuildMenuItem : DragMenuItem
{
    public UILabel title;
    public UILabel desc;
    public GameObject naIcon;
    public UILabel softCost;
    public UILabel thirdCost;
    public UILabel lockLabel;
    public UISprite newIndicator;
    public UIButton button;
    public UISprite border;
    public UILabel time;
    public UILabel limit;
    /// <summary>
    /// Set before the shared setter runs in Set(FacadeData) and Set(RoomData), because that setter
    /// reads it for styling and the collider; Set(HotelRoom) does not recompute it, so it keeps the
    /// value from the previous call.
    /// </summary>
    bool locked;
    bool maxReached;
    FacadeData facade;
    RoomData rData;
    HotelRoom room;

    /// <summary>
    /// Fills the entry for an existing room with its furniture list; the room is stored last
    /// because the shared setter nulls it.
    /// </summary>
    public void Set(HotelRoom r)
    {
        var sb = new StringBuilder();
        Set(r.roomData as UnlockableData, false);
        if (r.Furniture.Any())
        {
            sb.Length = 0;

            foreach (var f in r.Furniture)
            {
                var data = DatabaseAsset<FurnitureData>.Get(f.key);
                sb.AppendFormat("{0}, ", Utils.Localize(data.title));
            }

            // Drops the trailing ", " left by the loop, e.g. titles Bed and Lamp give "Bed, Lamp,
            // " and then "Bed, Lamp". This branch runs only with at least one piece, so the length
            // never goes below zero.
            sb.Length -= 2;
            desc.text = sb.ToString();
        }
        else
        {
            desc.text = Utils.Localize("CommentNoFurniture");
        }

        desc.gameObject.SetActive(true);
        time.text = string.Empty;
        room = r;
    }

    public void Set(FacadeData data)
    {
        // The balance is read once here and compared with the cost further down; a balance below
        // the cost shows the price in red.
        int currency = Messenger.Request<int>("Get_SoftCurrency");
        border.color = new Color32(37, 202, 211, 255);
        // Computed before the shared setter below, which reads it.
        locked = data.LevelUnlocked > Messenger.Request<int>("Get_Level");
        Set(data as UnlockableData, false);

        // Stored after the shared setter, which clears it.
        facade = data;
        desc.gameObject.SetActive(!locked);
        time.gameObject.SetActive(false);
        thirdCost.gameObject.SetActive(false);
        softCost.text = data.Cost.ToString();
        softCost.gameObject.SetActive(true);

        desc.text = Utils.Localize(data.description);

        if (currency < data.cost)
        {
            softCost.color = ColourPalette.invalidRed;
        }
        else
        {
            softCost.color = ColourPalette.lightBiege;
        }

        time.text = string.Empty;
    }

    /// <summary>
    /// Shows a buildable room type with its count against the current limit, its soft and
    /// third-currency prices and its build time.
    /// </summary>
    public void Set(RoomData data)
    {
        RoomLimitData limitData = RoomLimitsAsset.Get(data);
        int limit = limitData.GetCurrentLimit();
        int count = data.Count;
        int thirdPrice = RoomPricesAsset.GetThirdPrice(data.key);
        int softPrice = RoomPricesAsset.GetSoftPrice(data.key);
        // Example: a count of 3 against a limit of 3 gives maxReached, a red "3/3" label and both
        // prices hidden.
        maxReached = count >= limit;
        locked = data.LevelUnlocked > Messenger.Request<int>("Get_Level");

        // Set before the shared setter, which empties time.text again when the item is locked.
        time.text = Utils.SecondsToFormattedTime((int)data.buildTime, false, 0, 2);
        Set(data as UnlockableData, maxReached);

        rData = data;

        desc.gameObject.SetActive(!locked);
        this.limit.gameObject.SetActive(!locked);

        this.limit.text = string.Format("{0}/{1}", count, limit);
        this.limit.color = maxReached ? ColourPalette.invalidRed : ColourPalette.lightBiege;

        time.gameObject.SetActive(true);
        softCost.gameObject.SetActive(!locked && !maxReached);
        // The third price appears only for rooms with a nonzero third price.
        thirdCost.gameObject.SetActive(thirdPrice > 0 && !locked && !maxReached);

        if (Messenger.Request<int>("Get_SoftCurrency") < softPrice)
        {
            softCost.color = ColourPalette.invalidRed;
        }
        else
        {
            softCost.color = ColourPalette.lightBiege;
        }

        if (Messenger.Request<int>("Get_ThirdCurrency") < thirdPrice)
        {
            thirdCost.color = ColourPalette.invalidRed;
        }
        else
        {
            thirdCost.color = ColourPalette.lightBiege;
        }

        // At the cap, the description names the size of the next increase when there is one,
        // otherwise it says the limit is reached.
        if (maxReached)
        {
            int increase = limitData.GetNextIncrease();

            if (increase > 0)
            {
                desc.text = string.Format(Utils.Localize("LevelUpToBuildMore"), increase);
            }
            else
            {
                desc.text = Utils.Localize("RoomLimitReached");
            }
        }
        else
        {
            desc.text = Utils.Localize(data.description);
        }

        softCost.text = softPrice.ToString();
        thirdCost.text = thirdPrice.ToString();
    }

    /// <summary>
    /// Stores the data and delegates to Set(RoomData), which recomputes the cap state itself.
    /// </summary>
    public void SetAmenityCapReached(RoomData data)
    {
        int c = data.owned;
        int l = Messenger.Request<int>("Get_Level");

        rData = data;

        Set(data);
    }

    /// <summary>
    /// Resets the source fields and all optional widgets, then applies the title, thumbnail and
    /// locked or capped styling; callers must have set locked first.
    /// </summary>
    public void Set(UnlockableData data, bool maxReached)
    {
        facade = null;
        room = null;
        rData = null;
        this.maxReached = maxReached;

        // Renames the GameObject to the data key.
        name = data.key;
        desc.gameObject.SetActive(false);
        lockLabel.gameObject.SetActive(false);
        naIcon.gameObject.SetActive(false);
        limit.gameObject.SetActive(false);

        title.text = Utils.Localize(data.Title);
        thumbnail.spriteName = data.Thumbnail;

        if (locked || maxReached)
        {
            title.effectColor = new Color32(21, 58, 115, 50);
            title.color = new Color32(146, 230, 234, 255);
            border.color = ColourPalette.darkBiege;

            // A capped but unlocked item shows the unavailable icon; a locked item, capped or not,
            // shows its unlock level and a lock thumbnail instead.
            if (maxReached && !locked)
            {
                naIcon.gameObject.SetActive(true);
            }
            else
            {
                lockLabel.gameObject.SetActive(true);
                lockLabel.text = string.Format(Utils.Localize("UnlocksAtText"), data.LevelUnlocked);
                thumbnail.spriteName = "Icon_lock";
                time.text = string.Empty;
            }
        }
        else
        {
            title.effectColor = new Color32(21, 58, 115, 255);
            title.color = new Color32(42, 214, 242, 255);

            // The "room1x1" key gets the same cyan border as facades; every other unlocked item
            // gets the green header colour.
            if (data.key == "room1x1")
            {
                border.color = new Color32(37, 202, 211, 255);
            }
            else
            {
                border.color = ColourPalette.greenHeader;
            }
        }

        thumbnail.MakePixelPerfect();
        newIndicator.gameObject.SetActive(data.IsNew);
        // Only locked items lose their collider; capped items keep it so OnClick can show the
        // limit tooltip.
        GetComponent<Collider>().enabled = !locked;
        ResetThumbnailPos();
    }

    /// <summary>
    /// Places an existing room: finishes any DOTween on its transform, reactivates it and starts
    /// moving it through InitRoom.
    /// </summary>
    void BuildBoxedRoom()
    {
        Messenger.Broadcast("PopUI");
        var newRoom = room;
        DG.Tweening.DOTween.Complete(newRoom.transform, false);
        newRoom.gameObject.SetActive(true);
        rData = newRoom.roomData;

        InitRoom(newRoom);
        // Set after InitRoom, which marks the room BUILDING, so the reused room ends as COMPLETE.
        newRoom.buildState = BuildState.COMPLETE;
    }

    /// <summary>
    /// Creates a new room from rData's prefab under HotelRoot/Rooms and starts moving it.
    /// </summary>
    void BuildRoom()
    {
        UIElement.PopToBase();

        Messenger.Broadcast("DraggedOutNewRoom");
        GameObject rooms = GameObject.Find("HotelRoot").transform.FindChild("Rooms").gameObject;
        BuildableRoom newRoom = NGUITools.AddChild(rooms, rData.Prefab).GetComponent<BuildableRoom>();
        newRoom.name = "NewRoom";

        InitRoom(newRoom);
    }

    /// <summary>
    /// Puts a room into the moving state at the last touch position and hands the active touch to
    /// it, replaying the press with ProcessTouch and OnPress, so the finger that dragged the menu
    /// item keeps dragging the room.
    /// </summary>
    void InitRoom(BuildableRoom newRoom)
    {
        if (newRoom)
        {
            newRoom.roomData = rData;
            newRoom.buildState = BuildState.BUILDING;
            newRoom.cost = rData.cost;
            newRoom.ShowBorder("red");

            Messenger.Broadcast("SetCurrentRoom", newRoom as GridObject);
            newRoom.SendMessage("RemoveFromGrid", true);
            newRoom.SendMessage("Refresh", true);

            Vector3 worldPos = Camera.main.ScreenToWorldPoint(UICamera.lastTouchPosition);
            // Fixed depth for the room while it is carried.
            worldPos.z = -5f;
            newRoom.transform.position = worldPos;
            Messenger.Broadcast("SetCurrentState", HotelState.MovingRoom);
            Utils.SetLayer("HotelRoom", newRoom.transform);

            UICamera.currentTouch.current = newRoom.gameObject;
            UICamera.current.ProcessTouch(true, false);
            newRoom.SendMessage("OnPress", true);
        }
    }

    /// <summary>
    /// maxReached is only true for entries set from room data, so rData is available here for the
    /// tooltip text.
    /// </summary>
    void OnClick()
    {
        if (maxReached)
        {
            string desc = string.Format(Utils.Localize("LimitReachedDesc"), Utils.Localize(rData.title));
            Messenger.Broadcast("SetToolTip", new ToolTipInfo { title = Utils.Localize("LimitReached"), desc = desc, target = naIcon.transform, side = ToolTipInfo.Side.Left });
            return;
        }

        // Tapping a facade entry only expands the menu; facades are placed by dragging.
        if (facade != null)
        {
            Messenger.Broadcast("ExpandBuildMenu");
        }
    }

    protected override void OnDrag(Vector2 delta)
    {
        // No dragging while any facade ghost exists.
        if (Messenger.Request<int>("GetFacadeGhostCount") > 0)
        {
            return;
        }

        if (!locked && !maxReached)
        {
            base.OnDrag(delta);
        }
    }

    /// <summary>
    /// Locked or capped items spawn nothing; otherwise the spawn path is chosen from whichever
    /// source field is set.
    /// </summary>
    protected override void Dragged()
    {
        if(locked || maxReached)
        {
            return;
        }

        base.Dragged();

        if (room != null)
        {
            BuildBoxedRoom();
        }
        else if (rData != null)
        {
            rData.IsNew = false;

            // "NONE" marks a room type without a fusion template; others spawn the template
            // instead of a plain room.
            if (rData.template != "NONE")
            {
                UIElement.PopToBase();
                SpawnTemplate();
            }
            else
            {
                BuildRoom();
            }
        }
        else if (facade != null)
        {
            SpawnFacade();
        }
    }

    /// <summary>
    /// Picks the prefab from the facade's tag, creates it under HotelRoot/Facades, makes it current
    /// and starts its drag on the active touch, with its renderer disabled and the handles hidden.
    /// </summary>
    void SpawnFacade()
    {
        GameObject prefab;

        if (facade.tag == "dynamic")
        {
            prefab = Resources.Load<GameObject>("DynamicFacade");
        }
        else
        {
            prefab = Resources.Load<GameObject>("BasicFacade");
        }

        facade.IsNew = false;

        Messenger.Broadcast("PopUILayer");
        Messenger.Broadcast("DraggedOutNewFacade");
        Facade f = NGUITools.AddChild(GameObject.Find("HotelRoot/Facades"), prefab).GetComponent<Facade>();
        f.Set(facade);
        f.RefreshSprite();

        Messenger.Broadcast("SetCurrentRoom", f as GridObject);
        Messenger.Broadcast("SetCurrentFacade", f);
        Messenger.Broadcast("SetCurrentState", HotelState.BuildingFacades);
        UICamera.currentTouch.current = f.gameObject;
        UICamera.current.ProcessTouch(true, false);
        f.StartDrag();
        f.isNew = true;
        f.GetComponent<Renderer>().enabled = false;
        Messenger.Broadcast("HideFacadeHandles");
    }

    /// <summary>
    /// Loads the fusion template prefab, fills it from the template data named by rData and hands
    /// the current touch to it the same way InitRoom does.
    /// </summary>
    void SpawnTemplate()
    {
        FusionTemplateData data = DatabaseAsset<FusionTemplateData>.Get(rData.template);
        RoomTemplate template = Resources.Load<RoomTemplate>("FusionTemplate");
        RoomTemplate newTemplate = Instantiate<RoomTemplate>(template);
        newTemplate.name = "FusionTemplate";
        newTemplate.Set(data);
        UICamera.currentTouch.current = newTemplate.gameObject;
        UICamera.current.ProcessTouch(true, false);
        newTemplate.SendMessage("OnPress", true);
        Messenger.Broadcast("DraggedOutTemplate");
    }

    /// <summary>
    /// Select and Deselect only recolour the button: green when selected, light beige otherwise.
    /// </summary>
    public void Select()
    {
        button.defaultColor = ColourPalette.greenHeader;
        button.hover = ColourPalette.greenHeader;
        button.UpdateColor(true);
    }

    public void Deselect()
    {
        button.defaultColor = ColourPalette.lightBiege;
        button.hover = ColourPalette.lightBiege;
        button.UpdateColor(true);
    }
}
