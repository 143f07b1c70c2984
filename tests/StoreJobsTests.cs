/*
 * Builds the store, confirm, alert and ads windows as bare objects whose public widget fields are
 * filled with child objects by reflection, then drives purchases through Messenger broadcasts,
 * UICamera clicks and GameSession steps and checks the save and the current UI layer. Session
 * gives an offline game with a Global save manager and the named databases, while Start runs the
 * full boot scene, logged in, for tests that need billing or ads. Every test calls StoreScene.Base
 * before building windows, so the layer stack begins with a Base layer. Windows are built inactive
 * and only activated once their fields are set, so their start-up sees a complete object.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using ChartboostSDK;
using Prime31;
using UnityEngine;
using Xunit;

public class StoreJobsTests
{
	// Builds the objects the store's scene holds: windows with their widgets as child objects.
	internal static class StoreScene
	{
		// A window of the scene; with a layer, the UI element that opens and closes it.
		public static T Add<T>(string name, string layer = null) where T : Component
		{
			// Created inactive because Unity runs a component's Awake and OnEnable only when its
			// object becomes active, which here happens only after Layer and Fill have run.
			GameObject go = new GameObject(name);
			go.SetActive(false);
			if (layer != null)
				Layer(go, layer);
			T c = Fill(go.AddComponent<T>());
			go.SetActive(true);
			return c;
		}

		/// <summary>
		/// A window with nothing but its layer, for tests that only check that a layer such as
		/// NotEnoughHardCurrency was opened.
		/// </summary>
		public static void Window(string name, string layer)
		{
			GameObject go = new GameObject(name);
			go.SetActive(false);
			Layer(go, layer);
			go.SetActive(true);
		}

		public static UIElement Layer(GameObject go, string layer)
		{
			// The UIElement gets an empty otherLayers list rather than null and is added before
			// activation, so its own start-up already sees the layer name.
			UIElement element = go.AddComponent<UIElement>();
			element.mainLayer = layer;
			element.otherLayers = new System.Collections.Generic.List<string>();
			return element;
		}

		// The base layer every scene has, on a layer stack as a new process starts it (the stack is
		// static and outlives the engine's reset).
		public static void Base()
		{
			// The field is found by name; if it did not exist, GetField would return null and
			// SetValue would throw NullReferenceException.
			typeof(UIElement).GetField("stack", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
			Window("Base", "Base");
		}

		// Gives each unset widget or object field of the component a child object holding it.
		public static T Fill<T>(T c) where T : Component
		{
			// Only public instance fields are considered; private serialized fields stay as they
			// are.
			foreach (FieldInfo f in c.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
			{
				// The `as` cast and Unity's overloaded != make destroyed objects and non-Unity
				// values count as unset, while fields already set by hand, such as the store's
				// storeItemPrefab, are kept.
				if ((f.GetValue(c) as UnityEngine.Object) != null)
					continue;
				// Arrays of widgets get exactly one element, a child named after the field plus
				// "0", so a field named buttons gets a child buttons0.
				if (f.FieldType.IsArray && Widget(f.FieldType.GetElementType()))
				{
					Array a = Array.CreateInstance(f.FieldType.GetElementType(), 1);
					a.SetValue(Child(c.gameObject, f.Name + "0", f.FieldType.GetElementType()), 0);
					f.SetValue(c, a);
				}
				else if (Widget(f.FieldType))
					f.SetValue(c, Child(c.gameObject, f.Name, f.FieldType));
			}
			return c;
		}

		static bool Widget(Type t)
		{
			// Components from the game's own assembly are never created, which is why Store sets
			// cardPrefab and storeItemPrefab itself; ColorizedLabel is let in by name despite that
			// rule.
			return t == typeof(GameObject) || t == typeof(ColorizedLabel) || (typeof(Component).IsAssignableFrom(t) && t.Assembly != typeof(Game).Assembly);
		}

		static object Child(GameObject parent, string name, Type type)
		{
			GameObject go = new GameObject(name);
			go.transform.SetParent(parent.transform, false);
			if (type == typeof(GameObject))
				return go;
			// A ColorizedLabel gets a UILabel on the same object first, then the ColorizedLabel
			// itself below.
			if (type == typeof(ColorizedLabel))
				go.AddComponent<UILabel>();
			// Every GameObject already has a Transform and a second one cannot be added, so a
			// Transform field gets the child's existing one.
			return type == typeof(Transform) ? go.transform : go.AddComponent(type);
		}

		public static StoreWindow Store()
		{
			// Prefabs: kept under an inactive holder, as assets outside the scene.
			GameObject prefabs = new GameObject("Prefabs");
			prefabs.SetActive(false);
			// The card is activated as a root object by Add, so its start-up has run before it is
			// moved under the inactive holder.
			RewardCard card = Add<RewardCard>("Card Prefab");
			card.transform.SetParent(prefabs.transform, false);
			Fill(card.gameObject.AddComponent<CardColorizer>());
			// currencyTable is a GameObject that Fill just created; the UITable goes on it.
			card.currencyTable.AddComponent<UITable>();

			StoreItem item = new GameObject("Store Item Prefab").AddComponent<StoreItem>();
			item.transform.SetParent(prefabs.transform, false);
			new GameObject("Group").transform.SetParent(item.transform, false);
			item.gameObject.AddComponent<BoxCollider>();
			// The select and deselect message names are copied to the store below, so the item and
			// the window use the same two names.
			item.cardPrefab = card;
			item.selectMessage = "SelectStoreItem";
			item.deselectMessage = "DeselectStoreItem";
			Fill(item);

			// The furniture tabs a bought card flies to.
			GameObject grid = new GameObject("Grid");
			grid.transform.SetParent(new GameObject("FurnitureTabs").transform, false);
			// One child of the tabs grid for each furniture tag.
			foreach (string tag in new[] { "bed", "chair", "lamp", "misc", "wall" })
				new GameObject(tag).transform.SetParent(grid.transform, false);

			GameObject go = new GameObject("Store");
			go.SetActive(false);
			Layer(go, "Store");
			StoreWindow store = go.AddComponent<StoreWindow>();
			store.moneyAsset = Resources.Load<ProductAsset>("Products");
			store.storeItemPrefab = item.transform;
			store.selectMessage = item.selectMessage;
			store.deselectMessage = item.deselectMessage;
			Fill(store);
			// Fill created themes as an active child; it is switched off before the window
			// activates.
			store.themes.SetActive(false);
			go.SetActive(true);
			return store;
		}
	}

	static StoreItem Product(StoreWindow store, string storeKey)
	{
		// The item is matched by its object name against the product's title from the money asset;
		// First throws if none matches, failing the test.
		return store.itemGrid.GetComponentsInChildren<StoreItem>().First(i => i.name == store.moneyAsset.Get(storeKey).title);
	}

	static StoreItem Item(StoreWindow store, string key)
	{
		return store.itemGrid.GetComponentsInChildren<StoreItem>().First(i => i.name == key);
	}

	// A fresh session whose kept objects hold the given databases, as the boot scene's do.
	static SaveManager Session(params string[] databases)
	{
		// Fresh comes first and the Global objects after it, so the reset does not remove them;
		// the Hotel scene is loaded last, with one frame stepped so its objects start.
		GameSession.Fresh();
		// The save manager Fresh gives goes with the scene it loads; the boot scene keeps its own.
		Messenger.eventTable.Clear();
		Messenger.permanentMessages.Clear();
		GameObject global = new GameObject("Global");
		UnityEngine.Object.DontDestroyOnLoad(global);
		SaveManager save = global.AddComponent<SaveManager>();
		foreach (string db in databases)
		{
			// The database's static instance outlives the engine's reset; the scene's copy takes its place.
			GameObject prefab = Resources.Load<GameObject>("Databases/" + db);
			Type type = prefab.GetComponent<MonoBehaviour>().GetType();
			// Walks up from the prefab's script to the closed DatabaseAsset<T>; with no such
			// ancestor BaseType reaches null and the loop throws.
			while (!type.IsGenericType || type.GetGenericTypeDefinition() != typeof(DatabaseAsset<>))
				type = type.BaseType;
			type.GetField("instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
			UnityEngine.Object.DontDestroyOnLoad(UnityEngine.Object.Instantiate(prefab));
		}
		Application.LoadLevel("Hotel");
		Engine.Step(0.02f);
		StoreScene.Base();
		return save;
	}

	static ConfirmWindow Confirm()
	{
		ConfirmWindow confirm = StoreScene.Add<ConfirmWindow>("Confirm", "Confirm");
		// Each price label is moved under a new root object named after it plus " Row".
		foreach (UILabel price in new[] { confirm.softCurrency, confirm.thirdCurrency, confirm.hardCurrency })
			price.transform.SetParent(new GameObject(price.name + " Row").transform, false);
		return confirm;
	}

	[Fact]
	public void BuyingFurnitureInTheStoreSpendsCoinsAndGivesThePiece()
	{
		SaveManager save = Session("Furniture", "Themes", "Rarities");
		Confirm();
		StoreWindow store = StoreScene.Store();
		Messenger.Broadcast("OpenStoreToTab", "all");
		GameSession.Step(0.5f);

		StoreItem bed = Item(store, "spookyBed");
		// The shown cost of 80 coins; 920 afterwards means the fresh save started with 1000.
		Assert.Equal("80", bed.cost.text);
		UICamera.Click(bed.gameObject);
		bed.Confirm();
		GameSession.Step(1f);

		Assert.Equal(920, save.Get<int>("SoftCurrency"));
		Assert.Equal(1, DatabaseAsset<FurnitureData>.Get("spookyBed").Quantity);

		// Placed in a room, the bed stays unlocked when the save is loaded again.
		DatabaseAsset<FurnitureData>.Get("spookyBed").Quantity = 0;
		Messenger.Broadcast("Reconnecting");
		Application.LoadLevel("Hotel");
		Engine.Step(0.02f);
		Assert.True(DatabaseAsset<FurnitureData>.Get("spookyBed").unlocked);
	}

	[Fact]
	public void WithTooFewCoinsTheConfirmWindowSellsTheMissingCoinsForGems()
	{
		SaveManager save = Session("Furniture", "Themes", "Rarities");
		ConfirmWindow confirm = Confirm();
		StoreWindow store = StoreScene.Store();
		// 50 coins against the bed's 80 leaves 30 missing, which the confirm window prices at 1
		// gem.
		Messenger.Broadcast("Set_SoftCurrency", 50);
		Messenger.Broadcast("OpenStoreToTab", "all");
		GameSession.Step(0.5f);
		StoreItem bed = Item(store, "spookyBed");
		UICamera.Click(bed.gameObject);
		bed.Confirm();

		// The bed's own Confirm opens the Confirm layer instead of buying when coins are short.
		Assert.Equal("Confirm", UIElement.CurrentLayer);
		Assert.Equal("1", confirm.hardCurrency.text);
		Assert.Equal(0, DatabaseAsset<FurnitureData>.Get("spookyBed").Quantity);
		confirm.Confirm();
		GameSession.Step(1f);

		Assert.Equal(0, save.Get<int>("SoftCurrency"));
		// The 50 coins are spent and the 1 gem comes off a starting 20, giving 19; the layer then
		// goes back to Store.
		Assert.Equal(19, save.Get<int>("HardCurrency"));
		Assert.Equal(1, DatabaseAsset<FurnitureData>.Get("spookyBed").Quantity);
		Assert.Equal("Store", UIElement.CurrentLayer);
	}

	[Fact]
	public void MakePurchaseSpendsGemsAndWithTooFewOpensTheGemShortfall()
	{
		SaveManager save = Session();
		Confirm();
		StoreScene.Window("Not Enough Gems", "NotEnoughHardCurrency");
		int bought = 0;

		// The callback runs inside the broadcast, so no frame is stepped: 20 gems less 15 leaves
		// 5.
		Messenger.Broadcast("MakePurchase", new ConfirmInfo { hard = 15, callback = () => bought++ });
		Assert.Equal(1, bought);
		Assert.Equal(5, save.Get<int>("HardCurrency"));

		// With 5 gems against 15 the callback does not run and the balance is unchanged.
		Messenger.Broadcast("MakePurchase", new ConfirmInfo { hard = 15, callback = () => bought++ });
		Assert.Equal(1, bought);
		Assert.Equal(5, save.Get<int>("HardCurrency"));
		Assert.Equal("NotEnoughHardCurrency", UIElement.CurrentLayer);
	}

	[Fact]
	public void ConfirmPopupShowsThePriceAndConfirmSpendsThirdCurrency()
	{
		SaveManager save = Session();
		ConfirmWindow confirm = Confirm();
		// 30 third currency less the 25 of the popup leaves 5, and confirming pops back to Base.
		Messenger.Broadcast("Set_ThirdCurrency", 30);
		int bought = 0;

		Messenger.Broadcast("ConfirmPopup", new ConfirmInfo { third = 25, title = "Title", desc = "Desc", callback = () => bought++ });
		Assert.Equal("Confirm", UIElement.CurrentLayer);
		Assert.Equal("25", confirm.thirdCurrency.text);
		Assert.Equal(0, bought);

		confirm.Confirm();
		Assert.Equal(1, bought);
		Assert.Equal(5, save.Get<int>("ThirdCurrency"));
		Assert.Equal("Base", UIElement.CurrentLayer);
	}

	[Fact]
	public void TheGemsTabWithoutBillingSetUpShowsPurchasesUnsupported()
	{
		// Without the boot scene the purchase manager is never initialized, so the gems tab can
		// only show the unsupported alert.
		Session();
		AlertPopup alert = StoreScene.Add<AlertPopup>("Alert", "Alert");
		StoreScene.Store();
		Messenger.Broadcast("OpenStoreToTab", "currency");
		GameSession.Step(0.5f);

		Assert.Equal(PurchaseManager.State.Uninitialized, PurchaseManager.Instance.CurrentState);
		Assert.Equal("PurchasesUnsupported", alert.header.text);
		Assert.Equal("Alert", UIElement.CurrentLayer);
	}

	[Fact]
	public void AVerifiedPurchaseAddsTheProductsCurrencyAndSaves()
	{
		SaveManager save = Session();
		ProductAsset products = Resources.Load<ProductAsset>("Products");
		// The products are parsed from the asset's own CSV before Get looks them up.
		products.ParseServer(products.csv.text);
		new ProductAsset.MonstersProduct(products.Get("com.monsterhotel.hard_small")).HandlePurchaseValidationSuccess("TEST.1");
		new ProductAsset.MonstersProduct(products.Get("com.monsterhotel.soft_small")).HandlePurchaseValidationSuccess("TEST.2");

		// From the 20 gems and 1000 coins a fresh save starts with, the small packs add 20 and
		// 500.
		Assert.Equal(40, save.Get<int>("HardCurrency"));
		Assert.Equal(1500, save.Get<int>("SoftCurrency"));
	}

	// The boot scene, logged in to the game-server stand-in, with a base UI layer and an alert popup.
	static StartScene Start(out AlertPopup alert)
	{
		// A fresh temporary folder and free port for each test, so no save or listener is shared
		// between runs.
		StartScene start = new StartScene(Path.Combine(Path.GetTempPath(), "mh-store-" + Path.GetRandomFileName()), StartTests.FreePort());
		Assert.True(start.Run(3000));
		StoreScene.Base();
		alert = StoreScene.Add<AlertPopup>("Alert", "Alert");
		// AdsManager never unhooks its Chartboost handlers (it lives as long as the game); those
		// of the managers of earlier sessions in this process are dropped.
		foreach (string name in new[] { "didDisplayInterstitial", "didCloseInterstitial", "didFailToLoadInterstitial" })
		{
			FieldInfo f = typeof(Chartboost).GetField(name, BindingFlags.NonPublic | BindingFlags.Static);
			Delegate d = (Delegate)f.GetValue(null);
			if (d != null)
				f.SetValue(null, Delegate.Combine(d.GetInvocationList().Where(h => (h.Target as UnityEngine.Object) != null).ToArray()));
		}
		// By default no ad is available and purchases fail; each test turns on what it needs.
		Chartboost.SetAdAvailable(false);
		GoogleIAB.SetNextPurchaseSucceeds(false);
		Engine.Step(StartScene.FrameSeconds);
		return start;
	}

	[Fact]
	public void BuyingGemsUnpaidIsCancelledAndGivesNothing()
	{
		using (StartScene start = Start(out AlertPopup alert))
		{
			StoreWindow store = StoreScene.Store();
			Assert.Equal(PurchaseManager.State.Ready, PurchaseManager.Instance.CurrentState);
			int hard = SaveManager.Instance.Get<int>("HardCurrency");

			Messenger.Broadcast("OpenStoreToTab", "currency");
			GameSession.Step(0.3f);
			StoreItem gems = Product(store, "com.monsterhotel.hard_small");
			UICamera.Click(gems.gameObject);
			// The first click only selects the item and shows its confirm buttons; Confirm then
			// starts the purchase.
			Assert.True(gems.confirmButtons.activeSelf);
			gems.Confirm();

			Assert.Equal("Purchase Cancelled", alert.header.text);
			Assert.Equal(hard, SaveManager.Instance.Get<int>("HardCurrency"));
			// The attempt is counted in TotalPurchases although nothing was given.
			Assert.Equal(1, SaveManager.Instance.Get<int>("TotalPurchases"));
			Assert.Equal(PurchaseManager.State.Ready, PurchaseManager.Instance.CurrentState);
		}
	}

	[Fact]
	public void BuyingGemsWithThePurchaseRefusedByTheServerGivesNothing()
	{
		using (StartScene start = Start(out AlertPopup alert))
		{
			StoreWindow store = StoreScene.Store();
			Messenger.Broadcast("OpenStoreToTab", "currency");
			GameSession.Step(0.3f);
			int hard = SaveManager.Instance.Get<int>("HardCurrency");

			// The purchase succeeds on the billing side, so a receipt is sent for validation and
			// the refusal comes from the server.
			GoogleIAB.SetNextPurchaseSucceeds(true);
			Product(store, "com.monsterhotel.hard_small").Confirm();
			// The receipt goes to the game-server stand-in, which answers on another thread.
			for (int i = 0; i < 300 && alert.header.text != "Purchase Validation Failed"; i++)
			{
				Engine.Step(StartScene.FrameSeconds);
				System.Threading.Thread.Sleep(5);
			}

			Assert.Equal("Purchase Validation Failed", alert.header.text);
			Assert.Equal(hard, SaveManager.Instance.Get<int>("HardCurrency"));
			Assert.Empty(GoogleIAB.OwnedPurchases);
			Assert.Equal(PurchaseManager.State.Ready, PurchaseManager.Instance.CurrentState);
		}
	}

	// The ads window of the Hotel scene, in the ad room that is not yet opened.
	static AdsWindow Ads()
	{
		GameObject room = new GameObject("AdsRoom");
		// The room stays inactive; only its saveKey is read through the window.
		room.SetActive(false);
		GameObject go = new GameObject("Ads");
		go.SetActive(false);
		StoreScene.Layer(go, "AdsWindow");
		AdsWindow ads = go.AddComponent<AdsWindow>();
		ads.room = room.AddComponent<ServiceRoom>();
		ads.room.saveKey = "Terminal";
		StoreScene.Fill(ads);
		foreach (GameObject button in new[] { ads.buttonSoft, ads.buttonThird, ads.buttonHard, ads.buttonClose })
		{
			// Colliders and UIButtons let the buttons be clicked and their enabled state be
			// checked, as the close button's collider is below.
			button.AddComponent<BoxCollider>();
			button.AddComponent<UIButton>();
		}
		go.SetActive(true);
		// One frame so the window's start-up runs before it is opened.
		Engine.Step(StartScene.FrameSeconds);
		return ads;
	}

	[Fact]
	public void WatchingAnAdGivesItsRewardAndUsesOneOfTheAds()
	{
		using (StartScene start = Start(out AlertPopup alert))
		{
			AdsWindow ads = Ads();
			string given = null;
			Messenger.AddListener<FloatToUI.Type, int, string, GameObject>("SpawnFloatToUI", (type, amount, icon, origin) => given = type + " " + amount);
			Messenger.Broadcast("OpenAdsWindow");
			// Three uses at the start; one ad leaves two, both in the save and on the label.
			Assert.Equal("3", ads.remainingUsesCountLabel.text);

			Chartboost.SetAdAvailable(true);
			ads.PlayAdSoft();
			GameSession.Step(0.2f);

			Assert.Equal("SoftCurrency 100", given);
			Assert.Equal(2, SaveManager.Instance.Get<int>("AdsRemainingUses"));
			Assert.NotEmpty(SaveManager.Instance.Get<string>("AdsCoolDownStart"));
			Assert.Equal("2", ads.remainingUsesCountLabel.text);
			Assert.True(ads.buttonClose.GetComponent<BoxCollider>().enabled);
		}
	}

	[Fact]
	public void AnAdWithNoFillShowsTheFailureAlertAndClosingItStillRewards()
	{
		using (StartScene start = Start(out AlertPopup alert))
		{
			AdsWindow ads = Ads();
			string given = null;
			Messenger.AddListener<FloatToUI.Type, int, string, GameObject>("SpawnFloatToUI", (type, amount, icon, origin) => given = type + " " + amount);
			Messenger.Broadcast("OpenAdsWindow");
			// Ads are unavailable from Start, so the hard-currency ad fails to load.
			ads.PlayAdHard();
			GameSession.Step(0.2f);

			Assert.Equal("AdsFailedToLoadTitle", alert.header.text);
			Assert.Null(given);
			Messenger.Broadcast("PopUILayer");
			// The reward of 1 gem is given only when the failure alert is popped, and the use is
			// spent all the same.
			Assert.Equal("HardCurrency 1", given);
			Assert.Equal(2, SaveManager.Instance.Get<int>("AdsRemainingUses"));
		}
	}

	[Fact]
	public void AFailedAdInPlinkosRewardsWindowShowsTheAlertAndClosingItResetsPlinko()
	{
		using (StartScene start = Start(out AlertPopup alert))
		{
			GameObject go = new GameObject("Plinko Rewards");
			go.SetActive(false);
			// Fill runs while the object is inactive; rewardCard is a game type, so Fill skips it
			// and it is set by hand.
			Plinko.RewardsWindow rewards = StoreScene.Fill(go.AddComponent<Plinko.RewardsWindow>());
			rewards.rewardCard = new GameObject("Reward Card").AddComponent<RewardCard>();
			rewards.playAd.gameObject.AddComponent<BoxCollider>();
			int resets = 0;
			Messenger.AddListener("ResetPlinkoFromAd", () => { resets++; });
			go.SetActive(true);

			rewards.PlayAd();
			GameSession.Step(0.2f);
			Assert.Equal("AdsFailedToLoadTitle", alert.header.text);
			// No reset while the alert is open; popping it sends exactly one.
			Assert.Equal(0, resets);
			Messenger.Broadcast("PopUILayer");
			Assert.Equal(1, resets);
		}
	}
}
