using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Spine.Unity;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

public class DetectiveJobsTests
{
	// Logs in to the local server (tables read locally) with what the boot scene's "Global" holds for these jobs besides its
	// databases and tutorial manager: a camera on the UI camera, the asset-bundle manager, the base UI layer and the confirm popup.
	// Once logged in, the player has finished TutorialPeggle, TutorialDetectiveIntro, StoryFirstClue and TutorialFirstInvestigate.
	static StartScene LogIn()
	{
		StartScene start = new StartScene(Path.Combine(Path.GetTempPath(), "mh-detective-" + Path.GetRandomFileName()), StartTests.FreePort(), GameInitialization.LoadType.Local);
		GameObject.Find("Global/UI Root/Camera").AddComponent<Camera>();
		start.global.AddComponent<AssetBundleManager>();
		Layer(Child(GameObject.Find("Global/UI Root"), "Base", false), "Base").gameObject.SetActive(true);
		GameObject confirm = Child(start.global, "Confirm", false);
		Layer(confirm, "Confirm");
		ConfirmWindow window = confirm.AddComponent<ConfirmWindow>();
		window.softCurrency = Add<UILabel>(Child(confirm, "SoftRow"), "Soft");
		window.thirdCurrency = Add<UILabel>(Child(confirm, "ThirdRow"), "Third");
		window.hardCurrency = Add<UILabel>(Child(confirm, "HardRow"), "Hard");
		Fill(window);
		confirm.SetActive(true);
		Assert.True(start.Run(3000));
		SaveManager.Instance.Set("TutorialMask", "00870G");
		return start;
	}

	static UIElement Layer(GameObject go, string name)
	{
		UIElement layer = go.AddComponent<UIElement>();
		layer.mainLayer = name;
		layer.otherLayers = new List<string>();
		return layer;
	}

	// Steps frames (giving the loopback server time to answer) until done holds.
	static void Until(Func<bool> done, int frames = 600)
	{
		for (int i = 0; i < frames && !done(); i++)
		{
			Engine.Step(StartScene.FrameSeconds);
			System.Threading.Thread.Sleep(2);
		}
		Assert.True(done());
	}

	// Loads a scene through SceneManager (or through go) with its objects built by build, as the scene file would hold them.
	static void Load(string scene, Action build, Action go = null)
	{
		Action<string> builder = name => { if (name == scene) build(); };
		Engine.buildScene += builder;
		if (go != null)
			go();
		else
			Messenger.Broadcast("SwitchScene", scene);
		bool faded = false;
		Until(() => Application.loadedLevelName == scene);
		Engine.buildScene -= builder;
		Messenger.AddListener("SceneFadedIn", new Callback(() => { faded = true; }));
		Until(() => faded);
	}

	static T Add<T>(GameObject parent, string name) where T : Component
	{
		GameObject go = new GameObject(name);
		go.transform.SetParent(parent.transform, false);
		return go.AddComponent<T>();
	}

	static GameObject Child(GameObject parent, string name, bool active = true)
	{
		GameObject go = new GameObject(name);
		go.SetActive(active);
		go.transform.SetParent(parent.transform, false);
		return go;
	}

	// Sets each empty inspector reference of a component (GameObject, component, or an array of three) to a new child
	// object, as a scene's widgets would be; the game's own components so made get theirs too, down to depth levels.
	internal static T Fill<T>(T c, int depth = 2) where T : Component
	{
		Type type = c.GetType();
		for (Type t = type; t != null && t.Assembly == typeof(Game).Assembly; t = t.BaseType)
		{
			foreach (System.Reflection.FieldInfo f in t.GetFields(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.DeclaredOnly))
			{
				if (f.IsInitOnly || f.GetValue(c) as Object != null || (f.FieldType.IsArray && f.GetValue(c) is Array a && a.Length > 0))
					continue;
				object v = Make(c.gameObject, f.Name, f.FieldType, depth);
				if (v != null)
					f.SetValue(c, v);
			}
		}
		return c;
	}

