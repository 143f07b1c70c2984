/*
 * Boots the client and keeps it alive across scenes. Awake registers permanent Messenger handlers
 * and creates the two property stores, and Start calls AttemptLogin. The login callbacks then
 * verify and load game data, fetch the player and hotel profiles, write them into SaveManager and
 * finally load firstScene. A static server clock holds the last server time plus seconds counted
 * in Update; a serverInfo heartbeat refreshes it every 60 seconds and when focus returns. Static
 * helpers silence UICamera event masks on behalf of one owner and restore the masks captured at
 * each scene load. The class also reads config properties from CSV rows, lets the player visit
 * another player's hotel and sends stored crash reports.
 */
using UnityEngine;
using System.Collections;
using System.Text;
using System.IO;
using System.Collections.Generic;
using System;
using System.Linq;
using System.Globalization;
using NORBERIO;
using NORBERIO.Network;
using DisableLogging;
using DG.Tweening;
using Logger = DisableLogging.Logger;

using DarkTonic.MasterAudio;

[RequireComponent(typeof(DynamicMusicController))]
public class Game : MonoBehaviour
{
    /// <summary>
    /// These are the layers of the two UI cameras that DisableInput can leave active when disableUI
    /// is false. Both are looked up through UICamera.FindCameraForLayer.
    /// </summary>
    private const int UI_LAYER = 5;
    private const int TOPUI_LAYER = 10;

    private const bool bDelaySendingAppLoad = false; // Delay AppLoad by 1 iterator (In the case of iOS we get onApplicationPause(false) twice on start and therefore recieve a disconnect message on our first AppLoad)
    private const bool bShouldCollectLogcat = false; // Debugging  

    /// <summary>
    /// Packs each version part as three zero-padded digits and parses the result. For example, 1, 6
    /// and 4 give "001006004", which is 1006004. This lets versions compare as plain integers while
    /// every part stays below 1000.
    /// </summary>
    public static int ClientVersion
    {
        get
        {
            return int.Parse(majorVersion.ToString("D3") + minorVersion.ToString("D3") + buildVersion.ToString("D3"));
        }
    }

    public static string ClientVersionString
    {
        get
        {
            return majorVersion + "." + minorVersion + "." + buildVersion;
        }
    }

    public static string BuildNumber { get { return buildNumber; } }
    private const int majorVersion = 1;
    private const int minorVersion = 6;
    private const int buildVersion = 4;
    /// <summary>
    /// OnApplicationFocus compares this with the seconds since focus was lost. A longer absence
    /// logs the player out when network saves are on.
    /// </summary>
    private const int PauseTimeOut = 300; // Time in seconds since the user last paused to be considered a disconnect

    public string saveState;
    public bool isHome = true;
    public string firstScene;
    public SceneManager sceneManager;
    public GameInitialization gameInitialization;
    public TextAsset generalCsv;
    public TextAsset rewardScalingCsv; // alternate set of Property asset Values that flips at a certain account age for moving existing manual scaled reward tables to an automated system.
    public static bool networkSavesEnabled = true;
    public static bool connecting = false;
    public GameObject dummyCamera;
    public GameObject devMenu;

    /// <summary>
    /// PostLogin sets this once login has finished, whether or not profiles were loaded.
    /// </summary>
    public static bool SaveLoaded = false;

    /// <summary>
    /// OnLevelWasLoaded rebuilds uiCameras. It stays null until the first scene load, and until
    /// then DisableInput and ForceEnableInput do nothing.
    /// </summary>
    private static UICamera[] uiCameras;
    /// <summary>
    /// These cameras are found once at class initialisation and found again after each scene load.
    /// </summary>
    private static UICamera uiEvents = UICamera.FindCameraForLayer(UI_LAYER);
    private static UICamera topUIEvents = UICamera.FindCameraForLayer(TOPUI_LAYER);
    /// <summary>
    /// Holds each camera's eventReceiverMask as it was at the last scene load; every enable path
    /// restores these values.
    /// </summary>
    private static Dictionary<UICamera, LayerMask> eventMasks;
    /// <summary>
    /// The MonoBehaviour whose DisableInput call is current. Only this object can undo the call
    /// through EnableInput or EnableUIInputOnly.
    /// </summary>
    private static MonoBehaviour inputDisableOwner;
    private static string buildNumber;

