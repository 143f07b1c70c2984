using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using Xunit;

/// <summary>
/// xUnit makes a new instance of this class for each test and calls Dispose after it, so the screen
/// is reset between every two tests.
/// </summary>
public class BuildingJobsTests : System.IDisposable
{
	// HotelManager turns the screen to landscape; the next test starts from the default portrait screen.
	public void Dispose()
	{
		Screen.orientation = ScreenOrientation.Portrait;
		Screen.autorotateToPortrait = true;
		Screen.autorotateToPortraitUpsideDown = true;
	}

	// The Hotel scene's objects that the building jobs rest on, with their inspector values, and the
	// boot scene's GameInitialization and general properties behind them.
	internal class Hotel
	{
		public HotelManager manager;
		public SaveManager save;
		public ConfirmWindow confirm;
		/// <summary>
		/// Each button sits on the UI camera's layer and carries a BoxCollider, so a UICamera click
		/// can hit it: confirmButton sends "ConfirmNewRoom" and facadeConfirmButton sends
		/// "ConfirmFacades".
		/// </summary>
		public GameObject confirmButton;
		public GameObject facadeConfirmButton;
		/// <summary>
		/// DragTo uses main to turn world points into screen points; ui draws only the UI layer.
		/// </summary>
		public Camera main;
		public Camera ui;
		/// <summary>
		/// uiRoot's first child is the UI camera, made in Scene before the HUD, so the window
		/// helpers that copy GetChild(0)'s layer put their objects on the UI layer, where the UI
		/// camera sees and hits them.
		/// </summary>
		public Transform uiRoot;

		/// <summary>
		/// SetParent with worldPositionStays false keeps the new object at zero local position
		/// under its parent.
		/// </summary>
		public static GameObject Obj(string name, Transform parent = null)
		{
			GameObject go = new GameObject(name);
			if (parent != null)
				go.transform.SetParent(parent, false);
			return go;
		}

		public static T Add<T>(string name, Transform parent = null) where T : Component
		{
			return Obj(name, parent).AddComponent<T>();
		}

		/// <summary>
		/// Answers the game's property requests from the General table. Each row with more than two
		/// cells maps its first cell to its second, and a later row with the same key overwrites an
		/// earlier one. A key that is not in the table gives 0, 0f or null.
		/// </summary>
		internal static void Properties()
		{
			Dictionary<string, string> values = new Dictionary<string, string>();
			foreach (List<string> row in CSVParser.Parse(Resources.Load<TextAsset>("Tables/General").text))
			{
				if (row.Count > 2)
					values[row[0]] = row[1];
			}
			// Floats parse with the invariant culture, so a '.' decimal reads the same under any
			// system locale; int.Parse throws on a cell that is not a whole number.
			Messenger.AddListener<int, string>("GetIntProperty", k => values.ContainsKey(k) ? int.Parse(values[k]) : 0);
			Messenger.AddListener<float, string>("GetFloatProperty", k => values.ContainsKey(k) ? float.Parse(values[k], CultureInfo.InvariantCulture) : 0f);
			Messenger.AddListener<string, string>("GetStringProperty", k => values.ContainsKey(k) ? values[k] : null);
		}

		/// <summary>
		/// Writes savedRooms into the save before GameInitialization and the scene objects are
		/// made, so the hotel loads with those rooms.
		/// </summary>
		public static Hotel Build(params string[] savedRooms)
		{
			// The boot scene keeps the save manager on "Global" through the level load; GameSession's
			// was destroyed by it, so a kept one takes its place before the scene is loaded again.
			Messenger.eventTable.Clear();
			// Emptying both Messenger tables leaves no handler from an earlier test or scene to
			// answer after the reload; every listener a test needs has to be added after Build.
			Messenger.permanentMessages.Clear();
			Object.DontDestroyOnLoad(SaveManager.Instance.gameObject);
			FinishedTutorials();
			Application.LoadLevel("Hotel");
			// Unity's LoadLevel takes effect at the end of the frame, so one short engine step
			// comes between it and writing the rooms.
			Engine.Step(0.02f);
			// Room keys count from 0 in argument order: Build(a, b) stores a as Room0 and b as
			// Room1.
			for (int i = 0; i < savedRooms.Length; i++)
				SaveManager.Instance.Set("Room" + i, savedRooms[i]);
			Properties();
			// GameInitialization is added after Properties, so the property listeners already
			// exist when its Awake runs.
			Obj("Global").AddComponent<GameInitialization>().loadType = GameInitialization.LoadType.Local;
			Hotel h = Scene();
			// Half a second of game time lets the hotel manager start on its next frame before the
			// test acts.
			GameSession.Step(0.5f);
			return h;
		}

