/*
 * Tests the concert room by building its part of the Hotel scene by hand, then tapping the room, a
 * stage button and the popup's confirm the way a player would. Build needs a cooldown list and the
 * solved cases, and it sets every saved value before the room is switched on, because the room
 * reads them when it starts. The tests catch Messenger broadcasts in lists and read saved strings
 * back through the "GetString" request. Screen orientation is reset after each test in Dispose.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Spine.Unity;
using UnityEngine;
using Xunit;
using Hotel = BuildingJobsTests.Hotel;

public class ConcertRoomJobTests : IDisposable
{
	// HotelManager turns the screen to landscape; the next test starts from the default portrait screen.
	public void Dispose()
	{
		Screen.orientation = ScreenOrientation.Portrait;
		Screen.autorotateToPortrait = true;
		Screen.autorotateToPortraitUpsideDown = true;
	}

	/// <summary>
	/// The order gives each mythical its index: select.buttons[i], room.layers[i] and the i-th
	/// comma-separated field of MythicalCooldowns all belong to Mythicals[i], so the Unicorn is 1
	/// and Cthulu is 2.
	/// </summary>
	static readonly string[] Mythicals = { "Yeti", "Unicorn", "Cthulu", "SeaMonster", "Pegasus", "Dragon" };

	/// <summary>
	/// Set by Build and read by the tests: the room under test, its stage select window and the
	/// popup's confirm button.
	/// </summary>
	ConcertRoom room;
	ConcertRoomSelectUI select;
	GameObject confirm;

	// The Hotel scene with the opened concert room, its stage select window and the mythical power
	// popup; the given cases are solved and the given cooldowns saved before the room starts.
	void Build(string cooldowns, params string[] solved)
	{
		GameSession.Fresh();
		// The boot scene keeps the case database, whose saved bits the level load hands to its entries.
		foreach (string db in new[] { "Cases" })
			UnityEngine.Object.DontDestroyOnLoad(UnityEngine.Object.Instantiate(Resources.Load<GameObject>("Databases/" + db)));
		Hotel hotel = Hotel.Build();
		foreach (string key in solved)
			DatabaseAsset<CaseData>.Get(key).Set(true);
		// The room saves under its saveKey "Concert" (set below), so this value has to be in place
		// before the room is switched on.
		hotel.save.Set("Concert", 1);
		// A null list, as in the no-mythical test, is saved as an empty string.
		hotel.save.Set("MythicalCooldowns", cooldowns ?? "");
		// Windows and buttons take the layer of the existing UI root's first child, so they share
		// the layer of the UI already in the scene.
		int ui = hotel.uiRoot.GetChild(0).gameObject.layer;

		GameObject window = Window("ConcertRoomSelect", hotel.uiRoot, ui);
		select = window.AddComponent<ConcertRoomSelectUI>();
		select.grid = Hotel.Add<UIGrid>("Grid", window.transform);
		select.concertButton = Hotel.Obj("Concert", window.transform);
		// Buttons follow the Mythicals order. Each click calls ActivatePower with the clicked
		// button itself as the parameter, which tells the select window which mythical was picked.
		select.buttons = Mythicals.Select(key =>
		{
			GameObject b = Button(key, select.grid.transform, ui);
			b.GetComponent<UIButton>().onClick.Add(new EventDelegate(select, "ActivatePower") { parameters = new[] { new EventDelegate.Parameter(b, null) } });
			return b;
		}).ToArray();
		// The window was built inactive, so the Awake and OnEnable of its components only run now,
		// after their fields are set.
		window.SetActive(true);

		GameObject popupWindow = Window("MythicalPopup", hotel.uiRoot, ui);
		MythicalPopup popup = popupWindow.AddComponent<MythicalPopup>();
		popup.icon = Hotel.Add<UISprite>("Icon", popupWindow.transform);
		popup.title = Hotel.Add<UILabel>("Title", popupWindow.transform);
		popup.desc = Hotel.Add<UILabel>("Desc", popupWindow.transform);
		popup.time = Hotel.Add<UILabel>("Time", popupWindow.transform);
		confirm = Button("Confirm", popupWindow.transform, ui);
		// Confirming in the popup calls popup.Confirm, which sets off the chosen power.
		confirm.GetComponent<UIButton>().onClick.Add(new EventDelegate(popup.Confirm));
		popupWindow.SetActive(true);

		GameObject go = Hotel.Obj("ConcertRoom");
		// The room stays inactive until every field below is filled, for the same reason as the
		// windows.
		go.SetActive(false);
		go.AddComponent<BoxCollider2D>();
		go.AddComponent<MeshRenderer>();
		room = go.AddComponent<ConcertRoom>();
		room.roomKey = "concert";
		room.saveKey = "Concert";
		room.roomData = DatabaseAsset<RoomData>.Get("concert");
		room.lockedToGrid = true;
		// The room sits at grid cell (60, 12) and is 12 cells wide and 6 high.
		room.gridX = 60;
		room.gridY = 12;
		room.width = 12;
		room.height = 6;
		room.waypoints = new List<Transform>();
		room.hideOnConstruction = new List<GameObject>();
		room.lockedRoot = Hotel.Obj("Locked", go.transform);
		room.border = Hotel.Add<tk2dSlicedSprite>("Border", go.transform);
		room.realTimer = go.AddComponent<RealTimer>();
		Transform instruments = Hotel.Obj("Monsters", Hotel.Obj("Sprites", go.transform).transform).transform;
		room.layers = new GameObject[Mythicals.Length];
		// For each mythical, this makes a "<name>_Instrument" object under Sprites/Monsters and a
		// layer named after it with a MonsterAnchor child, in the Mythicals order.
		for (int i = 0; i < Mythicals.Length; i++)
		{
			Hotel.Obj(Mythicals[i] + "_Instrument", instruments);
			room.layers[i] = Hotel.Obj(Mythicals[i], go.transform);
			Hotel.Obj("MonsterAnchor", room.layers[i].transform);
		}
		room.screenSprite = Hotel.Add<tk2dSpriteFromTexture>("Screen", go.transform);
		room.endScreenSprite = Hotel.Add<tk2dSpriteFromTexture>("EndScreen", go.transform);
		room.screenFilter = Hotel.Add<tk2dSprite>("ScreenFilter", go.transform);
		room.endScreenFilter = Hotel.Add<tk2dSprite>("EndScreenFilter", go.transform);
		room.screenCam = Hotel.Add<Camera>("ScreenCam", go.transform);
		room.mythicalPrefab = Resources.Load<ConcertRoomMonster>("ConcertRoomMonster");
		room.sortRoot = Hotel.Obj("Sort", go.transform).transform;
		room.curtainRoot = Hotel.Obj("Curtains", go.transform).transform;
		room.chainTL = Hotel.Add<SkeletonAnimation>("ChainTL", go.transform);
		room.chainTR = Hotel.Add<SkeletonAnimation>("ChainTR", go.transform);
		room.chainBL = Hotel.Add<SkeletonAnimation>("ChainBL", go.transform);
		room.chainBR = Hotel.Add<SkeletonAnimation>("ChainBR", go.transform);
		room.LockSkel = Hotel.Add<SkeletonAnimation>("Lock", go.transform);
		// Switching the room on starts it. The half-second step lets it place its performer under
		// sortRoot before the tests look for one.
		go.SetActive(true);
		GameSession.Step(0.5f);
	}

	/// <summary>
	/// Makes an inactive window on the UI layer and registers it through Hotel.Layer as a layer
	/// with this name that hides when closed.
	/// </summary>
	static GameObject Window(string layer, Transform parent, int ui)
	{
		GameObject go = Hotel.Obj(layer, parent);
		go.layer = ui;
		go.SetActive(false);
		Hotel.Layer(go, layer).hideWhenClosed = true;
		return go;
	}

	// A button with an icon (child 0) and a ready mark (child 1).
	static GameObject Button(string name, Transform parent, int ui)
	{
		// The Icon child must be added before Ready, because the tests read GetChild(1) as the
		// ready mark.
		GameObject go = Hotel.Obj(name, parent);
		go.layer = ui;
		go.AddComponent<BoxCollider>();
		go.AddComponent<UIButton>();
		Hotel.Obj("Icon", go.transform);
		Hotel.Obj("Ready", go.transform);
		return go;
	}

	ConcertRoomMonster Performer()
	{
		// Returns the first ConcertRoomMonster under sortRoot, or null when no mythical was
		// placed.
		return room.sortRoot.GetComponentInChildren<ConcertRoomMonster>();
	}

	static string Saved(string key)
	{
		return Messenger.Request<string, string>("GetString", key);
	}

	[Fact]
	public void TappingTheConcertRoomLetsTheMythicalPerformAndSavesItsCooldown()
	{
		// The Unicorn performed two days ago; its one-day cooldown is over.
		Build("," + DateTimeOffset.Now.AddDays(-2).ToString() + ",,,,", "Unicorn");
		List<int> skipped = new List<int>();
		Messenger.AddListener<int>("SkipAhead", skipped.Add);
		// The stamp is read right after Build. The first test checks it again at the end to show
		// that performing does not change it.
		Assert.Equal(",2", Saved("ConcertRoomStamp"));
		Assert.Equal("Unicorn", Performer().name);
		Assert.Equal("unicorn_idle_ready", Performer().anim.AnimationName);

		UICamera.Click(room.gameObject);
		GameSession.Step(0.3f);
		Assert.Equal("ConcertRoomSelect", UIElement.CurrentLayer);
		GameObject unicorn = select.buttons[1];
		// Only the Unicorn's button is shown, since its case is the only one solved. Its ready
		// mark (child 1) is on because the cooldown is over.
		Assert.Equal(new[] { false, true, false, false, false, false }, select.buttons.Select(b => b.activeSelf));
		Assert.True(unicorn.transform.GetChild(1).gameObject.activeSelf);

		UICamera.Click(unicorn);
		GameSession.Step(0.3f);
		Assert.Equal("MythicalPopup", UIElement.CurrentLayer);
		UICamera.Click(confirm);
		GameSession.Step(0.3f);
		Assert.Equal("unicorn_power", Performer().anim.AnimationName);
		Assert.True(UIElement.OnBaseUILayer);

		// After three more seconds the power ends: it broadcasts one SkipAhead of 3600, and the
		// Unicorn turns tired with a running cooldown timer.
		GameSession.Step(3f);
		Assert.Equal(new[] { 3600 }, skipped);
		Assert.Equal("unicorn_idle_tired", Performer().anim.AnimationName);
		Assert.NotNull(Performer().CooldownTimer);
		// The list keeps its six fields, and the Unicorn's field (index 1) now holds a time within
		// ten seconds of now.
		string[] cooldowns = Saved("MythicalCooldowns").Split(',');
		Assert.Equal(6, cooldowns.Length);
		Assert.InRange((DateTimeOffset.Now - Utils.ParseDate(cooldowns[1])).TotalSeconds, 0, 10);
		Assert.Equal(",2", Saved("ConcertRoomStamp"));
	}

	[Fact]
	public void CthuluFoundInItsCasePerformsAndCleansTheRooms()
	{
		Build(",,,,,", "Cthulu");
		List<int> cleaned = new List<int>();
		Messenger.AddListener<int>("CleanDirtLayers", cleaned.Add);
		Assert.Equal("cthulu_idle_ready", Performer().anim.AnimationName);

		UICamera.Click(room.gameObject);
		GameSession.Step(0.3f);
		// Only Cthulu's button, index 2, is shown.
		Assert.Equal(new[] { false, false, true, false, false, false }, select.buttons.Select(b => b.activeSelf));
		UICamera.Click(select.buttons[2]);
		GameSession.Step(0.3f);
		UICamera.Click(confirm);
		GameSession.Step(3.3f);

		// Cthulu's power broadcasts CleanDirtLayers once, with the value 3.
		Assert.Equal(new[] { 3 }, cleaned);
		Assert.Equal("cthulu_idle_tired", Performer().anim.AnimationName);
		Assert.InRange((DateTimeOffset.Now - Utils.ParseDate(Saved("MythicalCooldowns").Split(',')[2])).TotalSeconds, 0, 10);
	}

	[Fact]
	public void AMythicalStillOnItsSavedCooldownRestsAndItsPowerOnlyShowsTheTimeLeft()
	{
		// The Unicorn performed one hour ago, so it is still resting.
		string stamp = DateTimeOffset.Now.AddHours(-1).ToString();
		Build("," + stamp + ",,,,", "Unicorn");
		List<int> left = new List<int>();
		Messenger.AddListener<string, string, string, int>("AlertPopupTime", (title, key, icon, seconds) => left.Add(seconds));
		int confirms = 0;
		Messenger.AddListener<ConfirmInfo>("ConfirmMythicalPower", info => confirms++);
		Assert.Equal("unicorn_idle_tired", Performer().anim.AnimationName);

		UICamera.Click(room.gameObject);
		GameSession.Step(0.3f);
		// Its ready mark is off while it rests.
		Assert.False(select.buttons[1].transform.GetChild(1).gameObject.activeSelf);
		UICamera.Click(select.buttons[1]);

		Assert.Equal(0, confirms);
		// With a one-day cooldown, 86400 - 3600 = 82800 seconds are left. The range allows for the
		// seconds the test itself takes.
		Assert.InRange(Assert.Single(left), 82790, 82800);
		// Tapping a resting mythical leaves its saved cooldown as it was.
		Assert.Equal("," + stamp + ",,,,", Saved("MythicalCooldowns"));
	}

	// When the story ends the concert of all mythicals, the credits of the shipped table open, roll past the top and
	// go back to the hotel.
	[Fact]
	public void TheCreditsRollAfterTheConcertOfAllMythicals()
	{
		// All six cases are solved.
		Build(",,,,,", Mythicals);
		new GameObject("Music").AddComponent<DarkTonic.MasterAudio.PlaylistController>();
		// The credits window sits beside the select window, under the same parent and on the same
		// layer. It stays inactive until its fields are set.
		GameObject go = Hotel.Obj("Credits", select.transform.parent);
		go.layer = select.gameObject.layer;
		go.SetActive(false);
		Hotel.Layer(go, "Credits");
		Credits credits = go.AddComponent<Credits>();
		credits.csv = Resources.Load<TextAsset>("Tables/Credits");
		credits.headerPrefab = Hotel.Add<UILabel>("Header", go.transform);
		credits.namesPrefab = Hotel.Add<UILabel>("Names", go.transform);
		credits.table = Hotel.Add<UITable>("Table", go.transform);
		credits.top = Hotel.Obj("Top", go.transform).transform;
		// Top is 400 units above the window's centre and bottom is 400 below it.
		credits.top.localPosition = new Vector3(0f, 400f, 0f);
		credits.bottom = Hotel.Obj("Bottom", go.transform).transform;
		credits.bottom.localPosition = new Vector3(0f, -400f, 0f);
		credits.thanks = Hotel.Add<UILabel>("Thanks", go.transform);
		go.SetActive(true);
		GameSession.Step(0.1f);

		Messenger.Broadcast("FinishMythicalConcert");
		GameSession.Step(1.5f);
		Assert.Equal("Credits", UIElement.CurrentLayer);
		// The header labels skip the name lists, which are told apart by names ending in "Names",
		// and they come in the order of Tables/Credits.
		Assert.Equal(new[] { "Game Design", "Programming", "Art", "Quality Assurance", "Special Thanks" },
			credits.table.GetComponentsInChildren<UILabel>().Where(l => !l.name.EndsWith("Names")).Select(l => l.text));
		// The thanks label stays hidden while the names are rolling.
		Assert.Equal(0f, credits.thanks.alpha);

		// After thirty seconds the roll is done: the thanks label is fully shown and the UI is
		// back on the base layer.
		GameSession.Step(30f);
		Assert.Equal(1f, credits.thanks.alpha);
		Assert.True(UIElement.OnBaseUILayer);
	}

	[Fact]
	public void WithNoMythicalFoundTheRoomOnlySaysSo()
	{
		// No cooldown list and no case solved.
		Build(null);
		List<string> alerts = new List<string>();
		Messenger.AddListener<string, string, string>("AlertPopup", (title, desc, icon) => alerts.Add(title));

		UICamera.Click(room.gameObject);
		GameSession.Step(0.3f);

		// With no mythical found, no performer is placed, the tap raises one AlertPopup titled
		// with the localized AlertNoMythicals, and no window opens.
		Assert.Null(Performer());
		Assert.Equal(new[] { Utils.Localize("AlertNoMythicals") }, alerts);
		Assert.True(UIElement.OnBaseUILayer);
	}
}
