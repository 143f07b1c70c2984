/*
 * Exercises tapping hotel service rooms against a rebuilt Hotel scene. Build resets the session
 * and Messenger, keeps the save manager and databases through a second load of the level, and
 * answers property requests from the General table. It then assembles the UI root, HUD and loading
 * screen, and wires a detective room into the hotel view. Room makes an inactive service room so a
 * test can set its fields before start-up runs. Tap clicks a room and collects the scene switches
 * and dialogues that follow, and Logged adds any logged exceptions to the same list.
 */
using System.Collections.Generic;
using System.Globalization;
using TMPro;
using UnityEngine;
using Xunit;

public class DetectiveRoomJobTests : System.IDisposable
{
	// HotelManager turns the screen to landscape; the next test starts from the default portrait screen.
	public void Dispose()
	{
		Screen.orientation = ScreenOrientation.Portrait;
		Screen.autorotateToPortrait = true;
		Screen.autorotateToPortraitUpsideDown = true;
	}

	/// <summary>
	/// SetParent with worldPositionStays false keeps the new object's identity local transform, so
	/// a child lands exactly on its parent's position.
	/// </summary>
	static GameObject Obj(string name, Transform parent = null)
	{
		GameObject go = new GameObject(name);
		if (parent != null)
			go.transform.SetParent(parent, false);
		return go;
	}

	static T Add<T>(string name, Transform parent = null) where T : Component
	{
		return Obj(name, parent).AddComponent<T>();
	}

	/// <summary>
	/// The SkeletonAnimation goes on a child named Anim, while the RealTimer sits on the walker's
	/// own object.
	/// </summary>
	static RoomWalker Walker(string name, Transform parent)
	{
		RoomWalker w = Add<RoomWalker>(name, parent);
		w.anim = Add<Spine.Unity.SkeletonAnimation>("Anim", w.transform);
		w.moveTimer = w.gameObject.AddComponent<RealTimer>();
		return w;
	}

