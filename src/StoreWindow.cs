/*
 * Drives a store panel that lists furniture to buy or sell, paint colours and real-money currency
 * packs in one scrolling grid. Other systems open it through messenger events. OpenHome then waits
 * a short delay, or until the object is enabled, before OpenTab picks a branch by tab name, fills
 * the items list from the databases and has Populate build the rows. Locked paint and sell tabs
 * fall back to the home view with a character dialogue. Shared state such as currentTab,
 * lastFurnitureTab, selling and currentLevel carries between these calls, and Update shows only
 * the rows near the scroll position.
 */
using UnityEngine;
using NORBERIO;
using DG.Tweening;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Linq;

public class StoreWindow : CardBuyingWindow
{
	private const string DEFAULT_TAB = "bed";

	/// <summary>
	/// Tints passed to SetColour, which applies them to every sprite in coloured; each tab branch
	/// picks one.
	/// </summary>
	private Color32 furnitureColour = new Color32(128, 189, 1, 255);
	private Color32 sellColour = new Color32(123, 188, 193, 255);
	private Color32 paintColour = new Color32(247, 156, 50, 255);
	private Color32 currencyColour = new Color32(155, 124, 175, 255);

	/// <summary>
	/// Cache for MoneyDb: the getter loads the "Products" resource only while this is null, and
	/// Awake overwrites it with the inspector-assigned moneyAsset.
	/// </summary>
	private static ProductAsset sMoneyAsset;
	public static ProductAsset MoneyDb
	{
		get
		{
			if(sMoneyAsset == null)
			{
				sMoneyAsset = Resources.Load<ProductAsset>("Products");
			}

			return sMoneyAsset;
		}
	}

	public GameObject categories;
	public GameObject backButton;
	public GameObject footer;
	public GameObject themes;
	public UILabel header;
	public UIGrid themeGrid;
	public ProductAsset moneyAsset;
	public Transform storeItemPrefab;
	public RadioButton themeButton;
	public GameObject sellIcon;
	public UISprite sellLock;
	public UILabel sellLockedLabel;
	public GameObject paintIcon;
	public UISprite paintLock;
	public UILabel paintLockLabel;
	public LockedToolTip toolTip;
	public GameObject filters;
	public GameObject tabs;
	public UISprite[] coloured;

	/// <summary>
	/// Player levels below these keep the lock sprite shown, and OpenTab refuses the tab.
	/// </summary>
	private int SELL_UNLOCK_LEVEL = 10;
	private int PAINT_UNLOCK_LEVEL = 3;

	private List <string> tagFilters;
	private int currentLevel;
	private string lastFurnitureTab;
	/// <summary>
	/// Tab that the next OpenHome opens. OpenStoreToTab sets it, and OpenTab resets it to
	/// DEFAULT_TAB, so a later plain "OpenStore" opens the bed tab.
	/// </summary>
	private string currentTab;
	private List<ConsumableData> items;
	private string currentType;
	/// <summary>
	/// Set when OpenHome runs while the object is inactive, because a coroutine cannot start then;
	/// OnEnable consumes it.
	/// </summary>
	private bool startOnEnable;
	/// <summary>
	/// True only after the sell tab is chosen. It keeps only items with Quantity above zero and
	/// switches the header and tint.
	/// </summary>
	private bool selling;

	/// <summary>
	/// Snapshot taken in OpenHome of the furniture placed in the scene; Populate counts matches per
	/// key, so OpenHome must run before Populate.
	/// </summary>
	public static HotelFurniture[] inRoomFurniture;

	void Awake()
	{
		items = new List<ConsumableData>();

		Messenger.AddListener<StoreItem>(selectMessage, SetCurrentItem);
		Messenger.AddListener(deselectMessage, DeselectCurrentItem);
		Messenger.AddListener("OpenStore", OpenHome);
		Messenger.AddListener("ClosedStore", OnClose);
		Messenger.AddListener<string>("OpenStoreTab", OpenStoreToTab);
		Messenger.AddListener<int>("LevelUp", OnLevelUp);
		Messenger.AddListener("ToggleFurnitureThemes", ToggleThemes);
		Messenger.AddListener("RepositionStoreGrid", RepositionGrid);
		Messenger.AddListener<string>("GetFurnitureTab", GetCurrentFurnitureTab);
		Messenger.AddListener<string>("OpenStoreToTab", OpenStoreToTab);

		// The level is fetched before OnLevelUp so the lock and icon states are correct from the
		// start.
		currentLevel = Messenger.Request<int>("Get_Level");

		lastFurnitureTab = DEFAULT_TAB;
		currentTab = lastFurnitureTab;

		OnLevelUp(currentLevel);

		sMoneyAsset = moneyAsset;
		// The lock labels show the unlock level through the localized format strings.
		sellLockedLabel.text = string.Format(Utils.Localize("UnlocksAtText"), SELL_UNLOCK_LEVEL);
		paintLockLabel.text = string.Format(Utils.Localize("UnlocksAtLobbyText"), PAINT_UNLOCK_LEVEL);
	}