	static object Make(GameObject parent, string name, Type type, int depth)
	{
		if (type.IsArray && (type.GetElementType() == typeof(GameObject) || typeof(Component).IsAssignableFrom(type.GetElementType())))
		{
			Array array = Array.CreateInstance(type.GetElementType(), 3);
			for (int i = 0; i < 3; i++)
				array.SetValue(Make(parent, name + i, type.GetElementType(), depth), i);
			return array;
		}
		if (type == typeof(GameObject))
			return Child(parent, name);
		if (!typeof(Component).IsAssignableFrom(type) || type.IsAbstract || type == typeof(Transform) || depth <= 0)
			return type == typeof(Transform) ? Child(parent, name).transform : null;
		Component made = Child(parent, name).AddComponent(type);
		if (type.Assembly == typeof(Game).Assembly)
			Fill(made, depth - 1);
		return made;
	}

	static string Saved(string key)
	{
		return SaveManager.Instance.Get<string>(key);
	}

	// The "Detective" scene: the case grid, the clue row, the clue view, the solve button and the magnifier tool.
	class DetectiveScene
	{
		public Detective detective;
		public ClueButton[] clueButtons;
		public ClueTool magnify;

		public static DetectiveScene Build()
		{
			DetectiveScene s = new DetectiveScene();
			GameObject root = new GameObject("Detective");
			root.SetActive(false);
			Camera main = Add<Camera>(root, "Main Camera");
			main.tag = "MainCamera";
			main.transform.position = new Vector3(0f, 0f, -10f);
			Add<UIRoot>(root, "UI Root");
			Detective d = root.AddComponent<Detective>();
			d.headerLabel = Add<UILabel>(root, "Header");
			d.caseGrid = Add<UIGrid>(root, "Cases");
			CaseButton cb = Add<CaseButton>(d.caseGrid.gameObject, "Case");
			cb.monsterSilhouette = Add<UISprite>(cb.gameObject, "Silhouette");
			cb.headerBG = Add<UISprite>(cb.gameObject, "HeaderBG");
			cb.headerLabel = Add<UILabel>(cb.gameObject, "Header");
			cb.solvedLabel = Add<UILabel>(Child(cb.gameObject, "Solved"), "Label");
			cb.completedStamp = Child(cb.gameObject, "Stamp");
			cb.lockedOverlay = Child(cb.gameObject, "Locked");
			cb.newIndicator = Child(cb.gameObject, "New");
			cb.monsterAnimation = Add<SkeletonAnimation>(cb.gameObject, "Monster");
			d.clueRoot = Child(root, "Clues").transform;
			for (int i = 0; i < 5; i++)
			{
				ClueButton b = Add<ClueButton>(d.clueRoot.gameObject, "Clue" + i);
				b.gameObject.AddComponent<BoxCollider>();
				b.thumbnail = Add<UISprite>(b.gameObject, "Thumbnail");
				b.headerBG = Add<UISprite>(b.gameObject, "HeaderBG");
				b.headerLabel = Add<UILabel>(b.gameObject, "Header");
				b.completedStamp = Child(b.gameObject, "Stamp");
				b.lockedOverlay = Child(b.gameObject, "Locked");
			}
			d.clueView = Child(root, "ClueView").transform;
			GameObject info = Child(root, "ClueInfo");
			info.SetActive(false);
			d.clueInfoPrefab = info.AddComponent<ClueInfo>();
			d.clueInfoPrefab.monster = Add<UISprite>(info, "Icon");
			d.solveButton = Child(root, "Solve");
			d.solveButton.AddComponent<BoxCollider>();
			d.solveButton.AddComponent<UIButton>();
			Add<UISprite>(d.solveButton, "Sprite");
			Add<UILabel>(d.solveButton, "Label");
			d.magnifyCheckmark = Add<UISprite>(root, "MagnifyCheck");
			d.clueometerCheckmark = Add<UISprite>(root, "ClueometerCheck");
			d.robotCheckmark = Add<UISprite>(root, "RobotCheck");
			ClueTool tool = Add<ClueTool>(root, "Magnify");
			tool.clueTag = "MagnifyLead";
			tool.character = "douglas";
			tool.leadType = Clue.LeadType.Magnify;
			tool.toolCamera = Add<Camera>(tool.gameObject, "ToolCamera");
			tool.gameObject.AddComponent<BoxCollider2D>().isTrigger = true;
			tool.gameObject.AddComponent<Rigidbody2D>().isKinematic = true;
			root.SetActive(true);
			s.detective = d;
			s.clueButtons = d.clueRoot.GetComponentsInChildren<ClueButton>();
			s.magnify = tool;
			return s;
		}
	}