    /// <summary>
    /// Recorded when focus is lost and used to measure the time away when focus returns.
    /// </summary>
    private DateTimeOffset pauseTime;

    /// <summary>
    /// ServerTime is serverTime plus deltaTime. deltaTime counts seconds since the last server
    /// reading and heartbeatTimer counts seconds since the last heartbeat; UpdateServerTime resets
    /// both.
    /// </summary>
    static float deltaTime = 0f;
    private static float heartbeatTimer = 0f;
    private static int serverTime;

    void Awake()
    {
        // BuildNumber must exist as a text asset under Resources, because .text on the null that
        // Resources.Load returns for a missing asset throws.
        buildNumber = Resources.Load<TextAsset>("BuildNumber").text;
        Logger.Log(string.Format("BuildNumber {0}", buildNumber));

        Logger.Log(string.Format("Device: {0}, CPU: {1}, Cores: {2}, RAM: {3}, VRAM: {4}, OS: {5}", 
                   SystemInfo.deviceModel, SystemInfo.processorType, SystemInfo.processorCount, SystemInfo.systemMemorySize, SystemInfo.graphicsMemorySize, SystemInfo.operatingSystem)); 
        
        // Cap framerate
        Application.targetFrameRate = 60;
        Logger.Log(string.Format("Target Framerate: {0}", Application.targetFrameRate));

        // Each listener is marked permanent right after it is added; LoadFirstScene later calls
        // Messenger.Cleanup.
        Messenger.AddListener("UnloadUnusedAssets", UnloadUnusedAssets);
        Messenger.MarkAsPermanent("UnloadUnusedAssets");

        Messenger.AddListener<int, string>("GetIntProperty", GetIntProperty);
        Messenger.AddListener<float, string>("GetFloatProperty", GetFloatProperty);
        Messenger.AddListener<string, string>("GetStringProperty", GetStringProperty);
        Messenger.AddListener<string, string>("GetRewardScalingProperty", GetRewardScalingProperty);
        
        Messenger.MarkAsPermanent("GetIntProperty");
        Messenger.MarkAsPermanent("GetFloatProperty");
        Messenger.MarkAsPermanent("GetStringProperty");
        Messenger.MarkAsPermanent("GetRewardScalingProperty");
        
        Messenger.AddListener<int, string>("VisitHotel", VisitHotel);
        Messenger.MarkAsPermanent("VisitHotel");
        
        // Both stores are created here, before Start runs AttemptLogin, whose callbacks fill them
        // through ParseServer and ParseServerRewardScaling.
        generalProperties = new PropertyAsset();
        rewardScalingProperties = new PropertyAsset();
        
        // Reserves room for 500 tweeners and 50 sequences before DOTween is initialised.
        DOTween.SetTweensCapacity(500, 50);
        DOTween.Init();
    }

    void Update()
    {
        // Both timers advance by frame time. Once heartbeatTimer reaches 60 seconds a heartbeat
        // goes out.
        deltaTime += Time.deltaTime;
        heartbeatTimer += Time.deltaTime;

        if (heartbeatTimer >= 60f)
        {
            ForceHeartbeat();
        }
    }

    /// <summary>
    /// Zeroes heartbeatTimer before sending, so Update waits another 60 seconds even if the reply
    /// never arrives, instead of sending a request every frame. On success the returned server_time
    /// replaces the clock. Failures are tracked silently, and the clock keeps counting from the old
    /// reading.
    /// </summary>
    private void ForceHeartbeat()
    {
        heartbeatTimer = 0f;

        LGServerCommunication.Instance.SendRequest("serverInfo", null, (LGServerCommunication.LGResponse serverInfoResponse) =>
        {
            if (serverInfoResponse.Success)
            {
                UpdateServerTime((int)serverInfoResponse.Object["server_time"]);
            }
        }, true, LGServerCommunication.LGFailStyle.SilentTrack);
    }