	/// <summary>
	/// Finishes an open deferred by OpenHome while the panel was inactive, and clears the flag so
	/// it runs once.
	/// </summary>
	void OnEnable()
	{
		if(startOnEnable)
		{
			StartCoroutine(DelayOpen(currentTab, 0.25f));
			startOnEnable = false;
		}
	}

	string GetCurrentFurnitureTab()
	{
		return lastFurnitureTab;
	}

	/// <summary>
	/// Shows the home header and hides the grid until the delayed OpenTab fills it. It refreshes
	/// the level so the paint lock matches the current player level.
	/// </summary>
	public void OpenHome()
	{
		header.text = Utils.Localize("StoreName");
		scrollView.gameObject.SetActive(false);
		currentLevel = Messenger.Request<int>("Get_Level");
		paintLock.gameObject.SetActive(currentLevel < PAINT_UNLOCK_LEVEL);
		paintIcon.gameObject.SetActive(currentLevel >= PAINT_UNLOCK_LEVEL);
		SetColour(furnitureColour);

		if(gameObject.activeInHierarchy)
		{
			StartCoroutine(DelayOpen(currentTab, 0.25f));
		}
		else
		{
			startOnEnable = true;
		}

		inRoomFurniture = FindObjectsOfType<HotelFurniture>();
	}

	/// <summary>
	/// Stores the requested tab and then broadcasts "OpenStore", which reaches OpenHome through the
	/// Awake listener; OpenHome opens that tab after the delay.
	/// </summary>
	void OpenStoreToTab(string tab)
	{
		currentTab = tab;
		Messenger.Broadcast("OpenStore");
	}

	IEnumerator DelayOpen(string str, float delay)
	{
		yield return new WaitForSeconds(delay);
		OpenTab(str);
	}

