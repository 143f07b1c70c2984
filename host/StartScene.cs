/*
 * Sets up the boot scene "Start" and drives it. The constructor clears engine, Messenger and save
 * statics, hands a LocalGameServer every TextAsset under Resources/Tables and starts it, loads the
 * "Start" level, then builds the "Global" hierarchy with each component's inspector fields filled
 * in. Global is built inactive and switched on only at the end, so by Unity's rules each
 * component's Awake runs after all its fields are set. Run steps fixed frames until Loaded holds
 * or the limit passes. Dispose resets the engine and stops the server.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using GameServer;
using NORBERIO.Network;
using UnityEngine;

// Does Unity's part for the boot scene "Start": builds its "Global" objects with their inspector
// values, points the server setting at the local game-server stand-in, and steps the frames.
public class StartScene : IDisposable
{
	/// <summary>
	/// Fixed step for Engine.Step; Program's limit of 3000 frames therefore allows 100 seconds of
	/// game time.
	/// </summary>
	public const float FrameSeconds = 1f / 30f;

	/// <summary>
	/// Owned by this object: the constructor starts it on the given port with files under
	/// dataFolder/server, and Dispose stops it.
	/// </summary>
	public readonly LocalGameServer server = new LocalGameServer();
	public GameObject global;
	public Game game;

	public StartScene(string dataFolder, int port, GameInitialization.LoadType loadType = GameInitialization.LoadType.Server)
	{
		Engine.Reset();
		// Messenger's tables are static, so without clearing, a second StartScene in one process
		// would keep the previous run's listeners and permanent names.
		Messenger.eventTable.Clear();
		Messenger.permanentMessages.Clear();
		// Loaded reads this static, so a true left over from an earlier run could end Run before
		// the new save loads.
		Game.SaveLoaded = false;
		UILocalize.localize = Localization.Get;
		Engine.persistentDataPath = Path.Combine(dataFolder, "device");
		Directory.CreateDirectory(Engine.persistentDataPath);

		// The server hands out every shipped table; the client looks each up by its TextAsset's name.
		Dictionary<string, string> data = new Dictionary<string, string>();
		// Keyed by asset name, so a later table with the same name replaces an earlier one.
		foreach (TextAsset table in Resources.LoadAll<TextAsset>("Tables"))
			data[table.name] = table.text;
		server.SetGameData(data);
		server.Start(port, Path.Combine(dataFolder, "server"));

		Application.LoadLevel("Start");
		Build(port, loadType);
	}

	void Build(int port, GameInitialization.LoadType loadType)
	{
		global = new GameObject("Global");
		// Components added while Global is inactive get no Awake until the SetActive(true) at the
		// end of Build.
		global.SetActive(false);

		GameObject uiRoot = Child(global, "UI Root");
		Child(uiRoot, "Camera").AddComponent<UICamera>();
		BaseLayer(uiRoot);

		SceneManager sceneManager = global.AddComponent<SceneManager>();
		sceneManager.overlay = Child(uiRoot, "Overlay").AddComponent<UITexture>();
		sceneManager.label = Child(uiRoot, "Label").AddComponent<UILabel>();
		sceneManager.tipLabel = Child(uiRoot, "Tip").AddComponent<UILabel>();
		sceneManager.loadingBar = Child(uiRoot, "Loading Bar").AddComponent<UIProgressBar>();

		GameInitialization init = global.AddComponent<GameInitialization>();
		init.loadType = loadType;
		init.activateWhenReady = new GameObject[0];
		init.productAsset = Resources.Load<ProductAsset>("Products");
		init.levelUpAsset = Resources.Load<LevelUpAsset>("Data/LevelUp");
		init.lobbyLevelAsset = Resources.Load<LobbyLevelAsset>("Data/Lobby");
		init.roomLimitsAsset = Resources.Load<RoomLimitsAsset>("Databases/RoomLimits");
		init.roomLimitsCsv = init.roomLimitsAsset.csv;
		init.roomPricesAsset = Resources.Load<RoomPricesAsset>("Databases/RoomPrices");
		init.roomPricesCsv = init.roomPricesAsset.csv;
		init.vipLevelAsset = Resources.Load<VipLevelsAsset>("Data/VipLevels");
		init.dropTables = new DropTable[0];
		init.dropTablesCsv = Resources.Load<TextAsset>("Tables/DropTables");
		init.happinessEvent = Resources.Load<HappinessEvent>("Data/HappinessEvent");
		init.requestWeights = new RequestWeightData[] { Resources.Load<RequestWeightData>("Request Profiles/Default") };
		init.requestWeightCsv = Resources.Load<TextAsset>("Tables/RequestWeights");
		init.boardAsset = Resources.Load<Plinko.BoardAsset>("Data/PlinkoBoards");
		init.specialEvents = global.AddComponent<SpecialEventsManager>();
		init.specialEvents.csv = Resources.Load<TextAsset>("Tables/SpecialEvents");
		init.specialEvents.maskSaveKey = "SpecialEvents";

		global.AddComponent<SaveManager>();
		global.AddComponent<MessengerHelper>();
		global.AddComponent<ConsoleToDisableLogging>();
		global.AddComponent<MonsterAnalytics>();

		LGServerCommunication server = global.AddComponent<LGServerCommunication>();
		server.ServerType = LGServerCommunication.LGServerType.ForceDevelopment;
		// The development and production settings name the same loopback address and port, so
		// either server type reaches the LocalGameServer.
		server.DevelopmentServer = server.ProductionServer = "127.0.0.1";
		server.DevelopmentPort = server.ProductionPort = port;
		server.Protocol = "http";
		server.LinkButton = Child(uiRoot, "Link Button");
		server.LinkButton.AddComponent<BoxCollider>();
		server.LinkButton.AddComponent<UIButton>();
		server.LinkDescription = Child(uiRoot, "Link Description").AddComponent<UILocalize>();

		global.AddComponent<PurchaseManager>();
		global.AddComponent<AdsManager>();
		global.AddComponent<LocalNotificationManager>().timeRanges = new int[] { 60, 240 };

		// The kept data objects: the Databases prefabs, and the tutorial manager with its asset.
		GameObject databases = Child(global, "Databases");
		foreach (GameObject prefab in Resources.LoadAll<GameObject>("Databases"))
			UnityEngine.Object.Instantiate(prefab, databases.transform).name = prefab.name;
		global.AddComponent<TutorialManager>().asset = Resources.Load<TutorialAsset>("Data/Tutorials");

		global.AddComponent<DarkTonic.MasterAudio.PlaylistController>();
		game = global.AddComponent<Game>();
		game.firstScene = "Hotel";
		game.sceneManager = sceneManager;
		game.gameInitialization = init;
		game.generalCsv = Resources.Load<TextAsset>("Tables/General");
		game.rewardScalingCsv = Resources.Load<TextAsset>("Tables/RewardScaling");
		// Fetched, not added: if no component on Global has brought a DynamicMusicController,
		// music is null and the next line throws.
		DynamicMusicController music = global.GetComponent<DynamicMusicController>();
		music.DayHotelNormalMusic.songs = new List<string> { "Hotel Day" };
		music.DayHotelIntenseMusic.songs = new List<string> { "Hotel Day Busy" };
		music.NightHotelNormalMusic.songs = new List<string> { "Hotel Night" };
		music.NightHotelIntenseMusic.songs = new List<string> { "Hotel Night Busy" };

		// Activation runs Awake on every component above, now with all fields set.
		global.SetActive(true);
	}

	/// <summary>
	/// The UI root's base layer, under which the game's UI layers stack. UIElement keeps the stack in
	/// static fields, which a new run starts without.
	/// </summary>
	public static UIElement BaseLayer(GameObject uiRoot)
	{
		// Resets UIElement's private static stack by reflection; if the field were absent,
		// GetField would return null and this line would throw.
		typeof(UIElement).GetField("stack", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
		// Keeps the root (Global) across level loads, so loading the first scene does not destroy
		// it.
		UnityEngine.Object.DontDestroyOnLoad(uiRoot.transform.root.gameObject);
		GameObject go = Child(uiRoot, "Base");
		go.SetActive(false);
		UIElement layer = go.AddComponent<UIElement>();
		layer.mainLayer = "Base";
		layer.otherLayers = new List<string>();
		go.SetActive(true);
		return layer;
	}

	static GameObject Child(GameObject parent, string name)
	{
		GameObject go = new GameObject(name);
		// Passing false keeps the child's local position, rotation and scale instead of preserving
		// its world placement.
		go.transform.SetParent(parent.transform, false);
		return go;
	}

	public bool Loaded
	{
		// True only once the save has loaded and the current level is game.firstScene ("Hotel").
		get { return Game.SaveLoaded && Application.loadedLevelName == game.firstScene; }
	}

	/// <summary>
	/// Steps frames until the save is loaded and the first scene is up, or maxFrames have passed.
	/// </summary>
	public bool Run(int maxFrames)
	{
		for (int i = 0; i < maxFrames && !Loaded; i++)
		{
			// Each pass advances one FrameSeconds step; once Authenticated, frames run back to
			// back with no sleep.
			Engine.Step(FrameSeconds);
			// The HTTP stand-in answers on another thread; give it a moment between frames.
			if (LGServerCommunication.Instance.State != LGServerCommunication.LGServerState.Authenticated)
				System.Threading.Thread.Sleep(5);
		}
		// False when maxFrames steps pass without loading; Program turns that into exit code 1.
		return Loaded;
	}

	public void Dispose()
	{
		Engine.Reset();
		server.Stop();
	}
}
