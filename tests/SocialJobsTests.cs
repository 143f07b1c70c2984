/*
 * Integration tests for saving, tutorials, local notifications, usernames, account linking,
 * analytics, hotel visits and photos, driven through Messenger broadcasts and stepped frames.
 * Session loads the Hotel level with a SaveManager kept on a Global object, for tests that need no
 * server. Boot starts a StartScene logged in to a GameServer on a free port, and the asserts read
 * that server's accounts through start.server, usually waiting with StepUntil. Engine.buildScene
 * handlers add scene objects such as Reconnect or the visit window, and they are removed in
 * finally so that later tests do not inherit them. Most builders set a component's fields on an
 * inactive object and then activate it, so the component's startup code sees the fields already
 * filled.
 */
using System.Collections.Generic;
using System.Linq;
using GooglePlayGames;
using NORBERIO.Network;
using Prime31;
using UnityEngine;
using Velnotia.Notifications;
using Xunit;

public class SocialJobsTests
{
	/// <summary>
	/// Loads a PlayMaker template asset by name from the Resources folder "Playmaker Templates".
	/// </summary>
	internal static FsmTemplate Template(string name)
	{
		return Resources.Load<FsmTemplate>("Playmaker Templates/" + name);
	}

	// GameSession.Fresh's SaveManager does not outlive its level load; this keeps one on a "Global" object, as the boot scene
	// does, with the other boot objects a job needs, so that OnLevelWasLoaded registers their listeners.
	internal static SaveManager Session(System.Action<GameObject> build = null)
	{
		GameSession.Fresh();
		// Listeners and permanent marks left by earlier tests are cleared, so that only the
		// listeners registered during this level load exist.
		Messenger.eventTable.Clear();
		Messenger.permanentMessages.Clear();
		// With network saves off, SaveData writes to PlayerPrefs; the local-prefs test below
		// relies on this.
		Game.networkSavesEnabled = false;
		GameObject global = new GameObject("Global");
		// AddComponent on an inactive object defers Awake, so SaveManager and whatever build adds
		// all wake together at activation, once build has finished.
		global.SetActive(false);
		SaveManager save = global.AddComponent<SaveManager>();
		if (build != null)
			build(global);
		// Global must be marked before the Hotel load, or it would be destroyed with the current
		// level.
		Object.DontDestroyOnLoad(global);
		global.SetActive(true);
		Application.LoadLevel("Hotel");
		Engine.Step(0.02f);
		return save;
	}

	internal static void TutorialGlobals(GameObject global)
	{
		global.AddComponent<TutorialManager>().asset = Resources.Load<TutorialAsset>("Data/Tutorials");
		global.AddComponent<DialogueCharacterManager>();
	}

	/// <summary>
	/// The activator reads the tutorial queue under the save key "TutorialQueue" and queues on
	/// "QueueTutorial". Its starting chain is the named templates in order, and it has no other FSM
	/// triggers.
	/// </summary>
	internal static TutorialActivator Activator(params string[] chain)
	{
		GameObject go = new GameObject("Tutorial Activator");
		go.SetActive(false);
		TutorialActivator activator = go.AddComponent<TutorialActivator>();
		activator.saveKey = "TutorialQueue";
		activator.queueMessage = "QueueTutorial";
		activator.FSMs = new List<FSMActivator.FSMTrigger>();
		activator.startingChain = chain.Select(Template).ToList();
		go.SetActive(true);
		return activator;
	}

	[Fact]
	public void TutorialQueuedWhenTheSceneFinishesLoadingRunsItsFsmAndSavesItsBit()
	{
		SaveManager save = Session(TutorialGlobals);
		Activator("Welcome");
		// One frame lets the activator start before the scene-loaded message it reacts to is
		// broadcast.
		Engine.Step(0.02f);
		Messenger.Broadcast("SceneFinishedLoad");
		GameSession.Step(0.2f);
		// The queue only has to start with the name, since whatever follows it in the saved string
		// is not checked.
		Assert.StartsWith("Welcome", save.Get<string>("TutorialQueue"));
		Assert.False(Messenger.Request<bool, string>("IsTutorialNameComplete", "Welcome"));
		// Broadcasting OpenBuild lets the Welcome FSM run to its end. After that the test expects
		// the tutorial mask to be saved and the queue to be emptied.
		Messenger.Broadcast("OpenBuild");
		GameSession.Step(0.2f);
		Assert.Equal("10000G", save.Get<string>("TutorialMask"));
		Assert.Equal("", save.Get<string>("TutorialQueue"));
	}