    void Start()
    {
        // Keeps this object, with its listeners and clock, alive through every scene load that
        // follows.
        DontDestroyOnLoad(gameObject);

        AttemptLogin();

		Messenger.Request<int, string, float, bool>("ScheduleLocalNotification", Utils.Localize("NotificationInactive"), 259200f, true);
    }

    void OnApplicationFocus(bool focused)
    {
        if (focused)
        {
            // The state should be "Authenticated" if we lost connection and reconnected
            // because every time that happens we call "EnableSaving" which sets the auth state to authed
            // Failed invokes do not affect this, but rather ConnectionErrors.
            if (LGServerCommunication.Instance.State == LGServerCommunication.LGServerState.Authenticated && SceneManager.Instance.AllowReconnect)
            {
                // pauseTime is recorded in the else branch below when focus is lost.
                TimeSpan timeAway = DateTimeOffset.Now - pauseTime;
                // For example, returning after 200 seconds adds 200 to deltaTime and sends a
                // heartbeat. Returning after 400 seconds with network saves on logs the player out
                // instead.
                if (timeAway.TotalSeconds > PauseTimeOut && networkSavesEnabled)
                {
                    // Player Timed Out, Send them back to the Reconnect screen
                    // Toggle off saving to not invoke failed invoke logout
                    SceneManager.Instance.LogoutWithoutError();
                }
                else
                {
                    // Force refresh the server time and adjust system time
                    deltaTime += (float)timeAway.TotalSeconds;
                    ForceHeartbeat();
                }
            }
        }
        else
        {
            pauseTime = DateTimeOffset.Now;
        }
    }

    /// <summary>
    /// Afterwards ServerTime equals newTime, and the next heartbeat waits a full 60 seconds.
    /// </summary>
    private void UpdateServerTime(int newTime)
    {
        serverTime = newTime;
        deltaTime = 0;
        heartbeatTimer = 0;
    }

    /// <summary>
    /// The elapsed seconds are truncated: serverTime 1000 with deltaTime 12.7 gives 1012.
    /// </summary>
    public static int ServerTime
    {
        get
        {
            return serverTime + (int)deltaTime;
        }
    }

    /// <summary>
    /// Holds the home player's save string while VisitHotel has replaced PlayerSaveData with
    /// another player's data.
    /// </summary>
    public string localPlayerData;
    public string foreignPlayerUsername;