		// The boot scene's tutorial manager, kept through the next level load, with every tutorial finished.
		internal static void FinishedTutorials()
		{
			SaveManager.Instance.Set("TutorialMask", "FFFFFG");
			GameObject tutorials = Obj("Tutorials");
			// The object stays inactive while the manager is added and its asset set, so the
			// manager's Awake and OnEnable run only at SetActive(true), with the asset already in
			// place.
			tutorials.SetActive(false);
			tutorials.AddComponent<TutorialManager>().asset = Resources.Load<TutorialAsset>("Data/Tutorials");
			// Build calls this before LoadLevel, so DontDestroyOnLoad carries the manager through
			// that load.
			Object.DontDestroyOnLoad(tutorials);
			tutorials.SetActive(true);
		}

		// The Hotel scene's own objects, on what the boot scene (or Build in its place) holds.
		internal static Hotel Scene()
		{
			Hotel h = new Hotel();
			h.save = SaveManager.Instance;
			// Reflection resets LockedGridSpace's static maskString to null, so no value is left
			// from an earlier test in this process; GetField finds it without binding flags
			// because it is public.
			typeof(LockedGridSpace).GetField("maskString").SetValue(null, null);
			GameObject top = Obj("TopBound", Obj("CameraBounds").transform);
			top.transform.position = new Vector3(89f, 60f, 0f);
			top.AddComponent<BoxCollider2D>();

			GameObject uiRoot = Obj("UI Root");
			uiRoot.AddComponent<UIRoot>();
			h.uiRoot = uiRoot.transform;
			GameObject uiCam = Obj("Camera", uiRoot.transform);
			// The UI camera sits on the UI layer and draws only that layer, while View's main
			// camera draws every layer but UI, so each object is seen by exactly one of them.
			uiCam.layer = LayerMask.NameToLayer("UI");
			h.ui = uiCam.AddComponent<Camera>();
			h.ui.cullingMask = 1 << LayerMask.NameToLayer("UI");
			uiCam.AddComponent<UICamera>();
			// A fresh run's UI layer stack, with the HUD as its base layer.
			typeof(UIElement).GetField("stack", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, null);
			GameObject hud = Obj("HUD", uiRoot.transform);
			// The HUD stays inactive while Layer adds its panel and element, so the element's
			// Awake and OnEnable see mainLayer "Base" only when SetActive(true) runs them.
			hud.SetActive(false);
			Layer(hud, "Base");
			hud.SetActive(true);

			h.confirm = Confirm(uiRoot.transform);
			h.confirmButton = Obj("Confirm", uiRoot.transform);
			h.confirmButton.layer = uiCam.layer;
			h.confirmButton.AddComponent<BoxCollider>();
			h.confirmButton.AddComponent<EventMessage>().onClickMessage = "ConfirmNewRoom";
			h.facadeConfirmButton = Obj("Confirm", Obj("FacadeConfirmDeny", uiRoot.transform).transform);
			h.facadeConfirmButton.layer = uiCam.layer;
			h.facadeConfirmButton.AddComponent<BoxCollider>();
			h.facadeConfirmButton.AddComponent<EventMessage>().onClickMessage = "ConfirmFacades";

			// The Hotel scene has no travel timers or service rooms here, so View gets empty
			// arrays.
			h.manager = View(new RealTimer[0], new ServiceRoom[0], out h.main);
			return h;
		}

