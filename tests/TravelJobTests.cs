using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class TravelJobTests : IDisposable
{
	// HotelManager turns the screen to landscape; the next test starts from the default portrait screen.
	public void Dispose()
	{
		Screen.orientation = ScreenOrientation.Portrait;
		Screen.autorotateToPortrait = true;
		Screen.autorotateToPortraitUpsideDown = true;
	}

	static GameObject Obj(string name, Transform parent = null)
	{
		return GuestJobsTests.Hotel.Obj(name, parent);
	}

	static T Add<T>(string name, Transform parent = null) where T : Component
	{
		return GuestJobsTests.Hotel.Add<T>(name, parent);
	}

	// A tour as TravelWindow.StartTour saves it (guest, home, state, vehicle, destinations, suitcase), with
	// fields 4-6 as a trip on the road leaves them: its start, its length and the part already done.
	static string Tour(string guest, string start, string length, string done, string destinations)
	{
		return string.Format("{0},,,IDLE,{1},{2},{3},,bus,2,{4},,3", guest, start, length, done, destinations);
	}

	// The session with the expand menu on Global's UI root (kept through loads), and the Hotel scene loaded
	// again as the scene manager loads it, so that the menu sets its buttons up for it.
	static ExpandMenu Session()
	{
		GuestJobsTests.Fresh();
		GameObject root = Obj("UI Root");
		UnityEngine.Object.DontDestroyOnLoad(root);
		root.SetActive(false);
		ExpandMenu menu = root.AddComponent<ExpandMenu>();
		menu.grid = Add<UIGrid>("Grid", root.transform);
		menu.globalBadge = Add<UILabel>("Badge", root.transform);
		menu.menu = Obj("Menu", root.transform);
		menu.expandTween = menu.menu.AddComponent<TweenWidth>();
		menu.travelTween = Add<TweenScale>("TravelPulse", root.transform);
		menu.button = Obj("Expand", root.transform);
		menu.homeButton = Obj("Home", menu.grid.transform);
		menu.social = Obj("Social", menu.grid.transform);
		menu.cards = Obj("Cards", menu.grid.transform);
		SceneChangeButton travel = Add<SceneChangeButton>("Travel", menu.grid.transform);
		travel.scene = "Travel";
		travel.notification = "TravelNotification";
		travel.badge = Add<UILabel>("Badge", travel.transform);
		root.SetActive(true);
		Messenger.Cleanup();
		Application.LoadLevel("Hotel");
		GameSession.Step(0.2f);
		HotelManager.hotelRooms = new List<HotelRoom>();
		return menu;
	}

	// The Hotel scene's hotel manager with what it rests on, and its five travel timers (the four tours' and
	// the detective's), after saved has set up the save it loads.
	static HotelManager Hotel(Action<SaveManager> saved)
	{
		saved(SaveManager.Instance);
		typeof(LockedGridSpace).GetField("maskString").SetValue(null, null);
		GuestJobsTests.Hotel.Init();
		Obj("TopBound", Obj("CameraBounds").transform).AddComponent<BoxCollider2D>();
		Transform trackers = Obj("TravelTrackers").transform;
		HotelManager manager = BuildingJobsTests.Hotel.View(Enumerable.Range(0, 5).Select(i => Add<RealTimer>("TravelTracker" + i, trackers)).ToArray(), new ServiceRoom[0], out _);
		Obj("VipPodium0", GameObject.Find("Lobby/VipQueue").transform);
		GameSession.Step(0.5f);
		return manager;
	}

	[Fact]
	public void AGuestOnTourComesHomeWhenItsTimerEndsAndTheTravelButtonShowsIt()
	{
		ExpandMenu menu = Session();
		HotelManager manager = Hotel(save => save.Set("TravelMonster0", Tour("blob", DateTimeOffset.Now.ToString(), "01:00:00", "0", "\u0001")));
		SceneChangeButton travel = menu.GetComponentInChildren<SceneChangeButton>();

		Assert.True(manager.travelTrackers[0].IsActive);
		Assert.False(travel.badge.gameObject.activeSelf);
		Messenger.Broadcast("SkipAhead", 3600);
		GameSession.Step(0.2f);

		Assert.False(manager.travelTrackers[0].IsActive);
		Assert.True(travel.badge.gameObject.activeSelf);
		Assert.Equal("1", travel.badge.text);
		Assert.Equal("1", menu.globalBadge.text);
	}

	[Fact]
	public void OnlyToursOnTheRoadRunATimerAndItCatchesUpWithTheSavedProgress()
	{
		Session();
		HotelManager manager = Hotel(save =>
		{
			save.Set("TravelMonster0", Tour("blob", "", "", "0", "\u0001"));
			save.Set("TravelMonster1", Tour("blob", DateTimeOffset.Now.ToString(), "00:10:00", "0.5", "\u0001"));
			save.Set("TravelMonster2", "locked");
		});
		GameSession.Step(6f);

		Assert.Equal(new[] { false, true, false, false }, manager.travelTrackers.Take(4).Select(t => t.IsActive));
		Assert.InRange(manager.travelTrackers[1].PercentElapsed, 0.5f, 0.52f);
	}

	[Fact]
	public void ANewTourTakesTheFirstFreeSlotAndOnlyPlacesNoOtherTourOrHomeHolds()
	{
		ExpandMenu menu = Session();
		SaveManager save = SaveManager.Instance;
		save.Set("Home", "canada");
		save.Set("TravelMonster0", Tour("blob", "", "", "0", "\u0002"));
		save.Set("TravelMonster2", "locked");
		GuestJobsTests.Hotel.Street();
		GuestJobsTests.Hotel.Confirm();
		TravelWindow window = GuestJobsTests.Travel();
		GuestJobsTests.Frames(5);
		HotelMonster guest = GameObject.Find("Lobby/Queue").GetComponentsInChildren<HotelMonster>()[0];
		guest.transform.parent = Obj("Slot0", Obj("Terminal").transform).transform;
		guest.SetState(new HotelMonsterState.InTerminal());
		// The tutorial that unlocks travel says so before the first tour.
		Messenger.Broadcast("UnlockTravel");

		UICamera.Click(guest.gameObject);
		Assert.Equal(new[] { true, true, false, true }, window.slots.Select(s => s.activeSelf));
		Assert.Equal(new[] { true, false, false, false }, window.slots.Select(s => s.transform.Find("icon").gameObject.activeInHierarchy));
		window.Accept();
		GuestJobsTests.Frames(3);

		string[] tour = save.Get<string>("TravelMonster1").Split(',');
		Assert.Equal(new[] { guest.data.key, "canada" }, tour.Take(2));
		Assert.Equal("\u0001", tour[10]);
		Assert.Equal("", save.Get<string>("TravelMonster3"));
		Assert.True(menu.travelTween.gameObject.activeSelf);
		Assert.Equal("1", menu.GetComponentInChildren<SceneChangeButton>().badge.text);
	}
}
