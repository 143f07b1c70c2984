using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class CriticStayJobTests
{
	// The critic's stay in the Hotel scene: the critic event's scene (CriticJobTests) with Ella waiting
	// at the dock for room2x1 with a classic piece, grey paint and a clean room, the lift's guest card,
	// the kitchen's meal menu and the cleaning and painting tools.
	sealed class Stay
	{
		public CriticJobTests.Scene s;
		public HotelRoom room;
		public DragDropMonster card;
		public List<string> sent = new List<string>();
		MealMenu menu;
		CleaningUI clean;
		PaintingUI paint;
		ConfirmWindow confirm;
		bool asked;

		public static Stay Start(bool classicBed = true)
		{
			Stay st = new Stay();
			// The Hotel scene's lines, which Ella picks her comments from.
			Localization.LoadSceneCSV("Hotel");
			CriticJobTests.Scene s = st.s = CriticJobTests.Scene.Build(5, "0,2,y,_", "Meals", "PaintColours", "AmenityResources", "Monsters");
			// Waiting in the boat: Room room2x1 (index 3), Theme classic (0), Paint grey (0), Clean.
			s.save.Set("CurrentEvent", "critic1");
			s.save.Set("CriticMonster", "0,0003020001000" + "5-1");
			// Buddy's guestbook is complete, so checking out spawns no token for it.
			s.save.Set("Guestbook", "buddy|1|0|0|Y|Room-room1x1||N");
			// The HUD's third-currency and room-rate counters that floaters fly to.
			Obj("Third", Obj("Right", Obj("Label", GameObject.Find("Currency/Soft").transform).transform).transform);
			Obj("Rate", Obj("Grid", Obj("RoomRate", GameObject.Find("UI Root").transform).transform).transform);
			HotelRoom room = st.room = HotelManager.hotelRooms.Single();
			Messenger.AddListener<HotelRoom>("GetCurrentHotelRoom", () => room);
			Messenger.AddListener<GridObject>("GetCurrentRoom", () => room);
			if (classicBed)
			{
				HotelFurniture bed = UnityEngine.Object.Instantiate(Resources.Load<GameObject>("HotelFurniture")).GetComponent<HotelFurniture>();
				bed.key = "classicBed";
				bed.Refresh();
				room.OnDecorate();
				bed.SnapToSlot(room.furnitureSlots[0], false);
			}
			// The side card that the star pieces fly to is on the UI root; its upgraded gift box floats
			// away from a copy of the fade-away floater.
			CriticGiftCard side = s.critic.sideCard;
			side.transform.SetParent(GameObject.Find("UI Root").transform);
			side.floatFade = Resources.Load<FloatFadeAway>("Floaters/FloatFadeAway");
			// Ella's stay timer beside the boat's one that her check-in removes.
			s.ella.gameObject.AddComponent<RealTimer>();
			// Another guest of the hotel (its Awake starts the list of checked-in guests' timers).
			UnityEngine.Object.Instantiate(Resources.Load<HotelMonster>("Guests/HotelMonster")).data = DatabaseAsset<MonsterData>.Get("buddy");
			st.card = Card();
			st.menu = FeedingJobTests.Menu(FeedingJobTests.Kitchen());
			RoomServiceJobsTests.Hotel tools = new RoomServiceJobsTests.Hotel();
			st.clean = tools.Clean();
			st.paint = tools.Paint("red", "blue");
			st.confirm = RoomServiceJobsTests.Hotel.Confirm();
			Messenger.AddListener<ConfirmInfo>("ConfirmPopup", c => st.asked = true);
			foreach (string l in new[] { "Clean", "Paint" })
				RoomServiceJobsTests.Hotel.Layer(l);
			VipJobsTests.Guestbook();
			Obj("Elevator", Obj("Lobby").transform);
			foreach (string m in new[] { "Error", "CriticFedWrongMeal", "CriticTaskComplete", "CriticRequestsComplete" })
			{
				string name = m;
				Messenger.AddListener(name, () => st.sent.Add(name));
			}
			CriticJobTests.ParseEvents();
			CriticJobTests.StartEvents();
			GuestJobsTests.Frames(30);
			// The tools are used over the room, which the camera is zoomed in on.
			Camera.main.transform.position = new Vector3(room.transform.position.x, room.transform.position.y, -10f);
			return st;
		}

		// Ella is tapped at the dock and dragged from the lift's card onto the room.
		public void CheckIn()
		{
			UICamera.Click(s.ella.gameObject);
			GuestJobsTests.Frames(2);
			Input.mousePosition = Camera.main.WorldToScreenPoint(room.transform.position);
			UICamera.Press(card.gameObject, true);
			GuestJobsTests.Frames(2);
			UICamera.Press(card.gameObject, false);
			// Her check-in line, then her first request.
			GuestJobsTests.Frames(100);
		}

		public string Request { get { return Messenger.Request<string>("GetCurrentCriticRequest"); } }

		public void Serve()
		{
			switch (Request)
			{
			case "clean":
				Clean();
				break;
			case "repaint":
				Paint(Messenger.Request<PaintColourData>("GetCriticRequestedPaintColour").key);
				break;
			default:
				Feed(Messenger.Request<MealData>("GetCriticRequestedMeal"));
				break;
			}
		}

		// Serves her requests until she asks for the given one (at most her two others).
		public void ServeUntil(string request)
		{
			for (int i = 0; i < 2 && Request != request; i++)
				Serve();
			Assert.Equal(request, Request);
		}

		// Her thanks, then her next request.
		void Next()
		{
			GuestJobsTests.Frames(80);
		}

		// The mop swiped over the room once per mess; half the strokes reach the room.
		public void Clean()
		{
			Messenger.Broadcast("OpenClean");
			room.SendMessage("BeginClean");
			Messenger.Broadcast<OccupiableRoom>("SetCleaningInfo", room);
			while (room.dirtiness > 0)
				RoomServiceJobsTests.Hotel.Swipe(clean, clean.requiredStrokes * 2 + 2);
			Next();
		}

		// The colour picked, the paint it lacks bought, and the brush swiped over the room.
		public void Paint(string colour)
		{
			Messenger.Broadcast("OpenPaint");
			Messenger.Broadcast<OccupiableRoom>("SetPaintingInfo", room);
			asked = false;
			UICamera.Click(GameObject.Find(colour + "Button"));
			if (asked)
				confirm.Confirm();
			RoomServiceJobsTests.Hotel.Swipe(paint, paint.requiredStrokes * 2 + 2);
			Next();
		}

		// The meal dragged from its tab of the kitchen's menu, opened from her room, onto the room.
		public void Feed(MealData meal)
		{
			Messenger.Broadcast("SelectOccupiedRoom");
			Messenger.Broadcast("PressedFeed");
			GuestJobsTests.Frames(1);
			menu.SetTab(Obj(meal.category, menu.transform));
			FeedingJobTests.DragOnto(menu, meal, room.transform.position);
			Next();
		}

		// The room's speed-up checks her out; her check-out icon is tapped on the critic button, and
		// she walks back along the dock to the boat.
		public void CheckOut()
		{
			asked = false;
			room.AccelerateOccupant();
			Assert.True(asked);
			confirm.Confirm();
			GuestJobsTests.Frames(5);
			UICamera.Click(s.button.gameObject);
			GuestJobsTests.Frames(30);
			Messenger.Broadcast("SkipAhead", 3);
			GuestJobsTests.Frames(900);
		}
	}

	static GameObject Obj(string name, Transform parent = null)
	{
		return GuestJobsTests.Hotel.Obj(name, parent);
	}

	// The lift's guest card with a button for each of the critic's four requirements.
	static DragDropMonster Card()
	{
		DragDropMonster card = GuestJobsTests.Hotel.Card();
		for (int i = 0; i < 4; i++)
		{
			GameObject b = Obj("Requirement" + i, card.requirementGrid.transform);
			b.AddComponent<BoxCollider>();
			b.AddComponent<UIButton>();
			StoreJobsTests.StoreScene.Fill(b.AddComponent<RequirementButton>());
		}
		return card;
	}

	[Fact]
	public void TheCriticChecksIntoTheRoomSheAskedForAndEachServedRequestSavesAStarPiece()
	{
		Stay st = Stay.Start();
		Assert.True(st.s.ella.InBoat);

		st.CheckIn();
		Assert.Same(st.s.ella, st.room.Occupant);
		Assert.Equal(1, st.s.save.Get<int>("CriticStars"));
		string[] saved = st.s.save.Get<string>("CriticMonster").Split(',');
		Assert.Equal(new[] { "1", "Room0" }, saved.Take(2));
		Assert.Equal(new[] { "d", "m", "p" }, saved.Skip(6).Take(3).OrderBy(c => c));
		st.Serve();
		st.Serve();
		st.Serve();

		Assert.Equal(1 + 3, st.s.save.Get<int>("CriticStars"));
		Assert.Equal(0, st.room.dirtiness);
		Assert.NotEqual("grey", st.room.paintColour);
		Assert.Equal(new[] { "CriticTaskComplete", "CriticTaskComplete", "CriticTaskComplete", "CriticRequestsComplete" }, st.sent);
		// Checked in, with the meal served and no task letters left.
		Assert.Matches("^1,Room0,[^,]*,0,,\\d+,$", st.s.save.Get<string>("CriticMonster"));
		Assert.Equal("Icon_check_out", st.s.button.reqs[0].icon.spriteName);

		st.CheckOut();
		Assert.Null(st.room.Occupant);
		Assert.True(st.s.ella.InBoat);
		Assert.Same(st.s.ella.boatAnchor, st.s.ella.transform.parent);
		Assert.Equal(st.s.ella.boatAnchor.position, st.s.ella.transform.position);
		// Back in the boat with a new set of four requirements for the next check-in.
		Assert.Matches("^0,(\\d\\d(\\d\\d|-1)){4}$", st.s.save.Get<string>("CriticMonster"));
		Assert.Equal(4, st.s.save.Get<int>("CriticStars"));
	}

	// Ready to check out, her check-out icon stays on the critic button when the player is back on the base layer,
	// and tapping it checks her out.
	[Fact]
	public void BackOnTheBaseLayerTheCheckOutIconStillChecksHerOut()
	{
		Stay st = Stay.Start();
		st.CheckIn();
		st.room.AccelerateOccupant();
		UnityEngine.Object.FindObjectOfType<ConfirmWindow>().Confirm();
		GuestJobsTests.Frames(5);

		Messenger.Broadcast("OnBaseLayer");
		Assert.True(st.s.button.checkinIcon.gameObject.activeSelf);
		UICamera.Click(st.s.button.gameObject);
		GuestJobsTests.Frames(30);
		Messenger.Broadcast("SkipAhead", 3);
		GuestJobsTests.Frames(900);
		Assert.True(st.s.ella.InBoat);
	}

	[Fact]
	public void AWrongMealIsRefusedWithoutAStarAndTheMealIsAskedForAgain()
	{
		Stay st = Stay.Start();
		st.CheckIn();
		st.ServeUntil("deliver food to");
		int stars = st.s.save.Get<int>("CriticStars");
		MealData asked = Messenger.Request<MealData>("GetCriticRequestedMeal");
		MealData wrong = DatabaseAsset<MealData>.Where(m => m.category != asked.category && m.Quantity > 0).First();
		st.sent.Clear();

		st.Feed(wrong);
		Assert.Equal(new[] { "Error", "CriticFedWrongMeal" }, st.sent);
		Assert.True(st.s.ella.IsHungry);
		Assert.Equal(stars, st.s.save.Get<int>("CriticStars"));
		st.Feed(asked);

		Assert.Equal(stars + 1, st.s.save.Get<int>("CriticStars"));
		Assert.DoesNotContain("m", st.s.save.Get<string>("CriticMonster").Split(',').Skip(6));
	}

	[Fact]
	public void AWrongColourEarnsNoStarAndTheColourIsAskedForAgain()
	{
		Stay st = Stay.Start();
		st.CheckIn();
		st.ServeUntil("repaint");
		int stars = st.s.save.Get<int>("CriticStars");
		string colour = Messenger.Request<PaintColourData>("GetCriticRequestedPaintColour").key;

		st.Paint(colour == "red" ? "blue" : "red");

		Assert.NotEqual(colour, st.room.paintColour);
		Assert.Equal(stars, st.s.save.Get<int>("CriticStars"));
		// Still asked for, with her paint callout back up.
		Assert.Equal("repaint", st.Request);
		Assert.Contains("p", st.s.save.Get<string>("CriticMonster").Split(',').Skip(6));
		Assert.Equal(HotelMonsterState.CheckedIn.Request.Paint, st.s.ella.State.CurrentRequest);
	}

	[Fact]
	public void ARoomWithoutTheThemeSheAskedForIsRefusedAndSheStaysInTheBoat()
	{
		Stay st = Stay.Start(classicBed: false);

		st.CheckIn();

		Assert.Contains("Error", st.sent);
		Assert.Null(st.room.Occupant);
		Assert.True(st.s.ella.InBoat);
		Assert.Equal(0, st.s.save.Get<int>("CriticStars"));
		Assert.StartsWith("0,", st.s.save.Get<string>("CriticMonster"));
	}

	[Fact]
	public void CheckedOutWithHerRequestsUndoneSheLeavesUnhappyWithOnlyHerCheckInStar()
	{
		Stay st = Stay.Start();
		List<string> said = new List<string>();
		Messenger.AddListener<SpeechBubble.Info>("SpeechBubble", i => said.Add(i.text));
		st.CheckIn();
		said.Clear();

		st.CheckOut();

		Assert.True(st.s.ella.InBoat);
		Assert.Equal(3, st.s.ella.RequestsRemaining);
		Assert.Contains(Utils.Localize("CommentCriticCheckoutSad1"), said);
		Assert.Equal(1, st.s.save.Get<int>("CriticStars"));
		Assert.StartsWith("0,", st.s.save.Get<string>("CriticMonster"));
	}
}