	// The "Plinko" scene: the cannon above the board anchor, the bucket, the kill box below, the ball and its counter,
	// the stars, the info panel and the rewards window.
	static Plinko.Manager BuildPlinko()
	{
		GameObject root = new GameObject("Plinko");
		root.SetActive(false);
		root.AddComponent<BoxCollider>();
		Plinko.Manager m = root.AddComponent<Plinko.Manager>();
		m.boardAsset = Resources.Load<Plinko.BoardAsset>("Data/PlinkoBoards");
		m.ball = Child(root, "Ball");
		m.ball.tag = "Ball";
		m.ball.AddComponent<Rigidbody2D>();
		m.ball.AddComponent<CircleCollider2D>().radius = 0.15f;
		m.ball.AddComponent<tk2dSprite>();
		m.ball.AddComponent<TrailRenderer>();
		Plinko.Ball ball = m.ball.AddComponent<Plinko.Ball>();
		ball.explodeScales = new float[3];
		Fill(ball);
		m.ballPrefab = ball;
		m.cannon = Child(root, "Cannon").transform;
		m.cannon.position = new Vector3(0f, 4f, 0f);
		m.cannonBallAnchor = Child(m.cannon.gameObject, "BallAnchor").transform;
		m.ball.transform.SetParent(m.cannonBallAnchor, false);
		m.ball.SetActive(false);
		m.boardAnchor = Child(root, "Board").transform;
		m.bottomBucket = Fill(Add<Plinko.Bucket>(root, "Bucket"));
		m.bottomBucket.transform.position = new Vector3(-4f, -6f, 0f);
		m.bottomBucket.end = new Vector3(-3f, -6f, 0f);
		m.bottomBucket.speed = 1f;
		m.bottomBucket.gameObject.AddComponent<BoxCollider2D>().isTrigger = true;
		BoxCollider2D killbox = Add<BoxCollider2D>(root, "Killbox");
		killbox.isTrigger = true;
		killbox.size = new Vector2(20f, 1f);
		killbox.tag = "Killbox";
		killbox.transform.position = new Vector3(0f, -8f, 0f);
		m.ceilingCollider = Add<BoxCollider2D>(root, "Ceiling");
		m.ceilingCollider.transform.position = new Vector3(0f, 9f, 0f);
		m.ballGrid = Child(root, "Balls").transform;
		for (int i = 0; i < 6; i++)
			Fill(Add<FakeBall>(m.ballGrid.gameObject, "Ball" + i));
		m.fakeBucketBall = Child(root, "BucketBall", false);
		m.fakeBucketBall.AddComponent<tk2dSprite>();
		m.fireworks = Child(root, "Fireworks");
		m.fireworks.SetActive(false);
		m.stars = new tk2dClippedSprite[3];
		for (int i = 0; i < 3; i++)
		{
			m.stars[i] = Add<tk2dClippedSprite>(root, "Star" + i);
			Add<ParticleSystem>(m.stars[i].gameObject, "Particles");
		}
		ArcadeWindow info = Add<ArcadeWindow>(root, "Info");
		info.inArcade = true;
		info.boardsOfTheDay = Resources.Load<TextAsset>("Tables/BoardsOfTheDay");
		m.boardInfo = Fill(info);
		Plinko.RewardsWindow rewards = Add<Plinko.RewardsWindow>(root, "Rewards");
		Layer(rewards.gameObject, "ArcadeRewards").hideWhenClosed = true;
		rewards.giftAnimation = Add<SkeletonAnimation>(Child(rewards.gameObject, "Gift"), "Box");
		rewards.giftAnimation.skeletonDataAsset = Resources.Load<SkeletonDataAsset>("Skeletons/GiftData");
		rewards.giftAnimation.transform.parent.gameObject.AddComponent<BoxCollider>();
		rewards.rewardCard = Add<RewardCard>(rewards.gameObject, "Card");
		Fill(rewards.rewardCard.gameObject.AddComponent<CardColorizer>());
		Fill(rewards.rewardCard).currencyTable.AddComponent<UITable>();
		m.rewardsWindow = Fill(rewards);
		rewards.playAd.gameObject.AddComponent<BoxCollider>();
		rewards.playAgain.gameObject.AddComponent<BoxCollider>();
		Fill(m);
		root.SetActive(true);
		GuestJobsTests.Hotel.Floaters();
		return m;
	}

