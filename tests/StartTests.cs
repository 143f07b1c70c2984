using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using UnityEngine;
using Xunit;

public class StartTests
{
	public static int FreePort()
	{
		TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
		listener.Start();
		int port = ((IPEndPoint)listener.LocalEndpoint).Port;
		listener.Stop();
		return port;
	}

	[Fact]
	public void StartLogsInLoadsTheFirstSceneAndASecondStartFindsTheSave()
	{
		string folder = Path.Combine(Path.GetTempPath(), "mh-start-" + Path.GetRandomFileName());
		int port = FreePort();
		using (StartScene start = new StartScene(folder, port))
		{
			Assert.True(start.Run(3000));
			Assert.Equal("Hotel", Application.loadedLevelName);
			Assert.Equal(1, SaveManager.Instance.Get<int>("Sessions"));
			Messenger.Broadcast("Mod_SoftCurrency", -250);
			Messenger.Broadcast("SaveData");
			for (int i = 0; i < 400 && start.server.FindAccount(1).PlayerProfile == null; i++)
			{
				Engine.Step(StartScene.FrameSeconds);
				System.Threading.Thread.Sleep(5);
			}
		}
		using (StartScene start = new StartScene(folder, port))
		{
			Assert.True(start.Run(3000));
			Assert.Equal(2, SaveManager.Instance.Get<int>("Sessions"));
			Assert.Equal(750, SaveManager.Instance.Get<int>("SoftCurrency"));
		}
	}

	// Starts the game with hotelScene adding the Hotel scene's objects as it loads, plays the job on them and
	// asserts that nothing was logged as an error.
	static void OnTheStart(Action hotelScene, Action play)
	{
		List<string> errors = new List<string>();
		Application.LogCallback log = (text, stack, type) => { if (type == LogType.Error || type == LogType.Exception) errors.Add(text); };
		Action<string> scene = name =>
		{
			if (name == "Hotel")
				hotelScene();
		};
		Engine.buildScene += scene;
		Application.logMessageReceived += log;
		try
		{
			using (StartScene start = new StartScene(Path.Combine(Path.GetTempPath(), "mh-start-" + Path.GetRandomFileName()), FreePort()))
			{
				Assert.True(start.Run(3000));
				play();
				Assert.Empty(errors);
			}
		}
		finally
		{
			Engine.buildScene -= scene;
			Application.logMessageReceived -= log;
		}
	}

	[Fact]
	public void OnTheStartsObjectsTheHotelSceneLoadsAFurnishedRoomBuildsOneRunsTheTutorialAndPlaysMusic()
	{
		BuildingJobsTests.Hotel hotel = null;
		OnTheStart(() =>
		{
			// A guest room with a classic bed, saved before the scene's hotel manager loads the rooms.
			SaveManager.Instance.Set("Room0", "2,2,86,12,_,0,0,0,False,0,0,nnnn,0");
			hotel = BuildingJobsTests.Hotel.Scene();
			BuildingJobsTests.Hotel.Add<DialogueCharacterManager>("Dialogue");
			SocialJobsTests.Activator("Welcome");
		}, () =>
		{
			GameSession.Step(6f);
			Assert.Equal("classicBed", GameObject.Find("HotelRoot/Rooms/Room0/Slots/Bed").GetComponentInChildren<HotelFurniture>().key);
			Assert.StartsWith("Hotel ", DarkTonic.MasterAudio.PlaylistController.Instances[0].CurrentPlaylistClip.name);

			BuildMenu menu = hotel.BuildMenu();
			Messenger.Broadcast("OpenBuild");
			HotelRoom room = hotel.DragOut(menu, "room1x1", new Vector3(89f, 21f, 0f)).GetComponent<HotelRoom>();
			UICamera.Click(hotel.confirmButton);
			GameSession.Step(0.5f);
			Assert.Equal(BuildState.BUILDING, room.buildState);
			Assert.StartsWith("2,1,86,18,", SaveManager.Instance.Get<string>("Room1"));
			Assert.Equal("10000G", SaveManager.Instance.Get<string>("TutorialMask"));
		});
	}

