// Stand-in for the game's own server (not rebuilt): a loopback HTTP server that answers the paths LGServerCommunication sends, keeping accounts, saves and photos.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;

namespace GameServer
{
	public class Photo
	{
		public string Data { get; set; }
		public string UserName { get; set; }
		public string Country { get; set; }
		public string Longitude { get; set; }
		public string Latitude { get; set; }
		public long Time { get; set; }
	}

	public class Account
	{
		public int AccountId { get; set; }
		public string RefreshToken { get; set; }
		public string AccessToken { get; set; }
		public string UserName { get; set; }
		public string SecondaryId { get; set; }
		public string PlayerProfile { get; set; }
		public string HotelProfile { get; set; }
		public string BackupPlayerProfile { get; set; }
		public string BackupHotelProfile { get; set; }
		public Photo Photo { get; set; }
	}

	public class LocalGameServer
	{
		const int ChecksumMismatch = 703;
		const int UnknownError = 705;
		const int AccessTokenInvalid = 707;
		public const int MaxUsernameLength = 20;

		static readonly HashSet<string> Paths = new HashSet<string>
		{
			"/login", "/getResult", "/serverInfo", "/getProfile", "//getVisitProfile", "/saveProfile", "/backupProfile", "/deleteProfile",
			"/getUserItems", "/useItem", "/receipt/verify/google", "/sendSupportEmail", "/savePhoto", "/getPhoto", "/getDailyPhoto",
			"/getPhotoCollection", "/findLinkAccount", "/bindAccount", "/changeUsername", "/logout"
		};

		readonly object sync = new object();
		HttpListener listener;
		Task loop;
		List<Account> accounts = new List<Account>();
		Dictionary<string, Func<Hashtable>> results = new Dictionary<string, Func<Hashtable>>();
		Hashtable gameData = new Hashtable();
		string gameDataChecksum = Checksum(new Hashtable());

		public int Port { get; private set; }
		public string Folder { get; private set; }
		public Func<DateTimeOffset> Clock { get; set; } = () => DateTimeOffset.UtcNow;
		public List<Hashtable> SupportEmails { get; } = new List<Hashtable>();

		public int ServerTime { get { return (int)Clock().ToUnixTimeSeconds(); } }

		string AccountsFile { get { return Folder == null ? null : Path.Combine(Folder, "accounts.json"); } }

		public void Start(int port, string folder = null)
		{
			Port = port;
			Folder = folder;
			lock (sync)
			{
				accounts = new List<Account>();
				if (AccountsFile != null && File.Exists(AccountsFile))
				{
					accounts = JsonSerializer.Deserialize<List<Account>>(File.ReadAllText(AccountsFile));
				}
			}
			listener = new HttpListener();
			listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
			listener.Start();
			loop = Task.Run(Listen);
		}

		public void Stop()
		{
			if (listener == null)
			{
				return;
			}
			listener.Close();
			loop.Wait();
			listener = null;
		}

		// Tables by name ("Levels" or "Levels.csv") to CSV text, served to the game as base64 in game_data.
		public void SetGameData(IDictionary<string, string> tables)
		{
			lock (sync)
			{
				gameData = new Hashtable();
				foreach (KeyValuePair<string, string> table in tables)
				{
					string key = table.Key.Contains('.') ? table.Key : table.Key + ".csv";
					gameData[key] = Convert.ToBase64String(Encoding.UTF8.GetBytes(table.Value));
				}
				gameDataChecksum = Checksum(gameData);
			}
		}

		// Another player, e.g. for visiting; profiles are the plain save strings.
		public Account AddAccount(string userName, string playerProfile, string hotelProfile)
		{
			lock (sync)
			{
				Account account = NewAccount(NewToken());
				account.UserName = userName;
				account.PlayerProfile = Base64(playerProfile);
				account.HotelProfile = Base64(hotelProfile);
				Persist();
				return account;
			}
		}

		public Account FindAccount(int accountId)
		{
			lock (sync)
			{
				return accounts.Find(a => a.AccountId == accountId);
			}
		}

		async Task Listen()
		{
			while (true)
			{
				HttpListenerContext context;
				try
				{
					context = await listener.GetContextAsync();
				}
				catch (Exception)
				{
					return;
				}
				try
				{
					Handle(context);
				}
				catch (Exception e)
				{
					try
					{
						Reply(context, 500, Error(e.Message, UnknownError));
					}
					catch (Exception)
					{
					}
				}
			}
		}

