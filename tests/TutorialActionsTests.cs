/*
 * Runs each tutorial FSM action inside a real PlayMakerFSM and checks what the action did. Each
 * FSM is built from a template on a fresh or given object. The checks cover what the action
 * broadcast, stored in FSM variables, wrote to the save or did to scene objects. Every test reads
 * the active state right after Run returns, so the first state's actions, and any transitions they
 * finish at once, have already run. Tests that must hold the FSM still end in a Waiting state
 * whose message is never broadcast.
 */
using System.Collections.Generic;
using System.Linq;
using HutongGames.PlayMaker;
using HutongGames.PlayMaker.Actions;
using UnityEngine;
using Xunit;

// The tutorial FSMs' own actions, each run in an FSM on an object as a tutorial template would host it, grouped by what they do.
public class TutorialActionsTests
{
	/// <summary>
	/// Wraps a state with its actions and its outgoing transitions; a state with no transitions
	/// keeps the FSM where it is.
	/// </summary>
	static FsmState State(string name, FsmStateAction[] actions, params FsmTransition[] transitions)
	{
		return new FsmState(name, actions, transitions);
	}

	/// <summary>
	/// A transition names the event that fires it and the state it leads to; FINISHED fires when
	/// every action in a state has finished.
	/// </summary>
	static FsmTransition To(string eventName, string state)
	{
		return new FsmTransition(eventName, state);
	}

	static PlayMakerFSM Run(GameObject owner, params FsmState[] states)
	{
		return Run(owner, new FsmVariables(), states);
	}

	/// <summary>
	/// Puts the states and variables into a throwaway template and attaches it. The first state in
	/// the array is the one the FSM enters.
	/// </summary>
	static PlayMakerFSM Run(GameObject owner, FsmVariables variables, params FsmState[] states)
	{
		FsmTemplate template = ScriptableObject.CreateInstance<FsmTemplate>();
		template.name = "Test";
		template.fsm = new Fsm { Name = "Test", States = states, Variables = variables };
		PlayMakerFSM fsm = owner.AddComponent<PlayMakerFSM>();
		fsm.SetFsmTemplate(template);
		return fsm;
	}

	/// <summary>
	/// Hosts the FSM on a new object named Tutorial, for actions that need no particular owner.
	/// </summary>
	static PlayMakerFSM Run(params FsmState[] states)
	{
		return Run(new GameObject("Tutorial"), states);
	}

	static FsmString Var(string name)
	{
		return new FsmString(name);
	}