    /// <summary>
    /// First step for logging in.
    /// </summary>
    public void AttemptLogin()
    {
        // Saving is switched on and audio unmuted before the request. The progress label starts at
        // 0.1, and LoadPlayer and LoadHotel raise it later.
        Messenger.Broadcast("EnableSaving");
        PersistentAudioSettings.MusicMuted = false;
        PersistentAudioSettings.MixerMuted = false;

        sceneManager.SetLabel("Connecting", 0.1f);

        // Everything below runs in the login callback; a failed login does nothing further here.
        LGServerCommunication.Instance.Login((LGServerCommunication.LGResponse loginResponse) =>
        {
            if (loginResponse.Success)
            {
                // server_info must be a Hashtable holding an int server_time, or the cast throws.
                System.Collections.Hashtable serverHT = loginResponse.Object["server_info"] as System.Collections.Hashtable;
                UpdateServerTime((int)serverHT["server_time"]);

                if (gameInitialization.loadType == GameInitialization.LoadType.Server) // Server loading is handled outside... Other alternatives will use the method regardless
                {
                    // The checksum covers the game_data values joined in ordinal key order, so it
                    // does not depend on Hashtable enumeration order. For example, with keys
                    // "b.csv" and "a.csv", the value of "a.csv" comes first.
                    SortedDictionary<string, object> list = new SortedDictionary<string, object>(StringComparer.Ordinal);
                    string gameDataString = string.Empty;

                    System.Collections.Hashtable gameHT = loginResponse.Object["game_data"] as System.Collections.Hashtable;
                    foreach (string key in gameHT.Keys)
                    {
                        list.Add(key, gameHT[key]);
                    }

                    foreach (string key in list.Keys)
                    {
                        gameDataString += list[key].ToString();
                    }

                    // Three fixed strings are appended before hashing. Reversing a string twice
                    // leaves it unchanged, so only the middle string is actually reversed.
                    gameDataString += GeneralUtils.Reverse(GeneralUtils.Reverse("CHECKSUM_SALT_PART_1"));
                    gameDataString += GeneralUtils.Reverse("CHECKSUM_SALT_PART_2");
                    gameDataString += GeneralUtils.Reverse(GeneralUtils.Reverse("CHECKSUM_SALT_PART_3"));
                    // The SHA-1 result must equal game_data_checksum exactly. Equals against the
                    // response object is false if that object is not an equal string.
                    gameDataString = GeneralUtils.SHA1Hash(gameDataString);

                    if (gameDataString.Equals(loginResponse.Object["game_data_checksum"]))
                    {
                        // Load Server categories
                        gameInitialization.InitializeServer(gameHT);
                        // GetData reads tables that InitializeServer has just stored, keyed by
                        // each CSV asset's name, so these calls must follow InitializeServer.
                        ParseServer(GameInitialization.GetData(generalCsv.name));
                        ParseServerRewardScaling(GameInitialization.GetData(rewardScalingCsv.name));
                    }
                    else
                    {
                        // On a mismatch, no data or profile is loaded and no scene is reached
                        // through this path.
                        SceneManager.Instance.LogoutWithError("There was an error accessing your account.", false);
                        return;
                    }
                }
                else if(gameInitialization.loadType == GameInitialization.LoadType.Local)
                {
                    // Load Local categories
                    gameInitialization.InitializeLocal();
					// Local loading parses the TextAssets' own text instead of server tables.
					ParseServer(generalCsv.text);
                    ParseServerRewardScaling(rewardScalingCsv.text);
                }
                else
                {
                    // No local csvs, just active objects
                    gameInitialization.ActivateObjects();
                }

                string playerProfileDataRaw = null;
                string hotelProfileDataRaw = null;

                // The callback receives null when nothing is pending, and then the profiles come
                // from the login body. When a pending request succeeds, the profiles are fetched
                // again with GetProfile. If the pending request or GetProfile fails, PostLogin is
                // never called and no scene loads.
                LGServerCommunication.Instance.ProcessPendingDiscardRepeats(delegate(LGServerCommunication.LGResponse serverResponse)
                {
                    // If login responded with a discard of profile data, the player's profile will not be 
                    // in the appLoad body.  Instead, we have to do another request for profile.

                    if (serverResponse == null)
                    {
                        // A missing Hashtable key yields null, which PostLogin treats as having no
                        // profile.
                        playerProfileDataRaw = (string)loginResponse.Object["player_profile"];
                        hotelProfileDataRaw = (string)loginResponse.Object["hotel_profile"];

                        PostLogin(playerProfileDataRaw, hotelProfileDataRaw);
                    }
                    else if (serverResponse.Success)
                    {
                        LGServerCommunication.Instance.GetProfile(delegate(LGServerCommunication.LGResponse getProfileResponse)
                        {
                            if (getProfileResponse.Success)
                            {
                                playerProfileDataRaw = (string)getProfileResponse.Object["player_profile"];
                                hotelProfileDataRaw = (string)getProfileResponse.Object["hotel_profile"];

                                PostLogin(playerProfileDataRaw, hotelProfileDataRaw);
                            }
                        });
                    }
                });
            }
        });
    }

