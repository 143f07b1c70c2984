/*
 * Xunit tests for the hotel's progress features: level-ups, goals, the hotel name and flag,
 * options, happiness reviews, missions and burn cards. Each test first calls Fresh to get a kept
 * SaveManager on emptied Messenger tables. It then builds the scene objects it needs through
 * LoadHotel, whose callback runs while the Hotel level loads. The tests drive the game with
 * Messenger broadcasts, direct UI calls and GameSession steps, and check saved values, database
 * quantities and widget state. Fresh comes first in each test, before any object is built, because
 * it clears Messenger's tables.
 */
using System;
using UnityEngine;
using Object = UnityEngine.Object;
using Xunit;

public class ProgressJobsTests
{
	// Loads the "Hotel" level again with the objects that build() makes, as the scene would hold them,
	// so they get Awake and OnLevelWasLoaded like the scene's own objects.
	internal static void LoadHotel(Action build)
	{
		// The scene name passed in is ignored, so build runs for whichever level is built while
		// this handler is attached.
		Action<string> builder = name => build();
		Engine.buildScene += builder;
		// The builder is detached in finally, so a load that throws does not leave it attached to
		// the loads of later tests.
		try
		{
			Application.LoadLevel("Hotel");
			// The 0.02-second step runs before the builder is detached, so the build has taken
			// place by the time this returns.
			Engine.Step(0.02f);
		}
		finally
		{
			Engine.buildScene -= builder;
		}
	}

	// GameSession's SaveManager is not kept through a level load (the boot scene's "Global" keeps it), and
	// the next SaveManager.Instance registers its Get_/Set_/Mod_ listeners a second time: start one that is kept.
	internal static SaveManager Fresh()
	{
		// GameSession.Fresh runs first. The tables are emptied after it and before
		// SaveManager.Instance, so the listeners the new manager registers are the only entries
		// left.
		GameSession.Fresh();
		Messenger.eventTable.Clear();
		Messenger.permanentMessages.Clear();
		SaveManager save = SaveManager.Instance;
		// Kept so that the level load LoadHotel starts next does not destroy it; tests keep
		// reading and setting values through this same instance.
		Object.DontDestroyOnLoad(save.gameObject);
		return save;
	}

	// The boot scene's databases (instances of the Resources/Databases prefabs), so that no test leaves a
	// database prefab behind as DatabaseAsset's static instance.
	internal static void Databases(params string[] names)
	{
		// Makes one instance per name from Resources/Databases/<name>; with no names nothing is
		// created.
		foreach (string name in names)
			Object.Instantiate(Resources.Load<GameObject>("Databases/" + name));
	}

	/// <summary>
	/// Makes a new GameObject with the given name that carries only T, places it under parent when
	/// one is given, and returns the component; with a null parent the object stays at the scene
	/// root.
	/// </summary>
	internal static T Add<T>(string name, Transform parent = null) where T : Component
	{
		GameObject go = new GameObject(name);
		if (parent != null)
			go.transform.parent = parent;
		return go.AddComponent<T>();
	}

	static LevelUpAsset LevelTable()
	{
		// The asset's CSV text is parsed into it before it is handed out, so the bar and the
		// window get a filled level table.
		LevelUpAsset asset = Resources.Load<LevelUpAsset>("Data/LevelUp");
		asset.ParseServer(asset.csv.text);
		return asset;
	}

	// The HUD level bar and the level-up window of the Hotel scene.
	static LevelBar BuildLevelUp(out LevelUpWindow window)
	{
		// The built objects leave through these locals because a lambda cannot use an out
		// parameter; they are copied to window and returned after LoadHotel.
		LevelBar bar = null;
		LevelUpWindow w = null;
		LoadHotel(() =>
		{
			// Made inside the build like the other objects, so they come into being with the
			// loaded level.
			Databases("Furniture", "Themes", "Facades", "Goals");
			Add<DialogueCharacterManager>("DialogueCharacterManager");
			GameObject barObject = new GameObject("LevelBar");
			barObject.AddComponent<UISlider>();
			// LevelBar shares its object with a UISlider; saveKey and levelKey point it at the
			// save entries "XP" and "Level" that the tests check.
			bar = barObject.AddComponent<LevelBar>();
			bar.saveKey = "XP";
			bar.levelKey = "Level";
			bar.label = Add<UILabel>("Label", barObject.transform);
			bar.levelLabel = Add<UILabel>("Level", barObject.transform);
			// The level label's own object doubles as levelNumber.
			bar.levelNumber = bar.levelLabel.gameObject;
			bar.levelUpAsset = LevelTable();

			w = Add<LevelUpWindow>("LevelUpWindow");
			// The window and the bar share one parsed LevelUpAsset, so both read the same table.
			w.levelUpAsset = bar.levelUpAsset;
			w.header = Add<UILabel>("Header", w.transform);
			w.softCurrencyLabel = Add<UILabel>("Soft", w.transform);
			w.hardCurrencyLabel = Add<UILabel>("Hard", w.transform);
			w.unlockGrid = Add<UIGrid>("Grid", w.transform);
		});
		// SceneManager's fade-in end.
		Messenger.Broadcast("SceneFadedIn");
		window = w;
		return bar;
	}