	// Opens the arcade window in the hotel and plays the board of the day: the "Plinko" scene loads and its round starts.
	static Plinko.Manager EnterPlinko()
	{
		GameObject hotelArcade = new GameObject("Arcade");
		hotelArcade.SetActive(false);
		ArcadeWindow arcade = hotelArcade.AddComponent<ArcadeWindow>();
		arcade.boardsOfTheDay = Resources.Load<TextAsset>("Tables/BoardsOfTheDay");
		Fill(arcade);
		arcade.playAd.AddComponent<BoxCollider>();
		arcade.playAd.AddComponent<UIButton>();
		hotelArcade.SetActive(true);
		Engine.Step(StartScene.FrameSeconds);
		Messenger.Broadcast("OpenArcade");
		Plinko.Manager plinko = null;
		arcade.SelectBoard(null);
		Load("Plinko", () => plinko = BuildPlinko());
		GameSession.Step(0.5f);
		return plinko;
	}

	// Fires the cannon until the round is over (the balls run out), at most eight times.
	static void PlayOut(Plinko.Manager plinko, Func<bool> over)
	{
		for (int launches = 0; !over() && launches < 8; launches++)
		{
			plinko.Launch();
			GameSession.Step(3f, StartScene.FrameSeconds);
		}
	}

	// The ball from the cannon hits the board's orange peg, the round ends with three stars: the best score and the day's
	// play are saved, and the gift pays the legendary arcade drop.
	[Fact]
	public void ArcadePlinkoJob()
	{
		using (StartScene start = LogIn())
		{
			Plinko.Manager plinko = EnterPlinko();
			PlayOut(plinko, () => Saved("ArcadeScores") != "");
			Assert.Equal("classic|3", Saved("ArcadeScores"));
			Assert.Equal(DateTimeOffset.Now.Date, DateTimeOffset.Parse(Saved("PlinkoLastPlayed")).Date);
			GameSession.Step(10f, StartScene.FrameSeconds);
			Assert.True(plinko.rewardsWindow.prizes.activeSelf);
			int soft = SaveManager.Instance.Get<int>("SoftCurrency");
			plinko.rewardsWindow.TapGift();
			GameSession.Step(5f, StartScene.FrameSeconds);
			Assert.Equal("softCurrency", plinko.rewardsWindow.rewardCard.Type);
			Assert.Equal("500", plinko.rewardsWindow.rewardCard.Key);
			Assert.Equal(soft + 500, SaveManager.Instance.Get<int>("SoftCurrency"));
		}
	}

	// Aimed past the pegs, the balls run out with the orange peg standing: an extra ball is offered for its hard cost, and
	// declining it ends the round with no stars, no gift and no best score saved.
	[Fact]
	public void ARoundWithOrangePegsLeftOffersAnExtraBall()
	{
		using (StartScene start = LogIn())
		{
			Plinko.Manager plinko = EnterPlinko();
			plinko.launchForce = 3f;
			plinko.cannon.rotation = Quaternion.Euler(0f, 0f, 60f);
			ConfirmWindow confirm = Object.FindObjectOfType<ConfirmWindow>();
			PlayOut(plinko, () => confirm.hardCurrency.text == "10");
			Assert.Equal("10", confirm.hardCurrency.text);
			Messenger.Broadcast("CancelConfirm");
			GameSession.Step(10f, StartScene.FrameSeconds);
			Assert.Equal("", Saved("ArcadeScores"));
			Assert.False(plinko.rewardsWindow.prizes.activeSelf);
			Assert.Equal(DateTimeOffset.Now.Date, DateTimeOffset.Parse(Saved("PlinkoLastPlayed")).Date);
		}
	}

	// The "Travel" scene's map manager with its treasure and photo templates.
	static MapManager BuildMap()
	{
		GameObject root = new GameObject("Map");
		root.SetActive(false);
		MapManager map = root.AddComponent<MapManager>();
		GameObject prefabs = Child(root, "Prefabs");
		prefabs.SetActive(false);
		GameObject treasure = Child(prefabs, "Treasure");
		treasure.tag = "TreasureNode";
		treasure.AddComponent<tk2dSprite>();
		Fill(treasure.AddComponent<TreasureIcon>());
		map.mapTreasure = treasure;
		GameObject photo = Child(prefabs, "Photo");
		Fill(photo.AddComponent<PhotoIcon>());
		map.mapPhoto = photo;
		Fill(map);
		root.SetActive(true);
		return map;
	}