	/// <summary>
	/// Checks that broadcast actions reach their listeners in action order and that request actions
	/// store their answers in the FSM's variables.
	/// </summary>
	[Fact]
	public void MessageActionsBroadcastTheirMessageAndStoreWhatTheyRequest()
	{
		GameSession.Fresh();
		List<object> heard = new List<object>();
		GameObject room = new GameObject("Room 3");
		Messenger.AddListener("OpenBuild", () => heard.Add("OpenBuild"));
		Messenger.AddListener<float>("SetSpeed", f => heard.Add(f));
		Messenger.AddListener<int>("AddSoap", i => heard.Add(i));
		Messenger.AddListener<string>("OpenStoreToTab", s => heard.Add(s));
		Messenger.AddListener<GameObject>("Highlight", g => heard.Add(g));
		Messenger.AddListener<string, string>("TutorialGift", (k, t) => heard.Add(k + "/" + t));
		Messenger.AddListener<List<Reward>>("TutorialOverrideRewards", r => heard.Add(r.Count));
		// The request listeners return fixed answers; GetRoom returns the room only for the key
		// "3".
		Messenger.AddListener<int>("GetQueueSize", () => 4);
		Messenger.AddListener<string>("GetHotelName", () => "Grand");
		Messenger.AddListener<bool>("IsRoomFree", () => true);
		Messenger.AddListener<GameObject>("GetLobby", () => room);
		Messenger.AddListener<GameObject, string>("GetRoom", k => k == "3" ? room : null);
		// The store values in the actions below are new variables with the same names, and the
		// asserts read the FSM's own variables. So the answers land in the variables matched by
		// name.
		FsmVariables vars = new FsmVariables
		{
			IntVariables = new[] { new FsmInt("queue") },
			StringVariables = new[] { Var("hotel"), Var("lobbyName") },
			BoolVariables = new[] { new FsmBool("free") },
			GameObjectVariables = new[] { new FsmGameObject("room") }
		};
		PlayMakerFSM fsm = Run(new GameObject("Tutorial"), vars, State("Send", new FsmStateAction[]
		{
			new Broadcast { message = "OpenBuild" },
			new BroadcastFloat { message = "SetSpeed", param = 1.5f },
			new BroadcastInt { message = "AddSoap", param = 3 },
			new BroadcastString { message = "OpenStoreToTab", param = "Rooms" },
			new BroadcastGameObject { message = "Highlight", param = room },
			new GiftReward { key = "bed_basic", type = "Furniture" },
			new OverrideTravelRewards { numRewards = 1, types = new[] { "SoftCurrency" }, keys = new[] { "50" } },
			new RequestInt { message = "GetQueueSize", storeValue = new FsmInt("queue") },
			new RequestString { message = "GetHotelName", storeValue = Var("hotel") },
			new RequestBool { message = "IsRoomFree", storeValue = new FsmBool("free") },
			new RequestGameObject { message = "GetLobby", storeValue = new FsmGameObject("lobby"), objectName = Var("lobbyName") },
			new RequestGameObjectString { message = "GetRoom", param = "3", storeValue = new FsmGameObject("room") },
			new UnityDebug { message = "sent" },
			new KillDelayedEvents(),
			new UnloadUnusedAssets()
		}, To("FINISHED", "Done")), State("Done", new FsmStateAction[] { new TriggerMessage { message = "Never" } }));
		FsmVariables v = fsm.Fsm.Variables;
		Assert.Equal("Done", fsm.Fsm.ActiveStateName);
		// GiftReward sends key and type, which the listener joins as "bed_basic/Furniture".
		// OverrideTravelRewards sends a list whose count is 1. The debug, kill and unload actions
		// add nothing to this list.
		Assert.Equal(new object[] { "OpenBuild", 1.5f, 3, "Rooms", room, "bed_basic/Furniture", 1 }, heard);
		Assert.Equal(4, v.IntVariables[0].Value);
		Assert.Equal("Grand", v.FindFsmString("hotel").Value);
		Assert.True(v.FindFsmBool("free").Value);
		// No variable is named lobby, so the object itself is not kept. The object's name, "Room
		// 3", goes into the string named by objectName.
		Assert.Equal("Room 3", v.FindFsmString("lobbyName").Value);
		Assert.Same(room, v.FindFsmGameObject("room").Value);
	}

	/// <summary>
	/// A parking state: its only action waits for the message Never, which no test sends.
	/// </summary>
	static FsmState Waiting(string name)
	{
		return State(name, new FsmStateAction[] { new TriggerMessage { message = "Never" } });
	}