	[Fact]
	public void ACompletedTutorialIsNotQueuedAgain()
	{
		// The mask is written to PlayerPrefs inside build, before SaveManager wakes, so the loaded
		// save already counts Welcome as done and no FSM is created for it.
		SaveManager save = Session(g => { PlayerPrefs.SetString("TutorialMask", "1G"); TutorialGlobals(g); });
		Activator("Welcome");
		Engine.Step(0.02f);
		Messenger.Broadcast("SceneFinishedLoad");
		GameSession.Step(0.2f);
		Assert.Equal("", save.Get<string>("TutorialQueue"));
		Assert.Null(Object.FindObjectOfType<PlayMakerFSM>());
	}

	[Fact]
	public void NotificationRequestedInPlayIsScheduledOnLeavingSavedAndCancelledOnReturn()
	{
		SaveManager save = Session(g => g.AddComponent<LocalNotificationManager>());
		// A short step lets LocalNotificationManager finish starting before the request reaches
		// it.
		GameSession.Step(0.1f);
		// The true flag is the one the default setting lets through. Scheduling happens only when
		// focus is lost, and the returned id is what is saved and later cancelled.
		int id = Messenger.Request<int, string, float, bool>("ScheduleLocalNotification", "Your guest is ready to check out", 600f, true);
		Engine.SendToAll("OnApplicationFocus", false);
		NotificationInstance scheduled = AndroidNotifications.Scheduled.Single(n => n.id == id);
		Assert.Equal("Your guest is ready to check out", scheduled.text);
		// With a single pending notification, the saved id list is just that id as text.
		Assert.Equal(id.ToString(), save.Get<string>("NotificationIds"));
		Engine.SendToAll("OnApplicationFocus", true);
		Assert.DoesNotContain(AndroidNotifications.Scheduled, n => n.id == id);
	}

	[Fact]
	public void TheNotificationSettingChoosesWhichRequestsAreScheduled()
	{
		Session(g => g.AddComponent<LocalNotificationManager>());
		GameSession.Step(0.1f);
		// Under the default setting only requests flagged true are scheduled. plain is held back
		// until the setting becomes "All", and dropped is unscheduled before focus is lost.
		int always = Messenger.Request<int, string, float, bool>("ScheduleLocalNotification", "always", 600f, true);
		int plain = Messenger.Request<int, string, float, bool>("ScheduleLocalNotification", "plain", 900f, false);
		int dropped = Messenger.Request<int, string, float, bool>("ScheduleLocalNotification", "dropped", 300f, true);
		Messenger.Broadcast("UnscheduleLocalNotification", dropped);
		Engine.SendToAll("OnApplicationFocus", false);
		Assert.Equal(new[] { always }, AndroidNotifications.Scheduled.Select(n => n.id).ToArray());
		Messenger.Broadcast("Set_NotificationSetting", "All");
		Engine.SendToAll("OnApplicationFocus", false);
		// After the switch both requests are scheduled, and the order asserted is the order they
		// were requested in.
		Assert.Equal(new[] { always, plain }, AndroidNotifications.Scheduled.Select(n => n.id).ToArray());
	}

	// The boot scene logged in to a fresh game-server stand-in on a free port.
	static StartScene Boot(string folder = null)
	{
		// Without a folder each boot gets a fresh temp directory. Tests that pass the same folder
		// twice make the second boot read the device data the first one left.
		StartScene start = new StartScene(folder ?? System.IO.Path.Combine(System.IO.Path.GetTempPath(), "mh-social-" + System.IO.Path.GetRandomFileName()), StartTests.FreePort());
		// Run must report success within 3000, or the test stops here.
		Assert.True(start.Run(3000));
		return start;
	}

	// Steps frames, giving the server stand-in's thread time between them, until done.
	static bool StepUntil(System.Func<bool> done, int frames = 600)
	{
		// Returns done() once more at the end, so callers can assert either that the condition
		// came true or that it did not within the frame budget.
		for (int i = 0; i < frames && !done(); i++)
		{
			Engine.Step(StartScene.FrameSeconds);
			// A 5 ms sleep per frame gives the server's thread time to answer.
			System.Threading.Thread.Sleep(5);
		}
		return done();
	}

	// The Hotel scene's base UI layer.
	internal static void Hud()
	{
		GameObject hud = new GameObject("HUD");
		hud.SetActive(false);
		hud.AddComponent<UIElement>().otherLayers = new List<string>();
		hud.SetActive(true);
	}

	static GameObject Button(string name)
	{
		GameObject go = new GameObject(name);
		go.AddComponent<BoxCollider>();
		go.AddComponent<UIButton>();
		return go;
	}