    /// <summary>
    /// If either profile is null, loading is skipped and LoadFirstScene runs directly. Otherwise
    /// both profiles are Base64-decoded to UTF-8 text and the player is loaded before the hotel;
    /// LoadHotel then loads the first scene. Crash reports are sent only on the loaded path.
    /// SaveLoaded becomes true either way.
    /// </summary>
    private void PostLogin(string playerProfileDataRaw, string hotelProfileDataRaw)
    {
        if (playerProfileDataRaw == null || hotelProfileDataRaw == null)
        {
            LoadFirstScene();
        }
        else
        {
            byte[] playerByteArray = Convert.FromBase64String(playerProfileDataRaw);
            string playerData = Encoding.UTF8.GetString(playerByteArray);

            byte[] hotelByteArray = Convert.FromBase64String(hotelProfileDataRaw);
            string hotelData = Encoding.UTF8.GetString(hotelByteArray);

            LoadPlayer(playerData);
            LoadHotel(hotelData);
            EmailCrashReports();
        }
        SaveLoaded = true;
    }
    
    void OnLevelWasLoaded()
    {
        // dummyCamera is destroyed on the first scene load only, because the field is cleared
        // afterwards.
        if (dummyCamera)
        {
            Destroy(dummyCamera);
            dummyCamera = null;
        }

        uiCameras = null;
        uiCameras = FindObjectsOfType<UICamera>();
        // The masks captured here become the values that DisableInput and the enable helpers
        // restore until the next scene load.
        eventMasks = new Dictionary<UICamera, LayerMask>();
        
        foreach (var cam in uiCameras)
        {
            eventMasks.Add(cam, cam.eventReceiverMask);
        }

        uiEvents = UICamera.FindCameraForLayer(UI_LAYER);
        topUIEvents = UICamera.FindCameraForLayer(TOPUI_LAYER);
        
        // ClearSkippedHours runs 4 seconds after the load and UnloadUnusedAssets after 1 second.
        Invoke("ClearSkippedHours", 4);
        Invoke("UnloadUnusedAssets", 1);
    }
    
    void ClearSkippedHours()
    {
        RealTimer.skippedHours = 0;
        RealTimer.sceneBegan = false;
    }

    /// <summary>
    /// Backs up the profile under the current account, deletes the server save data, removes the
    /// discard-repeat keys from PlayerPrefs and quits. Each step runs only if the previous request
    /// succeeded.
    /// </summary>
    void DeleteProfile()
    {
        if (Debug.isDebugBuild && LGServerCommunication.Instance.ServerType == LGServerCommunication.LGServerType.Default ||
                                     LGServerCommunication.Instance.ServerType == LGServerCommunication.LGServerType.ForceDevelopment)
        {
            LGServerCommunication.Instance.CancelInvoke();
            LGServerCommunication.Instance.BackupProfile(LGServerCommunication.Instance.AccountID, delegate(LGServerCommunication.LGResponse backupProfileResponse)
            {
                if (backupProfileResponse.Success)
                {
                    LGServerCommunication.Instance.DeleteSaveData(delegate(LGServerCommunication.LGResponse deleteProfileResponse)
                    {
                        if (deleteProfileResponse.Success)
                        {
                            // GetInt returns 0 when the key is absent. Only the entry numbered by
                            // DiscardRepeatEnd is removed, together with the start and end
                            // markers.
                            int discardRepeatEnd = PlayerPrefs.GetInt("DiscardRepeatEnd");

                            PlayerPrefs.DeleteKey("DiscardRepeat" + discardRepeatEnd.ToString());
                            PlayerPrefs.DeleteKey("DiscardRepeatType" + discardRepeatEnd.ToString());
                            PlayerPrefs.DeleteKey("DiscardRepeatStart");
                            PlayerPrefs.DeleteKey("DiscardRepeatEnd");
                            PlayerPrefs.Save();

                            Logger.Log("Profile Deleted");
                            Application.Quit();
                        }
                    });
                }
            });
        }
    }

    void LoadPlayer(string playerProfile)
    {
        Logger.Log("Loading Player Profile");
        sceneManager.SetLabel("Loading Player", 0.3f);
        // Stores the decoded player text as the PlayerSaveData asset; on the login path LoadHotel
        // follows immediately.
        SaveManager.Instance.SetAssetByName("PlayerSaveData", playerProfile);
    }