	[Fact]
	public void OnTheStartsObjectsAtLevel5GuestsAskByTheShippedProfileAndCheckOutAndASavedVipStayRunsToItsCheckout()
	{
		OnTheStart(() =>
		{
			// Buddy's saved stay in Room0, with the favourite meal its check-in gave it, and three empty rooms.
			SaveManager.Instance.Set("Level", 5);
			SaveManager.Instance.Set("Guestbook", "buddy|0|3|0|N|Room-room1x1|pancakes|N");
			SaveManager.Instance.Set("Room0", "2,2,86,12,_,,4,0,0,000Xn,0,0,0,False,0,0,nnnn,");
			for (int i = 1; i < 4; i++)
				SaveManager.Instance.Set("Room" + i, "2,2,86," + (12 + 6 * i) + ",_,0,0,0,False,0,0,nnnn,");
			BuildingJobsTests.Hotel.Scene();
			// The lobby's elevator, where checked-out guests reappear, the street they leave by, and the guestbook.
			BuildingJobsTests.Hotel.Obj("Elevator", GameObject.Find("Lobby").transform);
			BuildingJobsTests.Hotel.Obj("CheckedOut");
			VipJobsTests.Guestbook();
		}, () =>
		{
			int hungry = 0;
			Messenger.AddListener("HungryMonster", () => { hungry++; });
			HotelMonster vip = HotelManager.hotelRooms[0].Occupant;
			// Whole-second frames: the guests' wander timers go by the clock.
			GameSession.Step(130f, 1f);
			Assert.Equal(1, vip.requestsMade);
			vip.GetComponent<RealTimer>().startTime -= TimeSpan.FromSeconds(601);
			GameSession.Step(0.2f);
			Assert.True(vip.State.IsCheckingOut);
			UICamera.Click(vip.gameObject);
			Assert.Null(vip.hotelRoom);

			// Two guests check in, each makes its request (a kitchen order or a mess) and checks out; the
			// pick is random, so pairs come until a guest has been hungry.
			for (int pair = 0; pair < 8 && hungry == 0; pair++)
			{
				HotelMonster[] guests = new[] { "gob", "fuzz" }.Select((key, i) =>
				{
					HotelMonster guest = Resources.Load<HotelMonster>("Guests/HotelMonster").Spawn<HotelMonster>();
					guest.data = DatabaseAsset<MonsterData>.Get(key);
					// What DragDropMonster's accept does with the guest dropped on the room.
					guest.CheckInto(HotelManager.hotelRooms[i + 1], true, null);
					return guest;
				}).ToArray();
				GameSession.Step(130f, 1f);
				foreach (HotelMonster guest in guests)
				{
					Assert.Equal(1, guest.requestsMade);
					guest.GetComponent<RealTimer>().startTime -= TimeSpan.FromSeconds(601);
					GameSession.Step(0.2f);
					Assert.True(guest.State.IsCheckingOut);
					UICamera.Click(guest.gameObject);
					Assert.Null(guest.hotelRoom);
				}
			}
			Assert.NotEqual(0, hungry);
		});
	}

	[Fact]
	public void OnTheStartsObjectsTheSettingSomeSchedulesTheLastReminderOfTheFirstHourAndOfTheNextThree()
	{
		using (StartScene start = new StartScene(Path.Combine(Path.GetTempPath(), "mh-start-" + Path.GetRandomFileName()), FreePort()))
		{
			Assert.True(start.Run(3000));
			GameSession.Step(0.1f);
			Messenger.Broadcast("Set_NotificationSetting", "Some");
			int[] due = new[] { 600f, 7200f, 18000f }.Select(s => Messenger.Request<int, string, float, bool>("ScheduleLocalNotification", "due in " + s + " s", s, false)).ToArray();
			Engine.SendToAll("OnApplicationFocus", false);
			Assert.Equal(due.Take(2), Velnotia.Notifications.AndroidNotifications.Scheduled.Select(n => n.id).Where(due.Contains));
		}
	}
}