	[Fact]
	public void LevelUp_XpPastTheLevelRequirementRaisesTheLevelAndGivesItsReward()
	{
		SaveManager save = Fresh();
		LevelUpWindow window;
		LevelBar bar = BuildLevelUp(out window);
		// Currencies are read before the XP arrives, so rewards are checked as differences from
		// whatever the fresh save starts with.
		int soft = save.Get<int>("SoftCurrency");
		int hard = save.Get<int>("HardCurrency");

		// 130 XP passes level 1's requirement. The asserts expect level 2 with 10 XP left over, so
		// the requirement taken is 130 - 10 = 120, and three seconds of session time pass before
		// the checks.
		Messenger.Broadcast("Mod_XP", 130);
		GameSession.Step(3f);

		Assert.Equal(2, save.Get<int>("Level"));
		Assert.Equal(10, save.Get<int>("XP"));
		Assert.Equal("2", bar.levelLabel.text);
		Assert.True(window.gameObject.activeSelf);
		// Level 2's reward as these asserts expect it: 100 soft and 2 hard currency on top of the
		// starting amounts.
		Assert.Equal(soft + 100, save.Get<int>("SoftCurrency"));
		Assert.Equal(hard + 2, save.Get<int>("HardCurrency"));
	}

	// The HUD of the Hotel scene that reward floaters fly to, and the FloaterManager with its floater
	// templates (the scene's inspector references).
	static void BuildHud()
	{
		// The HUD is bare named objects under a UI Root with a UI camera: Currency holds Hard and
		// Soft, and LevelBar holds Badge. No widgets are added.
		GameObject root = new GameObject("UI Root");
		root.AddComponent<UIRoot>();
		Add<Camera>("Camera", root.transform).gameObject.AddComponent<UICamera>();
		Transform currency = new GameObject("Currency").transform;
		currency.parent = root.transform;
		new GameObject("Hard").transform.parent = currency;
		new GameObject("Soft").transform.parent = currency;
		Transform levelBar = new GameObject("LevelBar").transform;
		levelBar.parent = root.transform;
		new GameObject("Badge").transform.parent = levelBar;

		FloaterManager floaters = Add<FloaterManager>("FloaterManager");
		// The floater templates are loaded from Resources/Floaters.
		floaters.floatToUI = Resources.Load<FloatToUI>("Floaters/FloatToUI");
		floaters.floatFadeAway = Resources.Load<FloatFadeAway>("Floaters/FloatFadeAway");
		floaters.followerPrefab = Resources.Load<FloaterFollower>("Floaters/FloaterFollower");
	}

	// The goals panel with its one row template, and the goals database the boot scene holds.
	static GoalWindow BuildGoals()
	{
		Databases("Goals");
		GoalWindow window = Add<GoalWindow>("GoalWindow");
		// Kept inactive while its references are filled, so its Awake and enable run only at the
		// SetActive(true) below, with every reference set.
		window.gameObject.SetActive(false);
		window.grid = Add<UIGrid>("Grid", window.transform);
		window.scrollView = Add<UIScrollView>("Scroll", window.transform);
		window.tabname = Add<UILabel>("Tab", window.transform);
		window.goalsprite = Add<UISprite>("GoalsTab", window.transform);
		window.achievesprite = Add<UISprite>("AchievementsTab", window.transform);
		window.gWindowBGHeader = Add<UISprite>("Header", window.transform);
		window.gWindowBGFooter = Add<UISprite>("Footer", window.transform);
		window.numachievements = Add<UILabel>("Count", window.transform);
		window.achieveicon = Add<UISprite>("AchievementIcon", window.transform);

		// The only goal row, placed under the grid, with each of its labels, bar and icon as a
		// child.
		GoalUIItem row = Add<GoalUIItem>("Row", window.grid.transform);
		row.title = Add<UILabel>("Title", row.transform).gameObject.AddComponent<ColorizedLabel>();
		row.description = Add<UILabel>("Description", row.transform);
		row.progressBar = Add<UISlider>("Bar", row.transform);
		row.progressBar.foregroundWidget = Add<UISprite>("Fill", row.progressBar.transform);
		row.barRoot = row.progressBar.gameObject;
		row.progressLabel = Add<UILabel>("Progress", row.transform);
		row.xpLabel = Add<UILabel>("Xp", row.transform);
		row.softLabel = Add<UILabel>("Reward", row.transform);
		row.softIcon = Add<UISprite>("RewardIcon", row.transform);
		row.tween = row.gameObject.AddComponent<UIPlayTween>();
		row.background = row.gameObject.AddComponent<UISprite>();
		row.gameObject.AddComponent<TweenColor>();
		UIButton claim = Add<UIButton>("Claim", row.transform);
		claim.gameObject.AddComponent<BoxCollider>();
		// A click on the claim button calls the row's Claim method through this EventDelegate.
		claim.onClick.Add(new EventDelegate(row, "Claim"));
		row.claimButton = claim.gameObject;
		window.gameObject.SetActive(true);
		return window;
	}