	// Treasures spawned up to the cap wait on the map; opening one pays its value and restarts the spawn timer.
	[Fact]
	public void MapTreasureJob()
	{
		using (StartScene start = LogIn())
		{
			SaveManager.Instance.Set("TreasureCount", 3);
			SaveManager.Instance.Set("TreasureTime", DateTimeOffset.Now.AddHours(-1).ToString());
			MapManager map = null;
			Load("Travel", () => map = BuildMap());
			List<int> paid = new List<int>();
			Messenger.AddListener<FloatToUI.Type, int, string, GameObject>("SpawnFloatFlopCollect", (type, amount, icon, origin) => paid.Add(amount));
			TreasureIcon[] treasures = map.treasures.GetComponentsInChildren<TreasureIcon>();
			Assert.Equal(3, treasures.Length);
			UICamera.Click(treasures[0].gameObject);
			Assert.False(treasures[0].gameObject.activeSelf);
			Assert.Equal(new[] { 10 }, paid);
			Assert.Equal(2, SaveManager.Instance.Get<int>("TreasureCount"));
			Assert.True(DateTimeOffset.Now - DateTimeOffset.Parse(Saved("TreasureTime")) < TimeSpan.FromMinutes(1));
		}
	}

	// With the bucket under the board, the ball that hit the last orange peg lands in it: the round ends at once with the
	// capture bonus, the balls left plus 20, as the hard-currency reward.
	[Fact]
	public void ABallCaughtByTheBucketEarnsTheCaptureBonus()
	{
		using (StartScene start = LogIn())
		{
			Plinko.Manager plinko = EnterPlinko();
			Plinko.Bucket bucket = plinko.bottomBucket;
			bucket.start = bucket.end = bucket.transform.position = new Vector3(0f, -6f, 0f);
			bucket.GetComponent<BoxCollider2D>().size = new Vector2(8f, 1f);
			bucket.Oscillate();
			plinko.Launch();
			GameSession.Step(13f, StartScene.FrameSeconds);
			Assert.True(plinko.fakeBucketBall.activeSelf);
			Assert.Equal("classic|3", Saved("ArcadeScores"));
			Assert.Equal("24", plinko.rewardsWindow.bestScoreLabel.text);
		}
	}

	// Treasures keep spawning while the player is away: 25 minutes at one per 10 gives two, and the spawn time carries the
	// 5 minutes already run.
	[Fact]
	public void TreasuresSpawnWhileAway()
	{
		using (StartScene start = LogIn())
		{
			DateTimeOffset left = DateTimeOffset.Now.AddMinutes(-25);
			SaveManager.Instance.Set("TreasureTime", left.ToString());
			MapManager map = null;
			Load("Travel", () => map = BuildMap());
			Assert.Equal(2, map.treasures.GetComponentsInChildren<TreasureIcon>().Length);
			Assert.Equal(2, SaveManager.Instance.Get<int>("TreasureCount"));
			Assert.InRange((DateTimeOffset.Parse(Saved("TreasureTime")) - left).TotalMinutes, 19.9, 20.1);
		}
	}

	static CaseButton CaseButtonOf(DetectiveScene scene, string key)
	{
		return Array.Find(scene.detective.caseGrid.GetComponentsInChildren<CaseButton>(), b => b.Data != null && b.Data.key == key);
	}

	// The story's UnlockCase action opens the Yeti case; picking it plays its first-clue FSM (UnlockClue), the detective
	// offers the trip and the player confirms: the fare is paid and the case, clue and trip are saved.
	[Fact]
	public void CaseAndClueJob()
	{
		using (StartScene start = LogIn())
		{
			DatabaseAsset<CaseData>.Get("Yeti").UnlockedFirstLead = true;
			DetectiveScene scene = null;
			Load("Detective", () => scene = DetectiveScene.Build());
			UICamera.Click(CaseButtonOf(scene, "Yeti").gameObject);
			GameSession.Step(0.2f);
			Assert.True(DatabaseAsset<ClueData>.Get("YetiClue1").IsSet);
			Object.FindObjectOfType<ConfirmWindow>().Confirm();
			Assert.Equal(900, SaveManager.Instance.Get<int>("SoftCurrency"));
			Assert.Equal("Yeti", Saved("CurrentCase"));
			Assert.Equal("YetiClue1", Saved("CurrentClue"));
			Assert.StartsWith("0,", Saved("MapDetective"));
			Messenger.Broadcast("LeftDialogue");
			Until(() => Application.loadedLevelName == "Hotel");
		}
	}