    void LoadHotel(string hotelProfile)
    {
        Logger.Log("Loading Hotel Profile");
        sceneManager.SetLabel("Loading Hotel", 0.4f);
        sceneManager.SetTipLabel();
        SaveManager.Instance.SetAssetByName("HotelSaveData", hotelProfile);

        // Bootups keeps a flag in bit 0 and a session count in the higher bits. While the flag is
        // clear, the count rises by one and the flag stays clear, so 4 (count 2) becomes 6 (count
        // 3). Once bit 0 is set, the value is left unchanged.
        int bootups = SaveManager.Instance.Get<int>("Bootups");
        if ((bootups & 0x1) == 0)
        {
            int sessions = (bootups >> 1) + 1;
            int boots = ((bootups & 0x1) | (sessions << 1));
            SaveManager.Instance.Set<int>("Bootups", boots);
        }
        
        // On the profile path the scene load starts here, not in PostLogin.
        LoadFirstScene();
    }

    /// <summary>
    /// ParseServer fills generalProperties, and the Get…Property listeners read it.
    /// rewardScalingProperties holds only strings, set by ParseServerRewardScaling.
    /// </summary>
    PropertyAsset generalProperties;
    PropertyAsset rewardScalingProperties;

    /// <summary>
    /// Purchase setup and product requests start before the first scene is loaded. In a debug build
    /// with no TutorialMask saved and a devMenu assigned, the dev menu is shown and this method
    /// loads no scene.
    /// </summary>
    void LoadFirstScene()
    {
        PurchaseManager.Instance.Setup();
        PurchaseManager.Instance.RequestProducts();

        Messenger.Cleanup();

        Localization.LoadSceneCSV(firstScene);

        Messenger.Broadcast("Mod_Sessions", 1);

        // If this is the first time playing and this is a DebugBuild
        if (string.IsNullOrEmpty(MonoSingleton<SaveManager>.Instance.Get<string>("TutorialMask")) &&
            Debug.isDebugBuild &&
            devMenu != null)
        {
            // Show the dev menu so the user can open the Main Menu
            devMenu.GetComponent<UIPanel>().alpha = 1;
        }
        else
        {
            Destroy(devMenu);
            LoadSceneForReal();
        }
    }

    private void LoadSceneForReal()
    {
        // shouldFadeIn is set before the Loading coroutine starts.
        SceneManager.Instance.shouldFadeIn = true;
        StartCoroutine(sceneManager.Loading(firstScene));
    }

    /// <summary>
    /// Replaces the save assets with another player's data. Saving is switched off first, and
    /// localPlayerData keeps the home player's save string before PlayerSaveData is overwritten. On
    /// success, the visited profiles are Base64-decoded into both assets, isHome becomes false,
    /// LockedGridSpace.maskString is cleared and SwitchToHotel is broadcast. On failure, saving is
    /// switched back on and nothing else changes.
    /// </summary>
    public void VisitHotel(int visitID, string username)
    {
        Messenger.Broadcast("DisableSaving");

        foreignPlayerUsername = username;

        localPlayerData = SaveManager.Instance.GetAssetByName("PlayerSaveData").GetSingleString();

        LGServerCommunication.Instance.GetVisitProfile(visitID, delegate(LGServerCommunication.LGResponse getProfileResponse)
        {
            if (getProfileResponse.Success)
            {
                string playerProfileDataRaw = (string)getProfileResponse.Object["player_profile"];
                string hotelProfileDataRaw = (string)getProfileResponse.Object["hotel_profile"];

                byte[] playerByteArray = Convert.FromBase64String(playerProfileDataRaw);
                string playerData = Encoding.UTF8.GetString(playerByteArray);

                byte[] hotelByteArray = Convert.FromBase64String(hotelProfileDataRaw);
                string hotelData = Encoding.UTF8.GetString(hotelByteArray);

                SaveManager.Instance.SetAssetByName("PlayerSaveData", playerData);
                SaveManager.Instance.SetAssetByName("HotelSaveData", hotelData);

                isHome = false;
                LockedGridSpace.maskString = null;
                Messenger.Broadcast("SwitchToHotel");
            }
            else
            {
                Messenger.Broadcast("EnableSaving");
            }
        });
    }

    public static void LeaveBreadcrumb(string msg)
    {
    }