		// The hotel view as the Hotel scene holds it: the main camera with its drag, the grid, the room and
		// facade roots, the facade manager, the lobby with its spawner, and the hotel manager over them with
		// its travel timers and service rooms, which starts on the next frame.
		internal static HotelManager View(RealTimer[] travelTrackers, ServiceRoom[] serviceRooms, out Camera main)
		{
			GameObject cam = Obj("Main Camera");
			// The MainCamera tag makes this camera Camera.main.
			cam.tag = "MainCamera";
			// An orthographic camera at (89, 21) puts that world point at the screen's center,
			// which is where most tests drop their rooms.
			cam.transform.position = new Vector3(89f, 21f, -10f);
			main = cam.AddComponent<Camera>();
			main.cullingMask = ~(1 << LayerMask.NameToLayer("UI"));
			cam.AddComponent<BoxCollider2D>();
			// The kinematic body carries the camera's 2D collider without physics pushing it.
			cam.AddComponent<Rigidbody2D>().isKinematic = true;
			tk2dCamera tkCam = cam.AddComponent<tk2dCamera>();
			cam.AddComponent<UICamera>();
			// CameraDrag is added while the camera is inactive, so drag.mainCamera is set before
			// CameraDrag's Awake and OnEnable run.
			cam.SetActive(false);
			CameraDrag drag = cam.AddComponent<CameraDrag>();
			drag.mainCamera = tkCam;
			cam.SetActive(true);

			GameObject gridObject = Obj("HotelGrid");
			gridObject.tag = "HotelGrid";
			HotelGrid grid = gridObject.AddComponent<HotelGrid>();
			// nodeSize 1 gives one grid node per world unit.
			grid.nodeSize = 1f;

			GameObject root = Obj("HotelRoot");
			Obj("Rooms", root.transform);
			Obj("Facades", root.transform);

			GameObject facades = Obj("FacadeManager");
			// The object stays inactive until all of the FacadeManager's references are set, the
			// same pattern as the HUD and camera above.
			facades.SetActive(false);
			FacadeManager facadeManager = facades.AddComponent<FacadeManager>();
			facadeManager.mainCamera = main;
			facadeManager.hotelGrid = grid;
			facadeManager.handlesRoot = Obj("Handles", facades.transform);
			facadeManager.rowBorder = Add<tk2dSlicedSprite>("RowBorder", facades.transform);
			facadeManager.costLabel = Add<UILabel>("Cost", facades.transform);
			facadeManager.basicFacade = Resources.Load<Facade>("BasicFacade");
			facadeManager.dynamicFacade = Resources.Load<Facade>("DynamicFacade");
			facades.SetActive(true);

			GameObject lobby = Obj("Lobby");
			Obj("Queue", lobby.transform);
			Obj("VipPodium0", Obj("VipQueue", lobby.transform).transform);
			GameObject spawnerObject = Obj("MonsterSpawner");
			MonsterSpawner spawner = spawnerObject.AddComponent<MonsterSpawner>();
			spawner.csv = Resources.Load<TextAsset>("Tables/MonsterSpawner");
			spawner.monsterPrefab = Resources.Load<HotelMonster>("Guests/HotelMonster");
			spawner.spawnLevelAsset = Resources.Load<SpawnLevelAsset>("Data/SpawnLevels");
			spawner.lureCostWeights = new float[3];

			GameObject managerObject = Obj("HotelManager");
			// HotelManager gets every reference before SetActive(true), so its Awake and OnEnable
			// find them all.
			managerObject.SetActive(false);
			HotelManager manager = managerObject.AddComponent<HotelManager>();
			manager.mainCamera = drag;
			manager.hotelGrid = grid;
			manager.monsterSpawner = spawner;
			manager.facadeManager = facadeManager;
			manager.travelTrackers = travelTrackers;
			manager.actualServiceRooms = serviceRooms;
			manager.cloudRoot = Obj("Clouds", Obj("Sky").transform).transform;
			manager.lockedSpacesCSV = Resources.Load<TextAsset>("Tables/LockedSpaces");
			manager.lockedSpacePrefab = Resources.Load<LockedGridSpace>("LockedSpace");
			manager.hotelFurniture = Resources.Load<HotelFurniture>("HotelFurniture");
			managerObject.SetActive(true);
			return manager;
		}

		/// <summary>
		/// Callers add this while go is inactive, so the element starts with mainLayer set, an
		/// empty otherLayers list and hotel input allowed.
		/// </summary>
		public static UIElement Layer(GameObject go, string layer)
		{
			go.AddComponent<UIPanel>();
			UIElement element = go.AddComponent<UIElement>();
			element.mainLayer = layer;
			element.otherLayers = new List<string>();
			element.allowHotelInput = true;
			return element;
		}

