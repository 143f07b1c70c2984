using UnityEngine;

namespace DisableLogging
{
	/// <summary>
	/// The game's log. Warnings are off unless enableLogWarning is set.
	/// ConsoleToDisableLogging feeds Unity's own warnings and errors back into this class, so it
	/// writes everything at Debug.Log level: a Debug.LogWarning or Debug.LogError here would come
	/// straight back through Unity's log callback and loop.
	/// </summary>
	public static class Logger
	{
		public static bool enableLogWarning = false;

		public static void Log(string message)
		{
			Debug.Log(message);
		}

		public static void LogWarning(string message)
		{
			if (enableLogWarning)
			{
				Debug.Log("Warning: " + message);
			}
		}

		public static void LogError(string message)
		{
			Debug.Log("Error: " + message);
		}
	}
}