	/// <summary>
	/// Walks one FSM through message, tap and platform waits in order. A wrong tab detours through
	/// a state that returns once the store closes.
	/// </summary>
	[Fact]
	public void ListeningActionsMoveTheFsmOnWhenTheirMessageOrTapArrives()
	{
		SaveManager save = SocialJobsTests.Session();
		GameObject button = new GameObject("Build Button");
		button.AddComponent<BoxCollider>();
		button.AddComponent<UIButton>();
		BoxCollider store = new GameObject("Store Button").AddComponent<BoxCollider>();
		FsmVariables vars = new FsmVariables { IntVariables = new[] { new FsmInt("coins") } };
		PlayMakerFSM fsm = Run(new GameObject("Tutorial"), vars,
			State("Wait Build", new FsmStateAction[] { new TriggerMessage { message = "OpenBuild", sendEvent = new FsmEvent("built") } }, To("built", "Wait Tab")),
			State("Wait Tab", new FsmStateAction[] { new TriggerString { message = "OpenStoreToTab", param = "Rooms", failEvent = new FsmEvent("wrong") } }, To("FINISHED", "Wait Coins"), To("wrong", "Wrong Tab")),
			State("Wrong Tab", new FsmStateAction[] { new TriggerMessage { message = "CloseStore" } }, To("FINISHED", "Wait Tab")),
			State("Wait Coins", new FsmStateAction[] { new SaveIntChanged { key = "SoftCurrency", storeValue = new FsmInt("coins") } }, To("FINISHED", "Wait Tap")),
			State("Wait Tap", new FsmStateAction[] { new IsolateCollider { targets = new FsmGameObject[] { button } }, new NguiButton { button = button, sendEvent = new FsmEvent("tapped") } }, To("tapped", "Platform")),
			State("Platform", new FsmStateAction[] { new IsIOS { trueEvent = new FsmEvent("ios"), falseEvent = new FsmEvent("android") } }, To("ios", "iOS"), To("android", "Android")),
			Waiting("iOS"), Waiting("Android"));
		Messenger.Broadcast("OpenBuild");
		// "Paint" is not the expected "Rooms", so the failEvent takes the FSM to Wrong Tab.
		Messenger.Broadcast("OpenStoreToTab", "Paint");
		Assert.Equal("Wrong Tab", fsm.Fsm.ActiveStateName);
		Messenger.Broadcast("CloseStore");
		// Each step lets the FSM settle in its next state before the next message arrives.
		Engine.Step(0.02f);
		Messenger.Broadcast("OpenStoreToTab", "Rooms");
		Engine.Step(0.02f);
		// The session starts with 1000 coins, so SaveIntChanged stores 1000 + 50 = 1050 and then
		// finishes.
		Messenger.Broadcast("Mod_SoftCurrency", 50);
		Engine.Step(0.02f);
		Assert.Equal(1050, fsm.Fsm.Variables.IntVariables[0].Value);
		Assert.Equal("Wait Tap", fsm.Fsm.ActiveStateName);
		// IsolateCollider leaves only the build button tappable, so the store's collider is
		// switched off.
		Assert.False(store.enabled);
		UICamera.Click(button);
		// On a non-iOS run, IsIOS sends its false event, which lands the FSM in Android.
		Assert.Equal("Android", fsm.Fsm.ActiveStateName);
		// Leaving Wait Tap restores the colliders that IsolateCollider turned off.
		Assert.True(store.enabled);
		Messenger.Broadcast("Mod_SoftCurrency", 50);
		// Wait Coins is no longer active, so the variable stays 1050 while the save moves on to
		// 1100.
		Assert.Equal(1050, fsm.Fsm.Variables.IntVariables[0].Value);
		Assert.Equal(1100, save.Get<int>("SoftCurrency"));
	}

	/// <summary>
	/// Shows that a tutorial marks itself complete on its first run. A second FSM with the same
	/// states then takes the skip branch.
	/// </summary>
	[Fact]
	public void SaveActionsReadAndWriteTheSaveAndMarkTheTutorialDone()
	{
		// TutorialGlobals sets up the session that IsTutorialComplete and CompleteTutorial read
		// and write.
		SaveManager save = SocialJobsTests.Session(SocialJobsTests.TutorialGlobals);
		FsmTemplate welcome = SocialJobsTests.Template("Welcome");
		FsmVariables vars = new FsmVariables { IntVariables = new[] { new FsmInt("coins") } };
		FsmState[] states =
		{
			State("Check", new FsmStateAction[] { new IsTutorialComplete { template = welcome, completedEvent = new FsmEvent("done"), notCompletedEvent = new FsmEvent("todo") } }, To("done", "Skip"), To("todo", "Teach")),
			State("Teach", new FsmStateAction[]
			{
				new GetSaveInt { key = "SoftCurrency", storeValue = new FsmInt("coins") },
				new SetSaveString { key = "HotelName", value = "Grand" },
				new CompleteTutorial { template = welcome }
			}, To("FINISHED", "Taught")),
			Waiting("Taught"), Waiting("Skip")
		};
		PlayMakerFSM fsm = Run(new GameObject("Tutorial"), vars, states);
		Assert.Equal("Taught", fsm.Fsm.ActiveStateName);
		Assert.Equal(1000, fsm.Fsm.Variables.IntVariables[0].Value);
		Assert.Equal("Grand", save.Get<string>("HotelName"));
		Assert.Equal("10000G", save.Get<string>("TutorialMask"));
		// The same states run on another object. They now see the Welcome tutorial complete and go
		// straight to Skip.
		Assert.Equal("Skip", Run(new GameObject("Again"), new FsmVariables(), states).Fsm.ActiveStateName);
	}