	// Holds the tool down, moves it to a world point and lets go there.
	static void Drag(ClueTool tool, Vector3 to)
	{
		Input.mousePosition = Camera.main.WorldToScreenPoint(to);
		Input.SetMouseButton(0, true);
		tool.Activate();
		GameSession.Step(0.1f);
		Input.SetMouseButton(0, false);
		tool.Deactivate();
	}

	// With the first Yeti clue reached, opening it loads its photo (the bundle answers a blank clue); the magnifier let go
	// away from the lead misses with the clue's own line, and dropped on the lead finds it: the case's saved bits get it and
	// the lead's line follows.
	[Fact]
	public void AToolDroppedOnALeadFindsIt()
	{
		using (StartScene start = LogIn())
		{
			CaseData yeti = DatabaseAsset<CaseData>.Get("Yeti");
			yeti.GetStatus()[0].unlocked = true;
			yeti.SaveStatus();
			DetectiveScene scene = null;
			Load("Detective", () => scene = DetectiveScene.Build());
			UICamera.Click(CaseButtonOf(scene, "Yeti").gameObject);
			UICamera.Click(scene.clueButtons[0].gameObject);
			Until(() => Messenger.Request<Clue>("GetCurrentClue") != null);
			Assert.Equal("YetiClue1", Saved("CurrentClue"));
			Clue clue = Messenger.Request<Clue>("GetCurrentClue");
			GameObject lead = Child(clue.gameObject, "Footprint");
			lead.tag = scene.magnify.tag = "MagnifyLead";
			lead.AddComponent<BoxCollider2D>();
			lead.transform.position = new Vector3(1f, 1f, 0f);
			clue.leadsList.Add(new Clue.Lead { type = Clue.LeadType.Magnify, obj = lead, excludeCountries = new[] { "japan" } });
			PossibleCountries countries = Add<PossibleCountries>(scene.detective.gameObject, "PossibleCountries");
			countries.grid = Add<UIGrid>(countries.gameObject, "Grid");
			Add<UILabel>(countries.grid.gameObject, "Country");
			Engine.Step(StartScene.FrameSeconds);
			Messenger.Broadcast("SetPossibleCountries", yeti.GetStatus()[0], clue);
			UILabel[] rows = countries.grid.GetComponentsInChildren<UILabel>();
			Assert.Equal(new[] { "canada", "norway", "japan" }.Select(k => Utils.Localize(DatabaseAsset<LocationData>.Get(k).title)), rows.Select(r => r.text));
			List<string> said = new List<string>();
			Messenger.AddListener<DialogueCharacter.Options>("Dialogue+", o => said.AddRange(o.messages));
			Drag(scene.magnify, new Vector3(-3f, -3f, 0f));
			Assert.Equal(new[] { Utils.Localize("YetiClue1MagnifyFail") }, said);
			Assert.Equal(1, SaveManager.Instance.Get<int>("CaseYeti"));
			Drag(scene.magnify, lead.transform.position);
			Assert.True(yeti.GetStatus()[0].magnifyLead);
			Assert.Equal(new[] { 1f, 1f, 0.35f }, rows.Select(r => r.alpha));
			Assert.Equal(3, SaveManager.Instance.Get<int>("CaseYeti"));
			GameSession.Step(0.5f, StartScene.FrameSeconds);
			Assert.Equal(new[] { Utils.Localize("YetiClue1MagnifyFail"), Utils.Localize("Footprint") }, said);
		}
	}

	// PopTo goes back down the scene stack only to the scene on its top; the scene a plain switch left is switched to.
	[Fact]
	public void PopToASceneLeftByAPlainSwitchLoadsThatScene()
	{
		using (StartScene start = LogIn())
		{
			Load("Detective", () => { }, () => Messenger.Broadcast("PushScene", "Detective"));
			Load("Travel", () => { });
			Load("Detective", () => { }, () => SceneManager.Instance.PopTo("Detective"));
		}
	}

