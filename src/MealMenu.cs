/*
 * Runs the feeding menu for the current hotel room. It lists meals of the selected category tab,
 * sorted by rarity and stock, labels each with the happiness face the guest would show, and
 * handles dragging meals onto cook slots. Messenger events drive it: OnOpen takes the requested
 * category and rare-meal wish, Refresh rebuilds the grid, and a drop fills the first empty cook
 * slot or offers a refill. Happiness values come from eventData's Feed group in Awake and, when a
 * rare meal is wanted, from a rarity-specific group. Discovered guests are tracked in a bitmask
 * saved through Messenger.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class MealMenu : MonoBehaviour
{
    public const int REQUEST_LEVEL_START = 7;

    [System.Serializable]
    public class Tab
    {
        public string name;
        public UISprite icon;
        public UIToggle toggle;
        public UILabel quantityLabel;
        public MealCategoryData data;
    }

    public UISprite headerIcon;
    public UILabel headerLabel;
    public UILabel messageLabel;
    public UIGrid mealGrid;
    public UIScrollView scrollView;
    public DragDropMenuItem dragDropMeal;
    public UISprite tabIcon;

    public Tab[] tabs;
    /// <summary>
    /// Maps player level to the rarity rank a guest requests: (level - 7) / 4 + 2, capped at 4.
    /// Level 7 gives 2, level 11 gives 3, and level 15 and above give 4. Below 7, integer division
    /// truncates toward zero, so level 5 gives 2 and level 3 gives 1. Single throws unless exactly
    /// one rarity has that rank.
    /// </summary>
    public static RarityData RarityRequest
    {
        get
        {
            int currentLevel = Messenger.Request<int>("Get_Level");
            int rarityRank = (currentLevel - REQUEST_LEVEL_START) / 4;
            rarityRank += 2;
            rarityRank = Mathf.Min(rarityRank, 4);
            return DatabaseAsset<RarityData>.Where(r => r.rank == rarityRank).Single();
        }
    }

    public List<CookSlot> slots = new List<CookSlot>();
    public BuildableServiceRoom kitchen;

    bool cookMode;
    MealData mealToRefill;

    string tab = "breakfast";

    BestList<MealData> sortedList;

    private List<RealTimer> cookingTimers = new List<RealTimer>();

    /// <summary>
    /// Holds one bit per MonsterData index, marking guests whose meal was discovered. Refresh uses
    /// it to decide whether the favourite heart shows.
    /// </summary>
    BitmaskString discoveredMeals;
    int faveHappiness;
    int onCategoryHappiness;
    int offCategoryHappiness;
    float expectedHappiness;
    string requestedCategory;
    bool wantsRare;
    HotelRoom room;

    public HappinessEvent eventData;

    void Awake()
    {
        sortedList = new BestList<MealData>();

        cookMode = true;

        Messenger.AddListener("OpenFeed", OnOpen);
        Messenger.AddListener("ClosedFeed", OnClose);
        Messenger.AddListener<MealData>("DragMeal", OnStartDrag);
        Messenger.AddListener<CookSlot>("DragCookedMeal", OnCookedDrag);
        Messenger.AddListener<MealData>("DropMeal", OnDropMeal);
        Messenger.AddListener("DroppedMeal", Refresh);

        Messenger.AddListener("MealReleased", OnReleased);
        Messenger.AddListener<CookSlot>("MealCooked", OnMealCooked);

        Messenger.AddListener<MonsterData>("DiscoverMeal", DiscoverMeal);

        foreach (Tab t in tabs)
        {
            t.data = DatabaseAsset<MealCategoryData>.Get(t.name);
        }

        // Without a saved string, a new bitmask is sized to the number of MonsterData entries;
        // otherwise it is restored from the saved text.
        string savedMealString = Messenger.Request<string>("Get_DiscoveredMeal");
        if (string.IsNullOrEmpty(savedMealString))
        {
            discoveredMeals = new BitmaskString(DatabaseAsset<MonsterData>.Size);
        }
        else
        {
            discoveredMeals = new BitmaskString(savedMealString);
        }

        int level;
        // Reads the default happiness values. onCategoryHappiness can later be replaced in
        // Refresh.
        HappinessEvent.Group happinessGroup = eventData.GetGroup("Feed", out level);
        expectedHappiness = happinessGroup.expected;
        faveHappiness = happinessGroup.GetValue("Fave");
        onCategoryHappiness = happinessGroup.GetValue("SameCategory");
        offCategoryHappiness = happinessGroup.GetValue("OffCategory");
    }

    /// <summary>
    /// Each slot's Initialize receives the timer returned by the slot before it, starting from
    /// null. Timers of slots that are already cooking are tracked.
    /// </summary>
    void Start()
    {
        if (cookMode)
        {
            RealTimer timer = null;
            foreach (CookSlot slot in slots)
            {
                timer = slot.Initialize(timer);
                if (slot.TestState(CookState.COOKING))
                {
                    cookingTimers.Add(timer);
                }
            }
        }
    }

    /// <summary>
    /// Refresh runs only when the tab actually changes, but TabSelected is broadcast on every call.
    /// </summary>
    public void SetTab(GameObject _tab)
    {
        if (tab != _tab.name)
        {
            tab = _tab.name;
            Refresh();
        }
        Messenger.Broadcast<string>("TabSelected", tab);
    }

    /// <summary>
    /// Works the same as SetTab, but the tab key is the name of the icon's parent, and the icon is
    /// remembered in tabIcon.
    /// </summary>
    public void SelectTab(UISprite icon)
    {
        tabIcon = icon;
        string name = icon.transform.parent.name;

        if (tab != name)
        {
            tab = name;
            Refresh();
        }        
        Messenger.Broadcast<string>("TabSelected", tab);
    }

    /// <summary>
    /// When a meal finishes, the slot is registered if it is new. The first queued slot in list
    /// order starts cooking, and the finished slot's timer stops being tracked.
    /// </summary>
    void OnMealCooked(CookSlot slot)
    {
        if (!slots.Contains(slot))
        {
            slots.Add(slot);
        }

        if (cookMode)
        {
            foreach (CookSlot cook in slots)
            {
                if (cook.TestState(CookState.QUEUED))
                {
                    cook.StartCooking();
                    cookingTimers.Add(cook.realTimer);
                    break;
                }
            }

            cookingTimers.Remove(slot.realTimer);
        }
    }

    /// <summary>
    /// The menu opens on the tab of the guest's requested category, which Refresh compares against
    /// to choose happiness values.
    /// </summary>
    void OnOpen()
    {
        room = Messenger.Request<HotelRoom>("GetCurrentHotelRoom");
        Messenger.Broadcast<GameObject, Vector3>("ZoomInOnRoom", room.gameObject, new Vector3(1.3f,0f,0f));
        requestedCategory = Messenger.Request<string>("GetKitchenMenu");
        wantsRare = Messenger.Request<bool>("WantsRareMeal");
        tab = requestedCategory;
        gameObject.SetActive(true);
        Refresh();
    }

    void OnClose()
    {
        Messenger.Broadcast("ZoomOutFromRoom");
        Messenger.Broadcast("DeselectCurrentRoom");
    }

    void Refresh()
    {
        MealCategoryData categoryData = DatabaseAsset<MealCategoryData>.Get(tab);
        headerIcon.spriteName = string.Format("Icon_menus", tab);
        headerIcon.MakePixelPerfect();
        headerLabel.text = Utils.Localize(categoryData.title);

        // Each tab's badge shows the total quantity of meals in its category and is hidden at
        // zero. The current tab's toggle is switched on.
        foreach (Tab t in tabs){
            int count = DatabaseAsset<MealData>.Where(m => m.category == t.data.key).Sum(m => m.Quantity);            
            t.quantityLabel.text = count.ToString();
            t.quantityLabel.gameObject.SetActive(count > 0);
            if (t.data.key == tab)
            {
                t.toggle.Set(true);
            }
        }

        sortedList.Clear();

        var meals = DatabaseAsset<MealData>.Where(m => m.include && m.category == tab);

        List<MealData> outOfStockList = new List<MealData>();

        // Walks ranks 4 down to 1, adding each rank's in-stock meals at once, so higher ranks come
        // first. Within a rank the last OrderByDescending, by cost, decides the order; LINQ
        // sorting is stable, so equal costs keep the higher-quantity-first order. Out-of-stock
        // meals are gathered for later.
        for (int i=4; i>=1; i--)
        {
            List<MealData> rarityList = meals.Where(m => DatabaseAsset<RarityData>.Get(m.rarity).rank == i &&  m.quantity != 0).OrderByDescending(m => m.Quantity).OrderByDescending(m => m.cost).ToList();
            foreach (MealData meal in rarityList)
            {
                sortedList.Add(meal);
            }
            outOfStockList.AddRange(meals.Where(m => DatabaseAsset<RarityData>.Get(m.rarity).rank == i &&  m.quantity == 0));
        }

        // Reversing places out-of-stock meals after all stocked ones, lowest rank first.
        outOfStockList.Reverse();
        foreach (MealData meal in outOfStockList)
        {
            sortedList.Add(meal);
        }

        bool sameCategory = tab == requestedCategory;

        string fav = null;
        bool discoveredFave = false;

        HotelRoom currentRoom = Messenger.Request<HotelRoom>("GetCurrentHotelRoom");
        Messenger.Broadcast<GridObject>("SetCurrentRoom", currentRoom);
        // Only non-custom guests have a VIP favourite, and the heart face needs that guest to be
        // discovered.
        if (currentRoom.Occupant.data.custom == false)
        {
            fav = DatabaseAsset<VipData>.Get(currentRoom.Occupant.data.vipKey).faveMeal;
            if (IsMealDiscovered(currentRoom.Occupant.data))
            {
                discoveredFave = true;
            }
        }

        int rarityHappiness = 0;
        float expected = expectedHappiness;
        int requestedRarity = 0;
        // A rare request switches to the Feed{key} group of the requested rarity, using its
        // expected value, its SameCategory value and the rarity event value. The SameCategory
        // value replaces the field for later refreshes.
        if (wantsRare)
        {
            var rDb = RarityRequest;
            int level;
            HappinessEvent.Group group = eventData.GetGroup(string.Format("Feed{0}", rDb.key), out level );
            expected = group.expected;
            onCategoryHappiness = group.GetValue("SameCategory");
            requestedRarity = rDb.rank;
            rarityHappiness = group.GetEvent(rDb.key).value;
        }

        Utils.PopulateGrid(sortedList, mealGrid,
            delegate (MealData meal, Transform t)
            {
                MealItem mealItem = t.GetComponent<MealItem>();
                int happiness = 0;

                // A different category gives offCategoryHappiness. The requested category gives
                // rarityHappiness when a rare meal is wanted and the meal's rank is at least the
                // requested rank, else onCategoryHappiness. For example, with requested rank 3,
                // rank 4 and 3 meals get the rarity value and rank 2 meals get the on-category
                // value.
                if (sameCategory)
                {
                    if (wantsRare && DatabaseAsset<RarityData>.Get(meal.rarity).rank >= requestedRarity)
                    {
                        happiness = rarityHappiness;
                    }
                    else
                    {
                        happiness = onCategoryHappiness;
                    }
                }
                else
                {
                    happiness = offCategoryHappiness;
                }

                // The face depends on happiness divided by expected, so a value equal to expected
                // gives a ratio of 1.
                string face = HappinessTracker.GetFace(happiness / expected);
 
                if (discoveredFave && meal.key == fav)
                {
                    face = "heart_full";
                }

                mealItem.Initialize(meal, kitchen.Level, happiness, face);

                // While a critic is in progress and the occupant's key is ella, the critic's
                // requested meal is flagged and moved to the top of the grid.
                if(HotelCritic.InProgress && room.Occupant != null && room.Occupant.data.key == "ella")
                {
                    mealItem.criticIcon.SetActive(meal == Messenger.Request<MealData>("GetCriticRequestedMeal"));
                    if(mealItem.criticIcon.activeSelf)
                    {
                        mealItem.transform.SetAsFirstSibling();
                    }
                }
                else
                {
                    mealItem.criticIcon.SetActive(false);
                }
            }
        );

        // Runs after the items are set and possibly reordered, so the grid and scroll position
        // match the new order.
        scrollView.enabled = true;
        scrollView.ResetPosition();
        mealGrid.Reposition();

    }

    /// <summary>
    /// Sets the dragged sprite and index, freezes scrolling for the drag, and previews the meal on
    /// the first empty slot only.
    /// </summary>
    void OnStartDrag(MealData meal)
    {
        dragDropMeal.SetSprite(meal.icon);
        dragDropMeal.DbIndex = meal.index;
        dragDropMeal.gameObject.SetActive(true);
        scrollView.enabled = false;

        foreach (CookSlot c in slots)
        {
            if (c.TestState(CookState.EMPTY))
            {
                c.ShowPreview(meal.icon);
                break;
            }
        }
    }

    void OnReleased()
    {
        scrollView.enabled = true;
    }

    void OnCookedDrag(CookSlot slot)
    {
        dragDropMeal.gameObject.SetActive(true);
    }

    /// <summary>
    /// Scans slots in order and uses only the first empty one; busy is true if a slot before it is
    /// cooking. An out-of-stock meal opens a refill confirmation instead of dropping. With no empty
    /// slot, Error is broadcast.
    /// </summary>
    void OnDropMeal(MealData meal)
    {
        bool busy = false;
        scrollView.enabled = true;
        foreach (CookSlot c in slots)
        {
            if (c.TestState(CookState.COOKING))
            {
                busy = true;
            }

            if (c.TestState(CookState.EMPTY))
            {
                if (meal.Quantity < 1)
                {
                    mealToRefill = meal;
                    //ask to refill
                    Messenger.Broadcast("ConfirmPopup", new ConfirmInfo
                    {
                        soft = meal.refillCost,
                        title = Utils.Localize("ConfirmRefillMeal"),
                        desc = Utils.Localize("ConfirmRefillMeal"),
                        icon = "Icon_kitchen",
                        callback = RefillMeal
                    });
                }
                else
                {
                    c.Drop(meal, busy);
                    cookingTimers.Add(c.realTimer);
                }
                return;
            }
        }
        Messenger.Broadcast("Error");
    }

    /// <summary>
    /// Confirmation callback that adds the refill quantity to the stored meal, saves, rebuilds the
    /// list and closes the popup layer.
    /// </summary>
    void RefillMeal()
    {
        mealToRefill.ModifyQuantity(mealToRefill.refillQuantity);
        Messenger.Broadcast("SaveData");
        mealToRefill = null;
        Refresh();
        Messenger.Broadcast("PopUILayer");
    }

    /// <summary>
    /// Sets the monster's bit and stores the bitmask text so the discovery persists.
    /// </summary>
    void DiscoverMeal(MonsterData monster)
    {
        discoveredMeals.Set(monster.index, true);
        Messenger.Broadcast<string>("Set_DiscoveredMeal", discoveredMeals.Text);
    }

    bool IsMealDiscovered(MonsterData monster)
    {
        return discoveredMeals.IsSet(monster.index);
    }

   
}