	/// <summary>
	/// Builds the list for one tab and then calls Populate, except for the currency branch, which
	/// fills the grid itself, and for locked or early-exit cases.
	/// </summary>
	void OpenTab(string tab)
	{
		scrollView.gameObject.SetActive(true);
		scrollView.ResetPosition();

		// "furniture" is an alias for the last furniture tab viewed, and it leaves sell mode.
		if(tab == "furniture")
		{
			tab = lastFurnitureTab;
			selling = false;
		}

		// Clicks the tab button whose child name matches in lower case, so a child named "Bed"
		// matches "bed"; "all" has no button.
		if(tab != "all")
		{
			foreach(Transform t in tabs.transform)
			{
				if(t.name.ToLower() == tab)
				{
					t.GetComponent<RadioButton>().OnClick();
					break;
				}
			}
		}

		// Textures of the current rows are unloaded before the list is cleared and rebuilt below.
		currentTab = DEFAULT_TAB;
		Prepopulate();
		items.Clear();

		if(tab == "paint")
		{
			currentLevel = Messenger.Request<int>("Get_Level");
			if(currentLevel < PAINT_UNLOCK_LEVEL)
			{
				OpenHome();
				DialogueCharacter.Options opts = new DialogueCharacter.Options
				{
					character = 	"donny",
					skin = 			"donny_happy",
					allowOverUI = 	true,
					messages = 		new string[] { Utils.Localize("PaintLocked")},
					resetOnExit = 	false
				};
				Messenger.Broadcast("DialogueLeft+", opts);
				return;
			}
			selling = false;
			currentType = "paint";

			foreach(PaintColourData colour in DatabaseAsset<PaintColourData>.All)
			{
				items.Add(colour);
			}

			header.text = Utils.Localize(tab);

			SetColour(paintColour);
		}
		else if(tab == "sell")
		{
			// Uses the cached currentLevel rather than a fresh request. When unlocked, it sets
			// selling and re-enters through "all"; that path never clears selling, so the
			// furniture branch builds the sell list.
			if(currentLevel < SELL_UNLOCK_LEVEL)
			{
				OpenHome();
				DialogueCharacter.Options opts = new DialogueCharacter.Options
				{
					character = 	"donny",
					skin = 			"donny_happy",
					allowOverUI = 	true,
					messages = 		new string[] { Utils.Localize("SellLocked")},
					resetOnExit = 	false
				};
				Messenger.Broadcast("DialogueLeft+", opts);
				return;
			}
			currentType = "furniture";
			selling = true;
			OpenTab("all");
			return;
		}
		else if(tab == "currency")
		{
			// While purchasing is unsupported or not yet initialized, the store layer is popped
			// and an alert is shown instead of the packs.
			if(LGSingleton<PurchaseManager>.Instance.CurrentState == PurchaseManager.State.Unsupported ||
			   LGSingleton<PurchaseManager>.Instance.CurrentState == PurchaseManager.State.Uninitialized ||
			   LGSingleton<PurchaseManager>.Instance.CurrentState == PurchaseManager.State.Initializing)
			{
				Messenger.Broadcast("PopUILayer");
				Messenger.Broadcast<string, string, string>("AlertPopup", Utils.Localize("PurchasesUnsupported"), Utils.Localize("PurchasesUnsupportedDesc"), "Icon_dollar");
				return;
			}
			// Money packs come straight from the available entries of moneyAsset, bypassing items
			// and Populate, with each row's collider enabled and the row named by its title.
			currentType = "money";
			if(populating != null) StopCoroutine(populating);
			scrollView.ResetPosition();
			Utils.PopulateGrid<ProductAsset.Data>(moneyAsset.items.Where(i => i.available), itemGrid, (d , t) =>{
				StoreItem i = t.GetComponent<StoreItem>();
				i.Set(d);
				t.gameObject.GetComponent<BoxCollider>().enabled = true;
				t.name = d.title;
			}, storeItemPrefab);
			itemGrid.Reposition();
			scrollView.ResetPosition();

			header.text = Utils.Localize(tab);

			SetColour(currencyColour);
			return;
		}
		else
		{
			currentType = "furniture";

			// Any other tab, including "all", becomes the remembered furniture tab and announces
			// itself, for example "bedsOpened".
			lastFurnitureTab = tab;
			Messenger.Broadcast(string.Format("{0}sOpened", lastFurnitureTab));

			List<FurnitureData> furn = new List<FurnitureData>();

			// Order for "all": unlocked soft-currency items by cost descending, then unlocked
			// hard-currency items by cost descending, then locked items by unlock level ascending.
			// Legendary items are left out.
			if(tab == "all")
			{
				furn.AddRange(DatabaseAsset<FurnitureData>.Where(f => f.LevelUnlocked <= currentLevel && f.currencyType == "soft" && f.rarity != "legendary").OrderByDescending(f => f.Cost).ToList());
				furn.AddRange(DatabaseAsset<FurnitureData>.Where(f => f.LevelUnlocked <= currentLevel && f.currencyType == "hard" && f.rarity != "legendary").OrderByDescending(f => f.Cost).ToList());
				furn.AddRange(DatabaseAsset<FurnitureData>.Where(f => f.LevelUnlocked > currentLevel && f.rarity != "legendary").OrderBy(f => f.LevelUnlocked).ToList());
			}
			else
			{
				// The tab may be a tag or a theme key. Order: mythical items of set cases with the
				// highest unlock level first, then tag matches in the three groups used for "all",
				// then unlocked and then locked theme matches. Legendary matches not already
				// listed come last.
				selling = false;
				List<FurnitureData> mythical = new List<FurnitureData>();
				foreach(CaseData c in DatabaseAsset<CaseData>.Where(c => c.IsSet))
				{
					mythical.AddRange(DatabaseAsset<FurnitureData>.Where(f => f.tag == tab && f.theme == c.mythicalTheme).ToList());
					mythical.AddRange(DatabaseAsset<FurnitureData>.Where(f => f.theme == tab && f.theme == c.mythicalTheme).ToList());
				}
				furn.AddRange(mythical.OrderByDescending(f => f.LevelUnlocked).ToList());

				furn.AddRange(DatabaseAsset<FurnitureData>.Where(f => f.tag == tab && f.LevelUnlocked <= currentLevel && f.currencyType == "soft" && f.rarity != "legendary").OrderByDescending(f => f.Cost).ToList());
				furn.AddRange(DatabaseAsset<FurnitureData>.Where(f => f.tag == tab && f.LevelUnlocked <= currentLevel && f.currencyType == "hard" && f.rarity != "legendary").OrderByDescending(f => f.Cost).ToList());
				furn.AddRange(DatabaseAsset<FurnitureData>.Where(f => f.tag == tab && f.LevelUnlocked > currentLevel && f.rarity != "legendary").OrderBy(f => f.LevelUnlocked).ToList());

				furn.AddRange(DatabaseAsset<FurnitureData>.Where(f => f.theme == tab && f.LevelUnlocked <= currentLevel && f.rarity != "legendary").OrderBy(f => f.LevelUnlocked).ToList());
				furn.AddRange(DatabaseAsset<FurnitureData>.Where(f => f.theme == tab && f.LevelUnlocked > currentLevel && f.rarity != "legendary").OrderBy(f => f.LevelUnlocked).ToList());

				furn.AddRange(DatabaseAsset<FurnitureData>.Where(f => f.tag == tab && f.rarity == "legendary" && !furn.Contains(f)).OrderBy(f => f.LevelUnlocked).ToList());
				furn.AddRange(DatabaseAsset<FurnitureData>.Where(f => f.theme == tab && f.rarity == "legendary" && !furn.Contains(f)).OrderBy(f => f.LevelUnlocked).ToList());
			}

			// The unlocked list is a comma-separated string of indexes. Each index of furniture
			// reached in this loop is removed, even when that item is filtered out of the list,
			// and the rest is saved back. For example, "4,7,9" with index 7 shown saves "4,9".
			string unlocked = Messenger.Request<string>("Get_UnlockedFurniture");
			List<string> keys = unlocked.Split(',').ToList();
			foreach(FurnitureData f in furn)
			{
				if(!DatabaseAsset<ThemeData>.Get(f.theme).temp)
				{
					if(!selling || f.Quantity > 0)
					{
						items.Add(f);
					}
				}
				string key = f.index.ToString();
				if(keys.Contains(key))
				{
					keys.Remove(key);
				}
			}

			StringBuilder sb = new StringBuilder();
			// Joins the remaining keys with commas; no keys gives an empty string.
			if(keys.Any())
			{
				sb.Append(keys.FirstOrDefault());
				for(int i = 1; i < keys.Count; i++)
				{
					sb.AppendFormat(",{0}", keys[i]);
				}
			}
			Messenger.Broadcast("Set_UnlockedFurniture", sb.ToString());
			Messenger.Broadcast("SaveData");

			if(selling)
			{
				header.text = string.Format("Sell {0}", Utils.Localize("FilterFurniture"));
			}
			else
			{
				header.text = Utils.Localize(tab);
			}

			SetColour(selling ? sellColour : furnitureColour);

			// When the tab names a theme, its title replaces whichever header was set above.
			ThemeData theme = DatabaseAsset<ThemeData>.Get(tab);
			if(theme != null)
			{
				header.text = Utils.Localize(theme.title);
			}
		}

		Populate();
	}