	[Fact]
	public void Goals_ReachingTheTargetLetsTheClaimGiveTheRewardAndSavesGoals()
	{
		SaveManager save = Fresh();
		GoalWindow window = null;
		LoadHotel(() => { BuildHud(); window = BuildGoals(); });
		// Starting values, so the claim's reward is checked as a difference.
		int hard = save.Get<int>("HardCurrency");
		int xp = save.Get<int>("XP");

		// Progress counts only for goals that were added, so the goal is added before the three
		// check-ins.
		Messenger.Broadcast("AddGoal", "checkInGuests");
		for (int i = 0; i < 3; i++)
			Messenger.Broadcast("CheckIn");
		// GoalWindow.upToDate is static: a goals panel opened earlier adds an "upToDate" entry.
		Assert.StartsWith("checkInGuests.3", save.Get<string>("Goals"));

		// After OpenGoals the test expects the reached goal's row to show its claim button.
		Messenger.Broadcast("OpenGoals");
		GoalUIItem row = window.grid.GetComponentInChildren<GoalUIItem>();
		Assert.True(row.claimButton.activeSelf);
		UICamera.Click(row.claimButton);
		// Four seconds of session time pass before the currencies are read.
		GameSession.Step(4f);

		Assert.Equal(hard + 5, save.Get<int>("HardCurrency"));
		Assert.Equal(xp + 20, save.Get<int>("XP"));
		Assert.True(DatabaseAsset<GoalData>.Get("checkInGuests").IsSet);
		// After the claim the goal is marked set and its entry leaves the save. checkOutGuests.0
		// takes its place at the front, and the upToDate entry is kept.
		Assert.Equal("checkOutGuests.0,upToDate.0", save.Get<string>("Goals"));

		// The goal the claim unlocked counts the next checkout.
		Messenger.Broadcast("CheckOut");
		Assert.Equal("checkOutGuests.1,upToDate.0", save.Get<string>("Goals"));
	}

	// A soap reward floats away from the claimed row and fills the soap stock.
	[Fact]
	public void Goals_ASoapRewardFloatsAwayAndAddsTheSoap()
	{
		Fresh();
		GoalWindow window = null;
		LoadHotel(() => { BuildHud(); window = BuildGoals(); Databases("AmenityResources"); });
		// The soap stock before the claim; the reward is checked as a difference of 5.
		int soap = DatabaseAsset<AmenityResourceData>.Get("soap").Quantity;

		Messenger.Broadcast("AddGoal", "earnCoins");
		// 500 soft currency earned meets the earnCoins target, so its row can be claimed when the
		// panel opens.
		Messenger.Broadcast("Mod_SoftCurrencyEarned", 500);
		Messenger.Broadcast("OpenGoals");
		UICamera.Click(window.grid.GetComponentInChildren<GoalUIItem>().claimButton);
		GameSession.Step(4f);

		Assert.Equal(soap + 5, DatabaseAsset<AmenityResourceData>.Get("soap").Quantity);
		Assert.True(DatabaseAsset<GoalData>.Get("earnCoins").IsSet);
	}

	// Claiming the last listed goal still saves that the level sweep has run, so a reload does not list claimed goals again.
	[Fact]
	public void Goals_ClaimingTheLastGoalKeepsTheLevelSweepDoneInTheSave()
	{
		SaveManager save = Fresh();
		GoalWindow window = null;
		LoadHotel(() => { BuildHud(); window = BuildGoals(); Databases("AmenityResources"); });

		Messenger.Broadcast("AddGoal", "earnCoins");
		Messenger.Broadcast("Mod_SoftCurrencyEarned", 500);
		Messenger.Broadcast("OpenGoals");
		UICamera.Click(window.grid.GetComponentInChildren<GoalUIItem>().claimButton);
		GameSession.Step(4f);

		Assert.True(DatabaseAsset<GoalData>.Get("earnCoins").IsSet);
		// With earnCoins claimed and no other goal listed, only "upToDate.0" is left in the save.
		Assert.Equal("upToDate.0", save.Get<string>("Goals"));
	}

