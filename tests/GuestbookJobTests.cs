/*
 * Builds a small Unity scene for the guestbook feature and runs xUnit tests through it. The scene
 * holds a camera, the base UI layer, a UI root, a FloaterManager, guestbook cards, the splash and
 * the guestbook window. Each test resets the save through GuestJobsTests.Fresh and builds the
 * pieces it needs. It steps once so components run Start, then drives the flow by Messenger
 * broadcasts and GameSession.Step. It asserts on the saved "Guestbook" string, the current UI
 * layer and component state. Saved entries are comma separated with "|" fields, and the assertions
 * tie the third field to a guest's checkIns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class GuestbookJobTests
{
	/// <summary>
	/// Creates a named object, parented under parent when one is given and left at the scene root
	/// otherwise.
	/// </summary>
	static GameObject Obj(string name, Transform parent = null)
	{
		GameObject go = new GameObject(name);
		if (parent != null)
			go.transform.SetParent(parent);
		return go;
	}

	/// <summary>
	/// Gives each part its own child object, so every card field points at a distinct component.
	/// </summary>
	static T Add<T>(string name, Transform parent) where T : Component
	{
		return Obj(name, parent).AddComponent<T>();
	}

	static SaveManager Fresh()
	{
		// Delegates so both test classes reset the save in the same way.
		return GuestJobsTests.Fresh();
	}

	// A UI layer's window; it starts shown and UIElement.Start hides it until its layer opens.
	internal static GameObject Window(string layer, Transform parent = null)
	{
		GameObject window = Obj(layer + "Window", parent);
		// Stays inactive while UIElement is added and configured, so nothing runs before mainLayer
		// is set; callers activate it themselves.
		window.SetActive(false);
		window.AddComponent<UIPanel>();
		UIElement element = window.AddComponent<UIElement>();
		element.mainLayer = layer;
		element.otherLayers = new List<string>();
		// Every layer except "Base" hides when closed, so the base window stays visible under the
		// other layers.
		element.hideWhenClosed = layer != "Base";
		return window;
	}

	// The camera, the base UI layer, the UI root with the HUD counters and the scene's FloaterManager.
	internal static Transform Scene()
	{
		GameObject cam = Obj("Main Camera");
		cam.tag = "MainCamera";
		Camera camera = cam.AddComponent<Camera>();
		camera.orthographic = true;
		camera.orthographicSize = 20f;
		cam.transform.position = new Vector3(0f, 0f, -10f);
		cam.AddComponent<UICamera>();
		// Set directly so UI code that reads UICamera.currentCamera finds this orthographic camera
		// before any frame has run.
		UICamera.currentCamera = camera;
		Window("Base").SetActive(true);
		Transform root = Obj("UI Root").transform;
		root.gameObject.AddComponent<UIRoot>();
		GameObject go = Obj("Floaters");
		// Kept inactive until all four floater prefabs are assigned from Resources, then activated
		// at the end.
		go.SetActive(false);
		FloaterManager manager = go.AddComponent<FloaterManager>();
		manager.floatToUI = Resources.Load<FloatToUI>("Floaters/FloatToUI");
		manager.floatFadeAway = Resources.Load<FloatFadeAway>("Floaters/FloatFadeAway");
		manager.floatFlopCollect = Resources.Load<FloatFlopCollect>("Floaters/FloatFlopCollect");
		manager.followerPrefab = Resources.Load<FloaterFollower>("Floaters/FloaterFollower");
		go.SetActive(true);
		return root;
	}

	// A guestbook card: one layout per token count, each slot a GuestbookToken whose first child is its cover.
	internal static GuestbookCard Card(Transform parent)
	{
		GameObject go = Obj("GuestbookCard", parent);
		// Left inactive: Card never activates the card object itself.
		go.SetActive(false);
		Transform t = go.transform;
		go.AddComponent<TweenPosition>();
		GuestbookCard card = go.AddComponent<GuestbookCard>();
		card.titleLabel = Add<UILabel>("Title", t);
		card.tabLabel = Add<UILabel>("Tab", t);
		card.checkinsLabel = Add<UILabel>("Checkins", t);
		card.progressBar = Add<UIProgressBar>("Bar", t);
		card.monsterAnim = Add<Spine.Unity.SkeletonAnimation>("Monster", t);
		card.monsterSprite = Add<UITexture>("Portrait", t);
		card.barSparkles = Add<ParticleSystem>("Sparkles", t);
		card.barIcon = Add<UISprite>("BarIcon", t);
		card.barFill = Add<UISprite>("BarFill", t);
		card.barGlow = Add<UISprite>("BarGlow", t);
		card.highlightStar = Add<UISprite>("Star", t);
		card.glow = Add<UISprite>("Glow", t);
		card.whiteFill = Add<UISprite>("White", t);
		card.iconGlow = Add<UISprite>("IconGlow", t);
		card.arrowGlow = Add<UISprite>("ArrowGlow", t);
		CardColorizer colorizer = go.AddComponent<CardColorizer>();
		// Empty arrays give the colorizer no sprites to tint in these groups; only the title label
		// and backgroundTop are wired.
		colorizer.gradientSprites = colorizer.borders = colorizer.outerTabFills = colorizer.innerTabFills = new UISprite[0];
		colorizer.backgroundBottom = colorizer.backgroundTops = colorizer.stars = new UISprite[0];
		colorizer.title = card.titleLabel;
		colorizer.backgroundTop = Add<UISprite>("Top", t);
		card.colorizer = colorizer;
		Transform layout = Obj("Layout1", t).transform;
		Transform slot = Obj("Token0", layout).transform;
		// Created before the GuestbookToken and its other children, so the cover is the slot's
		// first child.
		Obj("Cover", slot);
		GuestbookToken token = slot.gameObject.AddComponent<GuestbookToken>();
		Add<UISprite>("Glow1", slot);
		Add<UISprite>("Glow2", slot);
		token.questionMark = Add<UILabel>("Question", slot);
		token.normal = Obj("Normal", slot);
		// A single layout with a single token slot, so only a one-token layout exists on these
		// cards.
		card.layouts = new[] { layout };
		return card;
	}

	// The Hotel scene's guestbook under the UI root: its card, the splash with its own card, and the floaters.
	internal static Guestbook Book(Transform root)
	{
		GameObject splashGo = Window("GuestbookSplash", root);
		GuestbookSplash splash = splashGo.AddComponent<GuestbookSplash>();
		splash.box = Add<Spine.Unity.SkeletonAnimation>("Box", splashGo.transform);
		// The box skeleton gets a MeshRenderer of its own for its animation.
		splash.box.gameObject.AddComponent<MeshRenderer>();
		splash.nextButton = Add<BoxCollider>("Next", splashGo.transform);
		splash.favoriteThings = Add<UIGrid>("Favourites", splashGo.transform);
		// One favourite sprite under the grid, so the splash has a child to fill.
		Add<UISprite>("Thing", splash.favoriteThings.transform);
		splash.cardBone = Obj("CardBone", splashGo.transform).transform;
		// The splash card hangs under the bone transform, so it moves with cardBone.
		splash.card = Card(splash.cardBone);
		splash.header = Add<UILabel>("Header", splashGo.transform);
		splash.favouriteLabel = Add<UILabel>("Favourite", splashGo.transform);
		splash.tipAmount = Add<UILabel>("Tip", Obj("TipRow", splashGo.transform).transform);
		splash.tipAdded = Add<UILabel>("TipAdded", splashGo.transform);
		// Activated only after every splash field is assigned.
		splashGo.SetActive(true);

		GameObject go = Obj("Guestbook", root);
		// The guestbook is built inactive so its fields, including the parsed VIP levels, exist
		// before it wakes.
		go.SetActive(false);
		Guestbook book = go.AddComponent<Guestbook>();
		book.card = Card(go.transform);
		book.center = Obj("Center", go.transform).transform;
		book.offscreen = Obj("Offscreen", go.transform).transform;
		book.splash = splash;
		book.vipLevels = Resources.Load<VipLevelsAsset>("Data/VipLevels");
		// Parses the levels asset from its own csv text before the guestbook is activated.
		book.vipLevels.ParseServer(book.vipLevels.csv.text);
		go.SetActive(true);
		return book;
	}

	// The guestbook window with its scroll grid of guest cards and the item template the grid copies.
	internal static GuestbookWindow BookWindow(Transform root)
	{
		GameObject item = Obj("GuestbookItem", root);
		// The inactive template that the window's grid copies; it is never shown itself.
		item.SetActive(false);
		item.AddComponent<BoxCollider>();
		item.AddComponent<BloopOnPress>();
		GuestbookItem guestbookItem = item.AddComponent<GuestbookItem>();
		guestbookItem.cardPrefab = Card(item.transform);
		guestbookItem.cardParent = Obj("CardParent", item.transform).transform;
		guestbookItem.infoButton = Obj("Info", item.transform);
		guestbookItem.levelUpButton = Obj("LevelUp", item.transform);
		guestbookItem.currencyIcon = Add<UISprite>("Currency", item.transform);
		guestbookItem.amountLabel = Add<UILabel>("Amount", item.transform);

		GameObject go = Window("Guestbook", root);
		GuestbookWindow window = go.AddComponent<GuestbookWindow>();
		window.guestbookItemPrefab = item.transform;
		window.scrollView = Add<UIScrollView>("Scroll", go.transform);
		window.itemGrid = Add<UIGrid>("Grid", window.scrollView.transform);
		window.vipInfo = Add<VipInfo>("VipInfo", go.transform);
		// No tab buttons are wired, so tab switching relies on the "OpenGuestbookTab" message
		// alone.
		window.tabs = new RadioButton[0];
		go.SetActive(true);
		return window;
	}

	[Fact]
	public void CheckoutTokenFillsGuestbookAndShowsCard()
	{
		SaveManager save = Fresh();
		Transform root = Scene();
		// Any request for the player level answers 3.
		Messenger.AddListener<int>("Get_Level", () => 3);
		Guestbook book = Book(root);
		GuestbookWindow window = BookWindow(root);
		GameObject guest = Obj("Guest");
		// One short step lets the new components run Start before messages arrive.
		GameSession.Step(0.1f);

		Messenger.Broadcast("SpawnGuestbookTokenForMonster", "buddy", guest);
		GameSession.Step(1f);
		// Collecting the last dropped floater stands in for the player tapping the token.
		FloaterManager.dropped.Last().Clicked();
		GameSession.Step(5f);
		Assert.Equal("GuestbookSplash", UIElement.CurrentLayer);
		// Next closes the splash so the guestbook window can be opened on top of Base.
		book.splash.Next();
		GameSession.Step(1f);
		Messenger.Broadcast("OpenGuestbook");
		GameSession.Step(1f);
		Messenger.Broadcast("OpenGuestbookTab", "deluxe");
		GameSession.Step(0.5f);

		// The buddy entry now leads the saved string with 1 in its second field.
		Assert.StartsWith("buddy|1|", save.Get<string>("Guestbook"));
		Assert.True(window.gameObject.activeInHierarchy);
		// The deluxe tab lists a card whose title reads "Buddy".
		Assert.Contains("Buddy", window.itemGrid.GetComponentsInChildren<GuestbookCard>().Select(c => c.titleLabel.text));
	}

	// The token that completes a deluxe guest's page sends that guest back as a VIP, who parachutes onto the landing pad
	// and walks to the VIP queue.
	[Fact]
	public void ACompletedPageParachutesItsVipIn()
	{
		SaveManager save = Fresh();
		// Sets the player level in the save, since no Get_Level listener is added here.
		save.Set("Level", 3);
		GuestJobsTests.Hotel.Street();
		GuestJobsTests.Hotel.Floaters();
		// The pad is placed off centre at (-20, 5), so the VIP has a distance to cover after
		// landing.
		Obj("LandingPad").transform.position = new Vector3(-20f, 5f, 0f);
		Guestbook book = Book(GameObject.Find("UI Root").transform);
		GameSession.Step(0.1f);

		Messenger.Broadcast("SpawnGuestbookTokenForMonster", "buddy", Obj("Guest"));
		GameSession.Step(1f);
		FloaterManager.dropped.Last().Clicked();
		GameSession.Step(5f);
		book.splash.Next();
		GameSession.Step(2f);
		// Single throws unless exactly one hotel monster has the key "buddy", so a second spawn
		// would fail here.
		HotelMonster vip = UnityEngine.Object.FindObjectsOfType<HotelMonster>().Single(m => m.data.key == "buddy");
		Assert.IsType<HotelMonsterState.Parachuting>(vip.State);
		// The parachute is attached under the skeleton's parachute bone as one child.
		Assert.Equal(1, vip.anim.transform.Find("SkeletonUtility-Root/root/body/parachute").childCount);
		// Twenty seconds cover the descent and the walk from the pad to the queue.
		GameSession.Step(20f);

		Assert.True(book.GetProgress("buddy").IsComplete);
		Assert.True(vip.IsInQueue);
		Assert.StartsWith("VipPodium", vip.transform.parent.name);
	}

	// A guest whose saved tokens are all collected is complete, and the checkout's token message spawns nothing for it.
	[Fact]
	public void CompleteGuestGetsNoMoreTokens()
	{
		SaveManager save = Fresh();
		// A buddy entry whose tokens are all collected, which the book must load as complete.
		save.Set("Guestbook", "buddy|1|0|0|Y|Room-room1x1||N");
		Guestbook book = Book(Scene());
		int spawned = 0;
		// Counts VIP token spawns, which should stay at zero.
		Messenger.AddListener("SpawnVipToken", () => spawned++);
		GameSession.Step(0.1f);

		Messenger.Broadcast("SpawnGuestbookTokenForMonster", "buddy", Obj("Guest"));
		GameSession.Step(1f);

		Assert.True(book.GetProgress("buddy").IsComplete);
		Assert.Equal(0, spawned);
	}

	// A save from before a data update still loads: an entry for a guest the book no longer holds is passed over, and an
	// empty requirement list comes back empty.
	[Fact]
	public void ProgressLoadsPastAGuestNoLongerInTheBookAndKeepsAnEmptyRequirementList()
	{
		SaveManager save = Fresh();
		// The first entry names a guest the book does not hold; loading must skip it and still
		// read buddy's 4 check-ins.
		save.Set("Guestbook", "blob|1|2|0|Y|Room-room1x1||N,buddy|1|4|0|Y|Room-room1x1||N");
		Guestbook book = Book(Scene());
		GameSession.Step(0.1f);

		Assert.Equal(4, book.GetProgress("buddy").checkIns);
		// An empty list is saved and reloaded by "Reconnecting", and must come back empty.
		book.GetProgress("jack").Requirements = new List<RequirementsData>();
		book.Save();
		Messenger.Broadcast("Reconnecting");
		Assert.Empty(book.GetProgress("jack").Requirements);
	}

	// After a reconnect, a VIP whose level-up waits for payment checks in without a bell, and the next VIP's check-in
	// counts for that next VIP.
	[Fact]
	public void EachCheckInCountsForItsOwnVip()
	{
		SaveManager save = Fresh();
		// Buddy starts at 3 check-ins and jack at 1; they differ in the fifth field.
		save.Set("Guestbook", "buddy|1|3|0|N|Room-room1x1|stew|N,jack|1|1|0|Y|Room-room1x1|stew|N");
		Guestbook book = Book(Scene());
		GameSession.Step(0.1f);
		// Reloads the book from the save written above.
		Messenger.Broadcast("Reconnecting");

		foreach (string key in new[] { "buddy", "jack" })
		{
			HotelMonster vip = UnityEngine.Object.Instantiate(Resources.Load<HotelMonster>("Guests/HotelMonster"));
			// Each VIP is a fresh HotelMonster whose data comes from the monster database by key.
			vip.data = DatabaseAsset<MonsterData>.Get(key);
			Messenger.Broadcast("VipLuggageCheckedIn", vip);
			// Five seconds per VIP let each check-in finish before the next VIP arrives.
			GameSession.Step(5f);
		}

		// Buddy stays at 3 while jack goes from 1 to 2, so jack's check-in was not credited to
		// buddy.
		Assert.Equal(3, book.GetProgress("buddy").checkIns);
		Assert.Equal(2, book.GetProgress("jack").checkIns);
	}
}