	/// <summary>
	/// Builds the minimum hotel camera setup: zoom limits, four bounds, a tk2d camera with drag, a
	/// HUD, a room and a lobby. It then runs zoom, follow, focus and set actions one FSM after
	/// another.
	/// </summary>
	[Fact]
	public void CameraActionsZoomAndMoveTheHotelCamera()
	{
		GameSession.Fresh();
		// Only MinZoom_Hotel (0.3) and MaxZoom_Hotel (3) are answered; any other key gets 0.
		Messenger.AddListener<float, string>("GetFloatProperty", key => key == "MinZoom_Hotel" ? 0.3f : key == "MaxZoom_Hotel" ? 3f : 0f);
		foreach (string bound in new[] { "RightBound", "LeftBound", "TopBound", "BottomBound" })
		{
			GameObject edge = new GameObject(bound);
			// The bounds sit 30 units out on each side, well beyond any target here, so no
			// position below is clamped.
			edge.transform.position = bound == "RightBound" ? new Vector3(30, 0) : bound == "LeftBound" ? new Vector3(-30, 0) : bound == "TopBound" ? new Vector3(0, 30) : new Vector3(0, -30);
			edge.AddComponent<BoxCollider2D>().size = new Vector2(1, 1);
		}
		GameObject camera = new GameObject("Main Camera");
		camera.AddComponent<BoxCollider2D>();
		camera.AddComponent<Rigidbody2D>().isKinematic = true;
		tk2dCamera tk2d = camera.AddComponent<tk2dCamera>();
		camera.AddComponent<CameraDrag>().mainCamera = tk2d;
		GameObject hud = new GameObject("HUD");
		// The list is set while the HUD is inactive, so it is already in place when the
		// component's Awake runs on activation.
		hud.SetActive(false);
		hud.AddComponent<UIElement>().otherLayers = new List<string>();
		hud.SetActive(true);
		GameObject room = new GameObject("Room");
		room.transform.position = new Vector3(4, 2, 0);
		GameObject lobby = new GameObject("Lobby");
		lobby.transform.position = new Vector3(-3, -1, 0);
		Engine.Step(0.02f);

		Run(State("Zoom", new FsmStateAction[] { new SetCameraZoom { zoom = 5f, time = 0f } }));
		// The requested zoom of 5 is clamped to the maximum of 3.
		Assert.Equal(3f, tk2d.ZoomFactor);
		Run(State("Zoom", new FsmStateAction[] { new SetZoom { zoom = 1.5f, time = 0.5f } }));
		GameSession.Step(1f);
		// SetZoom eases to 1.5 over half a second; one second of steps lets it arrive, and the
		// assert compares to 3 decimals.
		Assert.Equal(1.5f, tk2d.ZoomFactor, 3);
		Run(State("Follow", new FsmStateAction[] { new FollowTarget { targetObject = room, zoom = 1f } }));
		GameSession.Step(1.5f);
		Assert.Equal(1f, tk2d.ZoomFactor, 3);
		Assert.Equal(new Vector3(4, 2, 0), camera.transform.position);
		room.transform.position = new Vector3(6, 2, 0);
		GameSession.Step(0.2f);
		// After the room moves to (6,2,0), the camera is there too, so FollowTarget keeps
		// following the target.
		Assert.Equal(new Vector3(6, 2, 0), camera.transform.position);
		Run(State("Focus", new FsmStateAction[] { new FocusTarget { targetObject = lobby, noBars = true } }));
		GameSession.Step(2f);
		Assert.Equal(new Vector3(-3, -1, 0), camera.transform.position);
		Run(State("Set", new FsmStateAction[] { new SetCamera { target = room, offset = new Vector3(0, 1, 0), zoom = 2f, time = 0.5f } }));
		GameSession.Step(1f);
		Assert.Equal(2f, tk2d.ZoomFactor, 3);
		// SetCamera adds its offset to the room's position: (6,2,0) + (0,1,0) = (6,3,0).
		Assert.Equal(new Vector3(6, 3, 0), camera.transform.position);
	}