    public static void LogHandledException(Exception e)
    {
    }

    void UnloadUnusedAssets()
    {
        Resources.UnloadUnusedAssets();
    }

    /// <summary>
    /// Does nothing before a scene load has filled uiCameras, or when owner is null. The caller
    /// becomes the owner and replaces any earlier one. Every camera's mask is zeroed, except that
    /// with disableUI false the UI and top UI cameras get their saved masks. For example,
    /// DisableInput(panel) keeps input on the two UI layers and blocks every other camera.
    /// </summary>
    public static void DisableInput(MonoBehaviour owner, bool disableUI = false)
    {
        if (uiCameras != null && owner != null)
        {
            inputDisableOwner = owner;
            foreach (var cam in uiCameras)
            {
                if (disableUI || (cam != uiEvents && cam != topUIEvents))
                {
                    cam.eventReceiverMask = 0;
                }
                else
                {
                    cam.eventReceiverMask = eventMasks[cam];
                }
            }

            Logger.Log("INPUT DISABLED BY " + owner.name);
        }
    }

    /// <summary>
    /// Restores all saved masks, but only for the current owner. Calls from any other object are
    /// ignored, and the owner is not cleared.
    /// </summary>
    public static void EnableInput(MonoBehaviour owner)
    {
        if (inputDisableOwner == owner)
        {
            foreach (var cam in uiCameras)
            {
                cam.eventReceiverMask = eventMasks[cam];
            }
        }
    }

    /// <summary>
    /// Restores the masks of the two UI cameras only and leaves the other cameras silenced.
    /// </summary>
    public static void EnableUIInputOnly(MonoBehaviour owner)
    {
        if (inputDisableOwner == owner)
        {
            uiEvents.eventReceiverMask = eventMasks[uiEvents];
            topUIEvents.eventReceiverMask = eventMasks[topUIEvents];
        }
    }

    /// <summary>
    /// Unlike EnableInput, this ignores ownership, clears the owner and checks uiCameras for null.
    /// </summary>
    public static void ForceEnableInput()
    {
        inputDisableOwner = null;

        if (uiCameras != null)
        {
            foreach (var cam in uiCameras)
            {
                cam.eventReceiverMask = eventMasks[cam];
            }
        }
    }

    [ContextMenu("Save State")]
    public void SaveState()
    {
        // An empty name turns warnings on so that this warning is logged.
        if (string.IsNullOrEmpty(saveState))
        {
            Logger.enableLogWarning = true;
            Logger.LogWarning("No state entered.");
            return;
        }

        // Files go to persistentDataPath/SavedStates with saveState as the prefix; for example,
        // state "late" gives lateHotel.bytes and latePlayer.bytes.
        SaveManager.Instance.GetAssetByName("HotelSaveData").Export(string.Format("{0}/SavedStates/{1}Hotel.bytes", Application.persistentDataPath, saveState));
        SaveManager.Instance.GetAssetByName("PlayerSaveData").Export(string.Format("{0}/SavedStates/{1}Player.bytes", Application.persistentDataPath, saveState));
    }

    [ContextMenu("Load State")]
    public void LoadState()
    {
        // DoLoadState loads the Hotel scene itself, so the dev menu left open by LoadFirstScene is
        // destroyed here.
        StartCoroutine(DoLoadState(saveState));

        if (devMenu != null)
        {
            Destroy(devMenu);
            devMenu = null;
        }
    }

    /// <summary>
    /// Pops the UI to its base, imports both save assets, saves them, and waits one frame between
    /// saving and loading the Hotel scene.
    /// </summary>
    public static IEnumerator DoLoadState(string state)
    {
        UIElement.PopToBase();

        SaveManager.Instance.GetAssetByName("HotelSaveData").Import(string.Format("SavedStates/{0}Hotel", state));
        SaveManager.Instance.GetAssetByName("PlayerSaveData").Import(string.Format("SavedStates/{0}Player", state));
        SaveManager.Instance.Save();

        yield return null;

        SceneManager.Instance.LoadScene("Hotel");
    }

