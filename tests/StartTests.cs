using System;
using System.Collections.Generic;
using System.IO;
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

	[Fact]
	public void OnTheStartsObjectsTheHotelSceneLoadsAFurnishedRoomBuildsOneRunsTheTutorialAndPlaysMusic()
	{
		List<string> errors = new List<string>();
		Application.LogCallback log = (text, stack, type) => { if (type == LogType.Error || type == LogType.Exception) errors.Add(text); };
		BuildingJobsTests.Hotel hotel = null;
		Action<string> scene = name =>
		{
			if (name != "Hotel")
				return;
			// A guest room with a classic bed, saved before the scene's hotel manager loads the rooms.
			SaveManager.Instance.Set("Room0", "2,2,86,12,_,0,0,0,False,0,0,nnnn,0");
			hotel = BuildingJobsTests.Hotel.Scene();
			BuildingJobsTests.Hotel.Add<DialogueCharacterManager>("Dialogue");
			SocialJobsTests.Activator("Welcome");
		};
		Engine.buildScene += scene;
		Application.logMessageReceived += log;
		try
		{
			using (StartScene start = new StartScene(Path.Combine(Path.GetTempPath(), "mh-start-" + Path.GetRandomFileName()), FreePort()))
			{
				Assert.True(start.Run(3000));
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
				Assert.Empty(errors);
			}
		}
		finally
		{
			Engine.buildScene -= scene;
			Application.logMessageReceived -= log;
		}
	}
}
