using System;
using System.IO;
using UnityEngine;

// The start: builds the boot scene on the engine stand-in, logs in to the local game-server
// stand-in, loads the saves and the first scene.
public static class Program
{
	public static int Main(string[] args)
	{
		string dataFolder = args.Length > 0 ? args[0] : Path.Combine(Path.GetTempPath(), "monster-hotel");
		using (StartScene start = new StartScene(dataFolder, 18080))
		{
			bool loaded = start.Run(3000);
			Console.WriteLine("State: {0}; account {1}; save loaded: {2}; level: {3}; sessions: {4}",
				NORBERIO.Network.LGServerCommunication.Instance.State, NORBERIO.Network.LGServerCommunication.Instance.AccountID,
				Game.SaveLoaded, Application.loadedLevelName, SaveManager.Instance.Get<int>("Sessions"));
			return loaded ? 0 : 1;
		}
	}
}