    public static void ReloadGame()
    {
        // Unregisters itself from CancelConfirm before reloading, so a later CancelConfirm does
        // not reload again.
        Messenger.RemoveListener("CancelConfirm", ReloadGame);
        SceneManager.Instance.LoadScene("Hotel");
    }

    public static void Quit()
    {
        Application.Quit();
    }

    void RequestNotificationPermission()
    {
        // AllowNotifications runs only through this popup's callback.
        Messenger.Broadcast<ConfirmInfo>("ConfirmPopup", new ConfirmInfo()
            {
                title = Utils.Localize("ConfirmNotifications"),
                desc = Utils.Localize("ConfirmNotificationsDesc"),
                icon = "Icon_alert",
                callback = AllowNotifications
            });
    }

    void AllowNotifications()
    {
        // Sets the notification setting to Default and then asks for a save so the choice is kept.
        Messenger.Broadcast<string>("Set_NotificationSetting", "Default");
        Messenger.Broadcast("SaveData");
    }

    /// <summary>
    /// Requests registered in Awake come here; they read values that ParseServer stored.
    /// </summary>
    int GetIntProperty(string key)
    {
        return generalProperties.Get<int>(key);
    }

    float GetFloatProperty(string key)
    {
        return generalProperties.Get<float>(key);
    }

    string GetStringProperty(string key)
    {
        return generalProperties.Get<string>(key);
    }

    void ParseServer(string serverData)
    {
        // Each row holds a key, a value and a type. Parsing stops at the first empty row, so rows
        // after a blank line are ignored. Every earlier row needs at least three fields. For
        // example, the row "Speed,1.5,float" stores the float 1.5 under Speed.
        List<List<string>> result = CSVParser.Parse(serverData);
        for (int i = 0; i < result.Count && result[i].Count > 0; ++i)
        {
            List<string> tokens = result[i];

            string key = tokens[0];
            string value = tokens[1];
            string type = tokens[2];

            switch (type)
            {
                case "int":
                    generalProperties.Set<int>(key, int.Parse(value));
                    break;
                case "float":
                    generalProperties.Set<float>(key, float.Parse(value, CultureInfo.InvariantCulture));
                    break;
                // Any type other than "int" or "float", including an empty one, is stored as a
                // string. int.Parse uses the current culture and float.Parse the invariant culture.
                default:
                    generalProperties.Set<string>(key, value);
                    break;
            }
        }
    }

    string GetRewardScalingProperty(string key)
    {
        return rewardScalingProperties.Get<string>(key);
    }

    void ParseServerRewardScaling(string serverData)
    {
        // Uses the same row loop as ParseServer but reads only the key and the value, storing
        // every value as a string. Each row needs at least two fields.
        List<List<string>> result = CSVParser.Parse(serverData);
        for (int i = 0; i < result.Count && result[i].Count > 0; ++i)
        {
            List<string> tokens = result[i];

            string key = tokens[0];
            string value = tokens[1];

            rewardScalingProperties.Set<string>(key, value);
        }
    }

    void EmailCrashReports()
    {
        // When the file exists, its text is sent as a support email. OnSentCrashReport deletes the
        // file only on success, so after a failed send it is sent again after the next login.
        string crashReportFile = Application.persistentDataPath + "/error.txt";
        if (File.Exists(crashReportFile))
        {
            string errorStackTrace = File.ReadAllText(crashReportFile);
            Logger.LogWarning("Last session had error: " + errorStackTrace);

            LGServerCommunication.Instance.SendSupportEmail("Crash Report", errorStackTrace, null, delegate(LGServerCommunication.LGResponse serverResponse)
            {
                OnSentCrashReport(serverResponse);
            });
        }
    }

    void OnSentCrashReport(LGServerCommunication.LGResponse serverResponse)
    {
        // The reply text is logged whatever the outcome.
        Logger.LogWarning(string.Format("Game::OnSentCrashReport {0}", serverResponse.Text));
        if (serverResponse.Success)
        {
            File.Delete(Application.persistentDataPath + "/error.txt");
        }
    }
}