	// The naming popup with its flag sprites on an atlas of flags.
	static NameHotel BuildNameHotel()
	{
		NameHotel popup = null;
		LoadHotel(() =>
		{
			UIAtlas atlas = Add<UIAtlas>("Atlas");
			// Four sprite names, of which "button" is not a flag. The tests expect only the three
			// _flag sprites to be cycled, in atlas order.
			foreach (string sprite in new[] { "fr_flag", "button", "jp_flag", "us_flag" })
				atlas.spriteList.Add(new UISpriteData { name = sprite });
			popup = Add<NameHotel>("NameHotel");
			// name here is NameHotel's own UIInput field, which hides the object's name property;
			// the typed hotel name is read from it.
			popup.name = Add<UIInput>("Name", popup.transform);
			UISprite flag = Add<UISprite>("Flag", popup.transform);
			flag.atlas = atlas;
			// The popup has a single flag sprite, which shows the current flag.
			popup.flagSprites = new[] { flag };
		});
		return popup;
	}

	[Fact]
	public void NameHotel_CloseSavesTheTypedNameAndTheChosenFlag()
	{
		SaveManager save = Fresh();
		NameHotel popup = BuildNameHotel();

		Messenger.Broadcast("NameHotel");
		popup.name.value = "Monster Inn";
		// With three flags and none saved, one Right has to reach jp_flag, the flag that Close
		// saves.
		popup.Right();
		popup.Close();

		Assert.Equal("Monster Inn", save.Get<string>("HotelName"));
		Assert.Equal("jp_flag", save.Get<string>("Flag"));
	}

	[Fact]
	public void NameHotel_OpensOnTheSavedFlagAndLeftWrapsToTheLastFlag()
	{
		SaveManager save = Fresh();
		// Saved before the popup is built, so it opens with these values.
		save.Set("Flag", "jp_flag");
		save.Set("HotelName", "Old Inn");
		NameHotel popup = BuildNameHotel();
		GameObject lobbyWindow = new GameObject("LobbyWindow");
		// The lobby window's object stays inactive, so the LobbyWindow added to it does not run
		// Awake; only OnNameHotel is called on it.
		lobbyWindow.SetActive(false);

		lobbyWindow.AddComponent<LobbyWindow>().OnNameHotel();
		Assert.Equal("Old Inn", popup.name.value);
		Assert.Equal("jp_flag", popup.flagSprites[0].spriteName);
		// Two Lefts from jp_flag go to fr_flag and then wrap round to us_flag. If button counted
		// as a flag, they would stop on fr_flag.
		popup.Left();
		popup.Left();
		Assert.Equal("us_flag", popup.flagSprites[0].spriteName);
	}

	// The options window and the boot scene's notification manager.
	static OptionsMenu BuildOptions(out UIToggle[] toggles)
	{
		OptionsMenu options = null;
		UIToggle[] t = null;
		LoadHotel(() =>
		{
			// The notification manager gets time ranges of 60 and 240.
			Add<LocalNotificationManager>("LocalNotificationManager").timeRanges = new[] { 60, 240 };
			GameObject go = new GameObject("Options");
			go.SetActive(false);
			options = go.AddComponent<OptionsMenu>();
			options.musicSlider = Add<UISlider>("Music", go.transform);
			options.sfxSlider = Add<UISlider>("Sfx", go.transform);
			// Toggle order is All, Some, Default; the tests use index 0 for All and index 2 for
			// Default.
			t = new[] { Add<UIToggle>("All", go.transform), Add<UIToggle>("Some", go.transform), Add<UIToggle>("Default", go.transform) };
			options.notificationToggles = t;
			options.notificationLabels = new[] { Add<UILabel>("AllLabel", go.transform), Add<UILabel>("SomeLabel", go.transform), Add<UILabel>("DefaultLabel", go.transform) };
			options.accountID = Add<UILabel>("Account", go.transform);
			options.username = Add<UILabel>("User", go.transform);
			options.version = Add<UILabel>("Version", go.transform);
			options.lowPowerLabel = Add<UILabel>("LowPower", go.transform);
			options.lowPowerStatus = Add<UISprite>("LowPowerStatus", go.transform);
			// The options object is activated only after every field is set, so OptionsMenu's
			// Awake sees all of them.
			go.SetActive(true);
		});
		toggles = t;
		return options;
	}