		/// <summary>
		/// Builds a ConfirmWindow with a label or widget for each field it fills. Tests read
		/// hardCurrency.text from it and call its Confirm() directly instead of clicking a button.
		/// </summary>
		static ConfirmWindow Confirm(Transform parent)
		{
			GameObject root = Obj("ConfirmWindow", parent);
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

		// The build menu with one row to copy, as the Build window holds it.
		public BuildMenu BuildMenu()
		{
			GameObject go = Obj("BuildMenu", uiRoot);
			go.layer = uiRoot.GetChild(0).gameObject.layer;
			// The menu stays inactive until its fields and the template row under itemGrid are all
			// in place.
			go.SetActive(false);
			Layer(go, "Build");
			BuildMenu menu = go.AddComponent<BuildMenu>();
			menu.header = Add<UILabel>("Header", go.transform);
			menu.headerIcon = Add<UISprite>("HeaderIcon", go.transform);
			menu.scrollView = Add<UIScrollView>("Scroll", go.transform);
			menu.itemGrid = Add<UITable>("Items", menu.scrollView.transform);
			menu.centerOnChild = menu.itemGrid.gameObject.AddComponent<UICenterOnChild>();
			menu.roomIndicator = Add<UILabel>("RoomCount", go.transform);
			menu.amenityIndicator = Add<UILabel>("AmenityCount", go.transform);
			menu.boxedIndicator = Add<UILabel>("BoxedCount", go.transform);
			menu.facadeIndicator = Add<UILabel>("FacadeCount", go.transform);
			menu.divider = Obj("Divider", menu.itemGrid.transform);
			// DragOut later finds entries by key, such as "room1x1" or "brick", under itemGrid, so
			// those entries come from this row, not from the row's own name "Item".
			GameObject row = Obj("Item", menu.itemGrid.transform);
			row.layer = go.layer;
			// The BoxCollider lets UICamera drags hit the row.
			row.AddComponent<BoxCollider>();
			BuildMenuItem item = row.AddComponent<BuildMenuItem>();
			item.title = Add<UILabel>("Title", row.transform);
			item.desc = Add<UILabel>("Desc", row.transform);
			item.naIcon = Obj("NA", row.transform);
			item.softCost = Add<UILabel>("Soft", row.transform);
			item.thirdCost = Add<UILabel>("Third", row.transform);
			item.lockLabel = Add<UILabel>("Lock", row.transform);
			item.newIndicator = Add<UISprite>("New", row.transform);
			item.button = row.AddComponent<UIButton>();
			item.border = Add<UISprite>("Border", row.transform);
			item.time = Add<UILabel>("Time", row.transform);
			item.limit = Add<UILabel>("Limit", row.transform);
			item.thumbnail = Add<UISprite>("Thumbnail", row.transform);
			go.SetActive(true);
			// The 0.1 s step lets the menu start before a test broadcasts "OpenBuild".
			GameSession.Step(0.1f);
			return menu;
		}

		// The build permit window with three permit tiers: 4 rooms, then 6 for 3 blueprints, then 8 for 6.
		public BuildPermitWindow PermitWindow()
		{
			GameObject go = Obj("BuildPermit", uiRoot);
			go.layer = uiRoot.GetChild(0).gameObject.layer;
			go.SetActive(false);
			BuildPermitWindow w = go.AddComponent<BuildPermitWindow>();
			w.acceptButton = Add<UIButton>("Accept", go.transform);
			w.acceptButton.gameObject.layer = go.layer;
			w.acceptButton.gameObject.AddComponent<BoxCollider>();
			// Accept calls w.Upgrade through onClick, so a UICamera click on it runs the upgrade.
			w.acceptButton.onClick.Add(new EventDelegate(w.Upgrade));
			w.hardCurrency = Obj("HardCurrency", go.transform);
			w.neededHC = Add<UILabel>("NeededHC", w.hardCurrency.transform);
			w.currentRooms = Add<UILabel>("Rooms", go.transform);
			w.currentPermits = Add<UILabel>("Permits", Obj("PermitRow", go.transform).transform);
			w.nextMax = Add<UILabel>("NextMax", go.transform);
			w.maxLabel = Add<UILabel>("MaxLabel", go.transform);
			w.bottomTable = Add<UITable>("Bottom", go.transform);
			w.checkMark = Add<UISprite>("Check", go.transform);
			// Worked case: with 5 blueprints and MaxRooms 4, accepting moves to the second tier,
			// which leaves 5 - 3 = 2 blueprints and MaxRooms 6, after which the window shows 8 as
			// the next max.
			w.blueprintLevels = new[]
			{
				new BuildPermitWindow.BlueprintLevel { roomCapacity = 4, requiredBlueprints = 0 },
				new BuildPermitWindow.BlueprintLevel { roomCapacity = 6, requiredBlueprints = 3 },
				new BuildPermitWindow.BlueprintLevel { roomCapacity = 8, requiredBlueprints = 6 }
			};
			go.SetActive(true);
			GameSession.Step(0.1f);
			return w;
		}

		// The builders that vacuum the smog away.
		public SmogRemoval SmogRemoval()
		{
			GameObject go = Obj("SmogRemoval");
			go.SetActive(false);
			SmogRemoval removal = go.AddComponent<SmogRemoval>();
			// Both builders share the one BuildersData skeleton asset.
			Spine.Unity.SkeletonDataAsset builders = Resources.Load<Spine.Unity.SkeletonDataAsset>("Skeletons/BuildersData");
			removal.kevin = Add<Spine.Unity.SkeletonAnimation>("Kevin", go.transform);
			removal.dave = Add<Spine.Unity.SkeletonAnimation>("Dave", go.transform);
			removal.kevin.skeletonDataAsset = builders;
			removal.dave.skeletonDataAsset = builders;
			go.SetActive(true);
			GameSession.Step(0.1f);
			return removal;
		}

		// Drags a build menu entry out to the left, then on to the given world point, and lets go.
		public GameObject DragOut(BuildMenu menu, string key, Vector3 world)
		{
			// The 120-pixel pull to the left takes the entry out of the menu. The object the
			// finger then holds, UICamera.currentTouch.pressed, is what goes on to DragTo and is
			// returned; tests read a HotelRoom or a Facade from it, not the menu row.
			UICamera.Drag(menu.itemGrid.transform.Find(key).gameObject, new Vector2(-120f, 0f));
			GameObject dragged = UICamera.currentTouch.pressed;
			DragTo(dragged, world);
			return dragged;
		}

		// Moves the finger that holds go on to the given world point and lets go.
		public void DragTo(GameObject go, Vector3 world)
		{
			// The delta is the target's screen point minus the last touch position, so the finger
			// ends exactly over world.
			UICamera.Drag(go, (Vector2)main.WorldToScreenPoint(world) - UICamera.lastTouchPosition);
			// The step lets the drag be handled before the finger lifts.
			GameSession.Step(0.2f);
			UICamera.Press(go, false);
		}
	}

