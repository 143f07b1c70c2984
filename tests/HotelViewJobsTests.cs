/*
 * Tests hotel-view components by building each rig in code and driving it frame by frame. Static
 * helpers make the shared pieces. They cover a boot-scene Game kept over a load of the Hotel
 * level, the base UI layer and closable layer windows. They also cover a tk2d camera inside four
 * collider bounds and simulated touches. Each test starts with GameSession.Fresh, builds its rig,
 * then steps the engine so Start runs. It then acts through Messenger broadcasts, touches, mouse
 * input or UICamera clicks and presses. It asserts on transforms, labels, save values and counters
 * kept by message listeners. Objects are built inactive and activated once their fields are set.
 * Rigs that must outlive Application.LoadLevel are marked DontDestroyOnLoad before the load.
 */
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using Xunit;

public class HotelViewJobsTests
{
	// The boot scene's Game, kept over the load of the hotel scene, with the general table parsed
	// as its login parses it; disabled, so it does not log in.
	static Game BootGame()
	{
		GameObject global = new GameObject("Global");
		// Inactive while the controller and Game are added, so Game's fields are set before it
		// wakes.
		global.SetActive(false);
		global.AddComponent<DarkTonic.MasterAudio.PlaylistController>();
		Game game = global.AddComponent<Game>();
		game.enabled = false;
		game.generalCsv = Resources.Load<TextAsset>("Tables/General");
		global.SetActive(true);
		// Marked before the load so Global survives the switch to the Hotel level.
		Object.DontDestroyOnLoad(global);
		Application.LoadLevel("Hotel");
		// One frame lets the level load and its objects start before the table is parsed.
		Engine.Step(0.02f);
		// ParseServer is a private instance method, so reflection calls it; GetMethod returns null
		// if the name or binding changes, and the Invoke call then throws.
		typeof(Game).GetMethod("ParseServer", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(game, new object[] { game.generalCsv.text });
		return game;
	}

	// The scene's HUD: the UI element of the base layer.
	static UIElement BaseLayer()
	{
		GameObject go = new GameObject("HUD");
		go.SetActive(false);
		UIElement hud = go.AddComponent<UIElement>();
		hud.mainLayer = "Base";
		hud.otherLayers = new List<string>();
		go.SetActive(true);
		// Makes Base the current layer, so later windows open from a known stack.
		UIElement.PopToBase();
		return hud;
	}

	// A window of the given UI layer, closed until its Open<layer> message, with a done button.
	static GameObject Window(string layer)
	{
		GameObject go = new GameObject(layer);
		go.SetActive(false);
		UIElement element = go.AddComponent<UIElement>();
		element.mainLayer = layer;
		element.otherLayers = new List<string>();
		element.hideWhenClosed = true;
		// Every layer window here shows a done button.
		element.doneButton = true;
		go.SetActive(true);
		return go;
	}

	static T Child<T>(GameObject parent, string name) where T : Component
	{
		GameObject go = new GameObject(name);
		// worldPositionStays false keeps the child's local position and scale at the identity
		// under its parent.
		go.transform.SetParent(parent.transform, false);
		return go.AddComponent<T>();
	}

	static UILabel Row(GameObject parent, string name)
	{
		// The label sits under a UIWidget named after the row. The label's parent is therefore the
		// whole row, which callers show, hide or store.
		return Child<UILabel>(Child<UIWidget>(parent, name).gameObject, "Label");
	}

	static UIButton Button(GameObject parent, string name, EventDelegate.Callback onClick)
	{
		UIButton button = Child<UIButton>(parent, name);
		// UICamera.Click needs a collider on the button to hit.
		button.gameObject.AddComponent<BoxCollider>();
		// The click runs the given callback through the button's onClick list.
		button.onClick.Add(new EventDelegate(onClick));
		return button;
	}

	static GameObject Bound(string name, Vector3 position, Vector2 size)
	{
		GameObject go = new GameObject(name);
		go.transform.position = position;
		// The position is the collider's centre, so a bound at x = 10 with width 2 spans x = 9 to
		// 11.
		go.AddComponent<BoxCollider2D>().size = size;
		return go;
	}

	// The hotel scene's camera: tk2d camera, collider, body without gravity and CameraDrag, inside
	// bounds whose outer edges are at x = +-11 and y = +-21.
	static CameraDrag HotelCameraRig()
	{
		// Called with no arguments, so no touches are left over from an earlier test.
		Input.SetTouches();
		Bound("RightBound", new Vector3(10, 0), new Vector2(2, 100));
		Bound("LeftBound", new Vector3(-10, 0), new Vector2(2, 100));
		Bound("TopBound", new Vector3(0, 20), new Vector2(100, 2));
		Bound("BottomBound", new Vector3(0, -20), new Vector2(100, 2));
		GameObject go = new GameObject("Main Camera");
		// Inactive until the tk2d camera and CameraDrag are wired, so CameraDrag wakes with
		// mainCamera set.
		go.SetActive(false);
		go.tag = "MainCamera";
		go.AddComponent<Camera>();
		tk2dCamera tk2d = go.AddComponent<tk2dCamera>();
		// A 1080 by 1920 native size makes the view 10.8 units wide at zoom 1, so 100 px of drag
		// moves the camera 1 unit.
		tk2d.nativeResolutionWidth = 1080;
		tk2d.nativeResolutionHeight = 1920;
		go.AddComponent<BoxCollider2D>().isTrigger = true;
		// Zero gravity keeps the camera's body from falling while physics runs.
		go.AddComponent<Rigidbody2D>().gravityScale = 0;
		CameraDrag drag = go.AddComponent<CameraDrag>();
		drag.mainCamera = tk2d;
		go.SetActive(true);
		return drag;
	}

	static void Touches(params Touch[] touches)
	{
		Input.SetTouches(touches);
		// One 0.1 s step per call, so each call is a single input frame.
		Engine.Step(0.1f);
	}

	static Touch Finger(int id, TouchPhase phase, float x, float y, float dx = 0)
	{
		// Only the horizontal delta is set; the pinches below move fingers sideways only.
		return new Touch { fingerId = id, phase = phase, position = new Vector2(x, y), deltaPosition = new Vector2(dx, 0) };
	}

	[Fact]
	public void CameraDragPansWithinBoundsZoomsWithinTheSceneLimitsAndFocusesOnTargets()
	{
		GameSession.Fresh();
		BootGame();
		BaseLayer();
		{
			CameraDrag drag = HotelCameraRig();
			tk2dCamera tk2d = drag.mainCamera;
			// A frame lets CameraDrag compute its zoom limits before they are checked.
			Engine.Step(0.1f);
			Assert.Equal(0.3f, drag.MinZoom);
			Assert.Equal(3f, drag.MaxZoom);

			Touches(Finger(0, TouchPhase.Began, 540, 960));
			// The finger moves 100 px left and the camera moves 1 unit right: 100 / 1080 × 10.8 =
			// 1.
			Touches(Finger(0, TouchPhase.Moved, 440, 960));
			Assert.Equal(1f, drag.transform.position.x, 3);
			Touches(Finger(0, TouchPhase.Moved, -1000, 960));
			// The right edge of the view (half of 10.8 wide) stops at the bound's outer edge 11.
			Assert.Equal(11f - 5.4f, drag.transform.position.x, 3);
			// Ending and then clearing the touches stops the drag before the zoom checks.
			Touches(Finger(0, TouchPhase.Ended, -1000, 960));
			Touches();

			float zoomed = 0;
			// Records the last zoom value CameraDrag reports.
			Messenger.AddListener<float>("CameraZoomed", z => zoomed = z);
			// A duration of 0 applies at once, and the request for 10 is clamped to MaxZoom 3.
			Messenger.Broadcast<float, float>("SetCameraZoom", 10f, 0f);
			Assert.Equal(3f, tk2d.ZoomFactor);
			Assert.Equal(3f, zoomed);
			// A request for 0.1 over 0.5 s is clamped to MinZoom 0.3; stepping 0.7 s lets the
			// tween finish.
			Messenger.Broadcast<float, float>("SetCameraZoom", 0.1f, 0.5f);
			GameSession.Step(0.7f);
			Assert.Equal(0.3f, tk2d.ZoomFactor, 3);

			// Fingers start 80 px apart and spread to 480 px apart, which must raise the zoom from
			// 0.3 past 0.5.
			Touches(Finger(0, TouchPhase.Began, 500, 960), Finger(1, TouchPhase.Began, 580, 960));
			Touches(Finger(0, TouchPhase.Moved, 300, 960, -200), Finger(1, TouchPhase.Moved, 780, 960, 200));
			Assert.True(tk2d.ZoomFactor > 0.5f);
			Touches(Finger(0, TouchPhase.Ended, 300, 960), Finger(1, TouchPhase.Ended, 780, 960));
			Touches();

			// The zoom is reset to 1 before focusing, so the camera centre lands on the room
			// itself.
			Messenger.Broadcast<float, float>("SetCameraZoom", 1f, 0f);
			GameObject room = new GameObject("Room");
			room.transform.position = new Vector3(2, 3, 0);
			Messenger.Broadcast<GameObject, Vector3, float, bool>("SetCameraTarget", room, Vector3.zero, 0.5f, false);
			// After 0.7 s the 0.5 s glide is done and the camera centre sits on the room at (2,
			// 3).
			GameSession.Step(0.7f);
			Assert.Equal(2f, drag.transform.position.x, 3);
			Assert.Equal(3f, drag.transform.position.y, 3);
		}
	}

	// A glide to a room is cut short by a target of none (a SetCamera action without target): the
	// camera is let go, so a finger pans it again.
	[Fact]
	public void CameraDragLetsGoOfTheCameraWhenAGlideIsCutShort()
	{
		GameSession.Fresh();
		BootGame();
		BaseLayer();
		{
			CameraDrag drag = HotelCameraRig();
			Engine.Step(0.1f);
			GameObject room = new GameObject("Room");
			room.transform.position = new Vector3(2, 3, 0);
			Messenger.Broadcast<GameObject, Vector3, float, bool>("SetCameraTarget", room, Vector3.zero, 0.5f, false);
			// Stops 0.2 s into the 0.5 s glide, so the glide is still running.
			GameSession.Step(0.2f);
			// A null target ends the glide early.
			Messenger.Broadcast<GameObject, Vector3, float, bool>("SetCameraTarget", null, Vector3.zero, 0.5f, false);
			GameSession.Step(0.7f);
			// The camera's x is read wherever the glide stopped, so only the later drag's offset
			// is checked.
			float x = drag.transform.position.x;

			Touches(Finger(0, TouchPhase.Began, 540, 960));
			Touches(Finger(0, TouchPhase.Moved, 440, 960));
			// The same 100 px drag adds 1 unit, which shows the camera was released.
			Assert.Equal(x + 1f, drag.transform.position.x, 3);
			Touches(Finger(0, TouchPhase.Ended, 440, 960));
			Touches();
		}
	}

	[Fact]
	public void CameraDragLetsGoOfTheCameraWhenATimedZoomIsCutShort()
	{
		GameSession.Fresh();
		BootGame();
		BaseLayer();
		{
			CameraDrag drag = HotelCameraRig();
			Engine.Step(0.1f);
			float zoom = drag.mainCamera.ZoomFactor;
			// The current zoom is requested again over 0.5 s, so the camera is held by a timed
			// zoom that changes nothing visible.
			Messenger.Broadcast<float, float>("SetCameraZoom", zoom, 0.5f);
			GameSession.Step(0.2f);
			// A zero-length request cuts the timed zoom short, and the drag below must then work.
			Messenger.Broadcast<float, float>("SetCameraZoom", zoom, 0f);
			GameSession.Step(0.7f);
			float x = drag.transform.position.x;

			Touches(Finger(0, TouchPhase.Began, 540, 960));
			Touches(Finger(0, TouchPhase.Moved, 440, 960));
			Assert.Equal(x + 1f, drag.transform.position.x, 3);
			Touches(Finger(0, TouchPhase.Ended, 440, 960));
			Touches();
		}
	}

	static ConfirmWindow ConfirmRig(out UIButton confirm)
	{
		GameObject go = Window("Confirm");
		ConfirmWindow window = go.AddComponent<ConfirmWindow>();
		window.title = Child<UILabel>(go, "Title");
		window.icon = Child<UISprite>(go, "Icon");
		// The description is a ColorizedLabel added on the Desc label's object.
		window.desc = Child<UILabel>(go, "Desc").gameObject.AddComponent<ColorizedLabel>();
		window.currencyGrid = Child<UIGrid>(go, "Currencies");
		window.softCurrency = Row(window.currencyGrid.gameObject, "Soft");
		window.thirdCurrency = Row(window.currencyGrid.gameObject, "Third");
		window.hardCurrency = Row(window.currencyGrid.gameObject, "Hard");
		window.timeLabel = Row(go, "Time");
		// The time row's widget is the label's parent, as built by Row.
		window.timeWidget = window.timeLabel.transform.parent;
		window.backgroundAnchor = Child<UISprite>(go, "Background");
		// Clicking the button calls window.Confirm; the button is passed out so tests can click
		// it.
		confirm = Button(go, "ConfirmButton", window.Confirm);
		return window;
	}

	static void Currencies(int soft, int hard)
	{
		// Wallet amounts are set by messages rather than written to the save directly.
		Messenger.Broadcast("Set_SoftCurrency", soft);
		Messenger.Broadcast("Set_HardCurrency", hard);
	}

	[Fact]
	public void ConfirmWindowShowsThePriceAndOnConfirmPaysRunsTheCallbackAndCloses()
	{
		SaveManager save = GameSession.Fresh();
		BootGame();
		BaseLayer();
		UIButton confirm;
		ConfirmWindow window = ConfirmRig(out confirm);
		GameSession.Step(0.2f);
		Currencies(500, 20);
		bool bought = false;
		// A price of 120 soft only, with a callback that records the purchase.
		Messenger.Broadcast("ConfirmPopup", new ConfirmInfo { soft = 120, title = "Buy", desc = "A lamp", callback = () => bought = true });
		GameSession.Step(0.5f);
		Assert.Equal("Confirm", UIElement.CurrentLayer);
		Assert.True(window.gameObject.activeSelf);
		Assert.Equal("Buy", window.title.text);
		Assert.Equal("120", window.softCurrency.text);
		// With no hard price, the hard currency row is hidden.
		Assert.False(window.hardCurrency.transform.parent.gameObject.activeSelf);

		// Click returns true only when the click reached the button.
		Assert.True(UICamera.Click(confirm.gameObject));
		GameSession.Step(0.5f);
		Assert.True(bought);
		// 500 - 120 leaves 380 soft after paying.
		Assert.Equal(380, save.Get<int>("SoftCurrency"));
		Assert.Equal("Base", UIElement.CurrentLayer);
		Assert.False(window.gameObject.activeSelf);
	}

	[Fact]
	public void ConfirmWindowBuysMissingSoftWithHardAndSendsThePlayerToTheShopWithoutHard()
	{
		SaveManager save = GameSession.Fresh();
		BootGame();
		BaseLayer();
		UIButton confirm;
		ConfirmWindow window = ConfirmRig(out confirm);
		GameSession.Step(0.2f);
		int shop = 0;
		Messenger.AddListener("OpenNotEnoughHardCurrency", () => { shop++; });
		Currencies(230, 20);
		bool bought = false;
		// 500 soft is asked while only 230 is held, so 270 is short.
		Messenger.Broadcast("MakePurchase", new ConfirmInfo { soft = 500, callback = () => bought = true });
		GameSession.Step(0.5f);
		Assert.Equal("Confirm", UIElement.CurrentLayer);
		// The hard row shows the 270 shortfall converted by SoftToHard.
		Assert.Equal(ConfirmWindow.SoftToHard(270).ToString(), window.hardCurrency.text);
		UICamera.Click(confirm.gameObject);
		Assert.True(bought);
		// All 230 soft is spent and hard falls from 20 to 14 to cover the 270 soft that was short.
		Assert.Equal(0, save.Get<int>("SoftCurrency"));
		Assert.Equal(20 - 6, save.Get<int>("HardCurrency"));

		// An empty wallet cannot pay the 500 soft even with hard currency.
		Currencies(0, 0);
		Messenger.Broadcast("MakePurchase", new ConfirmInfo { soft = 500, callback = () => { } });
		GameSession.Step(0.5f);
		// Confirming with nothing to pay with opens the not-enough-hard window once.
		Assert.True(UICamera.Click(confirm.gameObject));
		Assert.Equal(1, shop);
		// A hard-only price the wallet can't meet opens the shop straight from the message, with
		// no step or click.
		Messenger.Broadcast("MakePurchase", new ConfirmInfo { hard = 5, callback = () => { } });
		Assert.Equal(2, shop);
	}

	[Fact]
	public void AlertPopupShowsItsMessageAndAnswersItsCallbackOnceOnClose()
	{
		GameSession.Fresh();
		BootGame();
		BaseLayer();
		GameObject go = Window("Alert");
		AlertPopup popup = go.AddComponent<AlertPopup>();
		popup.header = Child<UILabel>(go, "Header");
		popup.body = Child<UILabel>(go, "Body").gameObject.AddComponent<ColorizedLabel>();
		popup.icon = Child<UISprite>(go, "Icon");
		popup.time = Child<UILabel>(go, "Time");
		popup.bg = Child<UISprite>(go, "Background");
		GameSession.Step(0.2f);
		int answered = 0;
		// The callback counts how often the popup answers.
		Messenger.Broadcast<string, string, string, EventDelegate.Callback>("AlertPopupCB", "Error", "Try again", "Icon_na", () => { answered++; });
		GameSession.Step(0.5f);
		Assert.Equal("Alert", UIElement.CurrentLayer);
		Assert.True(go.activeSelf);
		Assert.Equal("Error", popup.header.text);
		Assert.Contains("Try again", popup.body.text);
		Assert.Equal("Icon_na", popup.icon.spriteName);
		// A plain alert keeps its time label hidden.
		Assert.False(popup.time.gameObject.activeSelf);

		// Closing the layer runs the callback once and hides the popup.
		UIElement.PopLayer();
		GameSession.Step(0.5f);
		Assert.Equal(1, answered);
		Assert.Equal("Base", UIElement.CurrentLayer);
		Assert.False(go.activeSelf);

		// The timed alert shows a 90-second count formatted by Utils.SecondsToFormattedTime.
		Messenger.Broadcast("AlertPopupTime", "Cooldown", "Wait", "Icon_na", 90);
		Assert.True(popup.time.gameObject.activeSelf);
		Assert.Equal(Utils.SecondsToFormattedTime(90, false, 0f, 2), popup.time.text);
		UIElement.PopLayer();
		// This alert carries no callback and the earlier one does not run again, so the count
		// stays 1.
		Assert.Equal(1, answered);
	}

	[Fact]
	public void AlertShowsOnTheAlertMessageAndHidesOnClose()
	{
		GameSession.Fresh();
		// The object is active when built, yet after a step the alert has hidden itself until its
		// message arrives.
		GameObject go = new GameObject("Alert");
		Alert alert = go.AddComponent<Alert>();
		alert.header = Child<UILabel>(go, "Header");
		alert.icon = Child<UISprite>(go, "Icon");
		alert.label = Child<UILabel>(go, "Label");
		alert.tween = Child<TweenScale>(go, "Box");
		alert.dimTween = Child<TweenAlpha>(go, "Dim");
		// The box's scale tween ends at one, which the shown alert reaches within 0.5 s.
		alert.tween.to = Vector3.one;
		GameSession.Step(0.2f);
		Assert.False(go.activeSelf);
		Messenger.Broadcast("Alert", "No room", "Icon_na", "Build more rooms");
		GameSession.Step(0.5f);
		Assert.True(go.activeSelf);
		Assert.Equal("No room", alert.header.text);
		Assert.Equal("Build more rooms", alert.label.text);
		Assert.Equal(Vector3.one, alert.tween.transform.localScale);
		// Close hides the alert at once, with no step needed.
		alert.Close();
		Assert.False(go.activeSelf);
	}

	static GameObject Layered(string name, Transform parent, string layer)
	{
		GameObject go = new GameObject(name);
		go.transform.SetParent(parent, false);
		// The object is put on the layer named by layer.
		go.layer = LayerMask.NameToLayer(layer);
		return go;
	}

	static UICamera EventCamera(string name, string layer, float depth)
	{
		GameObject go = Layered(name, null, layer);
		Camera camera = go.AddComponent<Camera>();
		// Each camera sees only its own layer, and depth orders the world and UI cameras.
		camera.cullingMask = 1 << go.layer;
		camera.depth = depth;
		return go.AddComponent<UICamera>();
	}

	// The hotel scene's floater manager with its prefabs.
	static FloaterManager FloaterRig()
	{
		GameObject go = new GameObject("Floaters");
		// Inactive until its three prefabs are assigned.
		go.SetActive(false);
		FloaterManager manager = go.AddComponent<FloaterManager>();
		manager.floatToUI = Resources.Load<FloatToUI>("Floaters/FloatToUI");
		manager.floatFadeAway = Resources.Load<FloatFadeAway>("Floaters/FloatFadeAway");
		manager.followerPrefab = Resources.Load<FloaterFollower>("Floaters/FloaterFollower");
		go.SetActive(true);
		return manager;
	}

	[Fact]
	public void FloaterFliesARewardToItsCounterAndAddsItOnArrival()
	{
		SaveManager save = GameSession.Fresh();
		FloaterRig();
		EventCamera("Main Camera", "Default", 0);
		// The UI camera draws above the world camera, with depth 1 over 0.
		UICamera uiCamera = EventCamera("UI Camera", "UI", 1);
		GameObject uiRoot = Layered("UI Root", null, "UI");
		uiRoot.AddComponent<UIRoot>();
		// The soft counter sits under Currency in the UI root, with a Hard sibling and a LevelBar
		// badge beside it.
		GameObject counter = Layered("Soft", Layered("Currency", uiRoot.transform, "UI").transform, "UI");
		Layered("Hard", counter.transform.parent, "UI");
		Layered("Badge", Layered("LevelBar", uiRoot.transform, "UI").transform, "UI");
		GameObject room = Layered("Room", null, "Default");
		room.transform.position = new Vector3(3, 2, 0);
		GameSession.Step(0.2f);
		int soft = save.Get<int>("SoftCurrency");
		int arrived = 0;
		Messenger.AddListener("FloaterArrive_SoftCurrency", () => { arrived++; });

		// Spawns a 160 soft reward floating from the room at (3, 2) towards the currency counter.
		Messenger.Broadcast<FloatToUI.Type, int, string, GameObject>("SpawnFloatToUI", FloatToUI.Type.SoftCurrency, 160, "Icon_soft_currency", room);
		FloatToUI floater = Object.FindObjectOfType<FloatToUI>();
		Assert.Equal("+160", floater.textMesh.text);
		// Nothing is added when the floater spawns.
		Assert.Equal(soft, save.Get<int>("SoftCurrency"));
		GameSession.Step(3f);
		Assert.Equal(2, arrived);
		// The 160 is added once the floater arrives.
		Assert.Equal(soft + 160, save.Get<int>("SoftCurrency"));
		// A destroyed Unity object compares equal to null, so the floater is gone.
		Assert.True(floater == null);
	}

	[Fact]
	public void DayCycleGoesThroughSunriseMiddaySunsetAndNightByTheClockAndTellsTheListeners()
	{
		GameSession.Fresh();
		DayCycle cycle = new GameObject("DayCycle").AddComponent<DayCycle>();
		cycle.sun = new GameObject("Sun").AddComponent<Light>();
		// One frame lets DayCycle start so ClockTime is set.
		Engine.Step(0.02f);
		float start = cycle.ClockTime;
		List<string> heard = new List<string>();
		foreach (string message in new[] { "StartSunrise", "StartMidday", "StartSunset", "StartNight" })
		{
			// Each listener records its own message name.
			string m = message;
			Messenger.AddListener(m, () => { heard.Add(m); });
		}

		// Three days of the clock, ten minutes a frame: a start late at night waits most of a day for the night.
		for (int i = 0; i < 3 * 144; i++)
			Engine.Step(600f);
		Assert.True(heard.Count >= 7);
		string[] order = { "StartSunrise", "StartMidday", "StartSunset", "StartNight" };
		// Whatever phase came first, every later message must be the next one of the four,
		// wrapping by modulo 4.
		int first = System.Array.IndexOf(order, heard[0]);
		for (int i = 0; i < heard.Count; i++)
			Assert.Equal(order[(first + i) % 4], heard[i]);
		// After three whole days the clock returns to its start; adding 24 before the modulo keeps
		// the value in 0 to 24.
		Assert.Equal(start, (cycle.ClockTime + 24f) % 24f, 0);

		// Steps at most one day until midday, when the sun is white.
		for (int i = 0; i < 144 && DayCycle.State != DayCycle.TimeOfDay.MIDDAY; i++)
			Engine.Step(600f);
		Assert.Equal(Color.white, cycle.sun.color);
		for (int i = 0; i < 144 && DayCycle.State != DayCycle.TimeOfDay.NIGHT; i++)
			Engine.Step(600f);
		// At night the sun takes the given 8-bit colour, converted to Color for comparison.
		Assert.Equal((Color)new Color32(49, 104, 142, 255), cycle.sun.color);
	}

	static DGMPlaylist Songs(params string[] songs)
	{
		// Each playlist pauses between 2 and 4 s between songs.
		return new DGMPlaylist { songs = new List<string>(songs), minDelay = 2, maxDelay = 4 };
	}

	// The boot scene's music: the playlist controller and the music controller with its playlists,
	// kept over the load of the hotel scene, where the controller starts listening.
	static DynamicMusicController MusicRig()
	{
		GameObject global = new GameObject("Global");
		global.SetActive(false);
		global.AddComponent<DarkTonic.MasterAudio.PlaylistController>();
		DynamicMusicController music = global.AddComponent<DynamicMusicController>();
		music.DayHotelNormalMusic = Songs("Day 1", "Day 2");
		music.DayHotelIntenseMusic = Songs("Day Rush 1", "Day Rush 2");
		music.NightHotelNormalMusic = Songs("Night 1", "Night 2");
		music.NightHotelIntenseMusic = Songs("Night Rush 1", "Night Rush 2");
		global.SetActive(true);
		Application.LoadLevel("Hotel");
		Engine.Step(0.02f);
		return music;
	}

	[Fact]
	public void MusicControllerPlaysTheHotelPlaylistAndSwitchesItOnTheMoodMessages()
	{
		GameSession.Fresh();
		DynamicMusicController music = MusicRig();
		// The first playlist controller, which the music controller plays through.
		DarkTonic.MasterAudio.PlaylistController playlist = DarkTonic.MasterAudio.PlaylistController.Instances[0];
		// Only sunrise and midday count as day; sunset and night use the night lists.
		bool day = DayCycle.State == DayCycle.TimeOfDay.MIDDAY || DayCycle.State == DayCycle.TimeOfDay.SUNRISE;
		string time = day ? "Day" : "Night";
		int intenseModes = 0;
		Messenger.AddListener("IntenseMode", () => { intenseModes++; });

		Messenger.Broadcast("DGMStartMusic");
		Assert.Equal(DynamicMusicController.DEFAULT_PLAYLIST, playlist.PlaylistName);
		string first = playlist.CurrentPlaylistClip.name;
		// The first clip is from the normal list for the current time of day, such as "Day 1" or
		// "Night 2".
		Assert.StartsWith(time + " ", first);
		// Fade in (5 s), the clip (no length here), fade out (5 s), the pause (10 s), then the next.
		GameSession.Step(21f);
		Assert.StartsWith(time + " ", playlist.CurrentPlaylistClip.name);
		// After the cycle a different clip of the same list is playing.
		Assert.NotEqual(first, playlist.CurrentPlaylistClip.name);

		// The intense mood switches to the Rush list at once and broadcasts IntenseMode once.
		Messenger.Broadcast("SetMood", DynamicMusicController.MusicMood.Intense);
		Assert.StartsWith(time + " Rush", playlist.CurrentPlaylistClip.name);
		Assert.Equal(1, intenseModes);

		Transform cutscene = new GameObject("Cutscene").transform;
		// Locking with the cutscene as owner makes mood changes below leave the music alone.
		Messenger.Broadcast("DGMLockControl", cutscene);
		Messenger.Broadcast("SetMood", DynamicMusicController.MusicMood.Moderate);
		Assert.StartsWith(time + " Rush", playlist.CurrentPlaylistClip.name);
		// A song change with no owner is ignored while the lock is held.
		Messenger.Broadcast("DGMChangeSong", "General", "Theme", (Transform)null, 0f);
		Assert.StartsWith(time + " Rush", playlist.CurrentPlaylistClip.name);
		// The owner's own request plays the "Theme" clip.
		Messenger.Broadcast("DGMChangeSong", "General", "Theme", cutscene, 0f);
		Assert.Equal("Theme", playlist.CurrentPlaylistClip.name);
		Messenger.Broadcast("DGMReleaseControl", cutscene);
		// Once released, the moderate mood returns to a normal, non-Rush clip.
		Messenger.Broadcast("SetMood", DynamicMusicController.MusicMood.Moderate);
		Assert.StartsWith(time + " ", playlist.CurrentPlaylistClip.name);
		Assert.DoesNotContain("Rush", playlist.CurrentPlaylistClip.name);
	}

	[Fact]
	public void AudioTriggersAndBeachAmbienceAskTheAudioForTheirSounds()
	{
		GameSession.Fresh();
		// Clears the record of played sounds so indexes start at 0.
		DarkTonic.MasterAudio.MasterAudio.PlayedSounds.Clear();
		GameObject global = new GameObject("Global");
		global.SetActive(false);
		global.AddComponent<AudioTrigger>();
		// Maps the custom event ShowToolTipSFX to the "tooltip pop" sound.
		DarkTonic.MasterAudio.AudioEventGroup group = new DarkTonic.MasterAudio.AudioEventGroup { customEventName = "ShowToolTipSFX" };
		group.SoundEvents.Add(new DarkTonic.MasterAudio.AudioEvent { soundType = "tooltip pop" });
		// The group goes into the EventSounds found on Global after adding AudioTrigger.
		global.GetComponent<DarkTonic.MasterAudio.EventSounds>().userDefinedSounds.Add(group);
		global.SetActive(true);
		Object.DontDestroyOnLoad(global);
		Application.LoadLevel("Hotel");
		Engine.Step(0.02f);
		Messenger.Broadcast("ShowToolTipSFX");
		Assert.Equal(new[] { "tooltip pop" }, DarkTonic.MasterAudio.MasterAudio.PlayedSounds);

		Spine.Unity.SkeletonDataAsset skeleton = ScriptableObject.CreateInstance<Spine.Unity.SkeletonDataAsset>();
		// The skeleton data has one event, sfx, fired 0.2 s into "wave" with the string "monster
		// wave".
		skeleton.skeletonJSON = new TextAsset("{\"events\":{\"sfx\":{}},\"animations\":{\"wave\":{\"events\":[{\"time\":0.2,\"name\":\"sfx\",\"string\":\"monster wave\"}]}}}");
		GameObject monster = new GameObject("Monster");
		// Inactive until the skeleton data is assigned, so the animation and trigger wake with it.
		monster.SetActive(false);
		monster.AddComponent<Spine.Unity.SkeletonAnimation>().skeletonDataAsset = skeleton;
		monster.AddComponent<AnimationSfxTrigger>();
		monster.SetActive(true);
		Engine.Step(0.02f);
		monster.GetComponent<Spine.Unity.SkeletonAnimation>().state.SetAnimation(0, "wave", false);
		// Half a second passes the event at 0.2 s, so its sound is the second one played.
		GameSession.Step(0.5f);
		Assert.Equal("monster wave", DarkTonic.MasterAudio.MasterAudio.PlayedSounds[1]);

		Transform cam = new GameObject("Main Camera").transform;
		GameObject beach = new GameObject("Beach");
		BeachAmbience ambience = beach.AddComponent<BeachAmbience>();
		ambience.cam = cam;
		// With the camera at y = 6 the beach loop starts, as the third sound played.
		cam.position = new Vector3(0, 6, 0);
		GameSession.Step(0.2f);
		Assert.Equal("beach ambient loop", DarkTonic.MasterAudio.MasterAudio.PlayedSounds[2]);
		// Reads the private result field by reflection to reach the variation that is playing.
		DarkTonic.MasterAudio.SoundGroupVariation loop = ((DarkTonic.MasterAudio.PlaySoundResult)typeof(BeachAmbience).GetField("result", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(ambience)).ActingVariation;
		// At y = 6 the loop plays at volume 0.6; moving the camera to y = 30 drops it to 0.
		Assert.Equal(0.6f, loop.Volume, 3);
		cam.position = new Vector3(0, 30, 0);
		Engine.Step(0.1f);
		Assert.Equal(0f, loop.Volume, 3);
	}

	[Fact]
	public void DevToolsPanelOffersItsHotelButtonsBankruptsAndCountsHardCurrencySpent()
	{
		SaveManager save = GameSession.Fresh();
		GameObject hotelRoot = new GameObject("HotelRoot");
		// The lighting toggle acts on the hotel root's Background and its Lamp light.
		new GameObject("Background").transform.SetParent(hotelRoot.transform, false);
		Light lamp = Child<Light>(hotelRoot, "Lamp");
		// The player holds 20 hard currency before the panel wakes.
		Messenger.Broadcast("Set_HardCurrency", 20);
		GameObject panel = new GameObject("DevMenu");
		panel.SetActive(false);
		DevTools tools = panel.AddComponent<DevTools>();
		tools.grid = Child<UIGrid>(panel, "Grid");
		tools.hardCurrencyLabel = Child<UILabel>(panel, "HardSpent");
		tools.stateInput = Child<UIInput>(panel, "State");
		tools.photo = Child<UITexture>(panel, "Photo");
		panel.SetActive(true);
		// One step lets DevTools fill its grid with its buttons.
		Engine.Step(0.1f);

		LightingToggle lighting = tools.grid.GetComponentInChildren<LightingToggle>();
		ClickTrigger showXp = tools.grid.GetComponentInChildren<ClickTrigger>();
		Assert.NotNull(lighting);
		Assert.NotNull(showXp);
		Assert.Equal("Lighting\nis off", lighting.lightingLabel.text);
		// Turning lighting on switches the background material to the lit Spine shader.
		lighting.ToggleDynamicLighting();
		Assert.Equal("Lighting\nis on", lighting.lightingLabel.text);
		Assert.Equal(Shader.Find("Spine/Skeleton Lit"), lighting.bgMaterials[0].shader);
		// Turning it off restores the unlit shader and hides the lamp.
		lighting.ToggleDynamicLighting();
		Assert.False(lamp.gameObject.activeSelf);
		Assert.Equal(Shader.Find("Spine/Skeleton"), lighting.bgMaterials[0].shader);
		int shown = 0;
		Messenger.AddListener("ToggleShowXPValue", () => { shown++; });
		UICamera.Click(showXp.gameObject);
		Assert.Equal(1, shown);

		// Bankrupt zeroes both currencies.
		tools.Bankrupt();
		Assert.Equal(0, save.Get<int>("SoftCurrency"));
		Assert.Equal(0, save.Get<int>("HardCurrency"));
		// The spent counter shows 20, the hard currency Bankrupt removed.
		Assert.Equal("20", tools.hardCurrencyLabel.text);
		Messenger.Broadcast("Set_HardCurrency", 50);
		Messenger.Broadcast("Set_HardCurrency", 45);
		// Raising hard to 50 adds nothing; the drop from 50 to 45 adds 5, giving 25.
		Assert.Equal("25", tools.hardCurrencyLabel.text);

		// A scene fade removes the panel's buttons, which then compare equal to null.
		Messenger.Broadcast("SceneFadingOut");
		Engine.Step(0.1f);
		Assert.True(lighting == null);
		Assert.True(showXp == null);
	}

	// The boot scene's "Global": the scene manager with its UI and the Game (disabled, so it does
	// not log in), kept over the loads of the hotel scene.
	static Game GlobalRig(string level = "Hotel")
	{
		GameObject global = new GameObject("Global");
		global.SetActive(false);
		GameObject uiRoot = new GameObject("UI Root");
		// The UI root is a child of Global, so it survives the load along with Global.
		uiRoot.transform.SetParent(global.transform, false);
		Child<UICamera>(uiRoot, "Camera");
		SceneManager scenes = global.AddComponent<SceneManager>();
		scenes.overlay = Child<UITexture>(uiRoot, "Overlay");
		scenes.label = Child<UILabel>(uiRoot, "Label");
		scenes.tipLabel = Child<UILabel>(uiRoot, "Tip");
		scenes.loadingBar = Child<UIProgressBar>(uiRoot, "Loading Bar");
		global.AddComponent<DarkTonic.MasterAudio.PlaylistController>();
		Game game = global.AddComponent<Game>();
		// Wired to the scene manager but disabled, so it does not start on its own.
		game.enabled = false;
		game.sceneManager = scenes;
		// The HUD base layer lives under the kept UI root, so Base stays open across level loads.
		GameObject hud = new GameObject("HUD");
		hud.transform.SetParent(uiRoot.transform, false);
		hud.SetActive(false);
		UIElement baseLayer = hud.AddComponent<UIElement>();
		baseLayer.mainLayer = "Base";
		baseLayer.otherLayers = new List<string>();
		hud.SetActive(true);
		global.SetActive(true);
		Object.DontDestroyOnLoad(global);
		// The level to load can be picked, for tests that start from another scene.
		Application.LoadLevel(level);
		Engine.Step(0.02f);
		return game;
	}

	[Fact]
	public void GameSavesAStateUnderSavedStatesAndLoadsItBackIntoTheHotel()
	{
		SaveManager save = GameSession.Fresh();
		Game game = GlobalRig();
		UIElement.PopToBase();
		// The state name prefixes the saved files: "Rich" gives RichPlayer.bytes and
		// RichHotel.bytes under SavedStates.
		game.saveState = "Rich";
		Messenger.Broadcast("Set_SoftCurrency", 777);
		game.SaveState();
		Assert.True(System.IO.File.Exists(System.IO.Path.Combine(Application.persistentDataPath, "SavedStates", "RichPlayer.bytes")));
		Assert.True(System.IO.File.Exists(System.IO.Path.Combine(Application.persistentDataPath, "SavedStates", "RichHotel.bytes")));

		// Changing soft currency first makes the load visible in the assertion below.
		Messenger.Broadcast("Set_SoftCurrency", 5);
		int loads = 0;
		Messenger.AddListener("SceneFadingOut", () => { loads++; });
		// Loading fades out once, reloads Hotel and brings back the saved 777.
		game.LoadState();
		GameSession.Step(5f);
		Assert.Equal(777, save.Get<int>("SoftCurrency"));
		Assert.Equal(1, loads);
		Assert.Equal("Hotel", Application.loadedLevelName);

		// With an empty state name no Player.bytes is written.
		game.saveState = "";
		game.SaveState();
		Assert.False(System.IO.File.Exists(System.IO.Path.Combine(Application.persistentDataPath, "SavedStates", "Player.bytes")));
	}

	[Fact]
	public void CountrySelectionStartsTheGameWithTheChosenLobbyAndMusicSetting()
	{
		// The session starts in the Start scene, where the country selection menu lives.
		SaveManager save = GameSession.Fresh("Start");
		Game game = GlobalRig("Start");
		// The scene StartGame is expected to load, checked below.
		game.firstScene = "Hotel";
		GameObject center = new GameObject("Center");
		center.transform.SetParent(new GameObject("Elements").transform, false);
		GameObject levelUp = new GameObject("LevelUpWindow");
		// The level-up window is built inactive under Elements/Center.
		levelUp.SetActive(false);
		levelUp.transform.SetParent(center.transform, false);
		levelUp.AddComponent<LevelUpWindow>();
		GameObject menu = new GameObject("DevMenu");
		CountrySelection selection = menu.AddComponent<CountrySelection>();
		selection.startLevel = Child<UIInput>(menu, "StartLevel");
		selection.lobbyLevel = Child<UIInput>(menu, "LobbyLevel");
		selection.tutorialToggle = Child<UIToggle>(menu, "Tutorials");
		selection.musicToggle = Child<UIToggle>(menu, "Music");
		GameSession.Step(0.3f);

		selection.musicToggle.value = false;
		// Turning music off sets the saved music volume to 0.
		selection.MusicToggle();
		Assert.Equal(0f, DarkTonic.MasterAudio.PersistentAudioSettings.MusicVolume);
		selection.tutorialToggle.value = true;
		// With tutorials on, the saved tutorial mask is the empty string.
		selection.TutorialToggle(selection.tutorialToggle);
		Assert.Equal("", save.Get<string>("TutorialMask"));
		selection.startLevel.value = "1";
		selection.StartLevelChanged();
		// The lobby level is set to 0 and then to 3, and StartGame runs with 3.
		selection.lobbyLevel.value = "0";
		selection.StartLobbyChanged();
		selection.lobbyLevel.value = "3";
		selection.StartGame();
		GameSession.Step(5f);
		// The saved lobby string reads "3,2,-" after the game starts.
		Assert.Equal("3,2,-", save.Get<string>("Lobby"));
		Assert.Equal("Hotel", Application.loadedLevelName);
		// The menu was not kept over the load, so loading Hotel destroyed it.
		Assert.True(menu == null);
	}

	[Fact]
	public void ToolTipShowsBesideItsTargetAndHidesOnAPressElsewhereOrAfterItsTime()
	{
		GameSession.Fresh();
		GameObject uiRoot = new GameObject("UI Root");
		uiRoot.AddComponent<UIRoot>();
		GameObject tip = new GameObject("ToolTip");
		tip.transform.SetParent(uiRoot.transform, false);
		tip.SetActive(false);
		ToolTip toolTip = tip.AddComponent<ToolTip>();
		toolTip.title = Child<UILabel>(tip, "Title").gameObject.AddComponent<ColorizedLabel>();
		toolTip.desc = Child<UILabel>(tip, "Desc").gameObject.AddComponent<ColorizedLabel>();
		toolTip.bg = Child<UISprite>(tip, "Background");
		// The background is 200 by 95, which sets how far the tip sits from its target.
		toolTip.bg.width = 200;
		toolTip.bg.height = 95;
		toolTip.pointers = new GameObject[4];
		// One pointer per side; only the one for the chosen side is shown.
		for (int i = 0; i < 4; i++)
			toolTip.pointers[i] = Child<UISprite>(tip, "Pointer" + i).gameObject;
		tip.SetActive(true);
		GameObject icon = new GameObject("LockedIcon");
		icon.transform.SetParent(uiRoot.transform, false);
		icon.transform.localPosition = new Vector3(100, 50, 0);
		// The icon sits at (100, 50) with a 60 by 40 collider.
		icon.AddComponent<BoxCollider>().size = new Vector3(60, 40, 1);
		GameSession.Step(0.2f);
		int sounds = 0;
		Messenger.AddListener("ShowToolTipSFX", () => { sounds++; });

		Messenger.Broadcast("SetToolTip", new ToolTipInfo { title = "Locked", desc = "Reach level 5", target = icon.transform, side = ToolTipInfo.Side.Bottom });
		GameSession.Step(0.3f);
		Assert.True(tip.activeSelf);
		Assert.Equal(Vector3.one, tip.transform.localScale);
		Assert.Contains("Locked", toolTip.title.text);
		Assert.Contains("Reach level 5", toolTip.desc.text);
		// A bottom tip shows pointer 2 and hides pointer 0.
		Assert.True(toolTip.pointers[2].activeSelf);
		Assert.False(toolTip.pointers[0].activeSelf);
		// With integer division, 95 / 2 = 47, so y = 50 - (47 + 30) = -27 and the tip sits below
		// the icon.
		Assert.Equal(new Vector3(100, 50 - (95 / 2 + 30), 0), tip.transform.localPosition);
		Assert.Equal(1, sounds);

		GameObject other = new GameObject("Elsewhere");
		// A press and release on another object hides the tip.
		UICamera.Press(other, true);
		UICamera.Press(other, false);
		GameSession.Step(0.3f);
		Assert.False(tip.activeSelf);

		// With no description the background shrinks to a height of 50.
		Messenger.Broadcast("SetToolTip", new ToolTipInfo { title = "Locked", target = icon.transform, side = ToolTipInfo.Side.Top });
		GameSession.Step(1f);
		Assert.True(tip.activeSelf);
		Assert.Equal(50, toolTip.bg.height);
		// After 3 s in all, the tip hides by its own timer.
		GameSession.Step(2f);
		Assert.False(tip.activeSelf);
	}

	[Fact]
	public void InGameNotificationShowsQueuedNoticesOneAfterAnother()
	{
		GameSession.Fresh();
		GameObject go = new GameObject("CriticNotification");
		go.SetActive(false);
		InGameNotification notification = go.AddComponent<InGameNotification>();
		// The notification shows itself when this message is broadcast.
		notification.message = "ShowCriticNotification";
		notification.title = Child<UILabel>(go, "Title").gameObject.AddComponent<ColorizedLabel>();
		notification.description = Child<UILabel>(go, "Desc");
		notification.bg = Child<UISprite>(go, "Background");
		notification.startPos = new Vector3(0, 200, 0);
		go.SetActive(true);
		// Kept over the load, as the boot scene's notification is.
		Object.DontDestroyOnLoad(go);
		Application.LoadLevel("Hotel");
		Engine.Step(0.02f);
		int sounds = 0;
		Messenger.AddListener("GoalCompletedSfx", () => { sounds++; });

		Messenger.Broadcast("ShowCriticNotification", "Room ready", "The critic's room is ready");
		// Two notices are queued; the second waits until the first has gone.
		Messenger.Broadcast("ShowCriticNotification", "Critic arrived", "Check her in");
		GameSession.Step(1f);
		Assert.Contains("Room ready", notification.title.text);
		Assert.Equal("The critic's room is ready", notification.description.text);
		Assert.Equal(Vector3.one, go.transform.localScale);
		// Each notice plays one completion sound as it appears.
		Assert.Equal(1, sounds);
		GameSession.Step(2.5f);
		Assert.Contains("Critic arrived", notification.title.text);
		Assert.Equal(2, sounds);
		GameSession.Step(3.5f);
		Assert.Equal(Vector3.zero, go.transform.localScale);
		// After the second notice the panel is scaled to zero and moved off screen to the left.
		Assert.True(go.transform.localPosition.x < -Screen.width);
	}

	[Fact]
	public void LockedCameraIgnoresDragAndPinchUntilItsOwnerUnlocksIt()
	{
		GameSession.Fresh();
		BootGame();
		BaseLayer();
		CameraDrag drag = HotelCameraRig();
		Engine.Step(0.1f);
		MonoBehaviour dialogue = new GameObject("Dialogue").AddComponent<UIWidget>();
		MonoBehaviour other = new GameObject("Other").AddComponent<UIWidget>();
		// The dialogue owns the lock; a drag and a pinch below must leave position and zoom
		// unchanged.
		Messenger.Broadcast("LockCamera", dialogue);
		Touches(Finger(0, TouchPhase.Began, 540, 960));
		Touches(Finger(0, TouchPhase.Moved, 440, 960));
		Touches(Finger(0, TouchPhase.Ended, 440, 960));
		Touches(Finger(1, TouchPhase.Began, 600, 960), Finger(2, TouchPhase.Began, 700, 960));
		Touches(Finger(1, TouchPhase.Moved, 400, 960, -200), Finger(2, TouchPhase.Moved, 900, 960, 200));
		Touches(Finger(1, TouchPhase.Ended, 400, 960), Finger(2, TouchPhase.Ended, 900, 960));
		Touches();
		Assert.Equal(0f, drag.transform.position.x);
		Assert.Equal(1f, drag.mainCamera.ZoomFactor);

		// An unlock from a different owner leaves the camera locked.
		Messenger.Broadcast("UnlockCamera", other);
		Touches(Finger(0, TouchPhase.Began, 540, 960));
		Touches(Finger(0, TouchPhase.Moved, 440, 960));
		Touches(Finger(0, TouchPhase.Ended, 440, 960));
		Touches();
		Assert.Equal(0f, drag.transform.position.x);
		// Only the owner's unlock frees the camera, and the same drag moves it 1 unit.
		Messenger.Broadcast("UnlockCamera", dialogue);
		Touches(Finger(0, TouchPhase.Began, 540, 960));
		Touches(Finger(0, TouchPhase.Moved, 440, 960));
		Assert.Equal(1f, drag.transform.position.x, 3);
		Touches(Finger(0, TouchPhase.Ended, 440, 960));
		Touches();
	}

	[Fact]
	public void TapZoomZoomsFullyInOnATapButNotOnADragAndTheLinkedCameraFollows()
	{
		GameSession.Fresh();
		BootGame();
		BaseLayer();
		CameraDrag drag = HotelCameraRig();
		GameObject hotel = new GameObject("HotelZoom");
		// The zoom area is on the OverHotel layer, with a 50 by 50 collider.
		hotel.layer = LayerMask.NameToLayer("OverHotel");
		hotel.AddComponent<BoxCollider2D>().size = new Vector2(50, 50);
		TapZoom tap = hotel.AddComponent<TapZoom>();
		tap.mainCamera = drag;
		tap.zoomDirection = TapZoom.ZoomDirection.IN;
		LinkCameraZoom link = new GameObject("Link").AddComponent<LinkCameraZoom>();
		link.primary = drag.mainCamera;
		link.secondary = new GameObject("Background Camera").AddComponent<tk2dCamera>();
		Engine.Step(0.1f);

		Input.mousePosition = new Vector3(540, 960, 0);
		UICamera.Press(hotel, true);
		Engine.Step(0.1f);
		// Moving 60 px between press and release counts as a drag, so the zoom stays 1.
		Input.mousePosition = new Vector3(600, 960, 0);
		UICamera.Press(hotel, false);
		Engine.Step(0.1f);
		Assert.Equal(1f, drag.mainCamera.ZoomFactor);

		Input.mousePosition = new Vector3(540, 960, 0);
		UICamera.Press(hotel, true);
		Engine.Step(0.1f);
		// Press and release at the same point count as a tap; two frames later the camera is at
		// MaxZoom.
		UICamera.Press(hotel, false);
		Engine.Step(0.1f);
		Engine.Step(0.1f);
		Assert.Equal(drag.MaxZoom, drag.mainCamera.ZoomFactor);
		// The linked background camera copies the main camera's zoom.
		Assert.Equal(drag.MaxZoom, link.secondary.ZoomFactor);
	}

	[Fact]
	public void HotelCameraPansWithAMouseDragWithinItsBoundsAndFollowsATarget()
	{
		GameSession.Fresh();
		Screen.orientation = ScreenOrientation.Portrait;
		// Starts with the mouse button up so the first press begins a drag.
		Input.SetMouseButton(0, false);
		GameObject go = new GameObject("Main Camera");
		go.SetActive(false);
		go.tag = "MainCamera";
		go.AddComponent<Camera>();
		go.AddComponent<tk2dCamera>();
		HotelCamera hotelCamera = go.AddComponent<HotelCamera>();
		// Horizontal bounds at ±10 for the camera's view edges.
		hotelCamera.horizontalBounds = new Vector2(-10, 10);
		go.SetActive(true);
		Engine.Step(0.1f);

		Input.mousePosition = new Vector3(540, 960, 0);
		Input.SetMouseButton(0, true);
		Engine.Step(0.1f);
		Input.mousePosition = new Vector3(340, 960, 0);
		Engine.Step(0.1f);
		// A 200 px drag to the left moves the camera 2 units right.
		Assert.Equal(2f, go.transform.position.x, 3);
		// A very long drag is clamped so the view's right edge stays at 10.
		Input.mousePosition = new Vector3(-1000, 960, 0);
		Engine.Step(0.1f);
		// The view (10.8 wide) keeps its right edge at the bound 10.
		Assert.Equal(10f - 5.4f, go.transform.position.x, 3);
		Input.SetMouseButton(0, false);
		Engine.Step(0.1f);

		// With drag disabled, this press and move leave the camera where it is.
		Messenger.Broadcast("DisableDrag");
		Input.SetMouseButton(0, true);
		Engine.Step(0.1f);
		Input.mousePosition = new Vector3(1000, 960, 0);
		Engine.Step(0.1f);
		Input.SetMouseButton(0, false);
		Assert.Equal(10f - 5.4f, go.transform.position.x, 3);

		Transform monster = new GameObject("Monster").transform;
		monster.position = new Vector3(-3, 4, 7);
		// The camera follows the monster in x and y but keeps its own z of 0.
		Messenger.Broadcast("SetFollowTarget", monster);
		GameSession.Step(3f);
		Assert.Equal(-3f, go.transform.position.x, 2);
		Assert.Equal(4f, go.transform.position.y, 2);
		Assert.Equal(0f, go.transform.position.z);
	}

	[Fact]
	public void CinematicCameraLetterboxesAndBlocksInputUntilDeactivated()
	{
		GameSession.Fresh();
		UICamera ui = new GameObject("UI Camera").AddComponent<UICamera>();
		GameObject go = new GameObject("Cinematic Camera");
		go.SetActive(false);
		go.AddComponent<Camera>();
		CinematicCamera cinematic = go.AddComponent<CinematicCamera>();
		cinematic.upperScreen = Child<UISprite>(go, "Upper").transform;
		cinematic.lowerScreen = Child<UISprite>(go, "Lower").transform;
		go.SetActive(true);
		Engine.Step(0.1f);
		int drags = 0;
		// Disable counts down and Enable counts up, so a balanced sequence ends at 0.
		Messenger.AddListener("DisableDrag", () => { drags--; });
		Messenger.AddListener("EnableDrag", () => { drags++; });

		Messenger.Broadcast("ActivateCinematicCamera");
		// After 0.6 s both letterbox bars are at full height and UI input is off.
		GameSession.Step(0.6f);
		Assert.True(CinematicCamera.IsCinematic);
		Assert.True(go.GetComponent<Camera>().enabled);
		Assert.False(ui.enabled);
		Assert.Equal(1f, cinematic.upperScreen.localScale.y);
		Assert.Equal(1f, cinematic.lowerScreen.localScale.y);
		Assert.True(drags < 0);

		Messenger.Broadcast("DeactivateCinematicCamera");
		// The flag clears at once, before the bars have finished closing.
		Assert.False(CinematicCamera.IsCinematic);
		GameSession.Step(0.6f);
		Assert.Equal(0f, cinematic.lowerScreen.localScale.y);
		Assert.True(ui.enabled);
		Assert.False(go.activeSelf);
		// The camera object is hidden, UI input is back and drag was enabled as often as it was
		// disabled.
		Assert.Equal(0, drags);
	}

	[Fact]
	public void HudFpsShowsTheFrameRateInTheColourOfItsShareOfTheTarget()
	{
		GameSession.Fresh();
		Application.targetFrameRate = 60;
		HUDFPS hud = new GameObject("FPS").AddComponent<HUDFPS>();
		// The assertions read 10.0 FPS, a sixth of the target 60, shown in yellow.
		GameSession.Step(1.2f);
		// The private text builder and colour are read by reflection.
		string shown = typeof(HUDFPS).GetField("sb", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(hud).ToString();
		Color colour = (Color)typeof(HUDFPS).GetField("color", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(hud);
		Assert.StartsWith("10.0 FPS\n", shown);
		Assert.EndsWith("Saving: " + (Game.networkSavesEnabled ? "On" : "Off"), shown);
		Assert.Equal(Color.yellow, colour);
		// Frames of 1/40 s give 40 FPS, two thirds of 60, which turns the colour green.
		GameSession.Step(1f, 1f / 40);
		colour = (Color)typeof(HUDFPS).GetField("color", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(hud);
		Assert.Equal(Color.green, colour);
	}

	[Fact]
	public void ReviewsTestAddsAGeneratedReviewOfTheChosenStarsOnGenerateAndClearsOnClear()
	{
		GameSession.Fresh();
		GameObject go = new GameObject("Reviews Test");
		go.AddComponent<ReviewGenerator>();
		go.AddComponent<ReviewsTest>();
		Engine.Step(0.02f);
		// Simulates pressing the Generate button in the immediate-mode GUI.
		GUILayout.Press("Generate");
		Engine.Step(0.02f);
		// Two labels: the stars line and the generated review.
		Assert.Equal(2, GUILayout.labels.Count);
		Assert.Matches("(the best place!|the greatest hotel!) It was pretty awesome, and I", GUILayout.labels[1]);
		GUILayout.Press("Clear");
		Engine.Step(0.02f);
		// Clear leaves only the stars label.
		Assert.Equal(new[] { "Stars: " }, GUILayout.labels);
	}
}
