// Stand-in for Google Play Games' PlayGamesPlatform: the Social platform whose sign-in fails unless a test's own call to SetTestAccount gives an account.
using System;
using GooglePlayGames.BasicApi;
using UnityEngine;
using UnityEngine.SocialPlatforms;

namespace GooglePlayGames
{
	public class PlayGamesPlatform : ISocialPlatform
	{
		static PlayGamesPlatform instance;
		static string testId;
		static string testUserName;

		readonly PlayGamesLocalUser user = new PlayGamesLocalUser();

		public static bool DebugLogEnabled { get; set; }
		public static PlayGamesClientConfiguration Configuration { get; private set; }

		public static PlayGamesPlatform Instance
		{
			get
			{
				if (instance == null)
					instance = new PlayGamesPlatform();
				return instance;
			}
		}

		public ILocalUser localUser
		{
			get { return user; }
		}

		// Test entry only: the account that sign-in answers with; null (the default) makes sign-in fail. The next Activate starts signed out.
		public static void SetTestAccount(string id, string userName)
		{
			testId = id;
			testUserName = userName;
			instance = null;
		}

		public static void InitializeInstance(PlayGamesClientConfiguration configuration)
		{
			Configuration = configuration;
		}

		public static PlayGamesPlatform Activate()
		{
			Social.Active = Instance;
			return Instance;
		}

		class PlayGamesLocalUser : ILocalUser
		{
			public bool authenticated { get; private set; }
			public string userName { get; private set; } = "";
			public string id { get; private set; } = "";

			public void Authenticate(Action<bool> callback)
			{
				authenticated = testId != null;
				if (authenticated)
				{
					id = testId;
					userName = testUserName ?? "";
				}
				if (callback != null)
					callback(authenticated);
			}
		}
	}
}