	// A built, unoccupied 1x1 room at the given grid node, as HotelRoom saves it.
	const string SavedRoom = "2,2,{0},{1},_,0,0,0,False,0,0,nnnn,";

	/// <summary>
	/// Reads a saved string through the "GetString" request; in the tests below a room key that is
	/// no longer used reads back as "".
	/// </summary>
	static string Saved(string key)
	{
		return Messenger.Request<string, string>("GetString", key);
	}

	/// <summary>
	/// The room takes 150 soft, 1000 down to 850. It is saved as Room1, since the hotel already
	/// holds one room (the permit window shows "1/4"). While it is BUILDING, its save's second
	/// field is 1; after 60 s are skipped it is 3, and a click brings it to COMPLETE and sends
	/// BuiltRoom once.
	/// </summary>
	[Fact]
	public void BuildingARoomSpendsSoftCurrencyRunsTheTimerUnwrapsAndSavesIt()
	{
		GameSession.Fresh();
		Hotel hotel = Hotel.Build();
		BuildMenu menu = hotel.BuildMenu();
		List<string> built = new List<string>();
		Messenger.AddListener<string>("BuiltRoom", built.Add);

		Messenger.Broadcast("OpenBuild");
		HotelRoom room = hotel.DragOut(menu, "room1x1", new Vector3(89f, 21f, 0f)).GetComponent<HotelRoom>();
		UICamera.Click(hotel.confirmButton);
		GameSession.Step(0.5f);
		Assert.Equal(850, hotel.save.Get<int>("SoftCurrency"));
		Assert.Equal(BuildState.BUILDING, room.buildState);
		Assert.StartsWith("2,1,86,18,", Saved("Room1"));

		Messenger.Broadcast("SkipAhead", 60);
		GameSession.Step(0.5f);
		Assert.StartsWith("2,3,86,18,", Saved("Room1"));
		UICamera.Click(room.gameObject);
		GameSession.Step(1f);
		Assert.Equal(BuildState.COMPLETE, room.buildState);
		Assert.Equal(new[] { "room1x1" }, built);
	}

	/// <summary>
	/// Unwrapping sends one XP float and saves the second field as 2. After the save and reload the
	/// room comes back COMPLETE, and clicking it again adds no float.
	/// </summary>
	[Fact]
	public void AnUnwrapped1x1RoomIsSavedCompleteAndPaysNoXpAgainAfterAReload()
	{
		GameSession.Fresh();
		Hotel hotel = Hotel.Build();
		BuildMenu menu = hotel.BuildMenu();
		List<FloatToUI.Type> floats = new List<FloatToUI.Type>();
		Messenger.AddListener<FloatToUI.Type, int, string, GameObject>("SpawnFloatToUI", (type, amount, icon, target) => floats.Add(type));
		Messenger.Broadcast("OpenBuild");
		GameObject room = hotel.DragOut(menu, "room1x1", new Vector3(89f, 21f, 0f));
		UICamera.Click(hotel.confirmButton);
		Messenger.Broadcast("SkipAhead", 60);
		GameSession.Step(0.5f);
		UICamera.Click(room);
		GameSession.Step(1f);
		Assert.Equal(new[] { FloatToUI.Type.XP }, floats);
		Assert.StartsWith("2,2,86,18,", Saved("Room1"));

		// A restart: the save is written out and a new save manager reads it back.
		Messenger.Broadcast("SaveData");
		Object.DestroyImmediate(hotel.save.gameObject);
		Hotel.Build();
		// The listener is added again because Build has cleared Messenger's tables.
		Messenger.AddListener<FloatToUI.Type, int, string, GameObject>("SpawnFloatToUI", (type, amount, icon, target) => floats.Add(type));
		room = GameObject.Find("HotelRoot/Rooms/Room1");
		Assert.Equal(BuildState.COMPLETE, room.GetComponent<HotelRoom>().buildState);
		UICamera.Click(room);
		GameSession.Step(1f);
		Assert.Single(floats);
	}