	void RepositionGrid()
	{
		itemGrid.Reposition();
	}

	void AllFurniture()
	{
	}

	/// <summary>
	/// Fills the theme grid only when opening it, with non-temporary themes sorted by unlock level
	/// and each button given the current level.
	/// </summary>
	void ToggleThemes()
	{
		bool open = themes.activeSelf;
		themes.SetActive(!open);
		if(!open)
		{
			Utils.PopulateGrid<ThemeData>(DatabaseAsset<ThemeData>.Where(t => !t.temp).OrderBy(t => t.UnlockLevel), themeGrid, (t, g) =>
			{
				g.GetComponent<StoreThemeButton>().Init(t, currentLevel);
			}, null);
			themeGrid.Reposition();
		}
	}

	/// <summary>
	/// The sell lock follows the passed level. The paint lock follows a freshly requested level.
	/// sellLock is null-checked, but sellIcon is not.
	/// </summary>
	void OnLevelUp(int level)
	{
		currentLevel = level;
		if(sellLock != null)
		{
			sellLock.gameObject.SetActive(level < SELL_UNLOCK_LEVEL);
		}
		sellIcon.gameObject.SetActive(level >= SELL_UNLOCK_LEVEL);

		currentLevel = Messenger.Request<int>("Get_Level");
		paintLock.gameObject.SetActive(currentLevel < PAINT_UNLOCK_LEVEL);
		paintIcon.gameObject.SetActive(currentLevel >= PAINT_UNLOCK_LEVEL);
	}

