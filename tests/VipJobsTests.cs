/*
 * These tests cover the VIP side of guest jobs in a stub hotel scene: luggage dragged from the
 * elevator card onto rooms, and a checked-in VIP's selfie request answered from the room buttons.
 * Each test seeds the shared fresh save with a player level and a guestbook entry, builds the
 * guestbook, then calls Luggage. Rewards are read by listening on "SpawnFloatToUI" and recording
 * each floater's type and amount. Drags are driven by pointing the mouse at a room's screen point
 * and pressing, then releasing, on the luggage card, with frames stepped between.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class VipJobsTests
{
	/// <summary>
	/// Parents the new object only when a parent is given, so the helpers can build nested stub
	/// hierarchies.
	/// </summary>
	static GameObject Obj(string name, Transform parent = null)
	{
		GameObject go = new GameObject(name);
		if (parent != null)
			go.transform.SetParent(parent);
		return go;
	}

	/// <summary>
	/// Each step is 0.1 s of game time, so Frames(5) advances half a second.
	/// </summary>
	static void Frames(int n)
	{
		for (int i = 0; i < n; i++)
			Engine.Step(0.1f);
	}

	static SaveManager Fresh()
	{
		return GuestJobsTests.Fresh();
	}

	// The Hotel scene's guestbook with its check-in card and the VIP levels parsed as GameInitialization does.
	internal static Guestbook Guestbook()
	{
		GameObject go = Obj("Guestbook");
		// Unity defers a component's Awake on an inactive object, so the guestbook starts up only
		// once card, center, offscreen and vipLevels are set.
		go.SetActive(false);
		Guestbook book = go.AddComponent<Guestbook>();
		GameObject card = Obj("Card", go.transform);
		card.AddComponent<TweenPosition>();
		book.card = card.AddComponent<GuestbookCard>();
		book.center = Obj("Center", go.transform).transform;
		book.offscreen = Obj("Offscreen", go.transform).transform;
		book.vipLevels = Resources.Load<VipLevelsAsset>("Data/VipLevels");
		// Parses the asset's own csv text, filling the VIP levels whose tips the assertions depend
		// on.
		book.vipLevels.ParseServer(book.vipLevels.csv.text);
		go.SetActive(true);
		return book;
	}

	// A finished room1x1 placed as HotelManager.LoadRooms places it.
	static HotelRoom Room(int x, int y)
	{
		// The room data is set on the component as well as used for the prefab, and the room is
		// added to the static HotelManager.hotelRooms list, which keeps every room added by later
		// calls too.
		HotelRoom room = UnityEngine.Object.Instantiate(DatabaseAsset<RoomData>.Get("room1x1").Prefab).GetComponent<HotelRoom>();
		room.roomData = DatabaseAsset<RoomData>.Get("room1x1");
		room.paintColour = "grey";
		room.SnapToGrid(x, y);
		room.buildState = BuildState.COMPLETE;
		room.Refresh(false);
		HotelManager.hotelRooms.Add(room);
		return room;
	}

	// A VIP checked into a room, as DragDropMonster leaves it, and the elevator's luggage card beside it.
	internal static DragDropLuggage Luggage(out HotelMonster vip, out HotelRoom room)
	{
		// Every test answers "IsHome" with true and uses a local load.
		Messenger.AddListener<bool>("IsHome", () => true);
		Obj("GameInitialization").AddComponent<GameInitialization>().loadType = GameInitialization.LoadType.Local;
		GameObject grid = Obj("HotelGrid");
		grid.tag = "HotelGrid";
		grid.AddComponent<HotelGrid>().nodeSize = 0.25f;
		GameObject cam = Obj("Main Camera");
		cam.tag = "MainCamera";
		// An orthographic camera at z -10, also made UICamera's current camera, is what
		// WorldToScreenPoint and the simulated presses go through.
		Camera camera = cam.AddComponent<Camera>();
		camera.orthographic = true;
		camera.orthographicSize = 20f;
		cam.transform.position = new Vector3(0f, 0f, -10f);
		cam.AddComponent<UICamera>();
		UICamera.currentCamera = camera;
		room = Room(86, 12);
		vip = UnityEngine.Object.Instantiate(Resources.Load<HotelMonster>("Guests/HotelMonster"));
		vip.data = DatabaseAsset<MonsterData>.Get("buddy");
		GameObject card = Obj("Luggage");
		// The card stays inactive until its skeleton, renderer and collider exist, so
		// DragDropLuggage starts with them in place.
		card.SetActive(false);
		card.AddComponent<Spine.Unity.SkeletonAnimation>();
		card.AddComponent<MeshRenderer>();
		card.AddComponent<BoxCollider>();
		DragDropLuggage luggage = card.AddComponent<DragDropLuggage>();
		card.SetActive(true);
		// Lets the scene run its start-up before the elevator and check-in messages go out.
		Frames(5);
		// The room passed here is the only candidate room offered with the VIP.
		Messenger.Broadcast<HotelMonster, IEnumerable<OccupiableRoom>, int>("Elevator", vip, new OccupiableRoom[] { room }, 1);
		// This is the room the luggage must land on; a drop on any other room is an error, as the
		// second test shows.
		vip.buildableRoom = room;
		Messenger.Broadcast("LuggageOwnerCheckIn", vip);
		return luggage;
	}

	[Fact]
	public void LuggageDroppedOnTheVipsRoomTipsFromItsLevelAndTheVipTipTable()
	{
		SaveManager save = Fresh();
		// Three check-ins reach level 1 but it is unpaid, so GetVipLevel gives level 0: its tip, not level 1's.
		save.Set("Level", 2);
		save.Set("Guestbook", "buddy|0|3|0|N|Room-room1x1||N");
		Guestbook();
		DragDropLuggage luggage = Luggage(out HotelMonster vip, out HotelRoom room);
		List<string> floats = new List<string>();
		Messenger.AddListener<FloatToUI.Type, int, string, GameObject>("SpawnFloatToUI", (t, n, icon, origin) => floats.Add(t + " " + n));
		HotelMonster tipped = null;
		Messenger.AddListener<HotelMonster>("VipLuggageCheckedIn", m => tipped = m);

		// Two frames between press and release let the drag follow the pointer to the room.
		Input.mousePosition = Camera.main.WorldToScreenPoint(room.transform.position);
		UICamera.Press(luggage.gameObject, true);
		Frames(2);
		UICamera.Press(luggage.gameObject, false);
		Frames(2);

		Assert.Same(vip, tipped);
		// Level 0 tips 25 coins at player level 2; the VipTipBasic table gives 5 xp times (index + 1).
		Assert.Equal(new[] { "SoftCurrency 25", "XP 5" }, floats);
	}

	[Fact]
	public void LuggageDroppedOnAnotherRoomIsAnErrorAndPaysNoTip()
	{
		SaveManager save = Fresh();
		save.Set("Guestbook", "buddy|0|3|0|N|Room-room1x1||N");
		Guestbook();
		DragDropLuggage luggage = Luggage(out HotelMonster vip, out HotelRoom room);
		// A second room eight grid cells to the right, given two frames to settle before the drop.
		HotelRoom other = Room(94, 12);
		Frames(2);
		int errors = 0;
		Messenger.AddListener("Error", () => { errors++; });
		bool tipped = false;
		Messenger.AddListener<HotelMonster>("VipLuggageCheckedIn", m => tipped = true);

		// Aims at the other room's 2D collider centre, so the drop lands inside that room's
		// bounds.
		Input.mousePosition = Camera.main.WorldToScreenPoint(other.GetComponent<BoxCollider2D>().bounds.center);
		UICamera.Press(luggage.gameObject, true);
		Frames(2);
		UICamera.Press(luggage.gameObject, false);
		Frames(2);

		// Exactly one error is expected for the wrong drop.
		Assert.Equal(1, errors);
		Assert.False(tipped);
	}

	// The occupied room's buttons, each with its icon and collider, the gallery button taking the selfie.
	static RoomUI RoomButtons()
	{
		// Any room key asked for resolves to the stub kitchen.
		GameObject kitchen = FeedingJobTests.Kitchen().gameObject;
		Messenger.AddListener<GameObject, string>("GetRoomByKey", key => kitchen);
		GameObject go = Obj("RoomUI");
		go.SetActive(false);
		RoomUI ui = go.AddComponent<RoomUI>();
		ui.rightGrid = Obj("Grid", go.transform).AddComponent<UIGrid>();
		// Six buttons, each with a collider and an icon sprite under the right grid, are assigned
		// in order to decorate, feed, clean, paint, story and gallery.
		UIButton[] buttons = new UIButton[6];
		for (int i = 0; i < buttons.Length; i++)
		{
			GameObject b = Obj("Button" + i, ui.rightGrid.transform);
			b.AddComponent<BoxCollider>();
			Obj("Icon", b.transform).AddComponent<UISprite>();
			buttons[i] = b.AddComponent<UIButton>();
		}
		ui.decorate = buttons[0];
		ui.feed = buttons[1];
		ui.clean = buttons[2];
		ui.paint = buttons[3];
		ui.story = buttons[4];
		ui.gallery = buttons[5];
		ui.gallery.onClick.Add(new EventDelegate(ui.TakeSelfie));
		go.SetActive(true);
		Frames(2);
		return ui;
	}

	[Fact]
	public void AVipAskingForASelfieIsPhotographedFromItsRoomAndPaysTheSelfieReward()
	{
		SaveManager save = Fresh();
		save.Set("Level", 3);
		save.Set("Guestbook", "buddy|0|3|0|N|Room-room1x1||N");
		Localization.LoadSceneCSV("Hotel");
		Guestbook();
		// The luggage is delivered before the floater listener is added, so its tip is not among
		// the recorded floats.
		DragDropLuggage luggage = Luggage(out HotelMonster vip, out HotelRoom room);
		// What DragDropMonster's accept does with the guest dropped on the room.
		vip.CheckInto(room, true, null);
		Input.mousePosition = Camera.main.WorldToScreenPoint(room.transform.position);
		UICamera.Press(luggage.gameObject, true);
		Frames(2);
		UICamera.Press(luggage.gameObject, false);
		Frames(10);
		RoomUI ui = RoomButtons();
		Messenger.AddListener<HotelRoom>("GetCurrentHotelRoom", () => room);
		string photographed = null;
		Messenger.AddListener<string>("TakeSelfie", key => photographed = key);
		List<string> floats = new List<string>();
		Messenger.AddListener<FloatToUI.Type, int, string, GameObject>("SpawnFloatToUI", (t, n, icon, origin) => floats.Add(t + " " + n));

		// Forcing the selfie request and then selecting the room should enable the gallery button;
		// its click sends the VIP's key with "TakeSelfie", and "FlattenedMonsterIntoPhoto"
		// completes the request.
		Assert.True(vip.State.ForceRequest(vip, HotelMonsterState.CheckedIn.Request.Selfie));
		Messenger.Broadcast("SelectRoom");
		Assert.True(ui.gallery.isEnabled);
		UICamera.Click(ui.gallery.gameObject);
		Assert.Equal("buddy", photographed);
		Messenger.Broadcast("FlattenedMonsterIntoPhoto");
		Frames(10);

		Assert.Equal(HotelMonsterState.CheckedIn.Request.None, vip.State.CurrentRequest);
		// At player level 3 the selfie pays 20 coins and 10 xp, and the request is cleared.
		Assert.Equal(new[] { "SoftCurrency 20", "XP 10" }, floats);
	}
}