	/// <summary>
	/// The name argument only fills the input. InputChange is called after the value is set, so the
	/// send button's enabled state follows it; for "" the button stays disabled.
	/// </summary>
	static UsernameWindow UsernameWindow(string name)
	{
		GameObject go = new GameObject("Username Window");
		go.SetActive(false);
		UsernameWindow window = go.AddComponent<UsernameWindow>();
		window.username = new GameObject("Input").AddComponent<UIInput>();
		window.sendButton = Button("Send").GetComponent<UIButton>();
		// Send is wired as the button's onClick, so a UICamera click on the button runs
		// window.Send.
		window.sendButton.onClick.Add(new EventDelegate(window.Send));
		go.SetActive(true);
		window.username.value = name;
		window.InputChange();
		return window;
	}

	[Fact]
	public void UsernameSentFromTheWindowIsChangedOnTheServer()
	{
		using (StartScene start = Boot())
		{
			bool changed = false;
			Messenger.AddListener("UsernameChangeSuccess", () => { changed = true; });
			UICamera.Click(UsernameWindow("Monstress").sendButton.gameObject);
			// The server answers asynchronously, so frames are stepped until the success message
			// has been heard.
			Assert.True(StepUntil(() => changed));
			Assert.Equal("Monstress", start.server.FindAccount(LGServerCommunication.Instance.AccountID).UserName);
			Assert.Equal("Monstress", LGServerCommunication.Instance.Username);
		}
	}

	[Fact]
	public void AnEmptyNameCannotBeSentAndOneTheServerRefusesRaisesTheFailedAlert()
	{
		using (StartScene start = Boot())
		{
			string previous = start.server.FindAccount(LGServerCommunication.Instance.AccountID).UserName;
			Assert.False(UsernameWindow("").sendButton.isEnabled);
			string alert = null;
			Messenger.AddListener<string, string, string>("AlertPopup", (title, text, icon) => { alert = text; });
			// The server refuses this name. The alert text must be the localized UsernameFailed
			// string, and the account keeps its earlier name.
			UICamera.Click(UsernameWindow("TheMonsterWithTheLongestName").sendButton.gameObject);
			Assert.True(StepUntil(() => alert != null));
			Assert.Equal(Localization.Get("UsernameFailed"), alert);
			Assert.Equal(previous, start.server.FindAccount(LGServerCommunication.Instance.AccountID).UserName);
		}
	}

	// The options screen's link panel; the player's "yes" on the confirm popup runs the callback it was given.
	static LinkAccount LinkPanel(List<ConfirmInfo> confirms)
	{
		Hud();
		// Every confirm popup is captured, so the test can inspect its title and call its callback
		// in place of the player tapping yes.
		Messenger.AddListener<ConfirmInfo>("ConfirmPopup", info => confirms.Add(info));
		GameObject go = Button("Link Account");
		go.SetActive(false);
		LinkAccount link = go.AddComponent<LinkAccount>();
		link.linkAccountButton = go.GetComponent<UIButton>();
		GameObject description = new GameObject("Description");
		description.AddComponent<UILabel>();
		link.linkAccountDescription = description.AddComponent<UILocalize>();
		link.username = new GameObject("Username").AddComponent<UILabel>();
		go.SetActive(true);
		return link;
	}

	[Fact]
	public void LinkingASignedInAccountBindsItOnTheServer()
	{
		using (StartScene start = Boot())
		{
			// The signed-in Play Games test account provides the secondary ID and user name that
			// the link binds to the server account.
			PlayGamesPlatform.SetTestAccount("g-1234", "MonsterFan");
			List<ConfirmInfo> confirms = new List<ConfirmInfo>();
			LinkAccount link = LinkPanel(confirms);
			Messenger.Broadcast("AttemptLinkAccount");
			Assert.True(StepUntil(() => confirms.Count > 0));
			confirms[0].callback();
			Assert.True(StepUntil(() => Messenger.Request<bool>("IsAccountLinked")));
			GameServer.Account account = start.server.FindAccount(LGServerCommunication.Instance.AccountID);
			Assert.Equal("g-1234", account.SecondaryId);
			Assert.Equal("MonsterFan", account.UserName);
			// Once linked, the panel's description switches to the disabled-link key and the
			// username label shows the linked name.
			Assert.Equal("LinkAccountDescriptionDisabledAndroid", link.linkAccountDescription.key);
			Assert.Equal("Username: MonsterFan", link.username.text);
		}
	}

