/*
 * Drives the kitchen window. It shows meal categories with their stock, lets the player pick a
 * category and then one of the MakeCost tiers to cook, and feeds upgrade figures from the
 * "ingredients" resource data to the UpgradableRoomWindow base. Tier numbers start as serialized
 * values, and Start overwrites them from the CSV asset, matched by rarity. Opening the window
 * resets it to the category view through Back, starts the kitchen character's dialogue callout and
 * marks critic-requested categories. Several methods are hooked to Messenger events, and through
 * them the clock and meal-time strings are passed back to the dialogue system.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class KitchenWindow : UpgradableRoomWindow
{
    public TextAsset csv;
    /// <summary>
    /// Holds one entry per rarity tier. Its length also sets the maximum kitchen level. ParseServer
    /// fills every numeric field of each entry whose rarity appears in the CSV.
    /// </summary>
    public MakeCost[] makeCosts;
    public KitchenRoom kitchen;
    public GameObject categories;
    public GameObject backbutton;
    public UILabel categoryTitle;
    public UISprite categoryIcon;
    public UIGrid itemGrid;
    public GameObject[] criticIcons;

    MealCategoryData category;
    public MealCategoryData Category
    {
        get
        {
            return category;
        }
        set
        {
            category = value;
        }
    }

    /// <summary>
    /// Loaded in Start, so the upgrade properties below read a null field if they are used before
    /// Start has run.
    /// </summary>
    AmenityResourceData resourceData;
    MakeCost currentMake;
    string timeOfDay;
    string categoryTime;
    bool isOpen;

    /// <summary>
    /// Indexes upgradeInfo by Level - 1, so at level 1 it reads entry 0, the step to level 2. The
    /// seconds and player-level-requirement properties use the same indexing.
    /// </summary>
    protected override int UpgradeCost
    {
        get
        {
            return resourceData.upgradeInfo[kitchen.Level - 1].cost;
        }
    }

    protected override int UpgradeSec
    {
        get
        {
            return resourceData.upgradeInfo[kitchen.Level - 1].seconds;
        }
    }

    /// <summary>
    /// Looks up the text for the next level. For example, at level 2 the key is
    /// KitchenUpgradeDesc3.
    /// </summary>
    protected override string UpgradeDesc
    {
        get
        {
            return Utils.Localize(string.Format("KitchenUpgradeDesc{0}", kitchen.Level + 1));
        }
    }

    protected override int BuildingLevel
    {
        get
        {
            return kitchen.Level;
        }
    }

    protected override int MaxBuildingLevel
    {
        get
        {
            return makeCosts.Length;
        }
    }

    protected override int UpgradePlayerLvReq
    {
        get
        {
            return resourceData.upgradeInfo[kitchen.Level - 1].playerLvReq;
        }
    }

    [System.Serializable]
    public class MakeCost
    {
        public int amount;
        public int cost;
        public int time;
        public int unlockLevel;
        public string rarity;
    }

    /// <summary>
    /// Registers the clock, meal-time and close handlers in Awake, which Unity runs before any
    /// Start.
    /// </summary>
    void Awake()
    {
        base.Awake();
        Messenger.AddListener<string>("GetKitchenTime", GetTime);
        Messenger.AddListener<string>("GetKitchenCategory", GetCategory);
        Messenger.AddListener("ClosedKitchen", OnKitchenClosed);
    }

    /// <summary>
    /// Fetches the ingredients resource data and points the base class's room and serviceRoom at
    /// the kitchen. It then applies the CSV to makeCosts, so tier values are final only after
    /// Start.
    /// </summary>
    void Start()
    {
        Messenger.AddListener("JimmyKitchenDialogue", JimmyTalk);
        Messenger.AddListener<string>("GetJimmyKitchenDialogue", KitchenTime);
        Messenger.AddListener<string>("BuildingResourceCompleted", ResourceCompleted);
        resourceData = DatabaseAsset<AmenityResourceData>.Get("ingredients");
        room = kitchen;
        serviceRoom = kitchen;
        ParseServer(csv.text);
    }

    /// <summary>
    /// Reads each CSV row as rarity key, unlock level, amount, cost and time in columns 0 to 4. A
    /// row whose key matches no MakeCost rarity is skipped, and only the first matching entry is
    /// updated. A non-numeric value in a matched row makes int.Parse throw.
    /// </summary>
    void ParseServer(string serverData)
    {
        List<List<string>> parsed = CSVParser.Parse(serverData);
        for (int i = 0; i < parsed.Count; ++i)
        {
            List<string> line = parsed[i];
            string key = line[0];

            for (int j = 0; j < makeCosts.Length; ++j)
            {
                if (makeCosts[j].rarity == key)
                {
                    makeCosts[j].unlockLevel = int.Parse(line[1]);
                    makeCosts[j].amount = int.Parse(line[2]);
                    makeCosts[j].cost = int.Parse(line[3]);
                    makeCosts[j].time = int.Parse(line[4]);
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Back runs first, so the window always reopens on the category list with fresh stock counts.
    /// Back is also what calls base.OnOpen.
    /// </summary>
    protected override void OnOpen()
    {
        Back();
        string mealTime = DayCycle.MealTime;
        Messenger.Broadcast<string, string>("DialogueCallout", "JimmyKitchenDialogue", string.Format("Icon_{0}",mealTime));
        Messenger.Broadcast<string>("ShowDialogue", "jimmy");
        isOpen = true;
        // The metJimmy flag is saved only the first time it changes.
        if (kitchen.metJimmy == false)
        {
            kitchen.metJimmy = true;           
            kitchen.Save();
        }

        string criticMeal = string.Empty;

        // While a critic is in progress, the category of the critic's requested meal decides which
        // critic icon shows. Each icon is matched by its GameObject name.
        if(HotelCritic.InProgress)
        {
            MealData data = Messenger.Request<MealData>("GetCriticRequestedMeal");
            if(data != null)
            {
                criticMeal = data.category;
            }
        }

        foreach(GameObject icon in criticIcons)
        {
            icon.SetActive(icon.name == criticMeal);
        }
        SetFooter();
    }

    /// <summary>
    /// While the kitchen is building and has a current make, the footer label shows the kitchen's
    /// category title, coloured by that make's rarity.
    /// </summary>
    protected override void SetFooter()
    {
        base.SetFooter();
        if (serviceRoom.IsBuildingResource() && kitchen.currentMake != null)
        {
            RarityData data = DatabaseAsset<RarityData>.Get(kitchen.currentMake.rarity);
            resLabel.color = data.Colour;
            resLabel.text = Utils.Localize(kitchen.category.title);
        }
    }

    /// <summary>
    /// Ends the dialogue, unlocks dragging for this window and clears isOpen.
    /// </summary>
    void OnKitchenClosed()
    {
        Messenger.Broadcast("LeaveDialogue");
        Messenger.Broadcast<MonoBehaviour>("UnlockDrag", this);
        isOpen = false;
    }

    void ResourceCompleted(string key)
    {
        if (isOpen && key == "kitchen")
        {
        }
    }

    public override void Close()
    {
        Messenger.Broadcast("DeselectCurrentRoom");
        UIElement.PopToBase();
    }

    private void PopupClose()
    {
        Messenger.Broadcast("DeselectCurrentRoom");
        UIElement.PopToBase();
    }

    /// <summary>
    /// The clicked GameObject's name is the MealCategoryData key. The window swaps from the
    /// category list to the item grid and hides the header and footer. The chosen category stays in
    /// the field for SelectMake.
    /// </summary>
    public void SelectCategory(GameObject cat)
    {
        Messenger.Broadcast("KitchenCategorySelected");
        category = DatabaseAsset<MealCategoryData>.Get(cat.name);
        categoryTitle.text = Utils.Localize(category.title);
        categoryTitle.gameObject.SetActive(true);
        categoryIcon.spriteName = category.icon;
        headerLabel.gameObject.SetActive(false);
        backbutton.SetActive(true);
        categories.SetActive(false);
        itemGrid.gameObject.SetActive(true);
        footer.SetActive(false);
        categoryIcon.MakePixelPerfect();

        // Each grid item gets its MakeCost, the kitchen level, the category key and the player's
        // soft currency, which is requested again for every item.
        Utils.PopulateGrid(makeCosts, itemGrid, delegate(MakeCost m, Transform t)
        {
            t.GetComponent<KitchenMenuItem>().Set(m, kitchen.Level, category.key, Messenger.Request<int>("Get_SoftCurrency"));
        });
    }

    /// <summary>
    /// Both branches close the popup first. If the kitchen is already building, the chosen tier
    /// goes to AccelerateNewOrder; otherwise DoMake starts it with the selected category.
    /// currentMake keeps the choice for BuildResource.
    /// </summary>
    public void SelectMake(MakeCost mc)
    {
        currentMake = mc;
        bool isBuilding = kitchen.IsBuildingResource();
        if (isBuilding)
        {
            PopupClose();
            int sc = Messenger.Request<int>("Get_SoftCurrency");
            int cost = mc.cost;
            kitchen.AccelerateNewOrder(mc);
        }
        else
        {
            PopupClose();
            kitchen.DoMake(mc, category);
        }
    }
    void BuildResource()
    {
        kitchen.BuildResource(currentMake, kitchen.category);
        Messenger.Broadcast("PopUI");
        Messenger.Broadcast("BuildingResource");
    }

    /// <summary>
    /// Restores the category view, undoing what SelectCategory changed, and recounts stock for
    /// every child of categories.
    /// </summary>
    public void Back()
    {
        base.OnOpen();
        headerLabel.gameObject.SetActive(true);
        categories.SetActive(true);
        itemGrid.gameObject.SetActive(false);
        backbutton.SetActive(false);
        categoryTitle.gameObject.SetActive(false);
        footer.SetActive(true);

        foreach (Transform item in categories.transform)
        {
            var catTransform = item;
            var stockLabel = catTransform.FindChild("Center/Stock").GetComponent<UILabel>();
            var stockBg = catTransform.FindChild("Center/Stock/bg").GetComponent<UISprite>();
            int count = 0;
            // Stock is the sum of Quantity over all meals whose category equals the child's name.
            // For example, meals with 2 and 3 give 5 and a pink background, while a total of 0
            // gives red.
            foreach(MealData meal in DatabaseAsset<MealData>.Where(m => m.category == catTransform.name))
            {
                count += meal.Quantity;
            }
            stockLabel.text = count.ToString();
            stockBg.color = (count > 0 ? ColourPalette.stockPink : ColourPalette.invalidRed);

        }
    }

    /// <summary>
    /// Fills the localized KitchenTime template with the clock text as {0} and the current meal
    /// time as {1}.
    /// </summary>
    string KitchenTime()
    {
        string time = GetTime();
        string category = GetCategory();
        string dialogue = string.Format(Utils.Localize("KitchenTime"), time, category);
        return dialogue;
    }

    /// <summary>
    /// Converts the local hour to 12-hour form: 0 becomes 12am, 12 stays 12pm, 13 becomes 1pm and 9
    /// stays 9am. Minutes are padded to two digits, so 13:05 gives 1:05pm. The result is also kept
    /// in timeOfDay.
    /// </summary>
    string GetTime()
    {
        TimeSpan nsec = DateTimeOffset.Now.TimeOfDay;
        string amOrPm = "am";
        int hours = nsec.Hours;
        if (hours > 12)
        {
            hours -= 12;
            amOrPm = "pm";
        }
        else if (hours == 12)
        {
            amOrPm = "pm";
        }
        else if (hours == 0)
        {
            hours = 12;
        }
        timeOfDay = string.Format("{0}:{1}{2}", hours, nsec.Minutes.ToString("D2"), amOrPm);
        return timeOfDay;
    }

    string GetCategory()
    {
        string mealTime = DayCycle.MealTime;
        categoryTime = mealTime;
        return categoryTime;
    }

    /// <summary>
    /// Sends one dialogue line built from KitchenTime to the jimmy character, allowed to appear
    /// over the UI, with resetOnExit set to false.
    /// </summary>
    void JimmyTalk()
    {
        DialogueCharacter.Options options = new DialogueCharacter.Options()
        {
            character = "jimmy",
            allowOverUI = true,
            messages = new string[] { KitchenTime() }
        };
        options.resetOnExit = false;
        Messenger.Broadcast<DialogueCharacter.Options>("Dialogue+", options);
    }
}