	/// <summary>
	/// A room whose save still reads 3 in its second field comes back as RIBBON after a reload, and
	/// a click still brings it to COMPLETE.
	/// </summary>
	[Fact]
	public void ARoomFinishedButNotUnwrappedLoadsWrappedAfterARestartAndUnwraps()
	{
		GameSession.Fresh();
		Hotel hotel = Hotel.Build();
		BuildMenu menu = hotel.BuildMenu();
		Messenger.Broadcast("OpenBuild");
		hotel.DragOut(menu, "room1x1", new Vector3(89f, 21f, 0f));
		UICamera.Click(hotel.confirmButton);
		Messenger.Broadcast("SkipAhead", 60);
		GameSession.Step(0.5f);
		Assert.StartsWith("2,3,", Saved("Room1"));

		Messenger.Broadcast("SaveData");
		Object.DestroyImmediate(hotel.save.gameObject);
		Hotel.Build();
		HotelRoom room = GameObject.Find("HotelRoot/Rooms/Room1").GetComponent<HotelRoom>();
		Assert.Equal(BuildState.RIBBON, room.buildState);
		UICamera.Click(room.gameObject);
		GameSession.Step(1f);
		Assert.Equal(BuildState.COMPLETE, room.buildState);
	}

	/// <summary>
	/// With 100 soft against the room's 150, confirming sends NotEnoughMoney once, shows 2 hard in
	/// the confirm window, spends nothing and leaves gridX at -1. Confirm() then takes all 100 soft
	/// and 2 of the 20 hard, leaving 18, and building starts.
	/// </summary>
	[Fact]
	public void WithTooLittleSoftCurrencyTheShortfallIsOfferedForHardCurrency()
	{
		GameSession.Fresh();
		Hotel hotel = Hotel.Build();
		BuildMenu menu = hotel.BuildMenu();
		Messenger.Broadcast("Set_SoftCurrency", 100);
		int notEnough = 0;
		Messenger.AddListener("NotEnoughMoney", () => { notEnough++; });

		Messenger.Broadcast("OpenBuild");
		HotelRoom room = hotel.DragOut(menu, "room1x1", new Vector3(89f, 21f, 0f)).GetComponent<HotelRoom>();
		UICamera.Click(hotel.confirmButton);
		Assert.Equal(1, notEnough);
		Assert.Equal("2", hotel.confirm.hardCurrency.text);
		Assert.Equal(100, hotel.save.Get<int>("SoftCurrency"));
		Assert.Equal(-1, room.gridX);

		hotel.confirm.Confirm();
		Assert.Equal(0, hotel.save.Get<int>("SoftCurrency"));
		Assert.Equal(18, hotel.save.Get<int>("HardCurrency"));
		Assert.Equal(BuildState.BUILDING, room.buildState);
	}

	[Fact]
	public void AMovedRoomIsSavedAtItsNewPlaceAndDeletingOneRenumbersTheRest()
	{
		GameSession.Fresh();
		// The two saved rooms at nodes (86, 12) and (92, 12) become Room0 and Room1.
		Hotel hotel = Hotel.Build(string.Format(SavedRoom, 86, 12), string.Format(SavedRoom, 92, 12));
		GameObject room1 = GameObject.Find("HotelRoot/Rooms/Room1");

		UICamera.Click(room1);
		// The click selects Room1, and the press holds the finger on it so DragTo can move it; the
		// drop at (89, 21) saves it at node (86, 18).
		UICamera.Press(room1, true);
		hotel.DragTo(room1, new Vector3(89f, 21f, 0f));
		Assert.Equal(string.Format(SavedRoom, 86, 18), Saved("Room1"));

		// Deleting Room0 renames the moved room to Room0, moves its save to that key and leaves
		// Room1 empty.
		Messenger.Broadcast("SetCurrentRoom", GameObject.Find("HotelRoot/Rooms/Room0").GetComponent<GridObject>());
		Messenger.Broadcast("DeleteCurrentRoom");
		Assert.Equal("Room0", room1.name);
		Assert.Equal(string.Format(SavedRoom, 86, 18), Saved("Room0"));
		Assert.Equal("", Saved("Room1"));
	}