	[Fact]
	public void SigningInWithAnAccountLinkedElsewhereRestoresThatAccountsSave()
	{
		// The restore reloads through the Blank scene, which here is given a Reconnect object when
		// it is built.
		System.Action<string> blank = scene =>
		{
			if (scene == "Blank")
				new GameObject("Reconnect").AddComponent<Reconnect>();
		};
		Engine.buildScene += blank;
		try
		{
			using (StartScene start = Boot())
			{
				SaveManager save = SaveManager.Instance;
				// The other account's save is a copy of the current one with soft currency changed
				// from 1000 to 4321, so after the restore the value 4321 proves which save was
				// loaded.
				string player = save.GetAssetByName("PlayerSaveData").GetSingleString().Replace("SoftCurrency;1000", "SoftCurrency;4321");
				string hotel = save.GetAssetByName("HotelSaveData").GetSingleString();
				GameServer.Account other = start.server.AddAccount("OldPhone", player, hotel);
				// The Play Games ID is already bound to another account, so linking offers a
				// restore of that account instead.
				other.SecondaryId = "g-5678";
				PlayGamesPlatform.SetTestAccount("g-5678", "OldPhone");
				List<ConfirmInfo> confirms = new List<ConfirmInfo>();
				LinkPanel(confirms);
				Messenger.Broadcast("AttemptLinkAccount");
				Assert.True(StepUntil(() => confirms.Count > 0));
				Assert.Equal("Restore Account", confirms[0].title);
				confirms[0].callback();
				// The restore changes the logged-in account and reloads the scenes, so the wait
				// allows up to 3000 frames.
				Assert.True(StepUntil(() => LGServerCommunication.Instance.AccountID == other.AccountId && start.Loaded, 3000));
				Assert.Equal(4321, SaveManager.Instance.Get<int>("SoftCurrency"));
				// The restored account's refresh token must be the one now stored on the device.
				Assert.Equal(other.RefreshToken, PlayerPrefs.GetString("RefreshToken"));
			}
		}
		finally
		{
			Engine.buildScene -= blank;
		}
	}

	[Fact]
	public void AFailedSignInClosesTheLinkWithTheFailedAlert()
	{
		using (StartScene start = Boot())
		{
			// A null account makes the sign-in fail. The alert is checked straight after the
			// broadcast, with no frames stepped.
			PlayGamesPlatform.SetTestAccount(null, null);
			LinkPanel(new List<ConfirmInfo>());
			string alert = null;
			Messenger.AddListener<string, string, string>("AlertPopup", (title, text, icon) => { alert = title; });
			Messenger.Broadcast("AttemptLinkAccount");
			Assert.Equal("Login Failed", alert);
			Assert.False(LGServerCommunication.Instance.isLinking);
			Assert.Null(start.server.FindAccount(LGServerCommunication.Instance.AccountID).SecondaryId);
		}
	}

	/// <summary>
	/// Decodes a base64 profile as UTF-8 text. null gives "", so Contains checks can run before the
	/// first upload has arrived.
	/// </summary>
	static string Profile(string base64)
	{
		return base64 == null ? "" : System.Text.Encoding.UTF8.GetString(System.Convert.FromBase64String(base64));
	}