	// The Hotel scene with its grid, camera, base UI layer and hotel manager, the boot scene's
	// save manager, properties, case/clue databases and tutorial manager kept through the load, and
	// the detective room built and opened, with what saved adds to the save.
	static DetectiveRoom Build(System.Action saved = null)
	{
		// Fresh has already loaded the Hotel level once; the LoadLevel below reloads it after the
		// save manager and databases are marked to survive the load.
		GameSession.Fresh();
		Messenger.eventTable.Clear();
		Messenger.permanentMessages.Clear();
		// Marked before the reload so the save manager and the instantiated database copies
		// outlive Application.LoadLevel, as they would when arriving from the boot scene.
		Object.DontDestroyOnLoad(SaveManager.Instance.gameObject);
		foreach (string db in new[] { "Cases", "Clues", "Locations", "Furniture", "Themes" })
			Object.DontDestroyOnLoad(Object.Instantiate(Resources.Load<GameObject>("Databases/" + db)));
		BuildingJobsTests.Hotel.FinishedTutorials();
		Application.LoadLevel("Hotel");
		Engine.Step(0.02f);
		// Saves 1 under the room's key as opened. The saved callback runs after this write and
		// after the load.
		SaveManager.Instance.Set("Detective", 1);
		if (saved != null)
			saved();
		Dictionary<string, string> values = new Dictionary<string, string>();
		// Rows with more than two cells become a key taken from the first cell and a value taken
		// from the second. Shorter rows are skipped, and a repeated key keeps its last value.
		foreach (List<string> row in CSVParser.Parse(Resources.Load<TextAsset>("Tables/General").text))
		{
			if (row.Count > 2)
				values[row[0]] = row[1];
		}
		// An absent key answers 0, 0f or null.
		Messenger.AddListener<int, string>("GetIntProperty", k => values.ContainsKey(k) ? int.Parse(values[k]) : 0);
		// Parsing with the invariant culture reads a decimal point the same way whatever the
		// machine's locale is.
		Messenger.AddListener<float, string>("GetFloatProperty", k => values.ContainsKey(k) ? float.Parse(values[k], CultureInfo.InvariantCulture) : 0f);
		Messenger.AddListener<string, string>("GetStringProperty", k => values.ContainsKey(k) ? values[k] : null);
		// Clears LockedGridSpace's static maskString so no value from an earlier test carries into
		// this scene.
		typeof(LockedGridSpace).GetField("maskString").SetValue(null, null);
		GameObject top = Obj("TopBound", Obj("CameraBounds").transform);
		top.transform.position = new Vector3(89f, 60f, 0f);
		top.AddComponent<BoxCollider2D>();
		GameObject global = Obj("Global");
		global.AddComponent<GameInitialization>().loadType = GameInitialization.LoadType.Local;

		GameObject uiRoot = Obj("UI Root", global.transform);
		uiRoot.AddComponent<UIRoot>();
		GameObject uiCam = Obj("Camera", uiRoot.transform);
		uiCam.layer = LayerMask.NameToLayer("UI");
		// The UI camera renders only the UI layer: the mask is the single bit at that layer's
		// index.
		uiCam.AddComponent<Camera>().cullingMask = 1 << LayerMask.NameToLayer("UI");
		uiCam.AddComponent<UICamera>();
		// Nulls UIElement's private static stack so it doesn't hold elements from an earlier
		// test's scene.
		typeof(UIElement).GetField("stack", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, null);
		GameObject hud = Obj("HUD", uiRoot.transform);
		// The HUD is kept inactive until its UIElement fields are set, so its enable-time code
		// sees the Base layer and hotel input allowed. The loading screen below follows the same
		// pattern.
		hud.SetActive(false);
		hud.AddComponent<UIPanel>();
		UIElement element = hud.AddComponent<UIElement>();
		element.mainLayer = "Base";
		element.otherLayers = new List<string>();
		element.allowHotelInput = true;
		hud.SetActive(true);

		GameObject loading = Obj("Loading", uiRoot.transform);
		loading.SetActive(false);
		SceneManager scenes = loading.AddComponent<SceneManager>();
		scenes.overlay = Add<UITexture>("Overlay", loading.transform);
		scenes.overlay.gameObject.SetActive(false);
		scenes.label = Add<UILabel>("Label", loading.transform);
		scenes.tipLabel = Add<UILabel>("Tip", loading.transform);
		scenes.loadingBar = Add<UIProgressBar>("Bar", loading.transform);
		loading.SetActive(true);

		// The room uses roomKey detective and the TryOpenDetective click message. It stays
		// inactive until all its parts are assigned below.
		DetectiveRoom room = Room<DetectiveRoom>("Detective", "detective", "TryOpenDetective");
		GameObject go = room.gameObject;
		room.saveKey = "Detective";
		room.bottomWaypoints = new List<Transform> { Obj("Bottom", go.transform).transform };
		room.timeLabel = Add<TextMeshPro>("Time", go.transform);
		room.hudButton = Obj("HudButton", go.transform);
		room.monsters = Obj("Monsters", go.transform);
		room.buttonAlert = Obj("Alert", go.transform);
		room.travelButtons = new GameObject[0];
		room.douglas = Walker("Douglas", go.transform);
		room.pax = Walker("Pax", go.transform);
		room.kyle = Walker("Kyle", go.transform);

		// Hands the room to the hotel view with no timers and discards the out value. Only then is
		// the room activated and half a second run, so its start-up reads the saved Detective = 1.
		BuildingJobsTests.Hotel.View(new RealTimer[0], new ServiceRoom[] { room }, out _);
		go.SetActive(true);
		GameSession.Step(0.5f);
		return room;
	}

	// A service room as the Hotel scene holds it, inactive until the caller has set the rest of its fields.
	static T Room<T>(string name, string key, string clickMessage) where T : ServiceRoom
	{
		GameObject go = Obj(name);
		go.SetActive(false);
		go.AddComponent<BoxCollider2D>();
		go.AddComponent<MeshRenderer>();
		T room = go.AddComponent<T>();
		room.roomKey = key;
		room.clickMessage = clickMessage;
		room.gridX = room.gridY = -1;
		room.width = 3;
		room.height = 1;
		room.lockedRoot = Obj("Locked", go.transform);
		room.border = Add<tk2dSlicedSprite>("Border", go.transform);
		room.progressBar = Add<tk2dUIProgressBar>("Progress", go.transform);
		room.waypoints = new List<Transform> { Obj("Waypoint", go.transform).transform };
		return room;
	}

	// Taps the room as a player does and records the scene switches, dialogues and exceptions that follow.
	static List<string> Tap(ServiceRoom room)
	{
		List<string> said = new List<string>();
		// Listeners go in before the click, so messages sent during it and in the following 0.1 s
		// are caught. Each entry is "scene " plus the scene name, or the speaker and line joined
		// by a space.
		Messenger.AddListener<string>("SwitchScene", s => said.Add("scene " + s));
		Messenger.AddListener<string, string>("Dialogue", (who, line) => said.Add(who + " " + line));
		return Logged(said, () =>
		{
			UICamera.Click(room.gameObject);
			GameSession.Step(0.1f);
		});
	}