	/// <summary>
	/// Holding 5 blueprints, the accept spends the second tier's 3. Once the window has moved on to
	/// the 8-room tier it prices the missing blueprints at 20 hard.
	/// </summary>
	[Fact]
	public void UpgradingTheBuildPermitSpendsBlueprintsAndRaisesMaxRooms()
	{
		GameSession.Fresh();
		Hotel hotel = Hotel.Build();
		Messenger.Broadcast("Set_Blueprints", 5);
		BuildPermitWindow window = hotel.PermitWindow();

		Messenger.Broadcast("OpenBuildPermit");
		Assert.Equal("1/4", window.currentRooms.text);
		UICamera.Click(window.acceptButton.gameObject);
		Assert.Equal(2, hotel.save.Get<int>("Blueprints"));
		Assert.Equal(6, hotel.save.Get<int>("MaxRooms"));
		Assert.Equal("8", window.nextMax.text);
		Assert.Equal("20", window.neededHC.text);
	}

	/// <summary>
	/// With 1 of the 3 blueprints needed, the button is disabled, so the click changes neither
	/// Blueprints nor MaxRooms. The 10 hard here and the 20 above both come to 5 per missing
	/// blueprint: 2 missing here, 4 there.
	/// </summary>
	[Fact]
	public void WithTooFewBlueprintsThePermitCannotBeAcceptedAndShowsTheHardPrice()
	{
		GameSession.Fresh();
		Hotel hotel = Hotel.Build();
		Messenger.Broadcast("Set_Blueprints", 1);
		BuildPermitWindow window = hotel.PermitWindow();

		Messenger.Broadcast("OpenBuildPermit");
		UICamera.Click(window.acceptButton.gameObject);
		Assert.False(window.acceptButton.isEnabled);
		Assert.Equal("10", window.neededHC.text);
		Assert.Equal(1, hotel.save.Get<int>("Blueprints"));
		Assert.Equal(4, hotel.save.Get<int>("MaxRooms"));
	}

	/// <summary>
	/// MaxRooms 8 matches the last tier, so the accept button is deactivated, nextMax stays at 8
	/// and maxLabel carries the maxed text.
	/// </summary>
	[Fact]
	public void AtTheLastPermitTierTheWindowShowsItIsMaxed()
	{
		GameSession.Fresh();
		Hotel hotel = Hotel.Build();
		Messenger.Broadcast("Set_MaxRooms", 8);
		BuildPermitWindow window = hotel.PermitWindow();

		Messenger.Broadcast("OpenBuildPermit");
		Assert.False(window.acceptButton.gameObject.activeSelf);
		Assert.Equal("8", window.nextMax.text);
		Assert.Equal("MaxedRooms", window.maxLabel.text);
	}

	/// <summary>
	/// Clicking LockedSpace0 must log no exception. Confirming then spends 200 soft, sets bit 0 of
	/// the GridSpaces mask and frees node (98, 12). Within 3 s a hard-currency float and then an XP
	/// float are sent, and the smog object is destroyed.
	/// </summary>
	[Fact]
	public void ClearingSmogSpendsItsCostFreesTheGridSpaceAndDropsTheBalloonPrize()
	{
		GameSession.Fresh();
		Hotel hotel = Hotel.Build();
		hotel.SmogRemoval();
		List<FloatToUI.Type> floats = new List<FloatToUI.Type>();
		Messenger.AddListener<FloatToUI.Type, int, string, GameObject>("SpawnFloatToUI", (type, amount, icon, target) => floats.Add(type));
		GameObject smog = GameObject.Find("Sky/Clouds/LockedSpace0");
		List<string> errors = new List<string>();
		// Only Exception-type messages are collected, and the handler comes off right after the
		// click, so logs from later steps are not counted.
		Application.LogCallback log = (text, stack, type) => { if (type == LogType.Exception) errors.Add(text); };
		Application.logMessageReceived += log;

		UICamera.Click(smog);
		Application.logMessageReceived -= log;
		Assert.Empty(errors);
		hotel.confirm.Confirm();
		GameSession.Step(3f);
		Assert.Equal(800, hotel.save.Get<int>("SoftCurrency"));
		Assert.True(new BitmaskString(Saved("GridSpaces")).IsSet(0));
		Assert.False(hotel.manager.hotelGrid.IsNodeOccupied(98, 12));
		Assert.Equal(new[] { FloatToUI.Type.HardCurrency, FloatToUI.Type.XP }, floats);
		// A destroyed UnityEngine.Object converts to false, so Assert.False passes once the object
		// is gone; the tests below check removal the same way.
		Assert.False(smog);
	}

	/// <summary>
	/// LockedSpace1 holds node (98, 18), above the (98, 12) that LockedSpace0 frees. While the
	/// lower smog stands, a click raises no ConfirmPopup and the node stays occupied.
	/// </summary>
	[Fact]
	public void SmogWithSmogBelowItIsLockedAndIgnoresTaps()
	{
		GameSession.Fresh();
		Hotel hotel = Hotel.Build();
		int popups = 0;
		Messenger.AddListener<ConfirmInfo>("ConfirmPopup", info => { popups++; });

		UICamera.Click(GameObject.Find("Sky/Clouds/LockedSpace1"));
		Assert.Equal(0, popups);
		Assert.True(hotel.manager.hotelGrid.IsNodeOccupied(98, 18));
	}

