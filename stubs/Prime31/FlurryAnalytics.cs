// Stand-in for Prime31's FlurryAnalytics: nothing is sent; the session and events are recorded in static lists.
using System.Collections.Generic;

namespace Prime31
{
	public static class FlurryAnalytics
	{
		public class LoggedEvent
		{
			public string name;
			public Dictionary<string, string> parameters;
			public bool timed;
			public bool ended;
		}

		public static readonly List<LoggedEvent> Events = new List<LoggedEvent>();
		public static string UserId { get; private set; }
		public static string SessionApiKey { get; private set; }

		public static void setUserID(string userId)
		{
			UserId = userId;
		}

		/// <summary>
		/// The crash-reporting flag is ignored here; only the key is kept.
		/// </summary>
		public static void startSession(string apiKey, bool enableCrashReporting)
		{
			SessionApiKey = apiKey;
		}

		public static void logEvent(string eventName, Dictionary<string, string> parameters, bool isTimed)
		{
			Events.Add(new LoggedEvent { name = eventName, parameters = new Dictionary<string, string>(parameters), timed = isTimed });
		}

		public static void endTimedEvent(string eventName, Dictionary<string, string> parameters)
		{
			Events.Add(new LoggedEvent { name = eventName, parameters = new Dictionary<string, string>(parameters), ended = true });
		}
	}
}