	[Fact]
	public void Options_TogglesSetTheNotificationSettingLowPowerModeAndAudio()
	{
		SaveManager save = Fresh();
		UIToggle[] toggles;
		OptionsMenu options = BuildOptions(out toggles);

		Messenger.Broadcast("OpenOptions");
		// With no setting saved, opening the options selects the Default toggle.
		Assert.True(toggles[2].value);
		options.OnToggle(toggles[0]);
		options.musicSlider.value = 0.25f;
		options.OnMusic();
		// The asserts expect low power mode to save 1 and to cap the frame rate at 30.
		options.TogglePowerMode();

		Assert.Equal("All", save.Get<string>("NotificationSetting"));
		Assert.Equal(1, save.Get<int>("LowPowerMode"));
		Assert.Equal(30, Application.targetFrameRate);
		Assert.Equal(0.25f, DarkTonic.MasterAudio.PersistentAudioSettings.MusicVolume);
	}

	[Fact]
	public void Options_TheNotificationSettingChosenDecidesWhatIsScheduledAfterASceneChange()
	{
		Fresh();
		UIToggle[] toggles;
		OptionsMenu options = BuildOptions(out toggles);
		// Messenger.Cleanup runs after the build, as at a scene change; the choice and the
		// scheduling that follow must still work on what it leaves.
		Messenger.Cleanup();

		options.OnToggle(toggles[0]);
		// Requests a notification 600 seconds away; Request's first type argument is the int that
		// the listener answers.
		Messenger.Request<int, string, float, bool>("ScheduleLocalNotification", "Your guest is leaving", 600f, false);
		// A lost focus is sent to every object. With the All setting, the test expects the guest's
		// notification to be among those scheduled.
		Engine.SendToAll("OnApplicationFocus", false);

		Assert.Contains(Velnotia.Notifications.AndroidNotifications.Scheduled, n => n.text == "Your guest is leaving");
	}

	// The happiness panel: its tracker (with the parsed happiness event data the boot scene loads),
	// bars, faces and the review list with one row template.
	internal static HappinessWindow BuildHappiness()
	{
		HappinessWindow window = null;
		LoadHotel(() =>
		{
			Databases("Monsters");
			HappinessEvent events = Resources.Load<HappinessEvent>("Data/HappinessEvent");
			// The shipped happiness CSVs are parsed into the asset, groups and then events, before
			// the tracker gets it.
			events.ParseGroups(events.groupCsv.text);
			events.ParseEvents(events.eventCsv.text);
			GameObject go = new GameObject("Happiness");
			// Inactive until the end of the build, so the tracker and the window wake with all
			// references set.
			go.SetActive(false);
			HappinessTracker tracker = go.AddComponent<HappinessTracker>();
			tracker.eventData = events;
			UISlider bar = Add<UISlider>("Bar", go.transform);
			Add<UISprite>("Fill", bar.transform);
			tracker.progressBars = new[] { bar };
			tracker.faces = new[] { Add<UISprite>("Face", go.transform) };
			// The tracker has no dollar stacks: the array is empty, not null.
			tracker.dollarStacks = new SpriteFader[0];
			window = go.AddComponent<HappinessWindow>();
			window.progressBar = bar.gameObject;
			window.face = Add<UISprite>("GiftFace", go.transform);
			window.progressLabel = Add<UILabel>("Progress", go.transform);
			bar.gameObject.AddComponent<UIPanel>();
			bar.gameObject.AddComponent<BoxCollider>();
			window.grid = Add<UIGrid>("Grid", go.transform);
			HappinessItem row = Add<HappinessItem>("Row", window.grid.transform);
			row.face = Add<UISprite>("Face", row.transform);
			row.icon = Add<UISprite>("Icon", row.transform);
			row.title = Add<UILabel>("Title", row.transform);
			row.description = Add<UILabel>("Comment", row.transform);
			row.amount = Add<UILabel>("Amount", row.transform);
			go.SetActive(true);
		});
		return window;
	}

	[Fact]
	public void Happiness_AnEventAddsAReviewThatRaisesHappinessAndIsSaved()
	{
		SaveManager save = Fresh();
		HappinessWindow window = BuildHappiness();
		// A short step lets the tracker set the bar before its starting value is read.
		GameSession.Step(0.1f);
		UISlider bar = window.progressBar.GetComponent<UISlider>();
		float before = bar.value;

		// A "Fave" event of the Feed group, made by monster 0.
		HappinessEvent.Info info = new HappinessEvent.Info { group = "Feed", monster = DatabaseAsset<MonsterData>.Get(0), events = new[] { "Fave" } };
		Messenger.Broadcast("HappinessEvent", info);
		// The test calls onComplete itself after the broadcast, then opens the panel to read the
		// newest review row.
		info.onComplete();
		Messenger.Broadcast("OpenHappiness");

		Assert.True(bar.value > before);
		Assert.Equal("e6", info.face);
		// 50 reviews of six characters; the newest: 10 points (A), event group 0, monster 0, comment 0.
		Assert.Equal(300, save.Get<string>("HappinessEvents").Length);
		Assert.EndsWith("A00000", save.Get<string>("HappinessEvents"));
		// The newest row shows the 10 points as "+10".
		Assert.Equal("+10", window.grid.GetComponentInChildren<HappinessItem>().amount.text);
	}