		void Handle(HttpListenerContext context)
		{
			string raw = context.Request.RawUrl;
			int question = raw.IndexOf('?');
			string path = question < 0 ? raw : raw.Substring(0, question);
			// The assets_url it hands out: every bundle (and the manifest) answers as an empty file, so bundles load as placeholders.
			if (path.StartsWith("/assets/"))
			{
				context.Response.StatusCode = 200;
				context.Response.ContentLength64 = 0;
				context.Response.Close();
				return;
			}
			Hashtable data = null;
			using (StreamReader reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
			{
				string body = reader.ReadToEnd();
				if (body.Length > 0)
				{
					data = JSON.JsonDecode(body) as Hashtable;
				}
			}
			Hashtable answer;
			lock (sync)
			{
				answer = Answer(path, context.Request.QueryString, data);
			}
			if (answer == null)
			{
				Reply(context, 404, Error("Unknown request " + path, 0));
			}
			else
			{
				Reply(context, 200, answer);
			}
		}

		static void Reply(HttpListenerContext context, int status, Hashtable answer)
		{
			byte[] bytes = Encoding.UTF8.GetBytes(JSON.JsonEncode(answer));
			context.Response.StatusCode = status;
			context.Response.ContentType = "application/json";
			context.Response.ContentLength64 = bytes.Length;
			context.Response.OutputStream.Write(bytes, 0, bytes.Length);
			context.Response.Close();
		}

		Hashtable Answer(string path, System.Collections.Specialized.NameValueCollection query, Hashtable data)
		{
			if (!Paths.Contains(path))
			{
				return null;
			}
			if (data != null && Checksum(data) != data["checksum"] as string)
			{
				return Error("Checksum mismatch.", ChecksumMismatch);
			}
			switch (path)
			{
			case "/login":
				return Login(data);
			case "/getResult":
				Func<Hashtable> result;
				string viewToken = query["view_token"];
				if (viewToken == null || !results.TryGetValue(viewToken, out result))
				{
					return Error("Unknown view token.", UnknownError);
				}
				return result();
			case "/serverInfo":
				return new Hashtable { { "server_time", ServerTime } };
			}
			if (data == null)
			{
				return null;
			}
			Account account = accounts.Find(a => a.AccountId.Equals(data["accountID"]));
			if (account == null || account.AccessToken == null || account.AccessToken != data["accessToken"] as string)
			{
				return Error("Access token is invalid.", AccessTokenInvalid);
			}
			switch (path)
			{
			case "/getProfile":
				return Profile(account);
			case "//getVisitProfile":
				Account visited = accounts.Find(a => a.AccountId.Equals(data["visit_account_id"]));
				if (visited == null || visited.PlayerProfile == null || visited.HotelProfile == null)
				{
					return Error("No such profile.", 0);
				}
				return Profile(visited);
			case "/saveProfile":
				if (data.ContainsKey("player_data"))
				{
					account.PlayerProfile = data["player_data"] as string;
				}
				if (data.ContainsKey("hotel_data"))
				{
					account.HotelProfile = data["hotel_data"] as string;
				}
				return Saved();
			case "/backupProfile":
				account.BackupPlayerProfile = account.PlayerProfile;
				account.BackupHotelProfile = account.HotelProfile;
				return Saved();
			case "/deleteProfile":
				account.PlayerProfile = null;
				account.HotelProfile = null;
				return Saved();
			case "/getUserItems":
				// Receipts are never verified here, so there are no bought items to hand out.
				return new Hashtable { { "items", new ArrayList() } };
			case "/useItem":
				return Error("No such item.", 0);
			case "/receipt/verify/google":
				string receiptToken = NewToken();
				results[receiptToken] = () => new Hashtable { { "view_state", "ready" }, { "status", "invalid" } };
				return new Hashtable { { "view_token", receiptToken } };
			case "/sendSupportEmail":
				SupportEmails.Add(data);
				return new Hashtable();
			case "/savePhoto":
				account.Photo = new Photo
				{
					Data = data["photo"] as string,
					UserName = data["user_name"] as string,
					Country = data["country"] as string,
					Longitude = data["longitude"] as string,
					Latitude = data["latitude"] as string,
					Time = ServerTime
				};
				return Saved();
			case "/getPhoto":
				Account owner = accounts.Find(a => a.AccountId.Equals(data["photo_id"]) && a.Photo != null);
				if (owner == null)
				{
					return Error("No such photo.", 0);
				}
				return new Hashtable { { "photo_id", owner.AccountId }, { "data", owner.Photo.Data }, { "user_name", owner.Photo.UserName } };
			case "/getDailyPhoto":
				Account latest = accounts.Where(a => a.Photo != null).OrderByDescending(a => a.Photo.Time).ThenByDescending(a => a.AccountId).FirstOrDefault();
				if (latest == null)
				{
					return new Hashtable { { "results", 0 } };
				}
				return new Hashtable { { "results", 1 }, { "data", latest.Photo.Data }, { "user_name", latest.Photo.UserName } };
			case "/getPhotoCollection":
				Hashtable photos = new Hashtable();
				foreach (Account a in accounts.Where(a => a.Photo != null))
				{
					photos[a == account ? "my_photo" : a.AccountId.ToString(CultureInfo.InvariantCulture)] = new Hashtable
					{
						{ "photo_id", a.AccountId },
						{ "user_name", a.Photo.UserName },
						{ "country", a.Photo.Country },
						{ "longitude", a.Photo.Longitude },
						{ "latitude", a.Photo.Latitude }
					};
				}
				return new Hashtable { { "photos", photos } };
			case "/findLinkAccount":
				Account linked = accounts.Find(a => a.SecondaryId != null && a.SecondaryId == data["secondaryID"] as string);
				if (linked == null)
				{
					return new Hashtable { { "result", 0 } };
				}
				return new Hashtable { { "result", 1 }, { "refresh_token", linked.RefreshToken } };
			case "/bindAccount":
				string secondaryId = data["secondaryID"] as string;
				if (string.IsNullOrEmpty(secondaryId) || accounts.Exists(a => a != account && a.SecondaryId == secondaryId))
				{
					return Error("The account cannot be bound.", 0);
				}
				account.SecondaryId = secondaryId;
				account.UserName = data["user_name"] as string;
				return Saved();
			case "/changeUsername":
				string name = data["username"] as string;
				if (string.IsNullOrWhiteSpace(name) || name.Length > MaxUsernameLength)
				{
					return Error("Invalid username.", 0);
				}
				account.UserName = name;
				Persist();
				return new Hashtable { { "user_name", name } };
			case "/logout":
				account.AccessToken = null;
				return Saved();
			}
			return null;
		}

		Hashtable Login(Hashtable data)
		{
			if (data == null)
			{
				return Error("Missing login data.", UnknownError);
			}
			string refreshToken = data["refresh_token"] as string;
			Account account = refreshToken == null ? null : accounts.Find(a => a.RefreshToken == refreshToken);
			if (account == null)
			{
				// A refresh token this server does not know (e.g. a memory store after a restart) opens a new account under it, since the client keeps sending the token it saved.
				account = NewAccount(refreshToken ?? NewToken());
			}
			account.AccessToken = NewToken();
			Persist();
			string viewToken = NewToken();
			results[viewToken] = () => LoginResult(account);
			return new Hashtable { { "client_login_timeout", 30 }, { "view_token", viewToken }, { "refresh_token", account.RefreshToken } };
		}

		Hashtable LoginResult(Account account)
		{
			return new Hashtable
			{
				{ "view_state", "ready" },
				{ "access_token", account.AccessToken },
				{ "account_id", account.AccountId },
				{ "assets_url", "127.0.0.1:" + Port + "/assets/" },
				{ "assets_version", 1 },
				{ "user_name", account.UserName },
				{ "secondary_id", account.SecondaryId },
				{ "server_info", new Hashtable { { "server_time", ServerTime } } },
				{ "player_profile", account.PlayerProfile },
				{ "hotel_profile", account.HotelProfile },
				{ "game_data", gameData },
				{ "game_data_checksum", gameDataChecksum }
			};
		}

		static Hashtable Profile(Account account)
		{
			return new Hashtable { { "player_profile", account.PlayerProfile }, { "hotel_profile", account.HotelProfile } };
		}

		Hashtable Saved()
		{
			Persist();
			return new Hashtable();
		}

		Account NewAccount(string refreshToken)
		{
			int id = accounts.Count == 0 ? 1 : accounts.Max(a => a.AccountId) + 1;
			Account account = new Account { AccountId = id, RefreshToken = refreshToken, UserName = "Player" + id };
			accounts.Add(account);
			return account;
		}

		void Persist()
		{
			if (AccountsFile != null)
			{
				Directory.CreateDirectory(Folder);
				File.WriteAllText(AccountsFile, JsonSerializer.Serialize(accounts));
			}
		}

		static Hashtable Error(string message, int code)
		{
			Hashtable error = new Hashtable { { "error", message } };
			if (code != 0)
			{
				error["error_code"] = code;
			}
			return error;
		}

		static string NewToken()
		{
			return Convert.ToHexString(RandomNumberGenerator.GetBytes(16)).ToLowerInvariant();
		}

		static string Base64(string text)
		{
			return text == null ? null : Convert.ToBase64String(Encoding.UTF8.GetBytes(text));
		}

		static string Reverse(string text)
		{
			char[] chars = text.ToCharArray();
			Array.Reverse(chars);
			return new string(chars);
		}

		// The client's checksum: every value but "checksum" in ordinal key order, then its salt, as lower-case hex SHA-1.
		static string Checksum(Hashtable data)
		{
			StringBuilder text = new StringBuilder();
			foreach (string key in data.Keys.Cast<string>().OrderBy(k => k, StringComparer.Ordinal))
			{
				if (key != "checksum")
				{
					text.Append(Convert.ToString(data[key], CultureInfo.InvariantCulture));
				}
			}
			text.Append("CHECKSUM_SALT_PART_1").Append(Reverse("CHECKSUM_SALT_PART_2")).Append("CHECKSUM_SALT_PART_3");
			return Convert.ToHexString(SHA1.HashData(Encoding.UTF8.GetBytes(text.ToString()))).ToLowerInvariant();
		}
	}
}
