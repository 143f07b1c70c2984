/*
 * Talks to the game's HTTP server: it builds request URLs from inspector settings, signs POST
 * bodies with a salted SHA1 checksum, sends them in coroutines and turns each reply into an
 * LGResponse. Login sends a request, then polls getResult with the returned view token until the
 * server reports "ready", and stores the access token and account data. After that, authenticated
 * calls add the account id and token to their post data. ParseResponse maps server error codes to
 * forced logouts, and LGFailStyle plus a shared failure counter decide whether transport failures
 * also log out. Profile saves are buffered, flushed every few seconds and mirrored into
 * PlayerPrefs by the nested request classes so they can be replayed later.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DisableLogging;

namespace NORBERIO.Network
{
	/// <summary>
	/// Singleton owning all server traffic; Init must have run before RequestURL is read, because
	/// the URL uses only the private copies made there.
	/// </summary>
	public class LGServerCommunication : LGSingleton<LGServerCommunication> 
	{
		/// <summary>
		/// Default resolves to the development server in debug builds and to production otherwise;
		/// the two Force values ignore the build type.
		/// </summary>
		public enum LGServerType
		{
			Default,
			ForceLive,
			ForceDevelopment
		} //END LGServerType

		public enum LGServerState 
		{
			None,
			Authenticated
		} //END LGServerState

		public enum LGLinkedState
		{
			None,
			Linked
		}

		public LGServerType ServerType;
		public bool ForceLogin;
		public bool ForceLoginSavesEnabled;
		public int ForceAccountID;
		
		/// <summary>
		/// Inspector-editable endpoint settings; Init copies them once into the private fields
		/// below, so changing these afterwards has no effect on requests.
		/// </summary>
		public string ProductionServer = "production.gameserver.example";
		public string DevelopmentServer = "development.gameserver.example";
		public int ProductionPort = 8080;
		public int DevelopmentPort = 8080;
		public string Protocol = "http";
		string productionServer;
		string developmentServer;
		int productionPort;
		int developmentPort;
		string protocol;
		/// <summary>
		/// Example: a debug build with ServerType Default gives true; a release build with Default
		/// gives false; ForceDevelopment gives true in any build.
		/// </summary>
		bool UseDevelopment { get { return (Debug.isDebugBuild && ServerType == LGServerType.Default) || ServerType == LGServerType.ForceDevelopment; } }
		
		string accessToken;
		int accountID;
		string username;
		string assetsURL;
		int assetsVersion;
		/// <summary>
		/// Seconds Result keeps polling before giving up and retrying login; Login overwrites it
		/// with the server's client_login_timeout before polling starts.
		/// </summary>
		float clientLoginTimeout = 30f;
		
		public int AccountID { get { return accountID; } }
		public string Username { get { return username; } set { username = value; } }
		public string AssetsURL { get { return assetsURL; } }
		public int AssetsVersion { get { return assetsVersion; } }
		public string RequestURL { get { return UseDevelopment ? protocol + "://" + developmentServer + ":" + developmentPort + "/" : protocol + "://" + productionServer + ":" + productionPort + "/"; } }
		
		/// <summary>
		/// Number of consecutive SilentTrack failures after which CheckForFail asks for a logout.
		/// </summary>
		private const int SilentFailsAllowed = 3;
		/// <summary>
		/// Seconds between SaveProfileCheck runs, used for both the first delay and the repeat
		/// rate.
		/// </summary>
		private const int SaveProfileInterval = 5;

		public GameObject LinkButton;
		public UILocalize LinkDescription;

		public bool isLinking = false;
		/// <summary>
		/// Coroutine that clears the UI stack, shows the large activity indicator, and after ten
		/// seconds clears isLinking and broadcasts CloseLinkAccount.
		/// </summary>
		IEnumerator Linking()
		{
			UIElement.PopToBase();
			isLinking = true;
			Handheld.SetActivityIndicatorStyle(AndroidActivityIndicatorStyle.Large);
			Handheld.StartActivityIndicator();
			
			Messenger.Broadcast("OpenConfirmDim");
			yield return new WaitForSeconds(10);
			
			isLinking = false;
			Messenger.Broadcast("CloseLinkAccount");
			
		}
		
		/// <summary>
		/// Only NoError is explicitly 0; the rest count up from 700, so AccountBanned is 701 and
		/// AccessTokenInvalid is 707, and these must match the codes the server sends.
		/// </summary>
		public enum LGErrorCode
		{
			NoError = 0,
			ClientNotAuthenticated = 700,
			AccountBanned,
			ClientVersionOutOfDate,
			ChecksumMismatch,
			AccountMaintenance,
			ServerMaintenance,
			UnkownError,
			AccessTokenInvalid
		}
		
		/// <summary>
		/// Chooses how CheckForFail treats a failed request: All logs out at once, SilentTrack logs
		/// out after SilentFailsAllowed failures in a row, SilentForget never logs out.
		/// </summary>
		public enum LGFailStyle
		{
			All,
			SilentTrack,
			SilentForget
		}

		public class LGError
		{
			public string Error;
			public int ErrorCode;
			public int ResponseCode;
		} //END LGError

		/// <summary>
		/// Normal sends directly; DiscardRepeat keeps only the latest request stored; Queue sends
		/// one at a time in order; DiscardRepeatSave is not re-stored by Request but is still
		/// completed on success.
		/// </summary>
		public enum RequestMode
		{
			Normal,
			DiscardRepeat,
			Queue,
			DiscardRepeatSave
		} //END RequestMode

		/// <summary>
		/// Holds the parsed reply; Object or Array is null when the body was not that JSON shape,
		/// and Success depends only on Error being null.
		/// </summary>
		public class LGResponse
		{
			public LGError Error;
			public Hashtable Object;
			public ArrayList Array;
			public string Text;
			public bool Success { get { return Error == null; } }
		} //END LGResponse
		
		public LGServerState State { get; private set; }
		/// <summary>
		/// Shared across every request; success resets it to zero, as does a failure with
		/// LGFailStyle.All.
		/// </summary>
		private int currentSilentFails;
		/// <summary>
		/// Pending save buffer shared by SavePlayerProfile and SaveHotelProfile, so both kinds of
		/// data can travel in one saveProfile call; null means nothing to flush.
		/// </summary>
		private Hashtable saveProfileData;
		public LGLinkedState LinkedState = LGLinkedState.None;

		/// <summary>
		/// DiscardRepeats keeps at most one stored request, while QueueRqs holds several and sends
		/// them one after another.
		/// </summary>
		DiscardRepeatRequests DiscardRepeats = new DiscardRepeatRequests();
		QueueRequests QueueRqs = new QueueRequests();

		protected override void Init()
		{
			base.Init();
			
			productionServer = ProductionServer;
			developmentServer = DevelopmentServer;
			productionPort = ProductionPort;
			developmentPort = DevelopmentPort;
			protocol = Protocol;
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();
			StopAllCoroutines();
		}

		#region AccountManagement

		public delegate void LGServerCommunicationDelegate(LGResponse serverResponse);
		public delegate void LGServerCommunicationDelegateNoArgument();

		/// <summary>
		/// Sent unauthenticated (last argument false) so ParseResponse does not reject it while
		/// State is still None; on success the real result comes from polling GetResult with the
		/// returned view token.
		/// </summary>
		public void Login(LGServerCommunicationDelegate responseCallback)
		{
			Hashtable postData = new Hashtable();
			string refreshToken = PlayerPrefs.GetString("RefreshToken");	

			postData["client_version"] = Game.ClientVersion;
			postData["platform"] = GetPlatform();
			
			if (!string.IsNullOrEmpty(refreshToken))
			{
				postData["refresh_token"] = refreshToken;		
			}
			
			SendRequest("login", postData, (LGResponse loginResponse) =>
			{
				if (loginResponse.Success)
				{
					// Must be set before GetResult starts, because Result reads clientLoginTimeout
					// for its polling deadline.
					clientLoginTimeout = float.Parse(loginResponse.Object["client_login_timeout"].ToString());
					
					GetResult(loginResponse.Object["view_token"] as string, (LGResponse resultResponse) =>
					{
						if (resultResponse.Success)
						{
							// Stores the server's refresh token only when none is saved yet, so an
							// existing token is never replaced here.
							if (string.IsNullOrEmpty(PlayerPrefs.GetString("RefreshToken")) &&
							    !string.IsNullOrEmpty((string)loginResponse.Object["refresh_token"])) 
							{
								PlayerPrefs.SetString("RefreshToken", (string)loginResponse.Object["refresh_token"]);	
								PlayerPrefs.Save ();
							}
								
							State = LGServerState.Authenticated;
							accessToken = (string)resultResponse.Object["access_token"];
							// These direct casts expect the decoded JSON to hold boxed ints and
							// strings; any other type throws inside the callback.
							accountID = (int)resultResponse.Object["account_id"];
							assetsURL = (string)resultResponse.Object["assets_url"];
							assetsVersion = (int)resultResponse.Object["assets_version"];
							username = (string)resultResponse.Object["user_name"];

							// A non-null secondary_id marks the account as already linked, which
							// disables the link button and switches its description text.
							if ((string)resultResponse.Object["secondary_id"] != null)
							{
								LinkButton.GetComponent<BoxCollider>().enabled = LinkButton.GetComponent<UIButton>().isEnabled = false;
								LinkDescription.key = "LinkAccountDescriptionDisabledAndroid";
								LinkedState = LGLinkedState.Linked;
							}
							else
							{
								LinkButton.GetComponent<BoxCollider>().enabled = LinkButton.GetComponent<UIButton>().isEnabled = true;
								LinkDescription.key = "LinkAccountDescriptionEnabledAndroid";
								LinkedState = LGLinkedState.None;
							}
							
							// The periodic save flush starts only after authentication, since
							// SaveProfileCheck sends authenticated requests.
							StartSaveProfileCheck();
						}
						
						// Called whether or not the result succeeded; if the result never becomes
						// ready, Result retries login instead and this callback is not reached.
						responseCallback(resultResponse);
					});
				}
				else
				{
					responseCallback(loginResponse);
				}
			}, false);
		}

		/// <summary>
		/// StopSaveProfileCheck flushes pending saves first, while the token and Authenticated
		/// state are still set; clearing them earlier would make SendAuthenticatedRequest drop the
		/// final save.
		/// </summary>
		public void Logout()
		{
			StopSaveProfileCheck();
			accessToken = null;
			accountID = 0;
			State = LGServerState.None;
			saveProfileData = null;
		}
		#endregion
		
		private string GetPlatform()
		{
			return "android";
		}
		
		public void FindLinkAccount(string secondaryID, LGServerCommunicationDelegate responseCallback)
		{
			Hashtable postData = new Hashtable();
			postData["secondaryID"] = secondaryID;
			SendAuthenticatedRequest("findLinkAccount", postData, responseCallback);
		}
		
		public void BindAccount(string newUsername, string secondaryID, LGServerCommunicationDelegate responseCallback)
		{
			Hashtable postData = new Hashtable();
			postData["user_name"] = newUsername;
			postData["secondaryID"] = secondaryID;
			
			SendAuthenticatedRequest("bindAccount", postData, (LGResponse bindAccountResponse) =>
			                          {
				if (bindAccountResponse.Success)
				{
					username = newUsername;
				}
				
				responseCallback(bindAccountResponse);
			});
		}
		
		/// <summary>
		/// On success the stored username takes the server's returned user_name rather than the
		/// value requested.
		/// </summary>
		public void ChangeUsername(string newUsername, LGServerCommunicationDelegate responseCallback)
		{
			Hashtable postData = new Hashtable();
			postData["username"] = newUsername;
			
			SendAuthenticatedRequest("changeUsername", postData, (LGResponse changeUsernameResponse) =>
			{
				if (changeUsernameResponse.Success)
				{
					username = (string)changeUsernameResponse.Object["user_name"];
				}
				
				responseCallback(changeUsernameResponse);
			});
		}
		
		public void GetProfile(LGServerCommunicationDelegate responseCallback)
		{
			SendAuthenticatedRequest("getProfile", null, responseCallback);
		}

		public void GetVisitProfile(int visitID, LGServerCommunicationDelegate responseCallback)
		{
			Hashtable postData = new Hashtable();
			postData["visit_account_id"] = visitID;
			
			// The path includes a leading slash and is appended as written after RequestURL's
			// trailing slash.
			SendAuthenticatedRequest("/getVisitProfile", postData, responseCallback);
		}
		
		public void DeleteSaveData(LGServerCommunicationDelegate responseCallback)
		{
			SendAuthenticatedRequest("deleteProfile", null, responseCallback);
		}
		
		/// <summary>
		/// Converts the profile text to UTF-8 and then Base64, merges it into the shared buffer,
		/// and recomputes the checksum over every key in the buffer. Checksum skips the "checksum"
		/// key, so the old value does not feed into the new one. The same table is also stored
		/// through DiscardRepeats, replacing any earlier stored save.
		/// </summary>
		public void SavePlayerProfile(string playerProfileData)
		{
			byte[] base64Data = System.Text.Encoding.UTF8.GetBytes(playerProfileData);
			string base64Encoded = Convert.ToBase64String(base64Data);
			if (saveProfileData == null)
			{
				saveProfileData = new Hashtable();
			}
			saveProfileData["player_data"] = base64Encoded;
			saveProfileData["timestamp"] = Game.ServerTime;
			saveProfileData["checksum"] = Checksum(saveProfileData);
		    DiscardRepeats.AddRequest("saveProfile", saveProfileData);
		}
		
		public void SaveHotelProfile(string hotelProfileData)
		{
			byte[] base64Data = System.Text.Encoding.UTF8.GetBytes(hotelProfileData);
			string base64Encoded = Convert.ToBase64String(base64Data);
			if (saveProfileData == null)
			{
				saveProfileData = new Hashtable();
			}
			saveProfileData["hotel_data"] = base64Encoded;
			saveProfileData["timestamp"] = Game.ServerTime;
			saveProfileData["checksum"] = Checksum(saveProfileData);
		    DiscardRepeats.AddRequest("saveProfile", saveProfileData);
		}
		
		private void StartSaveProfileCheck()
		{
			// Invoked by method name, so the string must match SaveProfileCheck exactly.
			InvokeRepeating("SaveProfileCheck", SaveProfileInterval, SaveProfileInterval);
		}
		
		private void StopSaveProfileCheck()
		{
			// CancelInvoke with no argument cancels every pending Invoke on this component; the
			// direct call afterwards flushes whatever is still buffered.
			CancelInvoke();
			SaveProfileCheck();
		}
		
		private void SaveProfileCheck()
		{
			if (saveProfileData != null)
			{
				// The buffer is detached before sending, so saves that arrive during the request
				// start a fresh table instead of changing the one in flight.
				Hashtable saveProfileDataCurrentCopy = saveProfileData;
				saveProfileData = null;
				// DiscardRepeatSave skips re-storing, but on success the entry is still removed by
				// reference: this is the same table SavePlayerProfile stored, and
				// GenerateAuthenticatedPostData returns it unchanged.
				SendAuthenticatedRequest("saveProfile", saveProfileDataCurrentCopy, (LGResponse saveProfileResponse) =>
				                          {
				}, LGFailStyle.SilentForget, RequestMode.DiscardRepeatSave);
			}
		}
		
		public void BackupProfile(int profileID, LGServerCommunicationDelegate responseCallback)
		{
			Hashtable postData = new Hashtable();
			postData["profile_id"] = profileID;
			
			SendAuthenticatedRequest("backupProfile", postData, responseCallback);
		}
		
		public void GetUserItems(LGServerCommunicationDelegate responseCallback)
		{              
			// The callback runs only on success; failures are never reported to the caller.
			SendAuthenticatedRequest("getUserItems", null, (LGResponse requestResponse) =>
			                          {                                      
			                              if(requestResponse.Success)
			                              {   
			                                  responseCallback(requestResponse);   
                                      }   
			});
		}
		
		public void UseItem(int orderID, LGServerCommunicationDelegate responseCallback)
		{
			Hashtable postData = new Hashtable();
			postData["order_id"] = orderID;
			
			SendAuthenticatedRequest("useItem", postData, (LGResponse requestResponse) =>
			                          {                                      
			                              if(requestResponse.Success)
			                              {   
			                                  responseCallback(requestResponse);   
                                      }   
			});
		}

		public void VerifyReceipt(Hashtable receiptData, LGServerCommunicationDelegate responseCallback)
		{
			// Writes the account id into the caller's table before sending.
			receiptData["accountID"] = accountID;
			
			// Like Login, the final outcome comes from polling GetResult with the returned view
			// token; failures of the first request go straight to the callback.
			SendAuthenticatedRequest("receipt/verify/google", receiptData, (LGResponse requestResponse) =>
			{
				if (requestResponse.Success)
				{
					GetResult(requestResponse.Object["view_token"] as string, (LGResponse resultResponse) =>
					{
						responseCallback(resultResponse);
					});
				}
				else
				{					
					responseCallback(requestResponse);
				}
			});
		}

		public void SendSupportEmail(string emailSubject, string emailBody, string secondAddress, LGServerCommunicationDelegate responseCallback)
		{
			Hashtable postData = new Hashtable();
			postData["subject"] = emailSubject;
			postData["emailbody"] = emailBody;
			
			if (secondAddress != null)
			{
				postData["secondAddress"] = secondAddress;
			}

			// SilentForget means a failure here never triggers a logout.
			SendAuthenticatedRequest("sendSupportEmail", postData, responseCallback, LGFailStyle.SilentForget);
		}
		
		public void SavePhoto(string photo, LGServerCommunicationDelegate responseCallback)
		{
			StartCoroutine(GetLocation(photo, responseCallback));	
		}
		
		/// <summary>
		/// Waits one frame, starts location services and polls every frame until they run or fail.
		/// It then reverse-geocodes the coordinates and sends savePhoto only when the geocode
		/// status is OK. If location is disabled or fails, or the geocode fails, nothing is sent
		/// and the callback is never called.
		/// </summary>
		private IEnumerator GetLocation(string photo, LGServerCommunicationDelegate responseCallback)
		{
			yield return null;
			
			if(Input.location.isEnabledByUser)
			{
				Input.location.Start();
		
				while(Input.location.status != LocationServiceStatus.Running) 
				{
					if(Input.location.status == LocationServiceStatus.Failed) 
					{
						Debug.Log("Unable to determine device location");
						break;
					}
					
					yield return null;
				}
				
				if(Input.location.status == LocationServiceStatus.Running) 
				{
					LocationInfo coordinates = Input.location.lastData;

					Hashtable postData = new Hashtable();			
					postData["photo"] = photo;
					postData["longitude"] = coordinates.longitude.ToString();
					postData["latitude"] = coordinates.latitude.ToString();				
					// The user_name field carries the hotel name read from the save manager.
					postData["user_name"] = MonoSingleton<SaveManager>.Instance.Get<string>("HotelName");
					string requestCountry = "https://maps.googleapis.com/maps/api/geocode/json?latlng=" + coordinates.latitude + "," + coordinates.longitude;
					
					WWW www = new WWW(requestCountry);
					
					yield return www;

					if(null == www.error)
					{
						Hashtable hashtable = JSON.JsonDecode(www.text) as Hashtable;
						if(((string)hashtable["status"]).Equals("OK"))
						{					
							ArrayList response = hashtable["results"] as ArrayList;
							// Only the first geocode result is inspected; its first address
							// component whose first type is "country" supplies the country field.
							hashtable = response[0] as Hashtable;
							response = hashtable["address_components"] as ArrayList;
													
							for(int i = 0; i < response.Count; ++i)
							{
								hashtable = response[i] as Hashtable;
								ArrayList typesArray = hashtable["types"] as ArrayList;
								if(typesArray[0].Equals("country"))
								{
									postData["country"] = (string)hashtable["long_name"];
									break;
								}
							}
							
							SendAuthenticatedRequest("savePhoto", postData, responseCallback);
						}
					}
				}

				// Runs on every path once location was started, whether or not the photo was sent.
				Input.location.Stop();
			}
		}
		
		public void GetPhoto(int photoID, LGServerCommunicationDelegate responseCallback)
		{
			Hashtable postData = new Hashtable();					
			postData["photo_id"] = photoID;
			
			SendAuthenticatedRequest("getPhoto", postData, responseCallback);
		}

		public void GetDailyPhoto(string date, LGServerCommunicationDelegate responseCallback)
		{
			Hashtable postData = new Hashtable();					
			postData["date"] = date;
			
			SendAuthenticatedRequest("getDailyPhoto", postData, responseCallback);
		}
		
		public void GetPhotoCollection(LGServerCommunicationDelegate responseCallback)
		{
			SendAuthenticatedRequest("getPhotoCollection", null, responseCallback);
		}

		#region BaseServerCalls

		/// <summary>
		/// Does nothing when not authenticated, and the callback is not called in that case.
		/// Otherwise it adds version, platform and credentials to postData.
		/// </summary>
		public void SendAuthenticatedRequest(string appendURL, Hashtable postData, LGServerCommunicationDelegate responseCallback, LGFailStyle failStyle = LGFailStyle.All, RequestMode mode = RequestMode.Normal)
		{
			if (State == LGServerState.Authenticated)
			{
				postData = GenerateAuthenticatedPostData(postData);
				SendRequest(appendURL, postData, responseCallback, true, failStyle, mode);
			}
		}
		
		/// <summary>
		/// isAuthenticated defaults to true, so unauthenticated calls such as Login must pass false
		/// explicitly.
		/// </summary>
		public void SendRequest(string appendURL, Hashtable postData, LGServerCommunicationDelegate responseCallback, bool isAuthenticated = true, LGFailStyle failStyle = LGFailStyle.All, RequestMode mode = RequestMode.Normal)
		{
			StartCoroutine(Request(appendURL, postData, responseCallback, isAuthenticated, failStyle, mode));
		}

		public void GetResult(string viewToken, LGServerCommunicationDelegate responseCallback)
		{
			StartCoroutine(Result(viewToken, responseCallback));
		}
		
		/// <summary>
		/// Polls getResult once a second with a GET request. ParseResponse runs the callback
		/// synchronously, so resultComplete is already set when it is checked below. Replies that
		/// are not ready, and failed replies, keep the loop going, but they count as SilentTrack
		/// failures, so three failures in a row log the player out.
		/// </summary>
		private IEnumerator Result(string viewToken, LGServerCommunicationDelegate responseCallback)
		{
			DateTimeOffset loginStartTime = DateTimeOffset.Now;
			
			string sendURL = RequestURL + "getResult?view_token=" + viewToken;
			
			bool resultComplete = false;
			while (true)
			{
				HTTP.Request sentRequest = new HTTP.Request("GET", sendURL);
				sentRequest.Send();

				while (!sentRequest.isDone)
				{
					yield return null;
				}
				
				ParseResponse(sentRequest, (LGResponse requestResponse) =>
				              {
					if (requestResponse.Success)
					{
						string viewState = requestResponse.Object["view_state"] as string;
						if (viewState.Equals("ready"))
						{
							responseCallback(requestResponse);
							resultComplete = true;
						}
					}
				}, false, null, LGFailStyle.SilentTrack);
				
				if (resultComplete)
				{
					break;
				}
				
				// Example: with a 30-second timeout, about 30 polls happen before
				// Game.AttemptLogin is called and polling stops without calling the callback.
				if ((DateTimeOffset.Now - loginStartTime).TotalSeconds > clientLoginTimeout)
				{
					FindObjectOfType<Game>().AttemptLogin();
					break;
				}
				
				yield return new WaitForSeconds(1);
			}
		}

		/// <summary>
		/// Signs the body, records DiscardRepeat or Queue requests in their stores, sends the
		/// request, waits for it to finish, then parses the reply. Completion bookkeeping runs only
		/// when ParseResponse returns true.
		/// </summary>
		private IEnumerator Request(string appendURL, Hashtable postData, LGServerCommunicationDelegate responseCallback, bool isAuthenticated = true, LGFailStyle failStyle = LGFailStyle.All, RequestMode mode = RequestMode.Normal)
		{
			string sendURL = RequestURL + appendURL;
			HTTP.Request sentRequest;
			if (postData == null)
			{
				sentRequest = new HTTP.Request("POST", sendURL);
			}
			else
			{
				// Mutates the caller's table; the authenticated fields were added earlier, so they
				// are covered by the checksum.
				postData["checksum"] = Checksum(postData);
				sentRequest = new HTTP.Request("POST", sendURL, postData);
			}

			//Action Handling
			if(mode == RequestMode.DiscardRepeat)
			{
				DiscardRepeats.AddRequest(appendURL, postData);
			}
			else if(mode == RequestMode.Queue)
			{
				// False means another queued request is still pending; this one stays stored and
				// is sent later by CompleteRequest.
				if(!QueueRqs.AddRequest(appendURL, postData))
				{
					yield break;
				}
			}

			// The token is captured before sending, so an AccessTokenInvalid reply to a request
			// from an older session can be recognised and ignored.
			string cachedAccessToken = accessToken;

			sentRequest.Send();
			while (!sentRequest.isDone)
			{
				yield return null;
			}
			
			// A failed stored request is not completed, so it stays in its store and in
			// PlayerPrefs.
			if(ParseResponse(sentRequest, responseCallback, isAuthenticated, cachedAccessToken, failStyle))
			{
				if(mode == RequestMode.DiscardRepeat || mode == RequestMode.DiscardRepeatSave)
				{
					DiscardRepeats.CompleteRequest(postData);
				}
				else if(mode == RequestMode.Queue)
				{
					QueueRqs.CompleteRequest(postData);
				}
			}
		}

		/// <summary>
		/// Sorts the keys ordinally, concatenates each value's ToString except "checksum", appends
		/// three fixed fragments (the middle one reversed) and returns the SHA1 hash. Example:
		/// {"b":2,"a":"x"} hashes "x2" followed by the fragments. Ordinal sorting puts "Z" before
		/// "a". Keys must be strings, or the foreach cast throws.
		/// </summary>
		public string Checksum(Hashtable postData)
		{
			string checksumAppend = string.Empty;
			
			SortedDictionary<string, object> sortedPostData = new SortedDictionary<string, object>(StringComparer.Ordinal);
			foreach (string key in postData.Keys)
			{
				sortedPostData.Add(key, postData[key]);
			}
			
			foreach (string key in sortedPostData.Keys)
			{
				if (!key.Equals("checksum"))
				{
					checksumAppend += sortedPostData[key].ToString();
				}
			}
			
			checksumAppend += GeneralUtils.Reverse(GeneralUtils.Reverse("CHECKSUM_SALT_PART_1"));
			checksumAppend += GeneralUtils.Reverse("CHECKSUM_SALT_PART_2");
			checksumAppend += GeneralUtils.Reverse(GeneralUtils.Reverse("CHECKSUM_SALT_PART_3"));
			return GeneralUtils.SHA1Hash(checksumAppend);
		}

		//Helper fucntions
		//ParseResponse returns true is request was succesful false otherwise
		private bool ParseResponse(HTTP.Request sentRequest, LGServerCommunicationDelegate responseCallback, bool isAuthenticated, string cachedAccessToken, LGFailStyle failStyle)
		{
			LGResponse serverResponse = new LGResponse();
			
			// State can be None here when Logout ran while the request was in flight.
			if (isAuthenticated && State == LGServerState.None)
			{
				LGError responseError = new LGError();
				responseError.Error = "Client is not authenticated.";
				responseError.ErrorCode = (int)LGErrorCode.ClientNotAuthenticated;
				serverResponse.Error = responseError;
				
				if (responseCallback != null)
				{
					responseCallback(serverResponse);
				}
				
				return false;
			}
			
			// No response means a transport failure; ResponseCode stays 0, so it takes the
			// CheckForFail branch below.
			if (sentRequest.response == null)
			{
				LGError responseError = new LGError();
				responseError.Error = sentRequest.exception.Message;
				responseError.ErrorCode = (int)LGErrorCode.UnkownError;
				serverResponse.Error = responseError;
			}
			else
			{
				HTTP.Response requestResponse = sentRequest.response;
				
				// The Object and Array accessors throw InvalidCastException when the JSON top
				// level is the other shape; catching it leaves that field null.
				try
				{
					serverResponse.Object = requestResponse.Object;
				}
				catch (InvalidCastException) { }
				
				try
				{
					serverResponse.Array = requestResponse.Array;
				}
				catch (InvalidCastException) { }
				
				serverResponse.Text = requestResponse.Text;
				
				LGError responseError = new LGError();
				responseError.ResponseCode = requestResponse.status;
				
				if (serverResponse.Object != null)
				{
					if (requestResponse.Object.ContainsKey("error_code"))
					{
						responseError.ErrorCode = (int)requestResponse.Object["error_code"];
					}
					if (requestResponse.Object.ContainsKey("error"))
					{
						responseError.Error = requestResponse.Object["error"] as string;
					}
				}
				
				// Success needs all three: no error text, error code 0 and HTTP 200. Example:
				// status 200 with error_code 705 is treated as a failure.
				if (string.IsNullOrEmpty(responseError.Error) && responseError.ErrorCode == 0 && responseError.ResponseCode == 200)
				{
					serverResponse.Error = null;
				}
				else
				{
					serverResponse.Error = responseError;
				}
			}
			
			if (responseCallback != null)
			{
				responseCallback(serverResponse);
			}
		
			if (!serverResponse.Success)
			{				
				// With status 200 the server itself reported the error, so its code picks the
				// handling; other statuses are treated as connection failures.
				if (serverResponse.Error.ResponseCode == 200)
				{
					if (serverResponse.Error.ErrorCode == (int)LGErrorCode.AccountBanned)
					{
						MonoSingleton<SceneManager>.Instance.LogoutWithError(string.Format(Utils.Localize("ServerErrorAccountBanned"), "support@gamestudio.example"), false);
					}
					else if (serverResponse.Error.ErrorCode == (int)LGErrorCode.ClientVersionOutOfDate)
					{
						MonoSingleton<SceneManager>.Instance.LogoutWithError(Utils.Localize("ServerErrorClientVersionOutOfDateAndroid"), true);
					}
					else if (serverResponse.Error.ErrorCode == (int)LGErrorCode.ChecksumMismatch)
					{
						MonoSingleton<SceneManager>.Instance.LogoutWithError(Utils.Localize("ServerErrorReconnect"), false);
					}
					else if (serverResponse.Error.ErrorCode == (int)LGErrorCode.AccountMaintenance)
					{
						MonoSingleton<SceneManager>.Instance.LogoutWithError(Utils.Localize("ServerErrorAccountMaintenance"), false);
					}
					else if (serverResponse.Error.ErrorCode == (int)LGErrorCode.ServerMaintenance)
					{
						MonoSingleton<SceneManager>.Instance.LogoutWithError(Utils.Localize("ServerErrorServerMaintenance"), false);
					}
					else if (serverResponse.Error.ErrorCode == (int)LGErrorCode.UnkownError)
					{
						if (CheckForFail(failStyle))
						{
							MonoSingleton<SceneManager>.Instance.LogoutWithError(Utils.Localize("ServerErrorReconnect"), false);
						}
					}
					else if (serverResponse.Error.ErrorCode == (int)LGErrorCode.AccessTokenInvalid)
					{
						// Logs out only if the token has not changed since the request was sent; a
						// newer login makes the stale failure harmless.
						if (accessToken.Equals(cachedAccessToken))
						{
							Game.networkSavesEnabled = false;

							//Clear all repeat local data on fail
							string prefsDiscardRepeat = "DiscardRepeat";
							string prefsDiscardRepeatType = "DiscardRepeatType";
							string prefsDiscardRepeatStart = "DiscardRepeatStart";
							string prefsDiscardRepeatEnd = "DiscardRepeatEnd";
							int count = PlayerPrefs.GetInt(prefsDiscardRepeatEnd);
							PlayerPrefs.DeleteKey(prefsDiscardRepeat + count.ToString());
							PlayerPrefs.DeleteKey(prefsDiscardRepeatType + count.ToString());
							PlayerPrefs.DeleteKey(prefsDiscardRepeatStart);
							PlayerPrefs.DeleteKey(prefsDiscardRepeatEnd);
							PlayerPrefs.Save();

							MonoSingleton<SceneManager>.Instance.LogoutWithError(Utils.Localize("ServerErrorAccessTokenInvalid"), false);
						}
					}
				}
				else
				{
					if (CheckForFail(failStyle))
					{
						MonoSingleton<SceneManager>.Instance.LogoutWithError(Utils.Localize("ServerErrorReconnect"), false);
					}
				}

				return false;
			}

			currentSilentFails = 0;
			return true;
		}
		
		/// <summary>
		/// Example with SilentTrack: the first two failures return false and the third returns
		/// true. The counter is not reset on that path, so later SilentTrack failures keep
		/// returning true until a success or a failure with LGFailStyle.All resets it.
		/// </summary>
		private bool CheckForFail(LGFailStyle failStyle)
		{
			bool result = false;
			
			switch (failStyle)
			{
			case LGFailStyle.All:
				currentSilentFails = 0;
				result = true;
				break;
			case LGFailStyle.SilentTrack:
				++currentSilentFails;
				if (currentSilentFails >= SilentFailsAllowed)
				{
					result = true;
				}
				break;
			case LGFailStyle.SilentForget:
				result = false;
				break;
			default:
				result = true;
				break;
			}
			
			return result;
		}

		/// <summary>
		/// Mutates and returns the given table, or creates one for null. Credentials are added only
		/// when authenticated; otherwise just version and platform are set and an error is logged.
		/// </summary>
		private Hashtable GenerateAuthenticatedPostData(Hashtable postData = null)
		{
			if (postData == null)
			{
				postData = new Hashtable();
			}
			
			postData["client_version"] = Game.ClientVersion;
			postData["platform"] = GetPlatform();
			
			if (State == LGServerState.Authenticated)
			{
				postData["accountID"] = accountID;
				postData["accessToken"] = accessToken;
			}
			else
			{
				Debug.LogError("LGServerCommunication::GenerateAuthenticatedPostData(void): Attempted to make an authentication-required server request without authentication.");
			}
			
			return postData;
		}
		#endregion
	
		/// <summary>
		/// Resends every stored queue entry with no callback.
		/// </summary>
		public void ProcessPendingQueuedRequest()
		{
			QueueRqs.ProcessPending(null);
		}

		public bool ProcessPendingDiscardRepeats(LGServerCommunicationDelegate responseCallback)
		{
			return DiscardRepeats.ProcessPending(responseCallback);
		}

		/// <summary>
		/// Uses the same storage scheme under separate PlayerPrefs keys, and each add replaces
		/// everything, so at most one request is ever stored.
		/// </summary>
		public class DiscardRepeatRequests : QueueRequests
		{
			public DiscardRepeatRequests()
			{
				Mode = RequestMode.DiscardRepeat;
				Request = "DiscardRepeat";
				RequestType = "DiscardRepeatType";
				RequestStart = "DiscardRepeatStart";
				RequestEnd = "DiscardRepeatEnd";
			}

			/// <summary>
			/// Returns true when the store was empty and false when older entries were overwritten;
			/// Request ignores the result. After removing all entries Keys is empty, so the new
			/// entry always gets key 0.
			/// </summary>
			override public bool AddRequest(string type, Hashtable postData)
			{
				if (Datas.Count == 0)
				{	
					Add(type, postData);
					return true;
				}

				//Overwite ALL Requests
				while(Datas.Count > 0) {	Remove(0);}

				Add(type, postData);
				return false;
			}

			/// <summary>
			/// Reads the entry at the end index and recomputes its checksum, which ignores the
			/// stored "checksum" key. It resends the entry with SilentForget only if the checksums
			/// match; otherwise it deletes the entry. Any exception, such as a missing key, counts
			/// as nothing pending. Failure paths call the callback with null, so callers must
			/// accept a null response.
			/// </summary>
			override public bool ProcessPending(LGServerCommunicationDelegate responseCallback)
			{
				try
				{
					if (PlayerPrefs.HasKey(RequestStart) && PlayerPrefs.HasKey(RequestEnd))
					{
						int index = PlayerPrefs.GetInt(RequestEnd);

						string jsonRequest = PlayerPrefs.GetString(Request + index.ToString());
						Hashtable postData = JSON.JsonDecode(jsonRequest) as Hashtable;
						
						string data = postData["data"] as string;
						Hashtable data_decoded = JSON.JsonDecode(data) as Hashtable;
						string checksum = postData["checksum"] as string;
						
						if(checksum == LGSingleton<LGServerCommunication>.Instance.Checksum(postData))
						{
							string currentRequestType = PlayerPrefs.GetString(RequestType + index.ToString());
							LGSingleton<LGServerCommunication>.Instance.SendAuthenticatedRequest(currentRequestType, postData, responseCallback, LGFailStyle.SilentForget, Mode);
							return true;
						}
						else
						{
							PlayerPrefs.DeleteKey(Request + index.ToString());
							PlayerPrefs.DeleteKey(RequestType + index.ToString());
							PlayerPrefs.DeleteKey(RequestStart);
							PlayerPrefs.DeleteKey(RequestEnd);
							responseCallback(null);
							return false;
						}
					}
					else 
					{
						responseCallback(null); //Clear any would be saves
						return false; //pass it off to currentInstance save call
					}
				}
				catch (Exception ex)
				{
					DisableLogging.Logger.LogWarning(ex.StackTrace);
					responseCallback(null); //Clear any would be saves
					return false;
				}
			}
		}

		/// <summary>
		/// Keeps three parallel lists, Types, Datas and Keys, where Keys increase strictly. Each
		/// entry is mirrored in PlayerPrefs under the prefix plus its key, together with start and
		/// end bounds, so the contents survive a restart.
		/// </summary>
		public class QueueRequests 
		{
			protected RequestMode Mode;
			protected string Request;
			protected string RequestType;
			protected string RequestStart;
			protected string RequestEnd;

			protected List<string> Types = new List<string>();
			protected List<Hashtable> Datas = new List<Hashtable>();
			protected List<int> Keys = new List<int>();

			public QueueRequests()
			{
				Mode = RequestMode.Queue;
				Request = "QueueRequest";
				RequestType = "QueueRequestType";
				RequestStart = "QueueRequestStart";
				RequestEnd = "QueueRequestEnd";
			}

			/// <summary>
			/// Matches entries by reference, not by content. Returns true when the caller should
			/// send now: the entry was already stored (for example, resent by CompleteRequest) or
			/// the queue was empty.
			/// </summary>
			virtual public bool AddRequest(string type, Hashtable postData)
			{
				//Check to see if we've already processed this request
				if(Datas.Exists(x => x == postData))
				{
					return true;
				}

				//No requests being processed
				if(Datas.Count == 0)
				{
					//Add then continue request 
					Add (type, postData);
					return true;
				}
				//Another request is currently being processed
				else
				{	
					//Add then stop request
					Add(type, postData);
					return false;
				}
			}

			/// <summary>
			/// Removes the finished entry by reference, then sends the new head. When the head is
			/// re-sent in Queue mode, AddRequest finds the same table and returns true, so it goes
			/// out.
			/// </summary>
			public void CompleteRequest(Hashtable postData)
			{
				int pendingCompletedRequest = Datas.FindIndex(x => x == postData);
				if(pendingCompletedRequest >= 0)
				{
					Remove(pendingCompletedRequest);
				}
				if(Datas.Count > 0)
				{
					LGSingleton<LGServerCommunication>.Instance.SendAuthenticatedRequest (Types[0], Datas[0], null, LGFailStyle.SilentForget, Mode); 
				}
			}
		    
			/// <summary>
			/// Example: Keys [3,4] gives the new entry key 5; an empty list gives 0. Each add saves
			/// the JSON body, the type and updated start/end bounds.
			/// </summary>
			virtual protected void Add(string type, Hashtable postData)
			{
				Types.Add(type);
				Datas.Add(postData);
				
				//Get last index or 0 if Keys isnt initialized
				int incomingKey = Keys.Count == 0 ? 0 : Keys[Keys.Count - 1] + 1;
				Keys.Add(incomingKey);
				
				PlayerPrefs.SetString(Request + incomingKey.ToString (), JSON.JsonEncode(postData));
				PlayerPrefs.SetString(RequestType + incomingKey.ToString (), type);
				PlayerPrefs.SetInt(RequestStart, Keys[0]);
				PlayerPrefs.SetInt(RequestEnd, Keys[Keys.Count - 1]);
				PlayerPrefs.Save();
			}

			/// <summary>
			/// Deletes the entry's stored keys, then moves the bounds to the remaining first and
			/// last keys, or deletes the bounds when the list is empty.
			/// </summary>
			virtual protected void Remove(int index)
			{
				Types.RemoveAt(index);
				Datas.RemoveAt(index);
				
				int prevKey = Keys[index];
				Keys.RemoveAt(index);
				
				PlayerPrefs.DeleteKey(Request + prevKey.ToString());
				PlayerPrefs.DeleteKey(RequestType + prevKey.ToString());
				
				if (Keys.Count > 0)
				{
					PlayerPrefs.SetInt(RequestStart, Keys[0]);
					PlayerPrefs.SetInt(RequestEnd, Keys[Keys.Count - 1]);
				}
				else
				{
					PlayerPrefs.DeleteKey(RequestStart);
					PlayerPrefs.DeleteKey(RequestEnd);
				}

				PlayerPrefs.Save ();
			}

			/// <summary>
			/// Resends every index from start to end inclusive, using the stored JSON and type,
			/// with no callback. These resent tables are not added to the in-memory lists, and the
			/// method always returns false.
			/// </summary>
			virtual public bool ProcessPending(LGServerCommunicationDelegate responseCallback)
			{
				if (PlayerPrefs.HasKey(RequestStart) && PlayerPrefs.HasKey(RequestEnd))
				{
					int start = PlayerPrefs.GetInt(RequestStart);
					int end = PlayerPrefs.GetInt(RequestEnd);
					
					for(int i = start; i <= end; i++)
					{
						string jsonRequest = PlayerPrefs.GetString(Request + i.ToString());
						Hashtable postData = JSON.JsonDecode(jsonRequest) as Hashtable;
						
						string requestType = PlayerPrefs.GetString(RequestType + i.ToString());
						LGSingleton<LGServerCommunication>.Instance.SendAuthenticatedRequest(requestType, postData, null, LGFailStyle.SilentForget, Mode);
					}
				}

				return false;
			}
		}
	}
}