	[Fact]
	public void SaveDataSendsTheHotelToTheServerAndTheNextLoginLoadsIt()
	{
		string folder = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "mh-social-" + System.IO.Path.GetRandomFileName());
		using (StartScene start = Boot(folder))
		{
			GameServer.Account account = start.server.FindAccount(LGServerCommunication.Instance.AccountID);
			Messenger.Broadcast("Set_HotelName", "Hotel Nocturne");
			Messenger.Broadcast("SaveData");
			// The uploaded hotel profile holds the name as the line ";HotelName;Hotel Nocturne\n".
			Assert.True(StepUntil(() => Profile(account.HotelProfile).Contains(";HotelName;Hotel Nocturne\n")));
		}
		// The second boot uses the same folder and logs in again, and the hotel name must come
		// back from the server.
		using (StartScene start = Boot(folder))
			Assert.Equal("Hotel Nocturne", SaveManager.Instance.Get<string>("HotelName"));
	}

	[Fact]
	public void WhileSavingIsOffNothingIsSentUntilSavingIsOnAgain()
	{
		using (StartScene start = Boot())
		{
			GameServer.Account account = start.server.FindAccount(LGServerCommunication.Instance.AccountID);
			Messenger.Broadcast("DisableSaving");
			Messenger.Broadcast("Set_Blueprints", 7);
			Messenger.Broadcast("SaveData");
			// For 200 frames the saved value must not reach the server while saving is disabled.
			Assert.False(StepUntil(() => Profile(account.HotelProfile).Contains(";Blueprints;7\n"), 200));
			Messenger.Broadcast("EnableSaving");
			// Once saving is enabled again, the pending Blueprints value is uploaded.
			Assert.True(StepUntil(() => Profile(account.HotelProfile).Contains(";Blueprints;7\n")));
		}
	}

	[Fact]
	public void WithNetworkSavesOffSaveDataKeepsTheSaveInLocalPrefs()
	{
		// Session leaves network saves off, so SaveData goes straight to PlayerPrefs within the
		// broadcast.
		Session();
		Messenger.Broadcast("Set_SoftCurrency", 4321);
		Messenger.Broadcast("Set_HotelName", "Hotel Nocturne");
		Messenger.Broadcast("SaveData");
		Assert.Equal(4321, PlayerPrefs.GetInt("SoftCurrency"));
		Assert.Equal("Hotel Nocturne", PlayerPrefs.GetString("HotelName"));
	}

	[Fact]
	public void AnErrorLoggedInOneSessionIsMailedAsACrashReportAtTheNextLogin()
	{
		string folder = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "mh-social-" + System.IO.Path.GetRandomFileName());
		// The error log lives under the boot folder's device directory, so a second boot on the
		// same folder finds it.
		string errorFile = System.IO.Path.Combine(folder, "device", "error.txt");
		using (StartScene start = Boot(folder))
		{
			Messenger.Broadcast("SaveData");
			// The test waits until the first save has reached the server before logging the error.
			Assert.True(StepUntil(() => start.server.FindAccount(LGServerCommunication.Instance.AccountID).PlayerProfile != null));
			// What the engine hands the log callback for an error (an exception would also send the report at once and end the app).
			start.global.GetComponent<ConsoleToDisableLogging>().Log("Room 3 has no occupant", "HotelRoom.Update ()", LogType.Error);
			Assert.Contains("Room 3 has no occupant", System.IO.File.ReadAllText(errorFile));
		}
		using (StartScene start = Boot(folder))
		{
			// The next login mails the report and deletes the file, so the file disappearing marks
			// the point where the mail exists.
			Assert.True(StepUntil(() => !System.IO.File.Exists(errorFile)));
			System.Collections.Hashtable mail = start.server.SupportEmails.Single();
			Assert.Equal("Crash Report", mail["subject"]);
			Assert.Contains("Room 3 has no occupant", (string)mail["emailbody"]);
		}
	}

	[Fact]
	public void AnalyticEventsOfAReleaseBuildReachFlurryWithTheCommonParameters()
	{
		// Analytics are only sent from a non-debug build. The flag is restored in finally so that
		// other tests keep the debug setting.
		Debug.isDebugBuild = false;
		try
		{
			using (StartScene start = Boot())
			{
				// Frames are stepped until Flurry's user ID matches the logged-in account, before
				// any event is logged.
				Assert.True(StepUntil(() => FlurryAnalytics.UserId == LGServerCommunication.Instance.AccountID.ToString()));
				Messenger.Broadcast("LogAnalyticEvent", "RoomBuilt", new Dictionary<string, string> { { "Room", "classic" } }, false);
				FlurryAnalytics.LoggedEvent logged = FlurryAnalytics.Events.Last();
				Assert.Equal("RoomBuilt", logged.name);
				Assert.Equal("classic", logged.parameters["Room"]);
				// The common parameters come from the fresh save: 1000 soft currency and level 1.
				Assert.Equal("1000", logged.parameters["SoftCurrency"]);
				Assert.Equal("1", logged.parameters["Level"]);
			}
		}
		finally
		{
			Debug.isDebugBuild = true;
		}
	}

	[Fact]
	public void ADevelopmentBuildDropsAnalyticEvents()
	{
		using (StartScene start = Boot())
		{
			// Debug builds are the default here, so the event count must not change.
			int before = FlurryAnalytics.Events.Count;
			Messenger.Broadcast("LogAnalyticEvent", "RoomBuilt", new Dictionary<string, string>(), false);
			Assert.Equal(before, FlurryAnalytics.Events.Count);
		}
	}

	[Fact]
	public void VisitingAHotelShowsTheOtherSaveWithSavingOffAndReturningHomeLogsInToTheUntouchedOwnSave()
	{
		VisitWindow visit = null;
		// When Hotel is built, it gets a visit window with its labels and a HUD; when Blank is
		// built, it gets a Reconnect object.
		System.Action<string> build = scene =>
		{
			if (scene == "Blank")
				new GameObject("Reconnect").AddComponent<Reconnect>();
			if (scene == "Hotel")
			{
				GameObject go = new GameObject("Visit Window");
				go.SetActive(false);
				visit = go.AddComponent<VisitWindow>();
				visit.soft = new GameObject("Soft").AddComponent<UILabel>();
				visit.third = new GameObject("Third").AddComponent<UILabel>();
				visit.hard = new GameObject("Hard").AddComponent<UILabel>();
				visit.level = new GameObject("Level").AddComponent<UILabel>();
				visit.username = new GameObject("Username").AddComponent<UILabel>();
				go.SetActive(true);
				Hud();
			}
		};
		Engine.buildScene += build;
		try
		{
			using (StartScene start = Boot())
			{
				GameServer.Account own = start.server.FindAccount(LGServerCommunication.Instance.AccountID);
				Messenger.Broadcast("SaveData");
				// The own profiles are saved first, so that after the visit they can be compared
				// to show that nothing from the visit was uploaded over them.
				Assert.True(StepUntil(() => own.PlayerProfile != null && own.HotelProfile != null));
				string ownPlayer = own.PlayerProfile, ownHotel = own.HotelProfile;
				SaveManager save = SaveManager.Instance;
				string player = save.GetAssetByName("PlayerSaveData").GetSingleString().Replace(";SoftCurrency;1000", ";SoftCurrency;4321");
				// The visited hotel's name is inserted right after the ";HotelName;" key of the
				// copied save, giving "Ghoul Manor".
				string hotel = save.GetAssetByName("HotelSaveData").GetSingleString().Replace(";HotelName;", ";HotelName;Ghoul Manor");
				GameServer.Account other = start.server.AddAccount("Ghoul", player, hotel);
				// The travel map's part: MapManager turns SwitchToHotel into the scene switch.
				Messenger.AddListener("SwitchToHotel", () => Messenger.Broadcast("SwitchScene", "Hotel"));
				Messenger.Broadcast("VisitHotel", other.AccountId, "Ghoul");
				// The window's username label switching to the visited name marks the visit scene
				// as ready.
				Assert.True(StepUntil(() => visit.username.text == "Ghoul's Hotel"));
				Assert.False(Game.networkSavesEnabled);
				Assert.False(start.game.isHome);
				Assert.Equal("4321", visit.soft.text);
				Assert.Equal("Ghoul Manor", save.Get<string>("HotelName"));
				// The hotel data shown is the visited account's, while the local SoftCurrency
				// stays at the player's own 1000 and the window shows the other account's 4321.
				Assert.Equal(1000, save.Get<int>("SoftCurrency"));
				GameSession.Step(6f);
				visit.ReturnHome();
				// Returning home logs back in and reloads. The own save's empty hotel name marks
				// the reload as done, and the 3000-frame budget covers the login.
				Assert.True(StepUntil(() => start.Loaded && save.Get<string>("HotelName") == "", 3000));
				Assert.True(start.game.isHome);
				Assert.Equal(ownPlayer, own.PlayerProfile);
				Assert.Equal(ownHotel, own.HotelProfile);
			}
		}
		finally
		{
			Engine.buildScene -= build;
		}
	}

	// A visit whose profile the server cannot give leaves the player at home with saving on again.
	[Fact]
	public void AVisitTheServerCannotGiveLeavesSavingOnAtHome()
	{
		using (StartScene start = Boot())
		{
			GameServer.Account own = start.server.FindAccount(LGServerCommunication.Instance.AccountID);
			// Read when saving goes off, as the server's answer may already be in by the broadcast's end.
			bool savingOff = false;
			Messenger.AddListener("DisableSaving", () => { savingOff = !Game.networkSavesEnabled; });
			// AccountId + 1000 is used as an account the server does not have.
			Messenger.Broadcast("VisitHotel", own.AccountId + 1000, "Nobody");
			Assert.True(savingOff);

			// Saving comes back on once the failed visit has been handled, and the player is still
			// at home.
			Assert.True(StepUntil(() => Game.networkSavesEnabled));
			Assert.True(start.game.isHome);
		}
	}

	[Fact]
	public void PhotoOfTheDayBringsTheServersDailyPhotoOnceAndClosingItMarksTodayViewed()
	{
		using (StartScene start = Boot())
		{
			GameServer.Account other = start.server.AddAccount("Shutterbug", null, null);
			// The server's daily photo is a 4x4 PNG stored as base64, stamped with the current
			// server time.
			other.Photo = new GameServer.Photo { Data = System.Convert.ToBase64String(new Texture2D(4, 4).EncodeToPNG()), UserName = "Shutterbug", Time = start.server.ServerTime };
			GameObject go = new GameObject("Photo Of The Day");
			go.SetActive(false);
			PhotoOfTheDay potd = go.AddComponent<PhotoOfTheDay>();
			potd.headline = new GameObject("Headline").AddComponent<TMPro.TextMeshPro>();
			potd.subheadline1 = new GameObject("Sub 1").AddComponent<TMPro.TextMeshPro>();
			potd.subheadline2 = new GameObject("Sub 2").AddComponent<TMPro.TextMeshPro>();
			potd.caption = new GameObject("Caption").AddComponent<TMPro.TextMeshPro>();
			potd.image = new GameObject("Image").AddComponent<UITexture>();
			potd.close = new GameObject("Close");
			go.SetActive(true);
			// One frame lets PhotoOfTheDay start before it is asked to check.
			Engine.Step(StartScene.FrameSeconds);
			int bikes = 0;
			Messenger.AddListener("SendBike", () => { bikes++; });
			Messenger.Broadcast("CheckPhotoOfTheDay");
			// The photo arriving is counted by the SendBike message. Its uploader's name fills the
			// second subheadline, and the decoded texture keeps its 4-pixel width.
			Assert.True(StepUntil(() => bikes == 1));
			Assert.Equal("Shutterbug", potd.subheadline2.text);
			Assert.Equal(4, potd.image.mainTexture.width);
			Messenger.Broadcast("CheckPhotoOfTheDay");
			Messenger.Broadcast("ClosedPhotoOfTheDay");
			// A second check after closing must not bring the photo again. Up to 60 frames are
			// stepped without asserting, and then the count must still be 1.
			StepUntil(() => bikes > 1, 60);
			Assert.Equal(1, bikes);
			// Closing stores today's local date, formatted as yyyy-MM-dd, as the last viewed day.
			Assert.Equal(System.DateTimeOffset.Now.ToString("yyyy-MM-dd"), SaveManager.Instance.Get<string>("PotDLastViewed"));
		}
	}

	static CameraManager PhotoCamera()
	{
		GameObject go = new GameObject("Camera Manager");
		go.SetActive(false);
		CameraManager camera = go.AddComponent<CameraManager>();
		camera.cameraRoot = new GameObject("Camera Root");
		camera.confirmDeny = new GameObject("Confirm Deny");
		camera.takephotoButton = new GameObject("Take Photo");
		camera.switchCameraButton = new GameObject("Switch Camera");
		camera.previewTexture = new GameObject("Preview").AddComponent<UITexture>();
		camera.cropSquare = new GameObject("Crop").AddComponent<UISprite>();
		go.SetActive(true);
		// One frame lets CameraManager start before a test drives it.
		Engine.Step(0.02f);
		return camera;
	}

	[Fact]
	public void APhotoTakenWithTheCameraIsWrittenAsAPngInTheNextFreeSlotAndOpenedForEditing()
	{
		GameSession.Fresh();
		Hud();
		List<string> set = new List<string>();
		Messenger.AddListener<string>("SetPhoto", path => set.Add(path));
		// Slot 0 is already taken by a written PNG, so the capture is expected in slot 1.
		System.IO.File.WriteAllBytes(Gallery.GetPhotoPath(0), new Texture2D(2, 2).EncodeToPNG());
		CameraManager camera = PhotoCamera();
		Messenger.Broadcast("ShowCameraPreview");
		GameSession.Step(0.5f);
		// Pausing the preview keeps the current frame, and CapturePhoto then saves that frame.
		camera.PausePreview();
		GameSession.Step(0.2f);
		camera.CapturePhoto();
		GameSession.Step(0.2f);
		string photo = Gallery.GetPhotoPath(1);
		Assert.Equal(new[] { photo }, set);
		// The first four bytes are the PNG signature: 0x89 followed by "PNG".
		Assert.Equal(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' }, System.IO.File.ReadAllBytes(photo).Take(4));
		// Besides the photo itself, the capture writes an _orig and a _thumb file in the same
		// slot.
		Assert.True(System.IO.File.Exists(Gallery.GetPhotoPath(1, "_orig.png")));
		Assert.True(System.IO.File.Exists(Gallery.GetPhotoPath(1, "_thumb.png")));
	}

	[Fact]
	public void CapturingWithNoFrameTakenShowsTheNoCameraPopup()
	{
		GameSession.Fresh();
		Hud();
		List<ConfirmInfo> popups = new List<ConfirmInfo>();
		Messenger.AddListener<ConfirmInfo>("ConfirmPopup", info => popups.Add(info));
		// The preview was never shown, so there is no frame to capture.
		PhotoCamera().CapturePhoto();
		Assert.Equal(Localization.Get("NoWebcam"), popups.Single().title);
		// The failed capture must not write anything into the first slot.
		Assert.False(System.IO.File.Exists(Gallery.GetPhotoPath(0)));
	}

	[Fact]
	public void AnAlbumPhotoChosenFromTheGalleryIsCopiedIntoTheFirstFreeSlotAndOpenedForEditing()
	{
		GameSession.Fresh();
		Hud();
		List<string> set = new List<string>();
		Messenger.AddListener<string>("SetPhoto", path => set.Add(path));
		byte[] png = new Texture2D(4, 4).EncodeToPNG();
		System.IO.File.WriteAllBytes(Gallery.GetPhotoPath(0), png);
		string chosen = System.IO.Path.GetTempFileName();
		System.IO.File.WriteAllBytes(chosen, png);
		GameObject go = new GameObject("Gallery");
		go.SetActive(false);
		Gallery gallery = go.AddComponent<Gallery>();
		gallery.grid = new GameObject("Grid").AddComponent<UIGrid>();
		gallery.webcamUITexture = new GameObject("Webcam").AddComponent<UITexture>();
		gallery.webcamConfirmDeny = new GameObject("Confirm Deny");
		gallery.takephotoButton = new GameObject("Take Photo");
		gallery.switchCameraButton = new GameObject("Switch Camera");
		go.SetActive(true);
		Engine.Step(0.02f);

		// The chosen temp file is what the album picker will return.
		Prime31.EtceteraAndroid.SetAlbumFile(chosen);
		Messenger.Broadcast("TakePhoto");
		// Pressing "Use Existing" on the alert opened by TakePhoto chooses the album instead of
		// the camera.
		Prime31.EtceteraAndroid.PressAlertButton("Use Existing");
		GameSession.Step(0.2f);

		Assert.Equal(new[] { Gallery.GetPhotoPath(1) }, set);
		Assert.Equal(png, System.IO.File.ReadAllBytes(Gallery.GetPhotoPath(1)));
		Assert.True(System.IO.File.Exists(Gallery.GetPhotoPath(1, "_thumb.png")));
		// The chosen file is copied byte for byte into slot 1, and the source file is removed
		// afterwards.
		Assert.False(System.IO.File.Exists(chosen));
	}

	[Fact]
	public void ASharedPhotoIsSavedOnTheServerWithTheCountryWhereItWasTaken()
	{
		using (StartScene start = Boot())
		using (GoogleMaps.GeocodeServer maps = new GoogleMaps.GeocodeServer(StartTests.FreePort()))
		{
			// Geocoding requests to maps.googleapis.com are sent to the local GeocodeServer. The
			// redirects and the location flag are reset in finally.
			WWW.hostRedirects["maps.googleapis.com"] = maps.BaseUrl;
			Input.location.isEnabledByUser = true;
			// The device location is set to latitude 35.68, longitude 139.69, which the geocode
			// answer turns into the country Japan.
			Input.location.lastData = new LocationInfo { latitude = 35.68f, longitude = 139.69f };
			try
			{
				// The hotel name is what the shared photo carries as its user name.
				SaveManager.Instance.Set("HotelName", "Hotel Tokyo");
				System.IO.File.WriteAllBytes(Gallery.GetPhotoPath(0), new Texture2D(4, 4).EncodeToPNG());
				GameObject go = new GameObject("Photo");
				go.SetActive(false);
				PhotoWindow window = go.AddComponent<PhotoWindow>();
				window.photo = new GameObject("Texture").AddComponent<UITexture>();
				window.buttons = new[] { new GameObject("Edit Buttons") };
				GameObject monster = new GameObject("Monster");
				monster.SetActive(false);
				window.monster = monster.AddComponent<PhotoMonster>();
				go.SetActive(true);
				Engine.Step(StartScene.FrameSeconds);
				// The window is given slot 0's PNG to show, and that image is the one shared.
				Messenger.Broadcast("SetPhoto", Gallery.GetPhotoPath(0));

				window.SharePhoto();
				GameServer.Account account = start.server.FindAccount(LGServerCommunication.Instance.AccountID);
				Assert.True(StepUntil(() => account.Photo != null));

				Assert.Equal("Japan", account.Photo.Country);
				Assert.Equal("Hotel Tokyo", account.Photo.UserName);
				Texture2D shared = new Texture2D(1, 1);
				shared.LoadImage(System.Convert.FromBase64String(account.Photo.Data));
				// The shared image is decoded from the base64 upload and keeps the 4-pixel width.
				Assert.Equal(4, shared.width);
			}
			finally
			{
				WWW.hostRedirects.Clear();
				Input.location.isEnabledByUser = false;
			}
		}
	}
}
