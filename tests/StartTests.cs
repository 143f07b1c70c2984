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
}