	[Fact]
	public void Happiness_TappingTheGiftOpensTheQueuedGiftsIntoTheDeliveryOnlyAtHome()
	{
		SaveManager save = Fresh();
		HappinessWindow window = BuildHappiness();
		// Two gifts are queued.
		save.Set("QueuedGifts", 2);

		// Away from home, the tap leaves the queue as it is.
		HotelManager.isHome = false;
		window.TapGift();
		Assert.Equal(2, save.Get<int>("QueuedGifts"));

		HotelManager.isHome = true;
		window.TapGift();
		Assert.Equal(0, save.Get<int>("QueuedGifts"));
		// At home each queued gift becomes a "hardCurrency,3" entry in Delivery, so two gifts give
		// two entries and the queue drops to 0.
		Assert.Equal("hardCurrency,3,hardCurrency,3", save.Get<string>("Delivery"));
	}

	[Fact]
	public void Missions_AcceptingTheOfferedMissionSavesItWithItsCountry()
	{
		SaveManager save = Fresh();
		MissionWindow window = null;
		LoadHotel(() =>
		{
			// The Missions, Locations and Monsters databases are built with the level.
			Databases("Missions", "Locations", "Monsters");
			window = Add<MissionWindow>("MissionWindow");
			window.monsterAnim = Add<Spine.Unity.SkeletonAnimation>("Monster", window.transform);
			window.rewardThumb = Add<UISprite>("Reward", window.transform);
			window.desc = Add<UILabel>("Description", window.transform);
			window.country = Add<UILabel>("Country", window.transform);
			window.flag = Add<UISprite>("Flag", window.transform);
		});
		save.Set("Home", "canada");
		// Saved missions are key,country pairs: lostLuggage already uses japan, and canada is
		// home.
		save.Set("Missions", "lostLuggage,japan");

		// What a guest's room does when it drops a mission (HotelRoom.DropMission).
		MissionData mission = MissionsAsset.GetAvailable();
		// requesting is set before the window opens, and a random-country mission is given its
		// country first.
		mission.requesting = true;
		if (mission.randomCountry)
			mission.AssignRandomCountry();
		Messenger.Broadcast("OpenMissionWindow", mission, DatabaseAsset<MonsterData>.Get(0));
		// The window's flag sprite is the flag that the Locations database holds for the mission's
		// country.
		Assert.Equal(DatabaseAsset<LocationData>.Get(mission.country).flag, window.flag.spriteName);
		window.Accept();

		Assert.Equal("postcard", mission.key);
		// The random country avoids both home (canada) and the country a saved mission already
		// uses (japan).
		Assert.NotEqual("canada", mission.country);
		Assert.NotEqual("japan", mission.country);
		Assert.False(mission.requesting);
		// Accepting appends postcard and its country to the saved pairs and clears requesting.
		Assert.Equal("lostLuggage,japan,postcard," + mission.country, save.Get<string>("Missions"));
	}

	// The burn-card menu with two card slots, the UI camera and the cards database of the boot scene.
	static CardMenu BuildCards()
	{
		CardMenu menu = null;
		LoadHotel(() =>
		{
			// A UI camera for the drag and drop.
			Add<Camera>("UICamera").gameObject.AddComponent<UICamera>();
			Databases("Cards");
			GameObject go = new GameObject("Cards");
			go.SetActive(false);
			menu = go.AddComponent<CardMenu>();
			menu.root = go;
			Add<UIDragDropRoot>("DragRoot", go.transform);
			menu.cardGrid = Add<UIGrid>("Grid", go.transform);
			// Two card slots, each 100 wide with a collider. The tests expect the first to show
			// checkoutAll with 2 and the second to stay hidden until a second card is held.
			for (int i = 0; i < 2; i++)
			{
				CardItem item = Add<CardItem>("Card" + i, menu.cardGrid.transform);
				item.gameObject.AddComponent<UIWidget>().width = 100;
				item.gameObject.AddComponent<BoxCollider>();
				item.nameLabel = Add<UILabel>("Name", item.transform);
				item.descriptionLabel = Add<UILabel>("Description", item.transform);
				item.icon = Add<UISprite>("Icon", item.transform);
				item.quantityLabel = Add<UILabel>("Quantity", item.transform);
			}
			go.SetActive(true);
		});
		return menu;
	}