	/// <summary>
	/// The level is raised to 8 before the menu is built. Dropped at (87, 19), the brick facade
	/// ends at gridX 86, costs 20 soft and becomes the current facade, and it is added to the
	/// Facades save.
	/// </summary>
	[Fact]
	public void AFacadeDraggedOutOfTheBuildMenuIsPlacedPaidForAndSaved()
	{
		GameSession.Fresh();
		Hotel hotel = Hotel.Build();
		Messenger.Broadcast("Set_Level", 8);
		BuildMenu menu = hotel.BuildMenu();

		Messenger.Broadcast("OpenBuild");
		Messenger.Broadcast("OpenBuildTab", "Facades");
		Facade facade = hotel.DragOut(menu, "brick", new Vector3(87f, 19f, 0f)).GetComponent<Facade>();
		UICamera.Click(hotel.facadeConfirmButton);
		Assert.Equal(980, hotel.save.Get<int>("SoftCurrency"));
		Assert.Equal(86, facade.gridX);
		Assert.Equal("005612,1G", Saved("Facades"));
		Assert.Same(facade, Messenger.Request<Facade>("GetCurrentFacade"));
	}

	/// <summary>
	/// The room2x1 template dropped at (92, 15) covers both saved 1x1 rooms. Confirming costs 300
	/// soft, destroys them and puts one room2x1 at node (86, 12) as Room0, with its save's second
	/// field at 1 and Room1 left empty.
	/// </summary>
	[Fact]
	public void FusingTwoRoomsReplacesThemWithTheTemplatesRoom()
	{
		GameSession.Fresh();
		Hotel hotel = Hotel.Build(string.Format(SavedRoom, 86, 12), string.Format(SavedRoom, 92, 12));
		BuildMenu menu = hotel.BuildMenu();
		GameObject room0 = GameObject.Find("HotelRoot/Rooms/Room0");

		Messenger.Broadcast("OpenBuild");
		hotel.DragOut(menu, "room2x1", new Vector3(92f, 15f, 0f));
		UICamera.Click(hotel.confirmButton);
		GameSession.Step(0.5f);
		Assert.Equal(700, hotel.save.Get<int>("SoftCurrency"));
		Assert.False(room0);
		HotelRoom fused = GameObject.Find("HotelRoot/Rooms/Room0").GetComponent<HotelRoom>();
		Assert.Equal("room2x1", fused.roomData.key);
		Assert.StartsWith("3,1,86,12,", Saved("Room0"));
		Assert.Equal("", Saved("Room1"));
	}

	/// <summary>
	/// Dropped at (80, 25) the facade finds no place. Half a second later it is gone, no soft is
	/// spent and the Facades save still reads "0,1G".
	/// </summary>
	[Fact]
	public void AFacadeDroppedWhereItCannotSnapSlidesAwayUnpaid()
	{
		GameSession.Fresh();
		Hotel hotel = Hotel.Build();
		Messenger.Broadcast("Set_Level", 8);
		BuildMenu menu = hotel.BuildMenu();

		Messenger.Broadcast("OpenBuild");
		Messenger.Broadcast("OpenBuildTab", "Facades");
		GameObject facade = hotel.DragOut(menu, "brick", new Vector3(80f, 25f, 0f));
		GameSession.Step(0.5f);
		Assert.False(facade);
		Assert.Equal(1000, hotel.save.Get<int>("SoftCurrency"));
		Assert.Equal("0,1G", Saved("Facades"));
	}

	/// <summary>
	/// Over the hotel's one room the template has nothing to fuse with: within 0.1 s it is removed,
	/// the hotel is back to Idle, nothing is spent and only that room remains.
	/// </summary>
	[Fact]
	public void AFusionTemplateOverASingleRoomIsDeniedAndRemoved()
	{
		GameSession.Fresh();
		Hotel hotel = Hotel.Build();
		BuildMenu menu = hotel.BuildMenu();

		Messenger.Broadcast("OpenBuild");
		GameObject template = hotel.DragOut(menu, "room2x1", new Vector3(92f, 15f, 0f));
		GameSession.Step(0.1f);
		Assert.False(template);
		Assert.Equal(HotelState.Idle, Messenger.Request<HotelState>("GetCurrentState"));
		Assert.Equal(1000, hotel.save.Get<int>("SoftCurrency"));
		Assert.Equal(1, HotelManager.hotelRooms.Count);
	}
}
