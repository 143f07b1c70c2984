// Stand-in for Unity's Debug: writes to the console and raises Application.logMessageReceived.
using System;

namespace UnityEngine
{
	public static class Debug
	{
		// A development build unless a test says it runs a release build.
		public static bool isDebugBuild { get; set; } = true;

		static void Write(LogType type, object message)
		{
			string text = message == null ? "Null" : message.ToString();
			if (type == LogType.Log)
				Console.WriteLine(text);
			else
				Console.WriteLine(type + ": " + text);
			Application.Log(text, Environment.StackTrace, type);
		}

		public static void Log(object message)
		{
			Write(LogType.Log, message);
		}

		/// <summary>
		/// The context object is ignored here, while Unity uses it to select that object from the
		/// console entry.
		/// </summary>
		public static void Log(object message, Object context)
		{
			Write(LogType.Log, message);
		}

		public static void LogWarning(object message)
		{
			Write(LogType.Warning, message);
		}

		public static void LogWarning(object message, Object context)
		{
			Write(LogType.Warning, message);
		}

		public static void LogWarningFormat(string format, params object[] args)
		{
			Write(LogType.Warning, string.Format(format, args));
		}

		public static void LogError(object message)
		{
			Write(LogType.Error, message);
		}

		public static void LogError(object message, Object context)
		{
			Write(LogType.Error, message);
		}

		public static void LogException(Exception exception)
		{
			string text = exception == null ? "Null" : exception.GetType().Name + ": " + exception.Message;
			Console.WriteLine("Exception: " + exception);
			Application.Log(text, exception == null ? "" : exception.StackTrace ?? "", LogType.Exception);
		}

		public static void LogException(Exception exception, Object context)
		{
			LogException(exception);
		}

	}
}