	[Fact]
	public void Cards_ADroppedCardSendsItsMessageAndIsUsedUpOnSuccess()
	{
		SaveManager save = Fresh();
		CardMenu menu = BuildCards();
		CardItem item = menu.cardGrid.GetComponentInChildren<CardItem>();
		Assert.Equal("2", item.quantityLabel.text);
		Assert.False(menu.cardGrid.transform.GetChild(1).gameObject.activeSelf);
		int sent = 0;
		Messenger.AddListener("CardCheckout", () => { sent++; });

		// At x = 3 the drop counts; the next test shows that x = -100, near the left edge, does
		// not.
		item.transform.position = new Vector3(3f, 0f, 0f);
		UICamera.Drop(menu.root, item.gameObject);
		// HotelManager.TryCardCheckout's answer when a guest was checked out.
		Messenger.Broadcast("CardSucceeded");

		Assert.Equal(1, sent);
		Assert.Equal(1, DatabaseAsset<CardData>.Get("checkoutAll").Quantity);
		// Only the start of the burn-card save is checked after the quantity changes.
		Assert.StartsWith("00010000", save.Get<string>("BurnCards"));
		Assert.Equal("1", menu.cardGrid.GetComponentInChildren<CardItem>().quantityLabel.text);
	}

	[Fact]
	public void Cards_ACardDroppedNearTheLeftEdgeOrThatFailsIsKept()
	{
		Fresh();
		CardMenu menu = BuildCards();
		CardItem item = menu.cardGrid.GetComponentInChildren<CardItem>();
		int sent = 0;
		Messenger.AddListener("CardCheckout", () => { sent++; });

		// Dropped at x = -100, near the left edge: nothing is sent and the card is kept.
		item.transform.position = new Vector3(-100f, 0f, 0f);
		UICamera.Drop(menu.root, item.gameObject);
		Assert.Equal(0, sent);

		item.transform.position = new Vector3(3f, 0f, 0f);
		UICamera.Drop(menu.root, item.gameObject);
		// HotelManager.TryCardCheckout's answer with no guest to check out; a later success is not this card's.
		Messenger.Broadcast("CardFailed");
		Messenger.Broadcast("CardSucceeded");

		Assert.Equal(1, sent);
		// Still 2, because the failure kept the card and the later success is not counted for it.
		Assert.Equal(2, DatabaseAsset<CardData>.Get("checkoutAll").Quantity);
	}

	// Answered by the hotel manager itself: the lure card is used up, and the checkout card used next takes
	// nothing more from it.
	[Fact]
	public void Cards_TheLureCardIsUsedUpAndTheNextCardTakesNothingFromIt()
	{
		SaveManager save = Fresh();
		// A guest (monster 1) checked into the first room, for the checkout card.
		save.Set("Room0", "2,2,86,12,_,,1,0,0,00000,0,0,0,False,0,0,nnnn,0");
		// Sets the general hotel properties that BuildingJobsTests uses for its own hotel.
		BuildingJobsTests.Hotel.Properties();
		// The Hotel scene's real hotel manager, loaded with the card menu and the boot scene's GameInitialization.
		Action<string> hotel = name =>
		{
			// A kept-style Global object with GameInitialization on the local tables, then
			// BuildingJobsTests' Hotel scene.
			new GameObject("Global").AddComponent<GameInitialization>().loadType = GameInitialization.LoadType.Local;
			BuildingJobsTests.Hotel.Scene();
		};
		// Attached next to BuildCards' own builder, so both build during the one load; detached
		// right after it.
		Engine.buildScene += hotel;
		CardMenu menu = BuildCards();
		Engine.buildScene -= hotel;
		// Half a second of session time passes for the hotel to start before the lure card is
		// given.
		GameSession.Step(0.5f);
		CardData lure = DatabaseAsset<CardData>.Get("lureNext");
		// One lure card, shown after RefreshCard; the test expects it in the second slot.
		lure.Quantity = 1;
		Messenger.Broadcast("RefreshCard");

		CardItem item = menu.cardGrid.transform.GetChild(1).GetComponent<CardItem>();
		Assert.Same(lure, item.card);
		// Dropped in the middle of the hotel view.
		item.transform.position = Camera.main.transform.position;
		UICamera.Drop(menu.root, item.gameObject);
		Assert.True(HotelMonster.lureNext);
		Assert.Equal(0, lure.Quantity);

		item = menu.cardGrid.transform.GetChild(0).GetComponent<CardItem>();
		item.transform.position = Camera.main.transform.position;
		UICamera.Drop(menu.root, item.gameObject);
		// The checkout card used after the lure is taken from its own stock, 2 down to 1, while
		// the lure stays at 0.
		Assert.Equal(1, DatabaseAsset<CardData>.Get("checkoutAll").Quantity);
		Assert.Equal(0, lure.Quantity);
		// lureNext is static, so it is reset here to keep later tests from starting with it set.
		HotelMonster.lureNext = false;
	}

