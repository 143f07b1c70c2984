/*
 * Builds PlayMaker FSMs in code from tutorial actions and steps them through Engine or
 * GuestJobsTests frames, checking what each action leaves behind. Run wraps the given states in an
 * FsmTemplate on a new PlayMakerFSM, and the asserts expect the first state listed to be active at
 * once. State, To and Waiting shorten state building, and Waiting gives an end state that is never
 * left. One test covers the drag-lock messages and loading a level by build index. The other
 * covers a Spine animation, a guest walking to a spot, and a drag pointer moving between two
 * objects.
 */
using System.Collections.Generic;
using HutongGames.PlayMaker;
using HutongGames.PlayMaker.Actions;
using Spine.Unity;
using UnityEngine;
using Xunit;

// The tutorial actions TutorialActionsTests leaves out, run in an FSM the same way, grouped by what they do.
public class MoreTutorialActionsTests
{
	static FsmState State(string name, FsmStateAction[] actions, params FsmTransition[] transitions)
	{
		return new FsmState(name, actions, transitions);
	}

	static FsmTransition To(string eventName, string state)
	{
		return new FsmTransition(eventName, state);
	}

	static FsmState Waiting(string name)
	{
		// Nothing broadcasts "Never", so the TriggerMessage holds the FSM in this state for the
		// rest of the test.
		return State(name, new FsmStateAction[] { new TriggerMessage { message = "Never" } });
	}

	static PlayMakerFSM Run(GameObject owner, params FsmState[] states)
	{
		FsmTemplate template = ScriptableObject.CreateInstance<FsmTemplate>();
		template.name = "Test";
		template.fsm = new Fsm { Name = "Test", States = states, Variables = new FsmVariables() };
		PlayMakerFSM fsm = owner.AddComponent<PlayMakerFSM>();
		fsm.SetFsmTemplate(template);
		return fsm;
	}

	/// <summary>
	/// Each camera sits 10 units back on z, is orthographic with size 20, draws only the layers in
	/// mask, and carries a UICamera.
	/// </summary>
	static Camera Camera(string name, int mask)
	{
		GameObject go = new GameObject(name);
		go.transform.position = new Vector3(0f, 0f, -10f);
		Camera camera = go.AddComponent<Camera>();
		camera.orthographic = true;
		camera.orthographicSize = 20f;
		camera.cullingMask = mask;
		go.AddComponent<UICamera>();
		return camera;
	}

	// LockDrag only sends "UnlockDrag" on exit and UnlockDrag sends it on entry; nothing in the game listens to
	// "UnlockDrag" (CameraDrag listens to "UnlockCamera"), so the test hears the message itself.
	[Fact]
	public void SceneActionsLoadTheLevelByBuildIndexAndSendTheUnlockDragMessage()
	{
		GameSession.Fresh();
		List<MonoBehaviour> unlocks = new List<MonoBehaviour>();
		Messenger.AddListener<MonoBehaviour>("UnlockDrag", o => unlocks.Add(o));
		GameObject owner = new GameObject("Tutorial");
		PlayMakerFSM fsm = Run(owner,
			State("Locked", new FsmStateAction[] { new LockDrag { unlockOnExit = true }, new TriggerMessage { message = "Go" } }, To("FINISHED", "Unlock")),
			State("Unlock", new FsmStateAction[] { new UnlockDrag { lockOnExit = false } }, To("FINISHED", "Load")),
			Waiting("Load"));
		Assert.Equal("Locked", fsm.Fsm.ActiveStateName);
		Assert.Empty(unlocks);
		Messenger.Broadcast("Go");
		Engine.Step(0.02f);
		// One message comes from LockDrag as Locked is left and one from UnlockDrag as Unlock is
		// entered, and each passes the FSM as its argument.
		Assert.Equal(new MonoBehaviour[] { fsm, fsm }, unlocks);

		// The build list may already hold "Kitchen" from another test, so it is added only if
		// missing and IndexOf then finds a single entry.
		if (!Engine.levelNames.Contains("Kitchen"))
			Engine.levelNames.Add("Kitchen");
		int kitchen = Engine.levelNames.IndexOf("Kitchen");
		GameObject leftBehind = new GameObject("Lobby");
		GameObject loader = new GameObject("Loader");
		PlayMakerFSM load = Run(loader,
			State("Load", new FsmStateAction[] { new LoadLevelNum { levelIndex = kitchen, dontDestroyOnLoad = true, loadedEvent = new FsmEvent("loaded") } }, To("loaded", "Loaded")),
			Waiting("Loaded"));
		Engine.Step(0.02f);
		Assert.Equal("Kitchen", Application.loadedLevelName);
		Assert.Equal(kitchen, Application.loadedLevel);
		// Unity's bool operator is false for a destroyed object. The lobby object goes with the
		// old level, while dontDestroyOnLoad keeps the loader and its FSM, which then reaches
		// Loaded.
		Assert.False(leftBehind);
		Assert.True(loader);
		Assert.Equal("Loaded", load.Fsm.ActiveStateName);
	}