	/// <summary>
	/// For each store filter, this finds the lowest-unlock furniture with that tag. If that level
	/// is above the given level, the tab's collider is disabled and its icon dimmed to 20% alpha;
	/// otherwise the tab is enabled and white. Each filter key needs at least one tagged item and a
	/// tab child named with the first letter capitalised, for example "bed" to "Bed".
	/// </summary>
	void SetFootTabIcons (int level)
	{
		IEnumerable<StoreFilterData> activeFilters = DatabaseAsset<StoreFilterData>.All;
		UISprite icon = null;
		Transform tab = null;
		foreach (StoreFilterData sf in activeFilters)
		{
			//get the lowest available unlock level from this filter tag
			List<FurnitureData> filtered = new List<FurnitureData> ();
			filtered.AddRange (DatabaseAsset<FurnitureData>.Where (f => f.tag == sf.key).OrderBy (f => f.levelUnlocked).ToList ());
			if (filtered.FirstOrDefault ().levelUnlocked > level)
			{
				string tabname = char.ToUpper (sf.key [0]) + sf.key.Substring (1);

				tab = tabs.transform.FindChild (tabname);
				tab.GetComponent<BoxCollider> ().enabled = false;
				icon = tab.transform.GetChild (0).gameObject.GetComponentInChildren<UISprite> ();
				icon.color = new Color (1, 1, 1, 0.2f);
			} 
			else 
			{
				string tabname = char.ToUpper (sf.key [0]) + sf.key.Substring (1);

				tab = tabs.transform.FindChild (tabname);
				tab.GetComponent<BoxCollider> ().enabled = true;
				icon = tab.transform.GetChild (0).gameObject.GetComponentInChildren<UISprite> ();
				icon.color = Color.white;
			}
		}
	}

	/// <summary>
	/// Each frame only a six-row window shows its first child. The start row is the scroll x offset
	/// over the negated cell width, truncated; x of -500 with a cell width of 200 gives 2, so rows
	/// 2 to 7 show.
	/// </summary>
	void Update()
	{
		if(itemGrid.transform.childCount > 0)
		{
			int index = (int)(scrollView.transform.localPosition.x / -itemGrid.cellWidth);

			List<Transform> children = itemGrid.GetChildList();
			for(int i = 0; i < children.Count; i++)
			{
				bool show = i >= index && i < index + 6;
				GameObject group = children[i].GetChild(0).gameObject;

				if(!group.activeSelf && show)
				{
					group.SetActive(true);
				}
				else if(group.activeSelf && !show)
				{
					group.SetActive(false);
				}
			}
		}
	}

	/// <summary>
	/// Lets each existing row release its furniture texture before the grid is rebuilt.
	/// </summary>
	void Prepopulate()
	{
		foreach(Transform t in itemGrid.transform)
		{
			t.GetComponent<StoreItem>().UnloadFurnitureTexture();
		}
	}

	/// <summary>
	/// Stops any running fill, resets the scroll, and builds one row per entry in items from the
	/// prefab. Each row gets its in-scene count, the current type and the sell flag, and is named
	/// by key. Unused assets are then released.
	/// </summary>
	void Populate()
	{
		if(populating != null) StopCoroutine(populating);
		scrollView.ResetPosition();
		Utils.PopulateGrid<ConsumableData>(items, itemGrid, (d , t) =>{
			StoreItem i = t.GetComponent<StoreItem>();
			i.inRoomQuantity = inRoomFurniture.Where(f => f.key == d.key).Count();
			i.Set(d, currentType, selling, false);

			t.name = d.key;
			i.gameObject.SetActive(true);
			i.CheckVisibility();
		}, storeItemPrefab);
		Messenger.Broadcast("UnloadUnusedAssets");
	}

	/// <summary>
	/// Renames rows 1 to n in their current order and names the target "0" so alphabetic sorting
	/// puts it first. It requests a reposition and then sets sorting back to None.
	/// </summary>
	void MoveToFront(GameObject item)
	{
		List<Transform> children = itemGrid.GetChildList();
		for(int i = 0; i < children.Count; i++)
		{
			Transform t = children[i];

			t.name = (i + 1).ToString();
		}
		itemGrid.sorting = UIGrid.Sorting.Alphabetic;

		item.name = "0";
		itemGrid.repositionNow = true;
		itemGrid.sorting = UIGrid.Sorting.None;
	}

	/// <summary>
	/// Releases unused assets and closes the theme list if it is open, deselecting its button so
	/// the two stay in sync.
	/// </summary>
	void OnClose()
	{
		Messenger.Broadcast("UnloadUnusedAssets");
		if(themes.activeSelf)
		{
			themes.SetActive(false);
			themeButton.Deselect();
		}
	}

	void SetColour(Color c)
	{
		foreach(UISprite sprite in coloured)
		{
			sprite.color = c;
		}
	}
}