	static List<string> Logged(List<string> said, System.Action act)
	{
		// Only LogType.Exception entries are kept, as their message text.
		Application.LogCallback log = (text, stack, type) => { if (type == LogType.Exception) said.Add(text); };
		Application.logMessageReceived += log;
		act();
		Application.logMessageReceived -= log;
		return said;
	}

	[Fact]
	public void TappingTheDetectiveRoomOpensTheDetectiveScene()
	{
		DetectiveRoom room = Build();
		// A found first Yeti clue makes the tap switch scenes instead of giving the no-clue
		// dialogue.
		DatabaseAsset<ClueData>.Get("YetiClue1").Set(true);

		Assert.Equal(new[] { "scene Detective" }, Tap(room));
		// Two seconds lets the switch finish before the loaded level name is read.
		GameSession.Step(2f);
		Assert.Equal("Detective", Application.loadedLevelName);
	}

	[Fact]
	public void TappingAnUnopenedServiceRoomWithNoNoticeOpensIt()
	{
		Build(() => SaveManager.Instance.Set("Level", 6));
		// A plain ServiceRoom with no click message. It must open silently on a tap, saving 1
		// under its key and hiding its locked root.
		ServiceRoom terminal = Room<ServiceRoom>("Terminal", "terminal", null);
		terminal.saveKey = "Terminal";
		terminal.gameObject.SetActive(true);
		GameSession.Step(0.5f);

		Assert.Empty(Tap(terminal));
		Assert.Equal(1, SaveManager.Instance.Get<int>("Terminal"));
		Assert.False(terminal.lockedRoot.activeSelf);
	}

	[Fact]
	public void WithNoClueFoundTheRoomOnlySaysSo()
	{
		DetectiveRoom room = Build();

		// With no clue found, the tap yields only doyle's DetectiveNoClue line and no scene
		// switch.
		Assert.Equal(new[] { "doyle " + Utils.Localize("DetectiveNoClue") }, Tap(room));
	}

	[Fact]
	public void TappingTheGuestbookRoomOpensTheGuestbookAndHidesTheGalleryWhileBuddysIsIncomplete()
	{
		Build();
		GuestbookJobTests.Book(GameObject.Find("Global/UI Root").transform);
		// The gallery sits under an object named DraneLinSelect; the test checks that it ends
		// inactive.
		GameObject gallery = Obj("Gallery", Obj("DraneLinSelect").transform);
		DraneLinRoom room = Room<DraneLinRoom>("DraneLin", "guestbook", "OpenGuestbook");
		room.saveKey = "DraneLin";
		room.guestbookButton = Obj("GuestbookButton", room.transform);
		room.vipLevelUpAlert = Obj("Alert", room.transform);
		// Activation and start-up run inside Logged, so an exception raised while the room starts
		// fails the test.
		Assert.Empty(Logged(new List<string>(), () =>
		{
			room.gameObject.SetActive(true);
			GameSession.Step(0.5f);
		}));
		// The listener is added after start-up, so only the tap's OpenGuestbook is counted.
		int opened = 0;
		Messenger.AddListener("OpenGuestbook", () => { opened++; });

		Assert.Empty(Tap(room));
		Assert.Equal(1, opened);
		Assert.False(gallery.activeSelf);
	}

	[Fact]
	public void AcceptingTheInvestigationOfADeliveredClueOpensTheDetectiveScene()
	{
		Build(() =>
		{
			SaveManager.Instance.Set("CurrentCase", "Yeti");
			SaveManager.Instance.Set("CurrentClue", "YetiClue1");
			// MapDetective holds the canada location's index followed by two empty comma fields.
			SaveManager.Instance.Set("MapDetective", DatabaseAsset<LocationData>.Get("canada").index + ",,");
		});
		DatabaseAsset<ClueData>.Get("YetiClue1").Set(true);

		// The delivery truck's box is tapped, the found clue plays out, and its reward window's button accepts.
		Messenger.Broadcast("BoxClick");
		GameSession.Step(5f);
		Messenger.Broadcast("AcceptInvestigate");
		GameSession.Step(2f);

		Assert.Equal("Detective", Application.loadedLevelName);
		// Accepting advances the case, so the second Yeti clue is set.
		Assert.True(DatabaseAsset<ClueData>.Get("YetiClue2").IsSet);
	}
}