	/// <summary>
	/// Runs every quantity action once on real databases and checks each stock change and each
	/// unlock.
	/// </summary>
	[Fact]
	public void QuantityActionsStockTheInventoryAndUnlockDetectiveWork()
	{
		// As in a fresh run, no database of an earlier session is the instance yet.
		foreach (System.Type data in new[] { typeof(FurnitureData), typeof(FacadeData), typeof(PaintColourData), typeof(AmenityResourceData), typeof(CaseData), typeof(ClueData) })
			typeof(DatabaseAsset<>).MakeGenericType(data).GetField("instance", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, null);
		SocialJobsTests.Session(g =>
		{
			foreach (string db in new[] { "Furniture", "Facades", "PaintColours", "AmenityResources", "Cases", "Clues" })
				Object.DontDestroyOnLoad(Object.Instantiate(Resources.Load<GameObject>("Databases/" + db)));
		});
		bool alerted = false;
		Messenger.AddListener("AlertDetective", () => { alerted = true; });
		GameObject room = new GameObject("Room");
		room.SetActive(false);
		// Kept inactive; its HotelRoom supplies paintNeeded = 4 to GiveRequiredPaint.
		room.AddComponent<HotelRoom>().roomData = new RoomData { paintNeeded = 4 };
		// The starting quantities of red and soap are read first, because those two actions add to
		// them rather than set them.
		int red = DatabaseAsset<PaintColourData>.Get("red").Quantity;
		int soap = DatabaseAsset<AmenityResourceData>.Get("soap").Quantity;
		Run(State("Stock", new FsmStateAction[]
		{
			new SetFurnitureQuantity { keys = new FsmString[] { "classicBed", "" }, values = new FsmInt[] { 3, 9 } },
			new SetFacadeQuantity { keys = new FsmString[] { "neon" }, values = new FsmInt[] { 1 } },
			new GiveRequiredPaint { paintColour = "red", room = room },
			new SetResourceQuantity { key = "soap", value = 5, delta = true },
			new SetResourceQuantity { key = "ingredients", value = 7, delta = false },
			new UnlockCase { caseToUnlock = "Yeti" },
			new UnlockClue { clue = "YetiClue1" }
		}));
		Assert.Equal(3, DatabaseAsset<FurnitureData>.Get("classicBed").Quantity);
		Assert.Equal(1, DatabaseAsset<FacadeData>.Get("neon").Quantity);
		Assert.Equal(red + 4, DatabaseAsset<PaintColourData>.Get("red").Quantity);
		// A delta of true adds 5 to the soap; a delta of false sets the ingredients to 7 outright.
		Assert.Equal(soap + 5, DatabaseAsset<AmenityResourceData>.Get("soap").Quantity);
		Assert.Equal(7, DatabaseAsset<AmenityResourceData>.Get("ingredients").Quantity);
		Assert.True(DatabaseAsset<CaseData>.Get("Yeti").UnlockedFirstLead);
		Assert.True(DatabaseAsset<ClueData>.Get("YetiClue1").IsSet);
		// One of the unlock actions broadcasts AlertDetective.
		Assert.True(alerted);
	}

	/// <summary>
	/// Hosts the FSM on the sign, so SetSpriteColor with a default owner colours the sign's own
	/// sprite.
	/// </summary>
	[Fact]
	public void SpawningActionsCreateArrangeAndSendObjectsAndGuests()
	{
		GameSession.Fresh();
		List<SpawnData> spawned = new List<SpawnData>();
		// The listener records the spawn data of each SpawnMonster, in order.
		Messenger.AddListener<SpawnData, Vector3, bool>("SpawnMonster", (data, offset, instant) => spawned.Add(data));
		GameObject uiRoot = new GameObject("UI Root");
		GameObject button = new GameObject("Button");
		BoxCollider collider = button.AddComponent<BoxCollider>();
		GameObject sign = new GameObject("Sign");
		MeshRenderer renderer = sign.AddComponent<MeshRenderer>();
		tk2dSprite sprite = sign.AddComponent<tk2dSprite>();
		GameObject from = new GameObject("From");
		GameObject to = new GameObject("To");
		to.transform.position = new Vector3(2, 1, 0);
		FsmVariables vars = new FsmVariables { GameObjectVariables = new[] { new FsmGameObject("arrow"), new FsmGameObject("label") } };
		PlayMakerFSM fsm = Run(sign, vars,
			State("Show", new FsmStateAction[]
			{
				new LoadGameObject { prefabName = "TutorialLabel", parent = uiRoot, store = new FsmGameObject("arrow") },
				new InstructionsLabel { key = "TutorialDragRoom", position = new Vector3(0, 200, 0), store = new FsmGameObject("label") },
				new SpawnMonster { monster = "blob", arrival = SpawnData.ArrivalType.Walk },
				new SpawnMonster { monster = "buddy", vipKey = "buddy", arrival = SpawnData.ArrivalType.Limo },
				new ActivateCollider { gameObject = new FsmOwnerDefault { OwnerOption = OwnerDefaultOption.SpecifyGameObject, GameObject = button }, activate = false },
				new SetSortingOrder { target = sign, layer = "UI", order = 5 },
				new SetSpriteColor { gameObject = new FsmOwnerDefault(), color = Color.red },
				new MoveToTarget { target = new FsmGameObject("arrow"), start = from, end = to, duration = 0.5f, finishEvent = new FsmEvent("arrived") }
			}, To("arrived", "Done")),
			Waiting("Done"));
		// LoadGameObject and InstructionsLabel hand back the objects they create through the arrow
		// and label variables.
		GameObject label = fsm.Fsm.Variables.GameObjectVariables[1].Value;
		GameObject arrow = fsm.Fsm.Variables.GameObjectVariables[0].Value;
		Assert.Same(uiRoot.transform, arrow.transform.parent);
		Assert.Same(uiRoot.transform, label.transform.parent);
		Assert.Equal("TutorialDragRoom", label.GetComponent<UILocalize>().key);
		Assert.Equal(new[] { "blob", "buddy" }, spawned.Select(d => d.monster));
		Assert.Equal(SpawnData.ArrivalType.Limo, spawned[1].transportation);
		// The VIP spawn carries the VIP database entry's own requirements object, not a copy.
		Assert.Same(DatabaseAsset<VipData>.Get("buddy").requirements, spawned[1].requirements);
		Assert.False(collider.enabled);
		Assert.Equal(5, renderer.sortingOrder);
		Assert.Equal("UI", renderer.sortingLayerName);
		Assert.Equal(Color.red, sprite.color);
		GameSession.Step(1f);
		Assert.Equal("Done", fsm.Fsm.ActiveStateName);
		// MoveToTarget carries the arrow from From, at the origin, to To at (2,1,0) over half a
		// second, then fires arrived.
		Assert.Equal(new Vector3(2, 1, 0), arrow.transform.position);
		// Unity's bool conversion is false for a destroyed object, so the label is gone once the
		// FSM leaves Show.
		Assert.False(label);
	}