	[Fact]
	public void LevelUp_XpBelowTheRequirementOnlyFillsTheBar()
	{
		SaveManager save = Fresh();
		LevelUpWindow window;
		LevelBar bar = BuildLevelUp(out window);
		int soft = save.Get<int>("SoftCurrency");

		Messenger.Broadcast("Mod_XP", 60);
		// 60 XP of the 120 that level 1 needs fills the bar to 60 / 120 = 0.5 and gives no reward.
		GameSession.Step(2f);

		Assert.Equal(1, save.Get<int>("Level"));
		Assert.Equal(60, save.Get<int>("XP"));
		Assert.Equal(0.5f, bar.Value, 2);
		Assert.Equal(soft, save.Get<int>("SoftCurrency"));
	}

	// XP earned while the HUD is hidden does not stop the bar: the next XP slides it to the whole amount.
	[Fact]
	public void LevelUp_XpEarnedWhileTheHudIsHiddenStillFillsTheBarLater()
	{
		Fresh();
		LevelUpWindow window;
		LevelBar bar = BuildLevelUp(out window);
		GameObject hud = new GameObject("Hud");
		// The bar is moved under a HUD object that the test hides and shows again.
		bar.transform.parent = hud.transform;

		hud.SetActive(false);
		// 30 XP while hidden plus 30 after make 60, half of 120, which the bar must show.
		Messenger.Broadcast("Mod_XP", 30);
		hud.SetActive(true);
		Messenger.Broadcast("Mod_XP", 30);
		GameSession.Step(2f);

		Assert.Equal(0.5f, bar.Value, 2);
	}

	[Fact]
	public void Goals_ProgressCountsOnlyForAddedGoalsAndByTheirCondition()
	{
		SaveManager save = Fresh();
		LoadHotel(() => { BuildHud(); BuildGoals(); });

		// An unknown goal key adds nothing, so the checkout leaves an empty goal list in the save.
		Messenger.Broadcast("AddGoal", "noSuchGoal");
		Messenger.Broadcast("CheckOut");
		Assert.Equal("", save.Get<string>("Goals"));

		// SUM_INT adds the values sent: 300 + 250 passes the target of 500.
		Messenger.Broadcast("AddGoal", "earnCoins");
		Messenger.Broadcast("Mod_SoftCurrencyEarned", 300);
		Messenger.Broadcast("Mod_SoftCurrencyEarned", 250);
		Assert.Equal(1, Messenger.Request<int>("GetClaimableGoalsCount"));

		// INT with GREATER_OR_EQUAL: level 2 does not count, level 3 does.
		Messenger.Broadcast("AddGoal", "reachLevel3");
		Messenger.Broadcast("LevelUp", 2);
		// A goal added later is listed first in the save.
		Assert.StartsWith("reachLevel3.0.3,", save.Get<string>("Goals"));
		Messenger.Broadcast("LevelUp", 3);
		Assert.StartsWith("reachLevel3.1.3,earnCoins.550", save.Get<string>("Goals"));
		Assert.Equal(2, Messenger.Request<int>("GetClaimableGoalsCount"));
	}

	[Fact]
	public void LevelUp_ASecondLevelWaitsForTheLevelUpWindowToCloseAndUnlocksItsRooms()
	{
		SaveManager save = Fresh();
		LevelUpWindow window;
		BuildLevelUp(out window);
		int soft = save.Get<int>("SoftCurrency");

		// 380 XP crosses two levels, but only level 2's 100 soft is paid before the level-up
		// window closes.
		Messenger.Broadcast("Mod_XP", 380);
		GameSession.Step(3f);
		Assert.Equal(3, save.Get<int>("Level"));
		Assert.Equal(soft + 100, save.Get<int>("SoftCurrency"));

		int newRooms = 0;
		Messenger.AddListener("NewRoom", () => { newRooms++; });

		// UIElement's PopLayer when the level-up window closes.
		Messenger.Broadcast("ClosedLevelUpWindow");
		// Eight seconds after the close, soft has risen by 300 in all, so level 3's reward is 300
		// - 100 = 200.
		GameSession.Step(8f);

		Assert.Equal(soft + 300, save.Get<int>("SoftCurrency"));
		// One NewRoom message is expected per room unlocked at level 3, and there must be at least
		// one such room.
		int roomsOfLevel3 = System.Linq.Enumerable.Count(DatabaseAsset<RoomData>.Where(r => r.levelUnlocked == 3));
		Assert.True(roomsOfLevel3 > 0);
		Assert.Equal(roomsOfLevel3, newRooms);
	}
}
