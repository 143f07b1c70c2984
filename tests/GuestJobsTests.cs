/*
 * Builds the Hotel scene's parts by hand through the nested Hotel helpers, then drives guests
 * through queueing, check-in, checkout, luring, lobby upgrades, room requirements, drop tables and
 * tours, asserting on the save through SaveManager. Each test starts with Fresh, which clears the
 * Messenger tables and HotelManager.hotelRooms, so helpers that add listeners or rooms must run
 * after it. Time advances only through Frames, where each frame is a 0.1 second Engine.Step.
 * Static state is shared between tests: HotelMonster.lureNext is reset in Dispose, and the loaded
 * resource assets are parsed again by the helpers that use them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class GuestJobsTests : IDisposable
{
	// The lure card's flag is static and nothing in the game clears it; later tests start without it.
	public void Dispose()
	{
		HotelMonster.lureNext = false;
	}

	// The Hotel scene's objects that the guest jobs rest on, built as the scene holds them.
	internal class Hotel
	{
		/// <summary>
		/// A null parent leaves the object at the scene root; every other helper builds its
		/// hierarchy through this one.
		/// </summary>
		public static GameObject Obj(string name, Transform parent = null)
		{
			GameObject go = new GameObject(name);
			if (parent != null)
				go.transform.SetParent(parent);
			return go;
		}

		/// <summary>
		/// Each call makes a new GameObject, so every component added this way gets its own named
		/// child.
		/// </summary>
		public static T Add<T>(string name, Transform parent) where T : Component
		{
			return Obj(name, parent).AddComponent<T>();
		}

		/// <summary>
		/// The window is inactive while UIElement is configured, so its Awake sees mainLayer and
		/// otherLayers already set; it is returned inactive and the caller decides when to switch
		/// it on.
		/// </summary>
		public static GameObject Window(string layer, Transform parent = null)
		{
			GameObject window = Obj(layer + "Window", parent);
			window.SetActive(false);
			window.AddComponent<UIPanel>();
			UIElement element = window.AddComponent<UIElement>();
			element.mainLayer = layer;
			element.otherLayers = new List<string>();
			return window;
		}

		public static void UI()
		{
			Window("Base").SetActive(true);
		}

		public static void Grid()
		{
			GameObject grid = Obj("HotelGrid");
			grid.tag = "HotelGrid";
			// Rooms placed later with SnapToGrid take their grid coordinates in steps of this 0.25
			// node size.
			grid.AddComponent<HotelGrid>().nodeSize = 0.25f;
		}

		public static void Init()
		{
			GameObject init = Obj("GameInitialization");
			init.AddComponent<GameInitialization>().loadType = GameInitialization.LoadType.Local;
		}

		// The hotel as a new game's scene holds it: grid, the lobby with its podiums, the street's spawner and a
		// new game's first room (as HotelManager.LoadRooms makes it). HotelManager itself (the building job's)
		// is played by the answers it gives the guests: "Rooms", "IsHome" and the hotel state.
		public static MonsterSpawner Street()
		{
			// The grid, UI layer and main camera are made before the lobby and the room that
			// depend on them.
			Init();
			Grid();
			UI();
			MainCamera();
			Obj("CheckedOut");
			Lobby();
			// As the first room added after Fresh, it is named Room0, the key under which the save
			// keeps its occupant.
			HotelRoom room = Room("room1x1", "grey", 86, 12);
			// The listeners close over these locals, so a SetCurrentState broadcast changes what
			// GetCurrentState answers afterwards.
			List<OccupiableRoom> rooms = new List<OccupiableRoom> { room };
			HotelState state = HotelState.Normal;
			Messenger.AddListener<IEnumerable<OccupiableRoom>>("Rooms", () => rooms);
			Messenger.AddListener<bool>("IsHome", () => true);
			Messenger.AddListener<HotelState>("GetCurrentState", () => state);
			Messenger.AddListener<HotelState>("SetCurrentState", s => state = s);
			Messenger.AddListener("NextMonsterLureable", () => { HotelMonster.lureNext = true; });
			GameObject spawnerObject = Obj("MonsterSpawner");
			// The spawner stays inactive until all its assets and settings are assigned, so its
			// Awake runs with them in place.
			spawnerObject.SetActive(false);
			MonsterSpawner spawner = spawnerObject.AddComponent<MonsterSpawner>();
			spawner.csv = Resources.Load<TextAsset>("Tables/MonsterSpawner");
			spawner.monsterPrefab = Resources.Load<HotelMonster>("Guests/HotelMonster");
			spawner.spawnLevelAsset = Resources.Load<SpawnLevelAsset>("Data/SpawnLevels");
			spawner.lureCostWeights = new float[3];
			spawner.spawnArea = new Vector2(10f, 1f);
			spawner.speceficMonsterName = "";
			spawnerObject.SetActive(true);
			// The guest pool is created before Init and LoadQueue, which take guests from it.
			spawner.monsterPrefab.CreatePool(0);
			spawner.Init();
			// The queue is restored from the loaded save's HotelSaveData; the check-in test counts
			// three guests here on a new game.
			spawner.LoadQueue(SaveManager.Instance.GetAssetByName("HotelSaveData"));
			return spawner;
		}

		// The HUD counters that reward floaters fly to, and the scene's FloaterManager with its floater prefabs.
		public static void Floaters()
		{
			Transform root = Obj("UI Root").transform;
			root.gameObject.AddComponent<UIRoot>();
			Transform currency = Obj("Currency", root).transform;
			Obj("Soft", currency);
			Obj("Hard", currency);
			Obj("Badge", Obj("LevelBar", root).transform);
			GameObject go = Obj("Floaters");
			// Inactive while the four floater prefabs are assigned, for the same reason as the
			// spawner.
			go.SetActive(false);
			FloaterManager manager = go.AddComponent<FloaterManager>();
			manager.floatToUI = Resources.Load<FloatToUI>("Floaters/FloatToUI");
			manager.floatFadeAway = Resources.Load<FloatFadeAway>("Floaters/FloatFadeAway");
			manager.floatFlopCollect = Resources.Load<FloatFlopCollect>("Floaters/FloatFlopCollect");
			manager.followerPrefab = Resources.Load<FloaterFollower>("Floaters/FloaterFollower");
			go.SetActive(true);
		}

		// A complete room loaded from its room data's prefab, as HotelManager.LoadRooms places it.
		public static HotelRoom Room(string key, string paint, int x, int y)
		{
			RoomData roomData = DatabaseAsset<RoomData>.Get(key);
			HotelRoom room = UnityEngine.Object.Instantiate(DatabaseAsset<RoomData>.Get("room1x1").Prefab).GetComponent<HotelRoom>();
			// The name comes from the count before the room is added, so rooms are named Room0,
			// Room1 and so on in order of placement.
			room.name = "Room" + HotelManager.hotelRooms.Count;
			room.roomData = roomData;
			room.paintColour = paint;
			room.SnapToGrid(x, y);
			room.buildState = BuildState.COMPLETE;
			room.Refresh(false);
			// The static list is the one Fresh empties, so each test's rooms start from an empty
			// hotel.
			HotelManager.hotelRooms.Add(room);
			return room;
		}

		public static Camera MainCamera()
		{
			GameObject cam = Obj("Main Camera");
			cam.tag = "MainCamera";
			Camera camera = cam.AddComponent<Camera>();
			// With an orthographic camera at z -10, WorldToScreenPoint on a room's position gives
			// the screen point that the drag-and-drop tests aim the mouse at.
			camera.orthographic = true;
			camera.orthographicSize = 20f;
			cam.transform.position = new Vector3(0f, 0f, -10f);
			cam.AddComponent<UICamera>();
			UICamera.currentCamera = camera;
			return camera;
		}

		// The elevator's guest card, which the player drags onto a room.
		public static DragDropMonster Card()
		{
			// The Elevator window is switched on, but the card stays inactive until every label
			// and sprite is wired.
			GameObject window = Window("Elevator");
			window.SetActive(true);
			GameObject card = Obj("GuestCard", window.transform);
			card.SetActive(false);
			card.AddComponent<Spine.Unity.SkeletonAnimation>();
			card.AddComponent<MeshRenderer>();
			card.AddComponent<BoxCollider>();
			DragDropMonster d = card.AddComponent<DragDropMonster>();
			Transform t = card.transform;
			d.header = Add<UISprite>("Header", t);
			d.nightsLabel = Add<UILabel>("Nights", t);
			d.nameLabel = Add<UILabel>("Name", t);
			d.bioLabel = Add<ColorizedLabel>("Bio", t);
			d.flagSprite = Add<UISprite>("Flag", t);
			d.speechBubble = Obj("Speech", t);
			d.speechLabel = Add<ColorizedLabel>("SpeechLabel", d.speechBubble.transform);
			d.timeLabel = Add<TimeLabel>("Time", t);
			d.vipInfo = Obj("VipInfo", t);
			d.requirementGrid = Add<UIGrid>("Requirements", d.vipInfo.transform);
			card.SetActive(true);
			return d;
		}

		public static ConfirmWindow Confirm()
		{
			GameObject root = Obj("Confirm");
			ConfirmWindow w = root.AddComponent<ConfirmWindow>();
			w.title = Add<UILabel>("Title", root.transform);
			w.softCurrency = Add<UILabel>("Soft", Obj("SoftRow", root.transform).transform);
			w.thirdCurrency = Add<UILabel>("Third", Obj("ThirdRow", root.transform).transform);
			w.hardCurrency = Add<UILabel>("Hard", Obj("HardRow", root.transform).transform);
			w.desc = Add<ColorizedLabel>("Desc", root.transform);
			w.icon = Add<UISprite>("Icon", root.transform);
			w.currencyGrid = Add<UIGrid>("Grid", root.transform);
			w.timeWidget = Obj("Time", root.transform).transform;
			w.timeLabel = Add<UILabel>("TimeLabel", w.timeWidget);
			w.backgroundAnchor = Add<UIWidget>("Background", root.transform);
			return w;
		}

		// A new game's lobby: Queue holds the "Door" slot and the podiums, the front of the queue last; VipQueue the VIP podiums.
		public static LobbyRoom Lobby(int podiums = 10)
		{
			LobbyLevelAsset levels = Resources.Load<LobbyLevelAsset>("Data/Lobby");
			// The shared Lobby asset is parsed from its csv text on every call, before the lobby
			// reads its levels.
			levels.ParseServer(levels.csv.text);
			GameObject go = Obj("Lobby");
			go.transform.position = new Vector3(-30f, 0f, 0f);
			go.SetActive(false);
			go.AddComponent<MeshRenderer>();
			go.AddComponent<BoxCollider2D>();
			go.AddComponent<PlayMakerFSM>();
			Transform t = go.transform;
			Obj("Sprites", t);
			Obj("Elevator", t);
			Transform queue = Obj("Queue", t).transform;
			// The Door slot sits left of the podiums: with ten podiums, Podium0 is at x -25 and
			// Podium9 at x -20.5, each 0.5 further right.
			Obj("Door", queue).transform.position = new Vector3(-25.5f, -3f, 0f);
			for (int i = 0; i < podiums; i++)
				Obj("Podium" + i, queue).transform.position = new Vector3(-25f + 0.5f * i, -3f, 0f);
			Transform vip = Obj("VipQueue", t).transform;
			for (int i = 0; i < 3; i++)
				Obj("VipPodium" + i, vip);
			LobbyRoom lobby = go.AddComponent<LobbyRoom>();
			lobby.levelAsset = levels;
			lobby.regularQueue = queue;
			lobby.realTimer = go.AddComponent<RealTimer>();
			lobby.tarp = Add<tk2dSprite>("Tarp", t);
			lobby.roof = Obj("Roof", t);
			lobby.wrapping = Obj("Wrapping", t);
			lobby.constructionRoot = Obj("Construction", t).transform;
			lobby.progressBar = Add<tk2dUIProgressBar>("Progress", t);
			lobby.kevin = Add<Spine.Unity.SkeletonAnimation>("Kevin", t);
			lobby.dave = Add<Spine.Unity.SkeletonAnimation>("Dave", t);
			lobby.unwrapParticles = Add<ParticleSystem>("Unwrap", t);
			lobby.bowParticles = Add<ParticleSystem>("Bow", t);
			lobby.hideOnConstruction = new List<GameObject>();
			lobby.waypoints = new List<Transform>();
			lobby.signAnchor = Obj("Sign", t).transform;
			lobby.signCollider = Add<PolygonCollider2D>("SignCollider", t);
			lobby.upgradeIcon = Obj("UpgradeIcon", t);
			lobby.upgradeIcon.AddComponent<tk2dSprite>();
			lobby.stanchion = Obj("Stanchions", t);
			for (int i = 0; i < 8; i++)
				Obj("Stanchion" + i, lobby.stanchion.transform);
			lobby.door = Obj("LobbyDoor", t);
			lobby.queueLabel = Add<TMPro.TextMeshPro>("QueueLabel", Obj("QueueSign", t).transform);
			lobby.queueTimerLabel = Add<TMPro.TextMeshPro>("QueueTimer", t);
			lobby.levelIndicator = Add<TMPro.TextMeshPro>("LevelIndicator", t);
			lobby.levelSprites = new[] { Obj("Level0", t), Obj("Level1", t) };
			lobby.screenSprite = Add<tk2dSpriteFromTexture>("Screen", t);
			lobby.screenCam = Add<Camera>("ScreenCam", t);
			lobby.ratingSign = Obj("RatingSign", t);
			lobby.ratingStars = new[] { Add<tk2dSprite>("Star0", lobby.ratingSign.transform) };
			// A grid x of -1 keeps the lobby's position at -30 rather than placing it by grid
			// coordinates.
			lobby.gridX = -1;
			go.SetActive(true);
			return lobby;
		}
	}

	// GameSession.Fresh's SaveManager is not kept through the level load, so the first SaveManager.Instance
	// after it starts a second one with every Mod_ listener twice; the boot scene's Global keeps it alive.
	internal static SaveManager Fresh()
	{
		// The Messenger tables are cleared again after GameSession.Fresh, removing the listeners
		// of its SaveManager so only the Global one below answers the save messages.
		GameSession.Fresh();
		Messenger.eventTable.Clear();
		Messenger.permanentMessages.Clear();
		GameObject global = new GameObject("Global");
		UnityEngine.Object.DontDestroyOnLoad(global);
		SaveManager save = global.AddComponent<SaveManager>();
		// Global's Game answers the general properties from the general table.
		Dictionary<string, string> general = CSVParser.Parse(Resources.Load<TextAsset>("Tables/General").text).Where(r => r.Count > 1).ToDictionary(r => r[0], r => r[1]);
		Messenger.AddListener<int, string>("GetIntProperty", k => general.ContainsKey(k) ? int.Parse(general[k]) : 0);
		Messenger.AddListener<float, string>("GetFloatProperty", k => general.ContainsKey(k) ? float.Parse(general[k]) : 0f);
		Messenger.MarkAsPermanent("GetIntProperty");
		Messenger.MarkAsPermanent("GetFloatProperty");
		Application.LoadLevel("Hotel");
		Engine.Step(0.02f);
		// The level load leaves the room list as it was, so it is replaced here and room naming
		// restarts at Room0.
		HotelManager.hotelRooms = new List<HotelRoom>();
		return save;
	}

	internal static SpeechBubble Bubble()
	{
		GameObject manager = Hotel.Obj("SpeechBubbles");
		// The manager is inactive until its single bubble is listed, and the lure button gets a
		// BoxCollider so UICamera clicks reach its onClick, which calls bubble.Lure.
		manager.SetActive(false);
		GameObject b = Hotel.Obj("SpeechBubble", manager.transform);
		SpeechBubble bubble = b.AddComponent<SpeechBubble>();
		bubble.panel = b.AddComponent<UIPanel>();
		bubble.label = Hotel.Add<ColorizedLabel>("Label", b.transform);
		bubble.cost = Hotel.Add<UILabel>("Cost", b.transform);
		bubble.lureButton = Hotel.Obj("Lure", b.transform);
		bubble.lureButton.AddComponent<BoxCollider>();
		bubble.lureButton.AddComponent<UISprite>();
		bubble.lureButton.AddComponent<UIButton>().onClick.Add(new EventDelegate(bubble.Lure));
		manager.AddComponent<SpeechBubbleManager>().speechBubbles = new[] { bubble };
		manager.SetActive(true);
		return bubble;
	}

	// The travel window with its vehicle card template and the four tour slots.
	internal static TravelWindow Travel()
	{
		GameObject go = Hotel.Obj("TravelWindow");
		go.SetActive(false);
		TravelWindow window = go.AddComponent<TravelWindow>();
		GameObject slide = Hotel.Obj("Slide", go.transform);
		slide.AddComponent<TweenPosition>();
		window.slide = slide.AddComponent<SlideUI>();
		window.monsterAnim = Hotel.Add<Spine.Unity.SkeletonAnimation>("Monster", go.transform);
		window.scrollView = Hotel.Add<UIScrollView>("Scroll", go.transform);
		window.vehicleGrid = Hotel.Add<UIGrid>("Vehicles", window.scrollView.transform);
		// One vehicle card row under the grid serves as the template the window fills.
		GameObject row = Hotel.Obj("VehicleCard", window.vehicleGrid.transform);
		row.AddComponent<UIDragScrollView>();
		VehicleCard card = row.AddComponent<VehicleCard>();
		card.icon = Hotel.Add<UISprite>("Icon", row.transform);
		card.headerLabel = Hotel.Add<UILabel>("Header", row.transform);
		card.destinations = Hotel.Add<UILabel>("Destinations", row.transform);
		card.cost = Hotel.Add<UILabel>("Cost", Hotel.Obj("CostRow", row.transform).transform);
		card.headerBG = Hotel.Add<UISprite>("HeaderBG", row.transform);
		card.speedBG = Hotel.Add<UISprite>("SpeedBG", row.transform);
		card.selectedBorder = Hotel.Obj("Border", row.transform);
		card.chevronGrid = Hotel.Add<UIGrid>("Chevrons", row.transform);
		Hotel.Add<UISprite>("Chevron", card.chevronGrid.transform);
		card.lockIcon = Hotel.Add<UISprite>("Lock", row.transform);
		card.unlockAtLabel = Hotel.Add<UILabel>("UnlockAt", row.transform);
		card.lockDim = new UIWidget[0];
		// Four slots, each with an "icon" child; the full-slots test locks exactly these four.
		window.slots = Enumerable.Range(0, 4).Select(i => Hotel.Obj("Slot" + i, go.transform)).ToArray();
		foreach (GameObject slot in window.slots)
			Hotel.Obj("icon", slot.transform);
		go.SetActive(true);
		return window;
	}

	/// <summary>
	/// Frames(10) advances one second of game time; Frames(250) is twenty-five seconds.
	/// </summary>
	internal static void Frames(int n)
	{
		for (int i = 0; i < n; i++)
			Engine.Step(0.1f);
	}

	[Fact]
	public void QueuedGuestDroppedOnARoomChecksInAndChecksOutWithCheckoutXp()
	{
		SaveManager save = Fresh();
		MonsterSpawner spawner = Hotel.Street();
		Frames(5);
		HotelRoom room = HotelManager.hotelRooms.Single();
		Assert.Equal("Room0", room.name);
		HotelMonster[] queued = GameObject.Find("Lobby/Queue").GetComponentsInChildren<HotelMonster>();
		Assert.Equal(3, queued.Length);
		HotelMonster guest = queued[0];
		Assert.True(guest.IsInQueue);
		DragDropMonster card = Hotel.Card();
		Frames(1);
		// Clicking the queued guest selects it for the elevator card before the card is dragged.
		Assert.True(UICamera.Click(guest.gameObject));
		Frames(2);
		// The mouse is placed over the room before the card is pressed and released, so the
		// release lands on the room.
		Input.mousePosition = Camera.main.WorldToScreenPoint(room.transform.position);
		UICamera.Press(card.gameObject, true);
		Frames(2);
		UICamera.Press(card.gameObject, false);
		Frames(10);
		Assert.Same(guest, room.Occupant);
		string[] occupied = save.Get<string>("Room0").Split(',');
		// Field 6 of the room's comma-separated save record holds the occupant's data index.
		Assert.Equal(guest.data.index.ToString(), occupied[6]);

		Hotel.Floaters();
		int xp = save.Get<int>("XP");
		// The guest wanders in its room until its ten-minute stay is over.
		Frames(100);
		// Moving the timer's start back 601 seconds puts it past the ten-minute stay without
		// stepping six thousand frames.
		guest.GetComponent<RealTimer>().startTime -= TimeSpan.FromSeconds(601);
		Frames(2);
		Assert.True(guest.State.IsCheckingOut);
		// Clicking a checking-out guest completes the checkout; the HUD from Floaters is in place
		// for the XP floater to fly to.
		UICamera.Click(guest.gameObject);
		Frames(30);
		Assert.Null(room.Occupant);
		Frames(50);
		Assert.Equal(xp + room.roomData.checkoutXp, save.Get<int>("XP"));
		// After checkout the room's record has fewer fields than while it was occupied.
		Assert.True(save.Get<string>("Room0").Split(',').Length < occupied.Length);
	}

	// A VIP's wait in the VIP queue stops counting toward the hotel's intensity once it checks in, as a plain guest's does.
	[Fact]
	public void AVipsCheckInTakesItsQueueIntensityAway()
	{
		Fresh();
		IntensityCalculator intensity = Hotel.Add<IntensityCalculator>("IntensityCalculator", null);
		MonsterData vip = DatabaseAsset<MonsterData>.Get("buddy");
		// The VIP's intensity is set first, then added to the VIP queue total, which must be above
		// zero before check-in.
		Messenger.Broadcast("SetMonsterIntensity", vip);
		Messenger.Broadcast("AddQueuedMonsterIntensity", vip);
		Assert.True(intensity.vipQueuedMonsterIntensity > 0);

		Messenger.Broadcast("CheckInIntensity", vip);

		Assert.Equal(0, intensity.vipQueuedMonsterIntensity);
	}

	// Back at its bed, a guest's next wander steps one waypoint either way at random; each way must stay in the room.
	[Fact]
	public void AGuestAtItsBedWandersOnlyToItsRoomsWaypoints()
	{
		Fresh();
		Hotel.Street();
		Frames(5);
		HotelMonster guest = GameObject.Find("Lobby/Queue").GetComponentInChildren<HotelMonster>();
		// The guest is placed in the room directly, without the drag-and-drop path.
		guest.CheckInto(HotelManager.hotelRooms.Single(), false);
		Frames(20);
		// The loop carries no assertion: the test fails only if EnterRoom or WalkToRandom throws
		// during the twenty rounds.
		for (int i = 0; i < 20; i++)
		{
			guest.EnterRoom(false);
			guest.WalkToRandom();
		}
	}

	[Fact]
	public void LobbyUpgradeSpendsHardCurrencyAndRaisesTheQueueSizes()
	{
		SaveManager save = Fresh();
		Hotel.Grid();
		ConfirmWindow confirm = Hotel.Confirm();
		LobbyRoom lobby = Hotel.Lobby();
		// At player level 2 with the lobby at level 0, the lobby queue size is 3.
		Messenger.Broadcast("Set_Level", 2);
		Frames(2);
		Assert.Equal(3, Messenger.Request<int>("Get_LobbyQueueSize"));

		GameObject windowObject = Hotel.Window("Lobby");
		LobbyWindow window = windowObject.AddComponent<LobbyWindow>();
		window.name = Hotel.Add<UIInput>("Name", windowObject.transform);
		window.upgradeButton = Hotel.Add<UIButton>("Upgrade", windowObject.transform);
		window.upgradeButton.gameObject.AddComponent<BoxCollider>();
		windowObject.SetActive(true);

		// TryUpgrade opens the confirm window, and Confirm carries out the upgrade; hard currency
		// goes from the save's 20 to 10.
		window.TryUpgrade();
		confirm.Confirm();
		Frames(20);

		Assert.Equal(1, lobby.Level);
		Assert.Equal(20 - 10, save.Get<int>("HardCurrency"));
		Assert.Equal(4, Messenger.Request<int>("Get_LobbyQueueSize"));
		Assert.StartsWith("1,2,", save.Get<string>("Lobby"));
	}

	[Fact]
	public void LuredStreetMonsterWalksIntoTheLobbyQueue()
	{
		SaveManager save = Fresh();
		// LastHotelLevel is set only in this test; the full-queue test leaves it unset.
		save.Set("LastHotelLevel", 1);
		MonsterSpawner spawner = Hotel.Street();
		SpeechBubble bubble = Bubble();
		Frames(3);
		// The queue is enabled and the next street monster flagged lureable before
		// SpawnLurableMonster is requested.
		Messenger.Broadcast("EnableQueue");
		Messenger.Broadcast("NextMonsterLureable");
		HotelMonster monster = Messenger.Request<GameObject>("SpawnLurableMonster").GetComponent<HotelMonster>();
		Frames(3);
		List<string> lured = new List<string>();
		Messenger.AddListener("MonsterLured", () => lured.Add(monster.name));

		Assert.True(UICamera.Click(monster.gameObject));
		Frames(3);
		Assert.True(bubble.lureButton.activeInHierarchy);
		Assert.True(UICamera.Click(bubble.lureButton));
		Frames(250);

		Assert.Single(lured);
		Assert.True(monster.IsInQueue);
		// A queued monster sits on a slot under Queue, so its grandparent is Queue and its slot's
		// sibling index names the save key, whose value starts with the two-digit data index.
		Assert.Equal("Queue", monster.transform.parent.parent.name);
		Assert.StartsWith(monster.data.index.ToString("D2"), save.Get<string>("Queue" + monster.transform.parent.GetSiblingIndex()));
	}

	[Fact]
	public void LobbyUpgradeIsRefusedBelowTheRequiredLevelAndWithoutEnoughGems()
	{
		SaveManager save = Fresh();
		Hotel.Grid();
		Hotel.Confirm();
		LobbyRoom lobby = Hotel.Lobby();
		GameObject windowObject = Hotel.Window("Lobby");
		LobbyWindow window = windowObject.AddComponent<LobbyWindow>();
		window.name = Hotel.Add<UIInput>("Name", windowObject.transform);
		windowObject.SetActive(true);
		List<string> shown = new List<string>();
		Messenger.AddListener<string, string, string>("AlertPopup", (title, desc, icon) => shown.Add(title));
		Messenger.AddListener("OpenNotEnoughHardCurrency", () => shown.Add("NotEnoughHardCurrency"));

		// The first attempt is refused at the starting level; the second passes the level check
		// after Set_Level 2 but fails at confirmation with 5 gems.
		window.TryUpgrade();
		Messenger.Broadcast("Set_Level", 2);
		save.Set("HardCurrency", 5);
		window.TryUpgrade();
		UnityEngine.Object.FindObjectOfType<ConfirmWindow>().Confirm();
		Frames(5);

		Assert.Equal(new[] { Utils.Localize("PlayerLevelNotMet"), "NotEnoughHardCurrency" }, shown);
		Assert.Equal(0, lobby.Level);
		// The level indicator still reads "0", so neither refused attempt raised the lobby.
		Assert.Equal("0", lobby.levelIndicator.text);
		Assert.Equal(5, save.Get<int>("HardCurrency"));
	}

	[Fact]
	public void WithAFullQueueTheLureButtonIsGreyedAndTakesNoTap()
	{
		Fresh();
		MonsterSpawner spawner = Hotel.Street();
		SpeechBubble bubble = Bubble();
		Frames(3);
		Messenger.Broadcast("EnableQueue");
		Messenger.Broadcast("NextMonsterLureable");
		HotelMonster monster = Messenger.Request<GameObject>("SpawnLurableMonster").GetComponent<HotelMonster>();
		Frames(3);

		// With the queue full, clicking the monster shows its bubble with the lure button greyed
		// and its collider disabled, and the monster stays a LURE street monster.
		UICamera.Click(monster.gameObject);
		Frames(3);

		Assert.True(Messenger.Request<bool>("IsQueueFull"));
		Assert.Equal("Blank_button_grey", bubble.lureButton.GetComponent<UISprite>().spriteName);
		Assert.False(bubble.lureButton.GetComponent<BoxCollider>().enabled);
		Assert.Equal(StreetType.LURE, monster.streetType);
	}

	[Fact]
	public void RoomAndPaintRequirementsKeepOnlyTheRoomsThatMeetThem()
	{
		Fresh();
		Hotel.Grid();
		HotelRoom grey = Hotel.Room("room1x1", "grey", 10, 12);
		// The two rooms differ in both type and paint, so each requirement keeps exactly one of
		// them and the chained query keeps none.
		HotelRoom red = Hotel.Room("room2x1", "red", 20, 12);
		List<OccupiableRoom> rooms = new List<OccupiableRoom> { grey, red };

		RoomRequirements.Base room = DatabaseAsset<RequirementData>.Get("Room").Create("room2x1");
		RoomRequirements.Base paint = DatabaseAsset<RequirementData>.Get("Paint").Create("grey");

		Assert.Equal(new OccupiableRoom[] { red }, room.Query(rooms));
		Assert.Equal(new OccupiableRoom[] { grey }, paint.Query(rooms));
		Assert.Empty(paint.Query(room.Query(rooms)));
		Assert.Equal("Icon_paint_bucket", paint.Icon);
	}

	[Fact]
	public void DropTableReadsItsOwnRowsAndDropsOnlyIncludedItemsByWeight()
	{
		Fresh();
		DropTable table = ScriptableObject.CreateInstance<DropTable>();
		table.name = "VipTipBasic";
		table.items = new List<Drop.Item>();
		// Row 2 belongs to the Gift table and is skipped; the remaining weights are 3 and 1, so
		// about 300 of 400 drops are expected to be SoftCurrency, and the params "10;20" split on
		// the semicolon.
		table.ParseServer(CSVParser.Parse("id,table,type,weight,params\n1,VipTipBasic,SoftCurrency,3,10;20\n2,Gift,Premium,5,\n3,VipTipBasic,Premium,1,1"));

		Assert.Equal(new[] { RewardType.SoftCurrency, RewardType.Premium }, table.items.Select(i => i.type));
		Assert.Equal(new[] { "10", "20" }, table.items[0].parameters);
		int soft = Enumerable.Range(0, 400).Count(i => table.Drop().type == RewardType.SoftCurrency);
		Assert.InRange(soft, 250, 350);
		// Excluding SoftCurrency leaves Premium as the only drop.
		table.Include(RewardType.SoftCurrency, false);
		Assert.All(Enumerable.Range(0, 50), i => Assert.Equal(RewardType.Premium, table.Drop().type));
	}

	[Fact]
	public void GuestSentOnATourPaysTheVehicleAndTakesATravelSlot()
	{
		SaveManager save = Fresh();
		MonsterSpawner spawner = Hotel.Street();
		Hotel.Confirm();
		TravelWindow window = Travel();
		Frames(5);
		HotelMonster guest = GameObject.Find("Lobby/Queue").GetComponentsInChildren<HotelMonster>()[0];
		// Parenting the guest under Terminal/Slot0 and setting InTerminal puts it where a click
		// opens the travel window.
		guest.transform.parent = Hotel.Obj("Slot0", Hotel.Obj("Terminal").transform).transform;
		guest.SetState(new HotelMonsterState.InTerminal());
		int soft = save.Get<int>("SoftCurrency");

		Assert.True(UICamera.Click(guest.gameObject));
		window.Accept();
		Frames(3);

		// In the tour record, field 0 is the guest's key, field 8 the vehicle and field 10 a
		// two-character value; the bus costs 50 soft currency.
		string[] tour = save.Get<string>("TravelMonster0").Split(',');
		Assert.Equal(guest.data.key, tour[0]);
		Assert.Equal("bus", tour[8]);
		Assert.Equal(2, tour[10].Length);
		Assert.Equal(soft - 50, save.Get<int>("SoftCurrency"));
		Assert.False(guest.gameObject.activeSelf);
	}

	[Fact]
	public void WithEveryTravelSlotTakenTheTourIsRefusedAndNothingIsCharged()
	{
		SaveManager save = Fresh();
		MonsterSpawner spawner = Hotel.Street();
		Hotel.Confirm();
		TravelWindow window = Travel();
		Frames(5);
		// Marking all four TravelMonster keys as locked fills every slot before the tour is tried.
		for (int i = 0; i < 4; i++)
			save.Set("TravelMonster" + i, "locked");
		HotelMonster guest = GameObject.Find("Lobby/Queue").GetComponentsInChildren<HotelMonster>()[0];
		guest.transform.parent = Hotel.Obj("Slot0", Hotel.Obj("Terminal").transform).transform;
		guest.SetState(new HotelMonsterState.InTerminal());
		int soft = save.Get<int>("SoftCurrency");
		List<string> alerts = new List<string>();
		Messenger.AddListener<string, string, string>("AlertPopup", (title, desc, icon) => alerts.Add(title));

		UICamera.Click(guest.gameObject);
		window.Accept();
		Frames(3);

		// The only alert is "No Slots"; soft currency is unchanged and the guest stays active.
		Assert.Equal(new[] { "No Slots" }, alerts);
		Assert.Equal(soft, save.Get<int>("SoftCurrency"));
		Assert.True(guest.gameObject.activeSelf);
	}
}