	[Fact]
	public void GuestAndPointerActionsWalkTheGuestAnimateItAndMoveThePointer()
	{
		GuestJobsTests.Fresh();
		GuestJobsTests.Hotel.Street();
		GuestJobsTests.Frames(5);
		HotelMonster guest = GameObject.Find("Lobby/Queue").GetComponentsInChildren<HotelMonster>()[0];
		GameObject spot = new GameObject("Spot");
		spot.transform.position = new Vector3(3f, -2f, 0f);
		SkeletonAnimation sign = new GameObject("Sign").AddComponent<SkeletonAnimation>();

		// The main camera draws every layer except UI and TopUI, each UI camera draws only its own
		// layer, and the pointer is put on TopUI.
		Camera main = Camera("Main Camera", ~((1 << LayerMask.NameToLayer("UI")) | (1 << LayerMask.NameToLayer("TopUI"))));
		main.gameObject.tag = "MainCamera";
		Camera("UI Camera", 1 << LayerMask.NameToLayer("UI"));
		Camera("TopUI Camera", 1 << LayerMask.NameToLayer("TopUI"));
		GameObject pointer = new GameObject("Pointer");
		pointer.layer = LayerMask.NameToLayer("TopUI");
		UISprite finger = pointer.AddComponent<UISprite>();
		GameObject from = new GameObject("From");
		from.transform.position = new Vector3(-4f, 1f, 0f);
		GameObject to = new GameObject("To");
		to.transform.position = new Vector3(5f, 3f, 0f);

		PlayMakerFSM fsm = Run(new GameObject("Tutorial"),
			State("Walk", new FsmStateAction[]
			{
				new SetSpineAnimation { target = sign.gameObject, animationName = "wave", loop = true, startTime = 0.25f },
				new MonsterWalkTo { monster = guest.gameObject, target = spot, offset = new Vector3(1f, 0f, 0f), speed = 4f, horizontalFirst = true, finishEvent = new FsmEvent("arrived") }
			}, To("arrived", "Point")),
			State("Point", new FsmStateAction[]
			{
				new MovePointer
				{
					pointer = pointer, type = MovePointer.ActionType.Drag, start = from, end = to,
					startOffset = Vector3.zero, endOffset = Vector3.zero, initalDelay = 0f, pressDelay = 0.5f, duration = 1f,
					loop = false, pingpong = false, ghostHideMessage = "", ghostShowMessage = "", finishEvent = new FsmEvent("dragged")
				}
			}, To("dragged", "Done")),
			Waiting("Done"));
		Assert.Equal("wave", sign.AnimationName);
		Assert.Equal(0.25f, sign.state.GetCurrent(0).Time);
		Assert.Equal(4f, guest.WalkSpeed);
		Assert.Equal("Walk", fsm.Fsm.ActiveStateName);
		// Frames are stepped until the walk's arrived event fires. The cap of 200 frames makes a
		// stuck walk fail the asserts instead of hanging.
		for (int i = 0; i < 200 && fsm.Fsm.ActiveStateName == "Walk"; i++)
			GuestJobsTests.Frames(1);
		// The target spot (3, -2) plus the offset (1, 0) puts the guest at (4, -2); z is left out
		// of the comparison.
		Assert.Equal(new Vector3(4f, -2f), new Vector3(guest.transform.position.x, guest.transform.position.y));
		Assert.Equal("Point", fsm.Fsm.ActiveStateName);
		// On entering Point, the pointer starts at the From object with z -5, and a few frames
		// later it shows the plain cursor sprite.
		Assert.Equal(new Vector3(-4f, 1f, -5f), pointer.transform.position);
		GuestJobsTests.Frames(3);
		Assert.Equal("Cursor", finger.spriteName);
		// Fifteen frames later the non-looping drag has finished: the pointer is on the To object
		// showing the pressed sprite and is hidden, and the FSM has moved on to Done.
		GuestJobsTests.Frames(15);
		Assert.Equal("Done", fsm.Fsm.ActiveStateName);
		Assert.Equal("Cursor_down", finger.spriteName);
		Assert.Equal(new Vector3(5f, 3f, -5f), pointer.transform.position);
		Assert.False(pointer.activeSelf);
	}
}
