// Stand-in for Unity's Application: paths, level loading, the log callback and URL/quit requests.
using System.IO;

namespace UnityEngine
{
	public enum LogType
	{
		Error = 0,
		Assert = 1,
		Warning = 2,
		Log = 3,
		Exception = 4
	}

	public static class Application
	{
		public delegate void LogCallback(string condition, string stackTrace, LogType type);

		public static event LogCallback logMessageReceived;

		public static string loadedLevelName { get; private set; } = "";
		public static int loadedLevel { get; private set; } = -1;
		public static int targetFrameRate { get; set; } = -1;
		public static string lastOpenedURL { get; private set; }
		
		/// <summary>
		/// Fixed at true in this stub, where Unity gives false in the editor outside play mode.
		/// </summary>
		public static bool isPlaying
		{
			get { return true; }
		}

		public static string unityVersion
		{
			get { return "5.6.0f3"; }
		}

		public static string persistentDataPath
		{
			get
			{
				string path = Engine.persistentDataPath;
				Directory.CreateDirectory(path);
				return path;
			}
		}

		internal static void Log(string condition, string stackTrace, LogType type)
		{
			LogCallback handler = logMessageReceived;
			if (handler != null)
				handler(condition, stackTrace, type);
		}

		/// <summary>
		/// Only records the URL, where Unity hands it to the system to open.
		/// </summary>
		public static void OpenURL(string url)
		{
			lastOpenedURL = url;
		}

		public static void Quit()
		{
			if (Engine.quitRequested)
				return;
			Engine.quitRequested = true;
			Engine.SendToAll("OnApplicationQuit");
		}

		public static void LoadLevel(string name)
		{
			Engine.QueueLevel(name, false);
		}

		public static void LoadLevel(int index)
		{
			LoadLevel(LevelName(index));
		}

		public static AsyncOperation LoadLevelAsync(string levelName)
		{
			return Engine.QueueLevel(levelName, false);
		}

		public static AsyncOperation LoadLevelAsync(int index)
		{
			return Engine.QueueLevel(LevelName(index), false);
		}

		public static void LoadLevelAdditive(string name)
		{
			Engine.QueueLevel(name, true);
		}

		public static void LoadLevelAdditive(int index)
		{
			Engine.QueueLevel(LevelName(index), true);
		}

		static string LevelName(int index)
		{
			return index >= 0 && index < Engine.levelNames.Count ? Engine.levelNames[index] : index.ToString();
		}

		internal static void SetLevel(string name, int index)
		{
			loadedLevelName = name;
			loadedLevel = index;
		}

		internal static void ClearLevel()
		{
			loadedLevelName = "";
			loadedLevel = -1;
		}
	}
}