	/// <summary>
	/// Shows that a dialogue is sent to the listener for its side and that its state waits for
	/// LeftDialogue before moving on.
	/// </summary>
	[Fact]
	public void DialogueActionsShowTheCharacterAndWaitUntilItLeaves()
	{
		GameSession.Fresh();
		List<DialogueCharacter.Options> right = new List<DialogueCharacter.Options>();
		List<DialogueCharacter.Options> left = new List<DialogueCharacter.Options>();
		Messenger.AddListener<DialogueCharacter.Options>("Dialogue+", o => right.Add(o));
		Messenger.AddListener<DialogueCharacter.Options>("DialogueLeft+", o => left.Add(o));
		PlayMakerFSM fsm = Run(new GameObject("Tutorial"), new FsmVariables { StringVariables = new[] { new FsmString("line") } },
			State("Hello", new FsmStateAction[] { new Localize { key = "CommentLoadingTip2", storeResult = new FsmString("line") }, new Dialogue { character = "Doyle", side = Dialogue.Side.Right, strings = new FsmString[] { "CommentLoadingTip1" } } }, To("FINISHED", "Aside")),
			State("Aside", new FsmStateAction[] { new Dialogue { character = "Ella", side = Dialogue.Side.Left, unlocalizedStrings = true, ignoreCamReset = true, strings = new FsmString[] { "Psst!" }, altEvent = new FsmEvent("skip") } }, To("skip", "Done")),
			Waiting("Done"));
		Assert.Equal("Doyle", right.Single().character);
		// The right-hand dialogue sends its strings localized and asks for a camera reset on exit.
		Assert.Equal(new[] { "Guests leave happier when their room is clean." }, right.Single().messages.ToArray());
		Assert.True(right.Single().resetOnExit);
		Assert.Equal("Furniture that matches a room's theme raises its rate.", fsm.Fsm.Variables.FindFsmString("line").Value);
		// The first dialogue ends on LeftDialogue, which finishes Hello and moves the FSM to
		// Aside.
		Messenger.Broadcast("LeftDialogue");
		Engine.Step(0.02f);
		Assert.Equal("Aside", fsm.Fsm.ActiveStateName);
		Assert.Equal(new[] { "Psst!" }, left.Single().messages.ToArray());
		// unlocalizedStrings sends "Psst!" as written, and ignoreCamReset clears resetOnExit.
		Assert.False(left.Single().resetOnExit);
		Messenger.Broadcast("LeftDialogue");
		// With an altEvent set, LeftDialogue fires skip, which leads to Done.
		Assert.Equal("Done", fsm.Fsm.ActiveStateName);
	}
}
