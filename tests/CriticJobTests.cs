/*
 * Tests the hotel critic special event: her boat arrives at the dock, she stays, and at the end
 * her stars are turned into a rating and a gift. Scene.Build loads the Hotel level with chosen
 * databases kept, sets the level and dock save values, and builds the dock, the boat with Ella on
 * board, the critic's button and HotelCritic. It also records four Messenger broadcasts in sent.
 * Each test feeds in a one-row event table with ParseEvents, starts the events and runs frames.
 * The end-of-event tests move the event timer's start two hours back so that it runs out.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class CriticJobTests
{
	/// <summary>
	/// Forwards to the shared hotel helper, so these tests build objects the same way as the guest
	/// tests.
	/// </summary>
	static GameObject Obj(string name, Transform parent = null)
	{
		return GuestJobsTests.Hotel.Obj(name, parent);
	}

	static T Fill<T>(T c) where T : Component
	{
		return StoreJobsTests.StoreScene.Fill(c);
	}

	// The Hotel scene's critic part: the dock, the boat with the critic on board, the critic's
	// side card and button, the HotelCritic with its intro FSM and the special events manager.
	internal sealed class Scene
	{
		public SaveManager save;
		public HotelCritic critic;
		public CriticMonster ella;
		public CriticBoat boat;
		public CriticButton button;
		/// <summary>
		/// The names of the watched broadcasts, in the order they arrive.
		/// </summary>
		public List<string> sent = new List<string>();

		/// <summary>
		/// level and dock are saved as "Level" and "Dock". keptData names extra databases under
		/// Databases/ that are kept through the level load.
		/// </summary>
		public static Scene Build(int level, string dock, params string[] keptData)
		{
			Scene s = new Scene();
			s.save = GuestJobsTests.Fresh();
			// The kept case data, whose solved flags the critic's theme request reads.
			typeof(DatabaseAsset<CaseData>).GetField("instance", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, null);
			UnityEngine.Object.DontDestroyOnLoad(UnityEngine.Object.Instantiate(Resources.Load<GameObject>("Databases/Cases")));
			foreach (string db in keptData)
				UnityEngine.Object.DontDestroyOnLoad(UnityEngine.Object.Instantiate(Resources.Load<GameObject>("Databases/" + db)));
			Application.LoadLevel("Hotel");
			// One 0.02 step lets the level load before any save values are set.
			Engine.Step(0.02f);
			s.save.Set("Level", level);
			s.save.Set("Dock", dock);
			GuestJobsTests.Hotel.Init();
			GuestJobsTests.Hotel.Grid();
			StoreJobsTests.StoreScene.Base();
			GuestJobsTests.Hotel.MainCamera();
			GuestJobsTests.Hotel.Floaters();
			// The only occupiable room is a grey 2x1 room at (86, 12). The "Rooms" and "IsHome"
			// requests are answered with fixed values.
			HotelRoom room = GuestJobsTests.Hotel.Room("room2x1", "grey", 86, 12);
			Messenger.AddListener<IEnumerable<OccupiableRoom>>("Rooms", () => new OccupiableRoom[] { room });
			Messenger.AddListener<bool>("IsHome", () => true);
			// Boat must come before Critic, because Critic hands HotelCritic the Ella that Boat
			// creates.
			s.Dock();
			s.Boat();
			s.Button();
			s.Critic();
			foreach (string m in new[] { "FinishedCriticIntro", "BoatAtHotel", "CriticLeaveHotel", "OpenCriticRewards" })
			{
				string name = m;
				Messenger.AddListener(name, () => s.sent.Add(name));
			}
			GuestJobsTests.Frames(3);
			return s;
		}

		void Dock()
		{
			Obj("Collect Sparkle", Obj("HotelRoot").transform).AddComponent<ParticleSystem>();
			GameObject go = Obj("Dock");
			go.SetActive(false);
			go.AddComponent<BoxCollider2D>();
			go.AddComponent<MeshRenderer>();
			go.AddComponent<PlayMakerFSM>();
			Obj("Sprites", go.transform);
			DockRoom dock = Fill(go.AddComponent<DockRoom>());
			dock.roomKey = "dock";
			dock.saveKey = "Dock";
			// Both grid coordinates are -1. The dock is 3 cells wide and 1 high.
			dock.gridX = dock.gridY = -1;
			dock.width = 3;
			dock.height = 1;
			dock.realTimer = go.AddComponent<RealTimer>();
			dock.waypoints = new List<Transform>();
			dock.hideOnConstruction = new List<GameObject>();
			go.SetActive(true);
		}

		// The boat sails from the sea to the dock; the critic stands on it at its anchor.
		void Boat()
		{
			GameObject go = Obj("CriticBoat");
			go.SetActive(false);
			boat = go.AddComponent<CriticBoat>();
			boat.vehicle = Obj("Boat", go.transform).AddComponent<Spine.Unity.SkeletonAnimation>();
			boat.start = Obj("Sea", go.transform).transform;
			// The start, the dock stop and the away point are on the line y = -5, at x = 60, 40
			// and 80.
			boat.start.position = new Vector3(60f, -5f, 0f);
			boat.hotel = Obj("AtDock", go.transform).transform;
			boat.hotel.position = new Vector3(40f, -5f, 0f);
			boat.end = Obj("Away", go.transform).transform;
			boat.end.position = new Vector3(80f, -5f, 0f);
			boat.speed = 20f;
			boat.toHotelMessage = "SendCriticToHotel";
			boat.atHotelMessage = "PositionCriticAtHotel";
			// The leave message is one of the broadcasts that Build records in sent.
			boat.leaveHotelMessage = "CriticLeaveHotel";
			Transform anchor = Obj("BoatAnchor", boat.vehicle.transform).transform;

			// The critic is a guest of the hotel monster's make, with the critic's own behaviour.
			GameObject prefab = Resources.Load<GameObject>("Guests/HotelMonster");
			// The prefab is switched off before copying, so the copy starts inactive and none of
			// its scripts run before the component swap below. The prefab is switched back on
			// straight after.
			prefab.SetActive(false);
			GameObject e = UnityEngine.Object.Instantiate(prefab, anchor);
			prefab.SetActive(true);
			e.name = "Ella";
			HotelMonster made = e.GetComponent<HotelMonster>();
			ella = e.AddComponent<CriticMonster>();
			// Copies every public instance field of the prefab's HotelMonster into the new
			// CriticMonster. SetValue on ella only works because a CriticMonster is a
			// HotelMonster.
			foreach (System.Reflection.FieldInfo f in typeof(HotelMonster).GetFields(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance))
				f.SetValue(ella, f.GetValue(made));
			// Removes the original component at once, so Ella has only the critic's behaviour when
			// she is switched on.
			UnityEngine.Object.DestroyImmediate(made);
			ella.boatAnchor = anchor;
			ella.dockTop = Obj("DockTop", go.transform).transform;
			ella.dockMid = Obj("DockMid", go.transform).transform;
			ella.dockEnd = Obj("DockEnd", go.transform).transform;
			e.SetActive(true);
			go.SetActive(true);
		}

		void Button()
		{
			GameObject go = Obj("CriticButton");
			go.SetActive(false);
			button = Fill(go.AddComponent<CriticButton>());
			// Four requirement slots, Req0 to Req3, under the button's grid, each with an icon
			// sprite and a paint colour sprite.
			button.reqs = Enumerable.Range(0, 4).Select(i =>
			{
				Transform slot = Obj("Req" + i, button.grid.transform).transform;
				return new CriticButton.Req { icon = Obj("Icon", slot).AddComponent<UISprite>(), paintColour = Obj("Paint", slot).AddComponent<UISprite>() };
			}).ToArray();
			go.SetActive(true);
		}

		void Critic()
		{
			GameObject card = Obj("CriticSideCard");
			card.SetActive(false);
			CriticGiftCard side = Fill(card.AddComponent<CriticGiftCard>());
			side.colorizer = Fill(card.AddComponent<CardColorizer>());

			GameObject go = Obj("HotelCritic");
			go.SetActive(false);
			critic = Fill(go.AddComponent<HotelCritic>());
			critic.ella = ella;
			critic.sideCard = side;
			critic.ellaSkeleton = Resources.Load<Spine.Unity.SkeletonDataAsset>("HotelMonsters/ella");
			critic.introFSM = Resources.Load<FsmTemplate>("Playmaker Templates/CriticIntro");
			go.SetActive(true);

			GameObject events = Obj("SpecialEvents");
			SpecialEventsManager manager = events.AddComponent<SpecialEventsManager>();
			// The special events manager saves its mask of finished events under "SpecialEvents".
			// The tests read that mask as a BitmaskString.
			manager.maskSaveKey = "SpecialEvents";
		}
	}

	// The server's special events table with one critic event that began this hour.
	internal static void ParseEvents(int hours = 2)
	{
		DateTime now = DateTime.Now;
		// The event starts at the current local hour and lasts hours * 3600 seconds, 7200 by
		// default, so it is already running when it is parsed.
		UnityEngine.Object.FindObjectOfType<SpecialEventsManager>().ParseServer(string.Format(
			"key,type,month,day,year,hour,duration,desc\ncritic1,critic,{0},{1},{2},{3},{4},Critic", now.Month, now.Day, now.Year, now.Hour, hours * 3600));
	}

	// HotelManager starts the events once the hotel has loaded.
	internal static void StartEvents()
	{
		// Saved events are loaded before the next events are started.
		SpecialEventsManager.Load();
		SpecialEventsManager.StartNextEvents();
	}

	[Fact]
	public void CriticEventSailsTheCriticToTheDockAndStartsHerStay()
	{
		// This dock value differs from the no-dock test only in its third field, "y" here against
		// "n" there.
		Scene s = Scene.Build(5, "0,2,y,_");
		// Stars left from before are reset to 0 when the stay starts.
		s.save.Set("CriticStars", 7);
		ParseEvents();

		StartEvents();
		GuestJobsTests.Frames(40);

		Assert.Equal("critic1", s.save.Get<string>("CurrentEvent"));
		// The boat arrives before the intro finishes, and no leave or rewards broadcast has come
		// yet.
		Assert.Equal(new[] { "BoatAtHotel", "FinishedCriticIntro" }, s.sent);
		Assert.True(HotelCritic.InProgress);
		Assert.Equal(0, s.save.Get<int>("CriticStars"));
		Assert.True(s.ella.IsInQueue);
		Assert.True(s.ella.InBoat);
		// Waiting in the boat: "0," and four requirements of type and parameter.
		Assert.Matches("^0,(\\d\\d(\\d\\d|-1)){4}$", s.save.Get<string>("CriticMonster"));
		Assert.True(s.button.buttonCollider.gameObject.activeSelf);
	}

	// The critic's end screen: the gift cards, five gift boxes that open on a tap and a close button.
	static CriticRewards Rewards()
	{
		GameObject prefabs = Obj("Prefabs");
		// The card templates sit under an inactive parent, so they never run as live objects.
		prefabs.SetActive(false);
		RewardCard card = Fill(Obj("Reward Card", prefabs.transform).AddComponent<RewardCard>());
		Fill(card.gameObject.AddComponent<CardColorizer>());
		card.gameObject.AddComponent<UIWidget>();
		card.currencyTable.AddComponent<UITable>();
		GameObject gift = Obj("Gift Card", prefabs.transform);
		gift.AddComponent<UIWidget>();
		CriticGiftCard giftCard = Fill(gift.AddComponent<CriticGiftCard>());
		giftCard.colorizer = Fill(gift.AddComponent<CardColorizer>());

		GameObject go = Obj("CriticRewards");
		go.SetActive(false);
		StoreJobsTests.StoreScene.Layer(go, "CriticRewards");
		CriticRewards rewards = Fill(go.AddComponent<CriticRewards>());
		rewards.rewardCardPrefab = card;
		rewards.giftCardPrefab = giftCard;
		// Tapping the close collider calls rewards.Close.
		rewards.closeCollider.gameObject.AddComponent<UIButton>().onClick.Add(new EventDelegate(rewards.Close));
		Spine.Unity.SkeletonDataAsset box = Resources.Load<Spine.Unity.SkeletonDataAsset>("Skeletons/GiftData");
		// Five gift boxes under the box grid, each with a collider for taps, the GiftData skeleton
		// and a bone that holds the card.
		rewards.gifts = Enumerable.Range(0, 5).Select(i =>
		{
			GameObject b = Obj("Gift" + i, rewards.boxGrid.transform);
			b.AddComponent<BoxCollider>();
			CriticGiftBox g = b.AddComponent<CriticGiftBox>();
			g.animation = Obj("Box", b.transform).AddComponent<Spine.Unity.SkeletonAnimation>();
			g.animation.skeletonDataAsset = box;
			g.cardBone = Obj("CardBone", b.transform).transform;
			return g;
		}).ToArray();
		go.SetActive(true);
		return rewards;
	}

	[Fact]
	public void AtTheEventsEndTheCriticsStarsRateTheHotelAndTheChosenGiftIsGiven()
	{
		Scene s = Scene.Build(5, "0,2,y,_");
		CriticRewards rewards = Rewards();
		// Back in the boat after her stay, with three star pieces earned.
		s.save.Set("CurrentEvent", "critic1");
		s.save.Set("CriticMonster", "0,");
		s.save.Set("CriticStars", 3);
		// The gem count is read before the event, so the prize can be checked as a difference.
		int hard = s.save.Get<int>("HardCurrency");
		ParseEvents();
		StartEvents();
		GuestJobsTests.Frames(30);
		Assert.True(HotelCritic.InProgress);
		Assert.True(s.ella.InBoat);

		// The event's time runs out.
		SpecialEventsManager.GetEvent("critic1").realTimer.startTime -= TimeSpan.FromHours(2);
		GuestJobsTests.Frames(150);
		Assert.Contains("OpenCriticRewards", s.sent);
		// Three star pieces give a rating of 3, and three gift boxes are shown.
		Assert.Equal(3, s.save.Get<int>("StarRating"));
		CriticGiftBox[] open = rewards.gifts.Where(g => g.gameObject.activeSelf).ToArray();
		Assert.Equal(3, open.Length);
		// Opens the second of the shown boxes. The frames that follow let it open before close is
		// tapped.
		Assert.True(UICamera.Click(open[1].gameObject));
		GuestJobsTests.Frames(50);
		Assert.True(UICamera.Click(rewards.closeCollider.gameObject));
		GuestJobsTests.Frames(5);

		// The Critic{X}Box table's prize: 5 gems.
		Assert.Equal(hard + 5, s.save.Get<int>("HardCurrency"));
		Assert.Contains("CriticLeaveHotel", s.sent);
		// The critic's save entry is cleared, and bit 0 of the events mask marks the finished
		// event.
		Assert.Equal("", s.save.Get<string>("CriticMonster"));
		Assert.True(new BitmaskString(s.save.Get<string>("SpecialEvents")).IsSet(0));
	}

	[Fact]
	public void WithoutStarsTheCriticLeavesWithNoPrizeAndTheRatingFollowsTheGiftBoxRanges()
	{
		Scene s = Scene.Build(5, "0,2,y,_");
		s.save.Set("CurrentEvent", "critic1");
		s.save.Set("CriticMonster", "0,");
		List<string> said = new List<string>();
		// Gathers every line of dialogue started through "Dialogue+".
		Messenger.AddListener<DialogueCharacter.Options>("Dialogue+", o => said.AddRange(o.messages));
		ParseEvents();
		StartEvents();
		GuestJobsTests.Frames(30);

		SpecialEventsManager.GetEvent("critic1").realTimer.startTime -= TimeSpan.FromHours(2);
		GuestJobsTests.Frames(10);
		// With no stars she only says the no-prize line, and a tap on the dialogue sends her off.
		Assert.Equal(new[] { Utils.Localize("Dialogue_CriticEndNoPrize") }, said);
		Messenger.Broadcast("DialogTapped");
		GuestJobsTests.Frames(2);

		Assert.DoesNotContain("OpenCriticRewards", s.sent);
		Assert.Contains("CriticLeaveHotel", s.sent);
		Assert.True(new BitmaskString(s.save.Get<string>("SpecialEvents")).IsSet(0));
		// Five boxes of one star piece each: a box's index is the rating, five at the last box's end.
		Assert.Equal(new[] { 0, 1, 4, 5, 5 }, new[] { 0, 1, 4, 5, 9 }.Select(n => { s.save.Set("CriticStars", n); return HotelCritic.StarRating; }));
	}

	[Fact]
	public void AfterTheCriticLeftWithNoPrizeALaterDialogueTapDoesNotSendHerOffAgain()
	{
		Scene s = Scene.Build(5, "0,2,y,_");
		s.save.Set("CurrentEvent", "critic1");
		s.save.Set("CriticMonster", "0,");
		ParseEvents();
		StartEvents();
		GuestJobsTests.Frames(30);
		SpecialEventsManager.GetEvent("critic1").realTimer.startTime -= TimeSpan.FromHours(2);
		GuestJobsTests.Frames(10);
		Messenger.Broadcast("DialogTapped");
		GuestJobsTests.Frames(2);

		// Any later dialogue, e.g. a tutorial's, is tapped.
		Messenger.Broadcast("DialogTapped");
		GuestJobsTests.Frames(2);

		// Assert.Single with a value checks that "CriticLeaveHotel" was recorded exactly once, so
		// the second tap did not send her off again.
		Assert.Single(s.sent, "CriticLeaveHotel");
	}

	[Fact]
	public void WithoutAnOpenDockTheCriticDoesNotComeAndDoyleAsksForTheDock()
	{
		// playDockRequest is static, so it stays true for any later test in the same run.
		HotelCritic.playDockRequest = true;
		// The third dock field is "n" here, where the other tests have "y".
		Scene s = Scene.Build(5, "0,2,n,_");
		List<string> said = new List<string>();
		Messenger.AddListener<DialogueCharacter.Options>("Dialogue+", o => said.AddRange(o.messages));
		ParseEvents();

		StartEvents();
		GuestJobsTests.Frames(30);

		// The event does not start: none of the watched broadcasts arrives, Doyle says both lines
		// of the dock request, and Ella stays inactive.
		Assert.False(HotelCritic.InProgress);
		Assert.Empty(s.sent);
		Assert.Equal(new[] { Utils.Localize("Dialogue_CriticNoDock1"), Utils.Localize("Dialogue_CriticNoDock2") }, said);
		Assert.False(s.ella.gameObject.activeInHierarchy);
	}
}