	// The robot's pointer finds a lead tagged for it, and when that lead is gone it turns to the next one.
	[Fact]
	public void TheRobotPointsAtTheNextLeadWhenItsLeadIsGone()
	{
		GameSession.Fresh();
		GameObject root = new GameObject("Detective");
		Camera main = Add<Camera>(root, "Main Camera");
		main.tag = "MainCamera";
		main.gameObject.AddComponent<UICamera>();
		Add<UIRoot>(root, "UI Root");
		GameObject go = Child(root, "Robot", false);
		RobotTool robot = go.AddComponent<RobotTool>();
		robot.toolCamera = Add<Camera>(go, "ToolCamera");
		robot.directionIndicator = Child(go, "Arrow").transform;
		robot.leadBlip = Child(go, "Blip").transform;
		robot.full = Child(go, "Full");
		go.SetActive(true);
		// Start hides the tool until it is picked up.
		Engine.Step(0.1f);
		GameObject first = Child(root, "Lead");
		first.tag = "RobotClue";
		first.transform.position = new Vector3(1f, 1f, 0f);

		go.SetActive(true);
		Engine.Step(0.1f);
		Assert.Equal(first.transform.position, robot.leadBlip.position);
		GameObject next = Child(root, "NextLead");
		next.tag = "RobotClue";
		next.transform.position = new Vector3(-2f, 3f, 0f);
		Object.Destroy(first);
		Engine.Step(0.1f);
		Engine.Step(0.1f);
		Assert.Equal(next.transform.position, robot.leadBlip.position);
	}

	// Saving a case's clue bits keeps the first-lead flags that the story and the detective set.
	[Fact]
	public void SavingACaseKeepsItsFirstLeadFlags()
	{
		using (StartScene start = LogIn())
		{
			CaseData yeti = DatabaseAsset<CaseData>.Get("Yeti");
			yeti.UnlockedFirstLead = true;
			yeti.SeenFirstLead = true;
			yeti.GetStatus()[0].unlocked = true;
			yeti.SaveStatus();
			Assert.True(yeti.UnlockedFirstLead);
			Assert.True(yeti.SeenFirstLead);
		}
	}

	// A case whose first lead is not yet unlocked only has the detective say so.
	[Fact]
	public void ALockedCaseOnlySaysItIsLocked()
	{
		using (StartScene start = LogIn())
		{
			DetectiveScene scene = null;
			Load("Detective", () => scene = DetectiveScene.Build());
			List<string> said = new List<string>();
			Messenger.AddListener<string, string>("Dialogue", (who, text) => said.Add(text));
			UICamera.Click(CaseButtonOf(scene, "Cthulu").gameObject);
			Assert.Equal(new[] { Utils.Localize("CaseLocked") }, said);
			Assert.Equal("", Saved("CurrentCase"));
		}
	}

	// The "Travel" scene: the map, the three countries of the Yeti clues, the detective on the map and the country window.
	static MapDetective BuildTravel()
	{
		MapManager map = BuildMap();
		Add<Camera>(map.gameObject, "SecondaryCam").transform.parent = null;
		GameObject main = Child(map.gameObject, "Main Camera");
		main.tag = "MainCamera";
		main.AddComponent<Camera>();
		main.AddComponent<tk2dCamera>();
		float x = -4f;
		foreach (string key in new[] { "canada", "norway", "japan" })
		{
			GameObject country = Child(map.gameObject, key, false);
			country.transform.position = new Vector3(x += 3f, 2f, 0f);
			country.AddComponent<BoxCollider2D>();
			country.AddComponent<MaintainSize>();
			MapLocation location = country.AddComponent<MapLocation>();
			location.key = key;
			Fill(location);
			country.SetActive(true);
		}
		GameObject douglas = Child(map.gameObject, "Douglas", false);
		douglas.AddComponent<RealTimer>();
		MapDetective detective = douglas.AddComponent<MapDetective>();
		detective.saveKey = "MapDetective";
		detective.monsterKey = "douglas";
		detective.collider = douglas.AddComponent<BoxCollider2D>();
		detective.deactivateObjects = new GameObject[0];
		Fill(detective);
		douglas.SetActive(true);
		GameObject window = Child(map.gameObject, "CountryWindow", false);
		Fill(window.AddComponent<CountryWindow>());
		window.SetActive(true);
		return detective;
	}

	// From the detective's travel button the "Travel" scene opens; the player picks the clue's country, pays the fare, speeds
	// the trip up and taps the detective on arrival: the next clue is found, its found-FSM (UnlockCase) opens the next case,
	// and the travel drop is paid.
	[Fact]
	public void TravelMapJob()
	{
		using (StartScene start = LogIn())
		{
			SaveManager.Instance.Set("CurrentCase", "Yeti");
			SaveManager.Instance.Set("CurrentClue", "YetiClue1");
			DetectiveScene scene = null;
			Load("Detective", () => scene = DetectiveScene.Build());
			MapDetective douglas = null;
			Load("Travel", () => douglas = BuildTravel(), scene.detective.SetTravelString);
			Assert.Equal(Detective.TRAVEL_SAVE_DATA, Saved("TravelMonster4"));
			UICamera.Click(MapLocation.Get("canada").gameObject);
			Object.FindObjectOfType<CountryWindow>().TryInvestigate();
			Assert.Equal(900, SaveManager.Instance.Get<int>("SoftCurrency"));
			Assert.StartsWith("0,", Saved("MapDetective"));
			Messenger.Broadcast("Accelerate");
			Object.FindObjectOfType<ConfirmWindow>().Confirm();
			Assert.Equal(19, SaveManager.Instance.Get<int>("HardCurrency"));
			UICamera.Click(douglas.gameObject);
			GameSession.Step(3f);
			Assert.True(DatabaseAsset<ClueData>.Get("YetiClue2").IsSet);
			Assert.Equal(16 | 64, SaveManager.Instance.Get<int>("CaseYeti") & (16 | 64));
			Assert.True(DatabaseAsset<CaseData>.Get("Unicorn").UnlockedFirstLead);
			Assert.InRange(SaveManager.Instance.Get<int>("SoftCurrency"), 1000, 1100);
		}
	}

	// The reward window that the travel map opens on arriving at a clue's country.
	static ClueReward ClueRewardWindow()
	{
		GameObject window = Child(GameObject.Find("Global/UI Root"), "ClueReward", false);
		Layer(window, "ClueReward");
		ClueReward reward = Fill(window.AddComponent<ClueReward>());
		reward.box.gameObject.AddComponent<BoxCollider>();
		window.SetActive(true);
		return reward;
	}

	// At the last Yeti clue the player travels to its country and taps the detective: the case is solved, the reward box
	// shows the yeti, and the case-end rewards hold the Yeti theme's furniture and open the next case.
	[Fact]
	public void SolvingACaseFindsItsMonsterAndPaysItsReward()
	{
		using (StartScene start = LogIn())
		{
			SaveManager.Instance.Set("CurrentCase", "Yeti");
			SaveManager.Instance.Set("CurrentClue", "YetiClue2");
			CaseData yeti = DatabaseAsset<CaseData>.Get("Yeti");
			foreach (ClueStatus status in yeti.GetStatus())
				status.unlocked = true;
			yeti.SaveStatus();
			MapDetective douglas = null;
			ClueReward reward = null;
			Load("Travel", () => { douglas = BuildTravel(); reward = ClueRewardWindow(); });
			UICamera.Click(MapLocation.Get("japan").gameObject);
			Object.FindObjectOfType<CountryWindow>().TryInvestigate();
			Messenger.Broadcast("Accelerate");
			Object.FindObjectOfType<ConfirmWindow>().Confirm();
			UICamera.Click(douglas.gameObject);
			GameSession.Step(1f);
			Assert.True(yeti.IsSet);
			Assert.Equal("Yeti", reward.location.text);

			reward.OpenBox();
			Assert.Equal("yeti_wave", reward.monster.AnimationName);
			GameSession.Step(2f);
			Assert.Equal(1, DatabaseAsset<FurnitureData>.Get("yetiBed").Quantity);
			Assert.True(DatabaseAsset<CaseData>.Get("Unicorn").GetStatus()[0].unlocked);
		}
	}

	// A hint costs 50 hard currency; with 20, confirming it sends the player to the store and no country is ruled out.
	[Fact]
	public void AHintCostsMoreThanThePlayerHas()
	{
		using (StartScene start = LogIn())
		{
			SaveManager.Instance.Set("CurrentCase", "Yeti");
			SaveManager.Instance.Set("CurrentClue", "YetiClue1");
			Load("Travel", () => BuildTravel());
			bool store = false;
			Messenger.AddListener("OpenNotEnoughHardCurrency", new Callback(() => { store = true; }));
			Messenger.Broadcast("BuyHint");
			Object.FindObjectOfType<ConfirmWindow>().Confirm();
			Assert.True(store);
			Assert.Equal(20, SaveManager.Instance.Get<int>("HardCurrency"));
			Assert.Equal("", Saved("MapDetective"));
		}
	}
}
