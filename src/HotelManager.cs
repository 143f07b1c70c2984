/*
 * Runs the hotel scene. It registers many named Messenger handlers, then rebuilds rooms,
 * occupants, furniture, travel timers and locked grid spaces from comma-separated save strings.
 * After loading, other components drive it only through Messenger broadcasts and requests. It
 * keeps the shared selection state (current room, furniture, furniture slot and HotelState), which
 * those handlers read and change. Its room lists are filled while loading and when a build is
 * confirmed, and emptied by removal and deletion. Placement goes through ConfirmNewRoom,
 * AcceptRoom and then ConfirmRoomSnap or DenyRoomSnap, while a coroutine plays VIP story lines and
 * grants rewards until the hotel returns to Idle.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using DG.Tweening;
using HutongGames.PlayMaker;
using UnityEngine;

/// <summary>
/// Unity calls Awake first, which creates every list before anything can reach them. The Start
/// coroutine then registers handlers and loads the hotel over several frames.
/// </summary>
public class HotelManager : MonoBehaviour
{
	public CameraDrag mainCamera;
	public HotelGrid hotelGrid;
	/// <summary>
	/// Set to true in Awake and cleared in Start only after the monster spawner has loaded its
	/// queue. Other code can read it to tell whether startup loading is still running.
	/// </summary>
	public static bool isLoading;
	/// <summary>
	/// Compared in OnSceneLoaded against the boot-up count kept in the upper bits of the stored
	/// "Get_Bootups" value.
	/// </summary>
	public int bootupsUntilFeedback = 5;
	public FsmTemplate lastIntroTutorial;
	public HotelFurniture hotelFurniture;
	public MonsterSpawner monsterSpawner;
	public FacadeManager facadeManager;
	public BuildPermitWindow permitWindow;
	public DropTable vipStoryDropTable;
	/// <summary>
	/// Element i is restored from the player save key "TravelMonster{i}". IsDetectiveTravelling
	/// reads element 4, so the array needs at least five entries.
	/// </summary>
	public RealTimer[] travelTrackers;
	public HotelPossum hotelPossum;
	public HappinessManager happinessManager;
	/// <summary>
	/// Chooses between the saved own hotel and otherHotel in Start. It also switches occupant stay
	/// durations and card checkout on or off.
	/// </summary>
	public static bool isHome = true;

	/// <summary>
	/// Each data row describes one lockable grid space through columns 0 to 9. Row 0 is skipped as
	/// a header.
	/// </summary>
	public TextAsset lockedSpacesCSV;
	public LockedGridSpace lockedSpacePrefab;
	public Transform cloudRoot;

	/// <summary>
	/// Returns null when nothing is selected or when the selection is not an OccupiableRoom.
	/// </summary>
	public OccupiableRoom CurrentHotelRoom {
		get {
			return this.currentRoom as OccupiableRoom;
		}
	}

	/// <summary>
	/// Holds placed rooms: loaded non-boxed rooms, the starter room and rooms confirmed through
	/// AcceptRoom. Their order decides the "Room{i}" save keys that DeleteRoom rewrites.
	/// </summary>
	private List<BuildableRoom> allRooms;
	/// <summary>
	/// Holds rooms that can hold a guest. Most queries below (dirt, hunger, free rooms, requests)
	/// walk this list in insertion order.
	/// </summary>
	private List<OccupiableRoom> occupiableRooms;          
	/// <summary>
	/// Static, so other code can read it without a reference. Awake replaces it with a new list on
	/// every scene load, and only rooms passed through AddRoom enter it.
	/// </summary>
	public static List<HotelRoom> hotelRooms;
	private List<BuildableRoom> serviceRooms;
	/// <summary>
	/// Loaded rooms saved without a placement flag. They stay inactive until RoomBoxCheck removes
	/// them, and GetRoomCount still counts them.
	/// </summary>
	private List<HotelRoom> boxedRooms;
	/// <summary>
	/// Filled by GetTemplateMatch when highlighting, so that HideTemplateHighlights knows which
	/// borders to hide.
	/// </summary>
	private List<HotelRoom> highlightedRooms;
	/// <summary>
	/// Holds the room being selected, placed or loaded. LoadRooms points it at each room as it is
	/// built and resets it to null at the end, and many handlers below expect it to be set.
	/// </summary>
	private GridObject currentRoom;
	private FurnitureSlot currentFurnitureSlot;
	private HotelFurniture currentFurniture;
	private HotelState currentState;
	public float fullZoomOut16x9 = 0.3f;
	public float fullZoomOut16x10 = 0.3f;
	public float fullZoomOut4x3 = 0.25f;
	public float fullZoomOut3x2 = 0.25f;
	/// <summary>
	/// ZoomInOnRoom stores the zoom here so that ZoomOutFromRoom can return to it.
	/// </summary>
	private float prevZoom;
	/// <summary>
	/// Set by AcceptRoom. GetLastRoomBuilt falls back to hotelRooms while it is null.
	/// </summary>
	private GameObject lastRoomBuilt;
	/// <summary>
	/// Keeps the room across the purchase popup, because AcceptHotelRoom may run later as its
	/// callback.
	/// </summary>
	private HotelRoom roomToBuild;
	private float aspectRatio;
	/// <summary>
	/// Serves as the data source for Start when isHome is false.
	/// </summary>
	private PropertyAsset otherHotel;
	public static HotelData hotelData;
	/// <summary>
	/// True only while LoadRooms runs, so that AddRoom does not flag loaded rooms as newly built.
	/// </summary>
	private bool loadingRooms;
	public static bool persistentRoomRates = true;
	private bool currentRoomIsNew;
	/// <summary>
	/// Dirtiness captured in BeginClean. EndClean compares against it to see whether cleaning
	/// lowered the dirt.
	/// </summary>
	private int previousDirtiness;
	/// <summary>
	/// Each true value lets TellingStory show exactly one story line, after which it resets the
	/// flag.
	/// </summary>
	private bool punchStory;
	/// <summary>
	/// Handle of the running TellingStory coroutine, or null. SetCurrentRoom stops it, and the
	/// coroutine clears it when it ends.
	/// </summary>
	private Coroutine vipStory;
	private int unreadStories;
	/// <summary>
	/// Fixed service rooms used for amenity queries, housekeeping and GetServiceRooms, separate
	/// from the serviceRooms list built at runtime.
	/// </summary>
	public ServiceRoom[] actualServiceRooms;

	/// <summary>
	/// Builds the collections before any Start runs, so handlers registered later never see null
	/// lists.
	/// </summary>
	private void Awake()
	{
		allRooms = new List<BuildableRoom>();
		occupiableRooms = new List<OccupiableRoom>();
		hotelRooms = new List<HotelRoom>();
		serviceRooms = new List<BuildableRoom>();
		boxedRooms = new List<HotelRoom>();
		highlightedRooms = new List<HotelRoom>();
		otherHotel = ScriptableObject.CreateInstance<PropertyAsset>();
		// Stays true until Start has finished loading the monster queue.
		isLoading = true;
	}

	/// <summary>
	/// A coroutine, so loading is spread across frames. Handlers are registered before any data is
	/// loaded, so requests made during loading already get answers.
	/// </summary>
	private IEnumerator Start()
	{
		PropertyAsset hotelDataHolder;

		// RequestCallback handlers return a value to Messenger.Request callers, while Callback
		// handlers only react to Broadcast.
		Messenger.AddListener<GridObject>("GetCurrentRoom", new RequestCallback<GridObject>(this.GetCurrentRoom));
		Messenger.AddListener<GameObject>("GetSelectedRoom", new RequestCallback<GameObject>(this.GetSelectedRoomObject));
		Messenger.AddListener<string>("GetSelectedRoomName", new RequestCallback<string>(this.GetSelectedRoomName));
		Messenger.AddListener<GameObject>("GetCompleteRoom", new RequestCallback<GameObject>(this.GetFullyConstructedRoom));
		Messenger.AddListener<GameObject>("GetLastRoomBuilt", new RequestCallback<GameObject>(this.GetLastRoomBuilt));
		Messenger.AddListener<GridObject>("SetCurrentRoom", new Callback<GridObject>(this.SetCurrentRoom));
		Messenger.AddListener<HotelRoom>("GetCurrentHotelRoom", new RequestCallback<HotelRoom>(this.GetCurrentHotelRoom));
		Messenger.AddListener<HotelState>("GetCurrentState", new RequestCallback<HotelState>(this.GetCurrentState));
		Messenger.AddListener<HotelState>("SetCurrentState", new Callback<HotelState>(this.SetCurrentState));
		Messenger.AddListener<HotelFurniture>("GetCurrentFurniture", new RequestCallback<HotelFurniture>(this.GetCurrentFurniture));
		Messenger.AddListener<HotelFurniture>("SetCurrentFurniture", new Callback<HotelFurniture>(this.SetCurrentFurniture));
		Messenger.AddListener<FurnitureSlot>("SetCurrentFurnitureSlot", new Callback<FurnitureSlot>(this.SetCurrentFurnitureSlot));
		Messenger.AddListener<FurnitureSlot>("GetCurrentFurnitureSlot", new RequestCallback<FurnitureSlot>(this.GetCurrentFurnitureSlot));
		Messenger.AddListener<GameObject>("RemoveRoom", new Callback<GameObject>(this.RemoveGridObject));
		Messenger.AddListener<IEnumerable<OccupiableRoom>>("Rooms", new RequestCallback<IEnumerable<OccupiableRoom>>(this.GetRooms));
		Messenger.AddListener<IEnumerable<HotelRoom>>("HotelRooms", new RequestCallback<IEnumerable<HotelRoom>>(this.GetHotelRooms));
		Messenger.AddListener<int>("RoomCount", new RequestCallback<int>(this.GetRoomCount));
		Messenger.AddListener<Transform, float>("LeaveTip", new Callback<Transform, float>(this.LeaveTip));
		Messenger.AddListener<bool, string>("HasAmenity", new RequestCallback<bool, string>(this.HasAmenity));
		Messenger.AddListener<bool, string>("HasRoom", new RequestCallback<bool, string>(this.HasRoom));
		Messenger.AddListener<GameObject>("GetHungryRoom", new RequestCallback<GameObject>(this.GetHungryRoom));
		Messenger.AddListener<string>("GetUnoccupiedRoom", new RequestCallback<string>(this.GetUnoccupiedRoom));
		Messenger.AddListener<string>("SetStyle", new Callback<string>(this.SetStyle));
		Messenger.AddListener<OccupiableRoom>("SpawnPossum", new Callback<OccupiableRoom>(this.SpawnPossum));
		Messenger.AddListener<string>("GetDirtyRoom", new RequestCallback<string>(this.GetDirtyRoom));
		Messenger.AddListener<GameObject>("GetDirtyOccupied", new RequestCallback<GameObject>(this.GetDirtyOccupied));
		Messenger.AddListener<int>("LevelUp", new Callback<int>(this.OnLevelUp));
		Messenger.AddListener<bool>("HasAmenities", new RequestCallback<bool>(this.HasAmenities));
		Messenger.AddListener<BuildableRoom>("GetRandomAmenity", new RequestCallback<BuildableRoom>(this.GetRandomAmenity));
		Messenger.AddListener<IEnumerable<HotelRoom>>("GetBoxedRooms", new RequestCallback<IEnumerable<HotelRoom>>(this.GetBoxedRooms));
		Messenger.AddListener<GameObject, string>("GetRoomByKey", new RequestCallback<GameObject, string>(this.GetSpecificRoom));
		Messenger.AddListener<bool>("IsHome", new RequestCallback<bool>(this.IsHome));
		Messenger.AddListener<bool>("CanMakeRequest", new RequestCallback<bool>(this.CanMakeRequest));
		Messenger.AddListener<IEnumerable<BuildableRoom>>("GetServiceRooms", new RequestCallback<IEnumerable<BuildableRoom>>(this.GetServiceRooms));
		Messenger.AddListener<OccupiableRoom>("AddRoom", new Callback<OccupiableRoom>(this.AddRoom));
		Messenger.AddListener<bool>("IsDetectiveTravelling", new RequestCallback<bool>(this.IsDetectiveTravelling));
		Messenger.AddListener<GameObject>("GetRoomWithVip", new RequestCallback<GameObject>(this.GetRoomWithVip));
		Messenger.AddListener<int>("GetUnReadStories", new RequestCallback<int>(this.GetUnReadStories));
		Messenger.AddListener<List<HotelRoom>>("GetOccupiedRooms", new RequestCallback<List<HotelRoom>>(this.GetOccupiedRooms));
		Messenger.AddListener("ForceDirtyRoom", new Callback(this.ForceDirtyRoom));
		Messenger.AddListener("ConfirmNewRoom", new Callback(this.ConfirmNewRoom));
		Messenger.AddListener("CreateStilts", new Callback(this.CreateStilts));
		Messenger.AddListener("DestroyStilts", new Callback(this.DestroyStilts));
		// Collecting mail and checking in both drop the current selection through
		// DeselectCurrentRoom.
		Messenger.AddListener("CollectMail", new Callback(this.DeselectCurrentRoom));
		Messenger.AddListener("DeselectCurrentRoom", new Callback(this.DeselectCurrentRoom));
		Messenger.AddListener("OpenDecorate", new Callback(this.BeginDecorate));
		Messenger.AddListener("ConfirmRoomSnap", new Callback(this.ConfirmRoomSnap));
		Messenger.AddListener("DenyRoomSnap", new Callback(this.DenyRoomSnap));
		Messenger.AddListener("BoxUpFurniture", new Callback(this.BoxUpFurniture));
		Messenger.AddListener("BackToCurrentRoom", new Callback(this.BackToCurrentRoom));
		Messenger.AddListener("OpenPaint", new Callback(this.BeginPaint));
		Messenger.AddListener("SelectClean", new Callback(this.BeginClean));
		Messenger.AddListener("ClosedClean", new Callback(this.EndClean));
		Messenger.AddListener("CheckIn", new Callback(this.DeselectCurrentRoom));
		Messenger.AddListener("Accelerate", new Callback(this.Accelerate));
		Messenger.AddListener("OpenDetective", new Callback(this.GoToDetective));
		Messenger.AddListener("OpenTravel", new Callback(this.GoToTravel));
		// "CheckIn" has a second handler that refreshes the PlayMaker flag for free rooms after
		// the deselect above.
		Messenger.AddListener("CheckIn", new Callback(this.RefreshFSMBool));
		Messenger.AddListener("CheckOut", new Callback(this.RefreshFSMBool));
		Messenger.AddListener("OpenFeed", new Callback(this.OpenFeed));
		Messenger.AddListener("ClosedFeed", new Callback(this.CloseFeed));
		Messenger.AddListener("CardCheckout", new Callback(this.TryCardCheckout));
		Messenger.AddListener("EndDecorate", new Callback(this.EndDecorate));
		Messenger.AddListener("CancelFusion", new Callback(this.CancelFusion));
		Messenger.AddListener<HappinessManager>("GetHappinessManager", new RequestCallback<HappinessManager>(this.GetHappinessManager));
		Messenger.AddListener("NextMonsterLureable", new Callback(this.ForceLureNext));
		Messenger.AddListener("VipStory", new Callback(this.Story));
		Messenger.AddListener("SetUnreadStoryCount", new Callback(this.SetUnreadStoryCount));
		Messenger.AddListener<List<BuildableRoom>>("GetAllRooms", new RequestCallback<List<BuildableRoom>>(this.GetAllRooms));
		Messenger.AddListener<GameObject>("GetPaintTutRoom", new RequestCallback<GameObject>(this.GetPaintTutRoom));
		Messenger.AddListener<GameObject, Vector3>("ZoomInOnRoom", new Callback<GameObject, Vector3>(this.ZoomInOnRoom));
		Messenger.AddListener("ZoomOutFromRoom", new Callback(this.ZoomOutFromRoom));
		Messenger.AddListener("UseUnicornPower", new Callback(this.OnMargotPower));
		Messenger.AddListener("UseCthuluPower", new Callback(this.OnLouiePower));
		Messenger.AddListener("UseSeaMonsterPower", new Callback(this.OnMirandaPower));
		Messenger.AddListener("UsePegasusPower", new Callback(this.OnJeffPower));
		Messenger.AddListener("UseDragonPower", new Callback(this.OnSpencerPower));
		Messenger.AddListener<HotelRoom>("DeleteRoom", new Callback<HotelRoom>(this.DeleteRoom));
		Messenger.AddListener<FusionTemplateData>("HighlightValidRooms", new Callback<FusionTemplateData>(this.HighlightValidRooms));
		Messenger.AddListener<GameObject>("GetValid2x1Arrangement", new RequestCallback<GameObject>(this.GetValid2x1Arrangement));
		Messenger.AddListener("HideTemplateHighlights", new Callback(this.HideTemplateHighlights));
		Messenger.AddListener("DeleteCurrentRoom", new Callback(this.DeleteCurrentRoom));
		Messenger.AddListener("BoxUpCurrentRoomFurniture", new Callback(this.BoxUpCurrentRoomFurniture));
		// Creates the monster pool with no pre-spawned instances. LoadOccupant spawns from this
		// pool.
		this.monsterSpawner.monsterPrefab.CreatePool<HotelMonster>(0);

		// At home the saved "HotelSaveData" is used and music starts after a delay. Away, the
		// otherHotel asset drives the visit, the away song plays and the hotel name comes from
		// that asset.
		if (isHome)
		{
			hotelDataHolder = MonoSingleton<SaveManager>.Instance.GetAssetByName("HotelSaveData");
			this.StartCoroutine(this.StartHotelMusic());
		}
		else
		{
			hotelDataHolder = this.otherHotel;
			Messenger.Broadcast("BeginVisit");
			Messenger.Broadcast<string, string, Transform, float>("DGMChangeSong", DynamicMusicController.DEFAULT_PLAYLIST, DynamicMusicController.HOTEL_AWAY_MUSIC, this.gameObject.transform, 5f);
			Messenger.Broadcast<string>("SetHotelName", hotelDataHolder.Get<string>("HotelName"));
		}

		// Facades load from the same data holder before the rooms do.
		this.facadeManager.LoadFacades(hotelDataHolder);

		this.aspectRatio = this.mainCamera.GetComponent<Camera>().aspect;
		// StartCoroutine runs ParseLockedSpaces at once up to its first yield, so most locked
		// spaces exist before LoadRooms runs.
		this.StartCoroutine(this.ParseLockedSpaces());
		this.LoadRooms(hotelDataHolder);
		this.LoadTravelTrackers();
		// Replaces any HappinessManager assigned in the inspector with a fresh instance.
		this.happinessManager = new HappinessManager();
		Messenger.Broadcast("SceneStart");
		Messenger.Broadcast("RefreshRoomMenu");
		this.SetCurrentState(HotelState.Idle);
		this.ResetOrientation();
		// The spawner is initialised and its queue loaded only after this frame ends, and
		// isLoading turns false only after that.
		yield return new WaitForEndOfFrame();
		this.monsterSpawner.Init();

		monsterSpawner.LoadQueue(hotelDataHolder);
		isLoading = false;

		this.RefreshFSMBool();
		UIElement.PopToBase();
		yield return null;
		// One frame later, every placed room recomputes its sorting order from its grid cell.
		foreach (BuildableRoom bRoom in this.allRooms)
		{
			bRoom.RefreshSortingOrder(bRoom.gridX, bRoom.gridY);
		}

		// Added only now, so a "SceneFinishedLoad" broadcast sent before this point does not reach
		// OnSceneLoaded.
		Messenger.AddListener("SceneFinishedLoad", this.OnSceneLoaded);
		yield return null;
		SpecialEventsManager.Load();
		SpecialEventsManager.StartNextEvents();
		SpecialEventsManager.ScheduleLocalNotifications();
		// After three seconds, the case flags are checked from latest to earliest and only the
		// first one set gets its message. For example, with both "Unicorn" and "Cthulu" set, only
		// "ThirdCaseSolved" is broadcast.
		yield return new WaitForSeconds(3f);
		if (DatabaseAsset<CaseData>.Get("Dragon").IsSet)
		{
			Messenger.Broadcast("AllMythicalsFound");
		}
		else if (DatabaseAsset<CaseData>.Get("Pegasus").IsSet)
		{
			Messenger.Broadcast("FifthCaseSolved");
		}
		else if (DatabaseAsset<CaseData>.Get("SeaMonster").IsSet)
		{
			// For this case the message depends on whether the named tutorial has already been
			// completed.
			if (Messenger.Request<bool, string>("IsTutorialNameComplete", "StoryCreepsTakeover"))
			{
				Messenger.Broadcast("FourthCaseSolved");
			}
			else
			{
				Messenger.Broadcast("CreepsTakover");
			}
		}
		else if (DatabaseAsset<CaseData>.Get("Cthulu").IsSet)
		{
			Messenger.Broadcast("ThirdCaseSolved");
		}
		else if (DatabaseAsset<CaseData>.Get("Unicorn").IsSet)
		{
			Messenger.Broadcast("SecondCaseSolved");
		}
		yield break;
	}

	/// <summary>
	/// Runs only if portrait autorotation is enabled. It then allows landscape only, forces
	/// LandscapeLeft and announces the change; otherwise nothing changes.
	/// </summary>
	private void ResetOrientation()
	{
		if (Screen.autorotateToPortrait || Screen.autorotateToPortraitUpsideDown)
		{
			Screen.autorotateToLandscapeRight = true;
			Screen.autorotateToLandscapeLeft = true;
			Screen.autorotateToPortraitUpsideDown = false;
			Screen.autorotateToPortrait = false;
			Screen.orientation = ScreenOrientation.LandscapeLeft;
			Messenger.Broadcast("SetAutoRotation");
		}
	}

	/// <summary>
	/// Stores the running client version whenever the saved one differs.
	/// </summary>
	private void OnSceneLoaded()
	{
		string text = Messenger.Request<string>("Get_ClientVersion");
		if (text != Game.ClientVersionString)
		{
			Messenger.Broadcast<string>("Set_ClientVersion", Game.ClientVersionString);
		}
		int bootups = Messenger.Request<int>("Get_Bootups");
		// The stored value packs a flag in bit 0 and the boot-up count in the remaining bits. For
		// example, 11 (binary 1011) has the flag set, so no prompt. A value of 10 gives a count of
		// 5, which meets the default threshold of 5, so feedback opens if no tutorial is running.
		bool feedbackSuppressed = (1 & bootups) != 0;
		if (!feedbackSuppressed)
		{
			int bootupCount = bootups >> 1;
			if (bootupCount >= this.bootupsUntilFeedback)
			{
				Messenger.Request<bool>("GetFSMActive");
				if (string.IsNullOrEmpty(Messenger.Request<string>("GetCurrentTutorial")))
				{
					Messenger.Broadcast("OpenFeedback");
				}
			}
		}
	}

	/// <summary>
	/// Delays the hotel music start by five seconds after Start begins it.
	/// </summary>
	private IEnumerator StartHotelMusic()
	{
		yield return new WaitForSeconds(5f);
		Messenger.Broadcast("DGMStartMusic");
		yield break;
	}

	private bool IsHome()
	{
		return isHome;
	}

	/// <summary>
	/// Creates the manager on demand if Start has not made it yet.
	/// </summary>
	private HappinessManager GetHappinessManager()
	{
		if (this.happinessManager == null)
		{
			this.happinessManager = new HappinessManager();
		}
		return this.happinessManager;
	}

	/// <summary>
	/// Orders occupiable rooms by PerceivedValue, highest first, and returns the first complete
	/// one. OrderBy is stable, so equal values keep list order; if no room is complete it returns
	/// null.
	/// </summary>
	private GameObject GetFullyConstructedRoom()
	{
		IOrderedEnumerable<OccupiableRoom> sortedRooms = from r in this.occupiableRooms
		orderby r.PerceivedValue descending
		select r;
		IEnumerable<OccupiableRoom> completeRooms = from r in sortedRooms
		where r.buildState == BuildState.COMPLETE
		select r;
		if (completeRooms.Any())
		{
			return completeRooms.FirstOrDefault().gameObject;
		}
		return null;
	}

	private IEnumerable<OccupiableRoom> GetRooms()
	{
		return this.occupiableRooms;
	}

	private IEnumerable<HotelRoom> GetHotelRooms()
	{
		return HotelManager.hotelRooms;
	}

	/// <summary>
	/// An iterator, so the array is read only when the caller starts enumerating.
	/// </summary>
	private IEnumerable<BuildableRoom> GetServiceRooms()
	{
		ServiceRoom[] array = this.actualServiceRooms;
		for (int i = 0; i < array.Length; i++)
		{
			ServiceRoom room = array[i];
			yield return room;
		}
		yield break;
	}

	/// <summary>
	/// Acts only when a room is selected and at most one finger touches the screen. Selecting
	/// facades is left untouched.
	/// </summary>
	private void DeselectCurrentRoom()
	{
		if (this.currentRoom && UnityEngine.Input.touchCount <= 1)
		{
			if (this.currentRoom.ConstructingFacade())
			{
				return;
			}
			// A room that still has a negative grid X (not yet placed), other than the one named
			// "Dock", is cancelled through DenyRoomSnap instead of being deselected.
			if (this.currentRoom.gridX < 0 && this.currentRoom.name != "Dock")
			{
				this.DenyRoomSnap();
			}
			else
			{
				this.currentRoom.SendMessage("HideSlots", SendMessageOptions.DontRequireReceiver);
				this.currentRoom.SendMessage("DeselectRoom");
				// While facades are being built, the state and selection are kept and only the
				// room's own deselect runs.
				if (this.currentState != HotelState.BuildingFacades)
				{
					this.SetCurrentState(HotelState.Idle);
					UIElement.PopToBase();
					this.currentRoom = null;
				}
			}
		}
	}

	/// <summary>
	/// With a buildable room under construction the build is sped up, and with any other buildable
	/// room its occupant is. A non-buildable selection does nothing, and with no selection
	/// deliveries are sped up.
	/// </summary>
	private void Accelerate()
	{
		if (this.currentRoom != null)
		{
			BuildableRoom buildRoom = this.currentRoom as BuildableRoom;
			if (buildRoom && buildRoom.buildState == BuildState.CONSTRUCTION)
			{
				buildRoom.TryAccelerateBuild();
			}
			else if (buildRoom)
			{
				buildRoom.AccelerateOccupant();
			}
		}
		else
		{
			Messenger.Broadcast("AccelerateDelivery");
		}
	}

	/// <summary>
	/// Mirrors a non-null selection into the PlayMaker global "currentRoom" and stops a running
	/// story coroutine. A null selection leaves the global untouched, but "PostSetCurrentRoom" is
	/// broadcast in both cases.
	/// </summary>
	private void SetCurrentRoom(GridObject room)
	{
		this.currentRoom = room;
		if (this.currentRoom != null)
		{
			FsmGameObject fsmGameObject = FsmVariables.GlobalVariables.FindFsmGameObject("currentRoom");
			fsmGameObject.Value = this.currentRoom.gameObject;
			if (this.vipStory != null)
			{
				this.StopCoroutine(this.vipStory);
				this.vipStory = null;
			}
		}
		Messenger.Broadcast<GridObject>("PostSetCurrentRoom", room);
	}

	private GridObject GetCurrentRoom()
	{
		return this.currentRoom;
	}

	/// <summary>
	/// Expects a BuildableRoom to be selected. The detective room shows a fixed localized text
	/// instead of its title.
	/// </summary>
	private string GetSelectedRoomName()
	{
		BuildableRoom buildRoom = this.currentRoom as BuildableRoom;
		if (buildRoom.roomData.key == "detective")
		{
			return Utils.Localize("DetectiveInvestigating");
		}
		return Utils.Localize(buildRoom.roomData.title);
	}

	private GameObject GetSelectedRoomObject()
	{
		return this.currentRoom.gameObject;
	}

	/// <summary>
	/// Falls back to the last entry of hotelRooms, which Last requires to be non-empty.
	/// </summary>
	private GameObject GetLastRoomBuilt()
	{
		if (this.lastRoomBuilt != null)
		{
			return this.lastRoomBuilt;
		}
		return HotelManager.hotelRooms.Last<HotelRoom>().gameObject;
	}

	/// <summary>
	/// Only stores and logs the state; no transition is checked, so any caller can move to any
	/// state.
	/// </summary>
	private void SetCurrentState(HotelState state)
	{
		this.currentState = state;
		string str = state.ToString();
		DisableLogging.Logger.Log("HOTELSTATE: " + str);
	}

	private HotelState GetCurrentState()
	{
		return this.currentState;
	}

	private void SetCurrentFurniture(HotelFurniture furniture)
	{
		this.currentFurniture = furniture;
	}

	private HotelFurniture GetCurrentFurniture()
	{
		return this.currentFurniture;
	}

	/// <summary>
	/// Outside loading, the added room is flagged as new. A boxed HotelRoom is unboxed and keeps
	/// its name; every other room is named from allRooms.Count before callers append it to
	/// allRooms. For example, with 3 rooms already in allRooms the new room becomes "Room3",
	/// matching the next save key.
	/// </summary>
	private void AddRoom(OccupiableRoom room)
	{
		if (!this.loadingRooms)
		{
			this.currentRoomIsNew = true;
		}
		this.occupiableRooms.Add(room);
		HotelRoom hotelRoom = room as HotelRoom;
		if (hotelRoom)
		{
			if (hotelRoom.IsBoxed)
			{
				this.RoomBoxCheck(hotelRoom);
			}
			else
			{
				hotelRoom.name = "Room" + this.allRooms.Count;
			}
			HotelManager.hotelRooms.Add(hotelRoom);
		}
		else
		{
			room.name = "Room" + this.allRooms.Count;
		}
	}

	/// <summary>
	/// Takes the room off the boxed list, clears its flag and saves it at once, so the unboxing
	/// persists.
	/// </summary>
	private void RoomBoxCheck(HotelRoom hotelRoom)
	{
		this.boxedRooms.Remove(hotelRoom);
		hotelRoom.IsBoxed = false;
		hotelRoom.Save(true);
		Messenger.Broadcast("RoomUnboxed");
	}

	/// <summary>
	/// GetComponent returns null when a component is absent, and removing null from a list is a
	/// no-op. "RemoveListeners" is sent before Destroy so the object can unregister first.
	/// </summary>
	private void RemoveGridObject(GameObject obj)
	{
		this.occupiableRooms.Remove(obj.gameObject.GetComponent<OccupiableRoom>());
		this.serviceRooms.Remove(obj.gameObject.GetComponent<BuildableServiceRoom>());
		obj.SendMessage("RemoveListeners", SendMessageOptions.DontRequireReceiver);
		UnityEngine.Object.Destroy(obj);
	}

	private void SetCurrentFurnitureSlot(FurnitureSlot slot)
	{
		this.currentFurnitureSlot = slot;
	}

	private FurnitureSlot GetCurrentFurnitureSlot()
	{
		return this.currentFurnitureSlot;
	}

	/// <summary>
	/// Walks occupiable rooms first, then runtime service rooms, and lets each room build its own
	/// stilts.
	/// </summary>
	private void CreateStilts()
	{
		foreach (GridObject occupiableRoom in this.occupiableRooms)
		{
			occupiableRoom.CreateStilts();
		}
		foreach (GridObject buildRoom in this.serviceRooms)
		{
			buildRoom.CreateStilts();
		}
	}

	private void DestroyStilts()
	{
		foreach (GridObject occupiableRoom in this.occupiableRooms)
		{
			occupiableRoom.DestroyStilts();
		}
		foreach (GridObject buildRoom in this.serviceRooms)
		{
			buildRoom.DestroyStilts();
		}
	}

	private void OpenFeed()
	{
		this.SetCurrentState(HotelState.Feeding);
	}

	/// <summary>
	/// Returns to Idle only if the state is still Feeding, so a state set in the meantime is kept.
	/// </summary>
	private void CloseFeed()
	{
		if (this.currentState == HotelState.Feeding)
		{
			this.SetCurrentState(HotelState.Idle);
		}
	}

	/// <summary>
	/// If the dirt dropped during cleaning and a guest is in the room rather than at an amenity,
	/// there is a 40% chance they comment on the clean room.
	/// </summary>
	private void EndClean()
	{
		OccupiableRoom hotelRoom = this.currentRoom as OccupiableRoom;
		if (hotelRoom)
		{
			this.currentRoom.SendMessage("EndClean");
			if (hotelRoom.dirtiness < this.previousDirtiness && hotelRoom.Occupant && !hotelRoom.Occupant.State.InAmenity && UnityEngine.Random.value < 0.4f)
			{
				hotelRoom.Occupant.Comment(hotelRoom.GetCommentClean());
			}
		}
	}

	/// <summary>
	/// Does nothing unless the selection is a HotelRoom.
	/// </summary>
	private void EndDecorate()
	{
		GridObject currentRoom = this.GetCurrentHotelRoom();
		if (currentRoom)
		{
			currentRoom.SendMessage("ShowRate");
		}
	}

	/// <summary>
	/// Needs a selected room. The style change is saved immediately.
	/// </summary>
	private void SetStyle(string style)
	{
		this.currentRoom.SendMessage("SelectStyle", style);
		this.currentRoom.Save(true);
	}

	private void BeginDecorate()
	{
		this.SetCurrentState(HotelState.Decorating);
		Messenger.Broadcast("HideRoomHandles");
	}

	/// <summary>
	/// Expects the selection to be a HotelRoom, which shows its paint rate and sends its data to
	/// the paint UI.
	/// </summary>
	private void BeginPaint()
	{
		this.SetCurrentState(HotelState.Painting);
		Messenger.Broadcast<OccupiableRoom>("SetPaintingInfo", this.currentRoom as OccupiableRoom);
		HotelRoom hotelRoom = this.currentRoom as HotelRoom;
		hotelRoom.ShowPaintRate();
		Messenger.Broadcast("HideRoomHandles");
	}

	/// <summary>
	/// Looks for the first unlocked housekeeping service room and handles only that one before
	/// returning. If none exists, the selection is dropped and the player is asked to build one.
	/// </summary>
	private void BeginClean()
	{
		for (int i = 0; i < this.actualServiceRooms.Length; i++)
		{
			ServiceRoom sRoom = this.actualServiceRooms[i];
			if (sRoom.roomData.key == "houseKeeping" && !sRoom.Locked)
			{
				BuildableServiceRoom service = sRoom as BuildableServiceRoom;
				// At level 0 the room cannot clean yet. If it is still being built, a speed-up is
				// offered at the timer's hard-currency cost with AccelerateBuild as the callback;
				// otherwise a repair dialogue is shown.
				if (service.Level == 0)
				{
					if (service.buildState == BuildState.CONSTRUCTION)
					{
						Messenger.Broadcast("SelectDirtyRoom");
						int cost = service.GetComponent<RealTimer>().SpeedUpCost;
						string desc = string.Format(Utils.Localize("AccelerateServiceRoom"), Utils.Localize(service.roomData.title), cost);
						Messenger.Broadcast<ConfirmInfo>("ConfirmPopup", new ConfirmInfo
						{
							hard = cost,
							title = Utils.Localize("ConfirmSpeedUp"),
							desc = desc,
							icon = "Hourglass_icon",
							callback = service.AccelerateBuild
						});
					}
					else
					{
						this.DeselectCurrentRoom();
						Messenger.Broadcast<DialogueCharacter.Options>("Dialogue+", new DialogueCharacter.Options
						{
							character = "doyle",
							messages = new string[]
							{
								Utils.Localize("HousekeepingRepair")
							},
							isService = true,
							skeletonData = null,
							skin = "default"
						});
					}
				}
				else
				{
					// From level 1 up, cleaning starts and the current dirtiness is remembered for
					// EndClean.
					Messenger.Broadcast("OpenClean");
					this.SetCurrentState(HotelState.Cleaning);
					OccupiableRoom room = this.currentRoom as OccupiableRoom;
					this.previousDirtiness = room.dirtiness;
					room.SendMessage("BeginClean");
					Messenger.Broadcast<OccupiableRoom>("SetCleaningInfo", room);
					Messenger.Broadcast("HideRoomHandles");
				}
				return;
			}
		}
		this.DeselectCurrentRoom();
		Messenger.Broadcast<string, string, string>("AlertPopup", string.Format("{0} {1}", Utils.Localize("Build"), Utils.Localize("RoomHouseKeeping")), Utils.Localize("BuildHouseKeeping"), "Icon_clean");
	}

	/// <summary>
	/// During fusion the confirmation is passed on as "ConfirmedFuse". A selected room that cannot
	/// snap raises "Error".
	/// </summary>
	private void ConfirmNewRoom()
	{
		if (this.currentState == HotelState.FusingRooms)
		{
			Messenger.Broadcast("ConfirmedFuse");
		}
		else
		{
			if (this.currentRoom != null && !this.currentRoom.canSnap)
			{
				Messenger.Broadcast("Error");
			}
			else
			{
				this.roomToBuild = this.GetCurrentHotelRoom();
				// A boxed HotelRoom is placed without payment. The "room1x1" room first goes
				// through "MakePurchase" with AcceptHotelRoom as the callback.
				if (this.roomToBuild && this.roomToBuild.IsBoxed)
				{
					this.AcceptHotelRoom();
				}
				else if (this.roomToBuild && this.roomToBuild.roomData.key == "room1x1")
				{
					Messenger.Broadcast<ConfirmInfo>("MakePurchase", new ConfirmInfo
					{
						soft = this.roomToBuild.roomData.SoftCost,
						callback = this.AcceptHotelRoom,
						checkConstruction = true
					});
				}
				else
				{
					// Any other selection is handled as a service room: it is tracked, its owned
					// count goes up and it gets the next "Room{n}" name before acceptance.
					BuildableRoom bRoom = this.currentRoom as BuildableRoom;
					this.serviceRooms.Add(bRoom);
					bRoom.roomData.owned++;
					bRoom.name = "Room" + this.allRooms.Count;
					bRoom.ActivateContents(false);
					this.AcceptRoom(bRoom);
				}
			}
		}
	}

	/// <summary>
	/// Restores currentRoom from roomToBuild, because the purchase callback can fire after the
	/// selection has changed. AddRoom runs first and unboxes a boxed room, so AcceptRoom's own box
	/// check then finds nothing to do.
	/// </summary>
	private void AcceptHotelRoom()
	{
		if (this.roomToBuild != null)
		{
			this.currentRoom = this.roomToBuild;
			this.AddRoom(this.roomToBuild);
			this.AcceptRoom(this.roomToBuild);
			Messenger.Broadcast<BuildableRoom>("SetConstructingRoom", this.roomToBuild);
		}
	}

	/// <summary>
	/// Appends the room to allRooms, reports the total count including boxed rooms, remembers it as
	/// last built, snaps it and requests a save.
	/// </summary>
	private void AcceptRoom(BuildableRoom bRoom)
	{
		HotelRoom hotelRoom = bRoom as HotelRoom;
		if (hotelRoom && hotelRoom.IsBoxed)
		{
			this.RoomBoxCheck(hotelRoom);
		}
		this.allRooms.Add(bRoom);
		int roomCount = this.GetRoomCount();
		Messenger.Broadcast<int>("RoomAdded", roomCount);
		this.lastRoomBuilt = bRoom.gameObject;
		this.ConfirmRoomSnap();
		Messenger.Broadcast("SaveData");
	}

	/// <summary>
	/// Needs a selected room that can snap; otherwise it broadcasts "Error".
	/// </summary>
	private void ConfirmRoomSnap()
	{
		if (this.currentRoom)
		{
			if (this.currentRoom.canSnap)
			{
				// A grid X of exactly -1 pops one UI layer before the snap.
				if (this.currentRoom.gridX == -1)
				{
					Messenger.Broadcast("PopUILayer");
				}
				// On a successful snap there is a 40% chance of a moved comment. State returns to
				// Idle unless facades are being built, then sorting is refreshed, the room saved
				// and the selection cleared. A failed snap keeps the selection and raises "Error".
				if (this.currentRoom.SnapToGrid())
				{
					HotelRoom hotelRoom = this.currentRoom as HotelRoom;
					if (hotelRoom && UnityEngine.Random.value < 0.4f)
					{
						hotelRoom.Comment(hotelRoom.GetCommentMoved());
					}
					if (this.currentState != HotelState.BuildingFacades)
					{
						this.SetCurrentState(HotelState.Idle);
					}
					this.currentRoom.RefreshSortingOrder(this.currentRoom.gridX, this.currentRoom.gridY);
					this.currentRoom.Save(false);
					this.currentRoom = null;
					Messenger.Broadcast("PlacedRoom");
					Messenger.Broadcast("CreateStilts");
					Messenger.Broadcast("HideRoomHandles");
				}
				else
				{
					DisableLogging.Logger.Log("Did not snap");
					Messenger.Broadcast("Error");
				}
				// The new-room flag is cleared whether or not the snap succeeded.
				this.currentRoomIsNew = false;
			}
			else
			{
				Messenger.Broadcast("Error");
			}
		}
	}

	/// <summary>
	/// The cancel logic is skipped entirely while fusing or while a room is just selected. In those
	/// states only the final deselect block below runs.
	/// </summary>
	private void DenyRoomSnap()
	{
		if (this.currentState != HotelState.FusingRooms && this.currentState != HotelState.RoomSelected)
		{
			if (this.currentRoom)
			{
				// A room that already has a grid cell is animated back to it. SnapToGrid computes
				// the target, the old position is restored, and a 0.25 s tween moves the room.
				if (this.currentRoom.gridX > -1 && this.currentRoom.gridY > -1)
				{
					this.currentRoom.canSnap = true;
					Vector3 prevPos = this.currentRoom.transform.position;
					this.currentRoom.SnapToGrid(this.currentRoom.gridX, this.currentRoom.gridY);
					Vector3 snapPos = this.currentRoom.transform.position;
					this.currentRoom.transform.position = prevPos;
					// Captured in a local, so the tween keeps moving this room even after
					// currentRoom is cleared below.
					GridObject room = this.currentRoom;
					DOTween.To(() => room.transform.position, delegate(Vector3 p)
					{
						room.transform.position = p;
					}, snapPos, 0.25f).SetEase(Ease.InQuad);
					this.currentRoom.Save(false);
					Messenger.Broadcast("CreateStilts");
				}
				else if (this.currentState == HotelState.BuildingFacades)
				{
					Messenger.Broadcast("DenyFacades");
				}
				else
				{
					UIElement.PopToBase();
					Messenger.Broadcast("OpenBuild");
					Messenger.Broadcast("RefreshBuildMenu");
					Messenger.Broadcast("HideRoomHandles");
					HotelRoom hotelRoom = this.GetCurrentHotelRoom();
					Vector3 selectTransitionPosition = UnityEngine.Camera.main.ScreenToWorldPoint(new Vector3((float)(Screen.width - 70), Screen.height * 0.66f, 0f));
					DOTween.To(() => hotelRoom.transform.position, delegate(Vector3 p)
					{
						hotelRoom.transform.position = p;
					}, selectTransitionPosition, 0.25f).SetEase(Ease.InQuad).OnComplete(delegate
					{
						if (hotelRoom && hotelRoom.IsBoxed)
						{
							hotelRoom.gameObject.SetActive(false);
						}
						else
						{
							this.RemoveGridObject(hotelRoom.gameObject);
						}
					});
				}
			}
			// The selection is cleared except while cleaning or feeding. The state also returns to
			// Idle unless facades are being built.
			if (this.currentState != HotelState.Cleaning && this.currentState != HotelState.Feeding)
			{
				this.currentRoom = null;
				if (this.currentState != HotelState.BuildingFacades && this.currentState != HotelState.Feeding)
				{
					this.SetCurrentState(HotelState.Idle);
				}
			}
			this.currentRoomIsNew = false;
		}
		// If a selection survived, for example while fusing, cleaning or feeding, it is deselected
		// and one UI layer is popped.
		if (this.currentRoom != null)
		{
			this.currentRoom.SendMessage("DeselectRoom");
			Messenger.Broadcast("PopUILayer");
		}
	}

	private IEnumerable<HotelRoom> GetBoxedRooms()
	{
		return this.boxedRooms;
	}

	/// <summary>
	/// Returns the piece to inventory and saves. It then empties and highlights its slot, removes
	/// it from its room and saves that room. Unity defers Destroy to the end of the frame, so the
	/// fields below can still be read.
	/// </summary>
	private void BoxUpFurniture()
	{
		if (this.currentFurniture)
		{
			FurnitureData data = DatabaseAsset<FurnitureData>.Get(this.currentFurniture.key);
			data.ModifyQuantity(1);
			Messenger.Broadcast("SaveData");
			this.currentFurniture.currentSlot.OnEmpty();
			this.currentFurniture.currentSlot.Highlight();
			this.currentFurniture.hotelRoom.GetComponent<HotelRoom>().RemoveFurniture(this.currentFurniture);
			this.currentFurniture.hotelRoom.Save(true);
			UnityEngine.Object.Destroy(this.currentFurniture.gameObject);
			// When viewing another room, the piece is detached and its slot hidden. The view
			// returns to the current room, and the current room highlights slots with the same
			// tag.
			if (this.currentState == HotelState.OtherRoom)
			{
				this.currentFurniture.transform.parent = null;
				this.currentFurniture.currentSlot.Hide();
				Messenger.Broadcast("BackToCurrentRoom");
				Messenger.Broadcast<string>("ShowBoxedFurniture", this.currentFurniture.key);
				HotelRoom hotelRoom = this.currentRoom as HotelRoom;
				hotelRoom.HighlightSlots(this.currentFurniture.currentSlot.furnitureTag);
			}
			Messenger.Broadcast("FurnitureReleased");
		}
	}

	/// <summary>
	/// Reads "TravelMonster{i}" for each tracker. Empty or "locked" values are skipped. Field 4 is
	/// the timer id and must be non-empty, field 5 is a TimeSpan duration, so "01:00:00" means one
	/// hour, and field 6 is the progress percent to fast-forward to.
	/// </summary>
	private void LoadTravelTrackers()
	{
		PropertyAsset propertyAsset = MonoSingleton<SaveManager>.Instance.GetAssetByName("PlayerSaveData");
		StringBuilder keyBuilder = new StringBuilder();
		for (int i = 0; i < this.travelTrackers.Length; i++)
		{
			keyBuilder.Length = 0;
			keyBuilder.AppendFormat("TravelMonster{0}", i);
			string value = propertyAsset.Get<string>(keyBuilder.ToString());
			if (!string.IsNullOrEmpty(value) && !(value == "locked"))
			{
				string[] localTerms = value.Split(new char[]
				{
					','
				});
				if (!string.IsNullOrEmpty(localTerms[4]))
				{
					RealTimer trackerTimer = this.travelTrackers[i];
					trackerTimer.Initialize(TimeSpan.Parse(localTerms[5]), new RealTimerDelegate(this.TravelNotification), localTerms[4], true);
					float percent = float.Parse(localTerms[6]);
					trackerTimer.FastForwardToPercent(percent, 60f);
				}
			}
		}
	}

	private void TravelNotification(RealTimer rt)
	{
		Messenger.Broadcast("TravelNotification");
	}

	/// <summary>
	/// Reads five fields in order: room data index, build state, grid X, grid Y and paint colour.
	/// For example, "3,2,10,5,blue" yields x = 10 and y = 5 through the ref parameters. It
	/// instantiates the room's prefab and makes it currentRoom.
	/// </summary>
	private BuildableRoom LoadRoomBasic(ref IEnumerator<string> se, Transform roomParent, ref int x, ref int y)
	{
		se.MoveNext();
		int roomIndex = int.Parse(se.Current);
		se.MoveNext();
		int buildState = int.Parse(se.Current);
		se.MoveNext();
		x = int.Parse(se.Current);
		se.MoveNext();
		y = int.Parse(se.Current);
		se.MoveNext();
		string paintColour = se.Current;
		RoomData roomData = DatabaseAsset<RoomData>.Get(roomIndex);
		GameObject obj = UnityEngine.Object.Instantiate<GameObject>(roomData.Prefab);
		BuildableRoom bRoom = obj.GetComponent<BuildableRoom>();
		this.currentRoom = bRoom;
		bRoom.transform.parent = roomParent;
		bRoom.roomData = roomData;
		bRoom.StartInState((BuildState)buildState, paintColour);
		return bRoom;
	}

	/// <summary>
	/// With a guest, reads five more fields: check-in timestamp, monster id, happiness, hunger
	/// minutes and a packed state string. Dirtiness and the bonus field are read either way, and
	/// the bonus is kept only if it parses as a float.
	/// </summary>
	private void LoadOccupant(ref IEnumerator<string> se, bool hasOccupant, OccupiableRoom spawnedRoom)
	{
		if (hasOccupant)
		{
			se.MoveNext();
			string checkInTimestamp = se.Current;
			se.MoveNext();
			int monsterId = int.Parse(se.Current);
			se.MoveNext();
			int happiness = int.Parse(se.Current);
			se.MoveNext();
			int hungerValue = int.Parse(se.Current);
			se.MoveNext();
			string state = se.Current;
			DisableLogging.Logger.Log(state);
			// State layout is: char 0 spent requests, char 1 made requests, char 2 meal category,
			// char 3 'y' for feeding frenzy, char 4 'y' for preferred room, then 4-char groups of
			// a 2-digit requirement id and a 2-digit parameter. For example, "103yn0412" gives
			// spent 1, made 0, meal 3, frenzy on, not preferred, and requirement 4 with parameter
			// 12.
			int spentRequests = int.Parse(state.Substring(0, 1));
			int madeRequests = int.Parse(state.Substring(1, 1));
			bool feedingFrenzy = madeRequests > 0;
			MonsterData monsterData = DatabaseAsset<MonsterData>.Get(monsterId);
			HotelMonster currentMonster = this.monsterSpawner.monsterPrefab.Spawn<HotelMonster>();
			currentMonster.data = monsterData;
			currentMonster.name = monsterData.key;
			currentMonster.SetSkeleton(monsterData.skeleton);
			currentMonster.streetType = StreetType.CHECK_IN;
			currentMonster.timeStamp = checkInTimestamp;
			currentMonster.requestsMade = madeRequests;
			// At home the stay lasts the room's stayTime in seconds. Away hotels use
			// TimeSpan.MaxValue, so the stay does not run out.
			if (isHome)
			{
				currentMonster.duration = TimeSpan.FromSeconds((double)spawnedRoom.roomData.stayTime);
			}
			else
			{
				currentMonster.duration = TimeSpan.MaxValue;
			}
			HungerState hunger = new HungerState();
			int mealCategoryIndex = int.Parse(state.Substring(2, 1));
			MealCategoryData category = DatabaseAsset<MealCategoryData>.Get(mealCategoryIndex);
			currentMonster.kitchenMenu = category.key;
			hunger.value = spentRequests;
			hunger.remainingMinutes = hungerValue;
			currentMonster.feedingFrenzy = (state[3] == 'y');
			currentMonster.Happiness = happiness;
			currentMonster.inPreferredRoom = (state[4] == 'y');
			for (int i = 5; i < state.Length; i += 4)
			{
				int requirementCategoryId = int.Parse(state.Substring(i, 2));
				int parameter = int.Parse(state.Substring(i + 2, 2));
				RequirementData dataAsset = DatabaseAsset<RequirementData>.Get(requirementCategoryId);
				RoomRequirements.Base toAdd = dataAsset.Create(parameter);
				currentMonster.AddRequirement(toAdd);
			}
			currentMonster.CheckInto(spawnedRoom, false, hunger);
		}
		se.MoveNext();
		int dirtiness = int.Parse(se.Current);
		spawnedRoom.dirtiness = dirtiness;
		se.MoveNext();
		float bonus = 0f;
		if (float.TryParse(se.Current, out bonus))
		{
			spawnedRoom.bonusPercent = bonus;
		}
	}

	/// <summary>
	/// Reads save keys "Room0" to "Room31" and stops at the first empty one after "Room0". So a gap
	/// in the numbering hides every later room, which is why DeleteRoom renumbers them.
	/// </summary>
	private void LoadRooms(PropertyAsset asset)
	{
		Transform roomParent = GameObject.Find("HotelRoot/Rooms").transform;
		this.loadingRooms = true;
		StringBuilder keyBuilder = new StringBuilder();
		int monsterCountUb = DatabaseAsset<MonsterData>.Size;
		int x = 0;
		int y = 0;
		for (int i = 0; i < 32; i++)
		{
			keyBuilder.Length = 0;
			keyBuilder.AppendFormat("Room{0}", i);
			string key = keyBuilder.ToString();
			string value = asset.Get<string>(key);
			if (string.IsNullOrEmpty(value))
			{
				// An empty "Room0" means no saved rooms. A grey, complete starter "room1x1" is
				// created at a fixed grid cell instead.
				if (i != 0)
				{
					break;
				}
				RoomData roomData = DatabaseAsset<RoomData>.Get("room1x1");
				GameObject go = UnityEngine.Object.Instantiate<GameObject>(roomData.Prefab);
				HotelRoom hRoom = go.GetComponent<HotelRoom>();
				this.currentRoom = hRoom;
				hRoom.roomData = roomData;
				hRoom.paintColour = "grey";
				hRoom.transform.parent = roomParent;
				this.AddRoom(hRoom);
				this.allRooms.Add(hRoom);
				hRoom.SnapToGrid(86, 12);
				hRoom.buildState = BuildState.COMPLETE;
				hRoom.Refresh(false);
			}
			else
			{
				string[] sections = value.Split(new char[]
				{
					','
				});
				IEnumerator<string> se = ((IEnumerable<string>)sections).GetEnumerator();
				// Fewer than 10 fields marks a buildable service room: the five basic fields are
				// read here and the rest go to its own Load.
				if (sections.Length < 10)
				{
					keyBuilder.Length = 0;
					BuildableRoom bRoom = this.LoadRoomBasic(ref se, roomParent, ref x, ref y);
					bRoom.SnapToGrid(x, y);
					bRoom.Load(se);
					this.serviceRooms.Add(bRoom);
					bRoom.roomData.owned++;
					bRoom.name = key;
					this.allRooms.Add(bRoom);
				}
				else
				{
					HotelRoom hotelRoom = this.LoadRoomBasic(ref se, roomParent, ref x, ref y) as HotelRoom;
					// A hotel-room record longer than 13 fields carries the guest block that
					// LoadOccupant reads.
					bool hasMonster = sections.Length > 13;
					hotelRoom.SnapToGrid(x, y);
					this.LoadOccupant(ref se, hasMonster, hotelRoom);
					// A non-empty field here is the collected value and marks a placed room. An
					// empty field marks a boxed room, which is kept inactive and left out of
					// allRooms and hotelRooms, and its collected value is in the next field.
					se.MoveNext();
					if (se.Current.Length > 0)
					{
						this.AddRoom(hotelRoom);
						this.allRooms.Add(hotelRoom);
					}
					else
					{
						hotelRoom.IsBoxed = true;
						this.boxedRooms.Add(hotelRoom);
						hotelRoom.gameObject.SetActive(false);
						se.MoveNext();
					}
					hotelRoom.name = key;
					int collected = int.Parse(se.Current);
					hotelRoom.collected = collected;
					se.MoveNext();
					bool vipReward = bool.Parse(se.Current);
					hotelRoom.vipGiftActive = vipReward;
					se.MoveNext();
					int paintColourId = int.Parse(se.Current);
					PaintColourData paintColour = DatabaseAsset<PaintColourData>.Get(paintColourId);
					hotelRoom.paintColour = paintColour.key;
					se.MoveNext();
					int roomStyle = int.Parse(se.Current);
					RoomStyle style = hotelRoom.GetComponent<RoomStyle>();
					style.currentStyle = roomStyle;
					se.MoveNext();
					string rarityBonusState = se.Current;
					// The rarity field must hold at least four characters; each 'y' switches one
					// bonus on.
					for (int j = 0; j < 4; j++)
					{
						hotelRoom.rarityBonus[j] = (rarityBonusState[j] == 'y');
					}
					se.MoveNext();
					// One '|' separated entry per slot, in slot order, where an empty entry leaves
					// that slot empty. For example, "12||7" fills slots 0 and 2.
					string[] furnitureDatas = se.Current.Split(new char[]
					{
						'|'
					});
					int furnitureDataIndex = 0;
					foreach (Transform slot in hotelRoom.slots)
					{
						if (furnitureDatas[furnitureDataIndex].Length > 0)
						{
							int furnitureDataId = int.Parse(furnitureDatas[furnitureDataIndex]);
							FurnitureData furnitureData = DatabaseAsset<FurnitureData>.Get(furnitureDataId);
							FurnitureSlot furnitureSlot = slot.GetComponent<FurnitureSlot>();
							HotelFurniture furniture = UnityEngine.Object.Instantiate(this.hotelFurniture, slot.position, Quaternion.identity) as HotelFurniture;
							furniture.transform.parent = slot;
							furniture.key = furnitureData.key;
							furniture.Refresh();
							furniture.SnapToSlot(furnitureSlot, false);
							FurnitureAsset.AddFurniture(furnitureData, false);
						}
						furnitureDataIndex++;
					}
					hotelRoom.HideSlots();
					hotelRoom.Refresh(false);
					// Income generation starts only for rooms with a guest, and only at home.
					if (hasMonster && this.IsHome())
					{
						hotelRoom.BeginGeneration();
					}
					if (hotelRoom.dirtiness == OccupiableRoom.MAX_DIRTINESS)
					{
						this.SpawnPossum(hotelRoom);
					}
				}
			}
		}
		// Loading is over, so the temporary selection and the loading flag are reset before stilts
		// are created.
		this.currentRoom = null;
		this.loadingRooms = false;
		Messenger.Broadcast("EndLoadingRooms");
		Messenger.Broadcast("CreateStilts");
	}

	/// <summary>
	/// Waits for the end of the frame, then resets the object's local position and scale.
	/// </summary>
	private IEnumerator ErrorMsg(GameObject go)
	{
		yield return new WaitForEndOfFrame();
		go.transform.localPosition = Vector3.zero;
		go.transform.localScale = Vector3.one;
		yield break;
	}

	/// <summary>
	/// Acts only while a furniture slot is selected. It returns to decorating, hides the slot and
	/// moves the camera target slightly right of the current room.
	/// </summary>
	private void BackToCurrentRoom()
	{
		if (this.currentFurnitureSlot)
		{
			this.SetCurrentState(HotelState.Decorating);
			this.currentFurnitureSlot.Hide();
			Vector3 selectTransitionPosition = this.currentRoom.transform.position;
			selectTransitionPosition.x += 1.28f;
			HotelRoom hotelRoom = this.currentRoom as HotelRoom;
			hotelRoom.HighlightSlots(string.Empty);
			Messenger.Broadcast<Vector3, float>("SetTargetPosition", selectTransitionPosition, 0.25f);
		}
	}

	private HotelRoom GetCurrentHotelRoom()
	{
		return this.currentRoom as HotelRoom;
	}

	/// <summary>
	/// Checks out every occupied room at home and finishes each guest's timer. It reports success
	/// if at least one guest left; away from home it always reports failure.
	/// </summary>
	private void TryCardCheckout()
	{
		bool checkoutSuccessful = false;
		if (HotelManager.isHome)
		{
			foreach (OccupiableRoom occupiableRoom in this.occupiableRooms)
			{
				HotelMonster monster = occupiableRoom.Occupant;
				if (monster)
				{
					checkoutSuccessful = true;
					monster.AcceptCheckOut();
					monster.GetComponent<RealTimer>().Finish();
					occupiableRoom.Save(false);
				}
			}
		}
		Messenger.Broadcast((!checkoutSuccessful) ? "CardFailed" : "CardSucceeded");
	}

	/// <summary>
	/// Counts placed rooms plus boxed ones, so unplaced rooms still count toward the total.
	/// </summary>
	private int GetRoomCount()
	{
		return this.allRooms.Count + this.boxedRooms.Count;
	}

	private void GoToDetective()
	{
		Messenger.Broadcast<string>("SwitchScene", "Detective");
	}

	private void GoToTravel()
	{
		Messenger.Broadcast<string>("SwitchScene", "Travel");
	}

	/// <summary>
	/// One roll picks the tip. Up to 0.65 (65%) gives 5 to 19 soft currency, because the integer
	/// Range excludes its maximum; up to 0.75 (10%) gives 1 hard currency; the remaining 25% gives
	/// a random card. The popup appears after time seconds.
	/// </summary>
	public void LeaveTip(Transform t, float time)
	{
		float valueToPick = UnityEngine.Random.Range(0f, 1f);
		if (valueToPick <= 0.65f)
		{
			int num = UnityEngine.Random.Range(5, 20);
			Messenger.Broadcast<int>("Mod_SoftCurrency", num);
			base.StartCoroutine(this.Popup(t, num, "Icon_soft_currency", time));
		}
		else if (valueToPick <= 0.75f)
		{
			Messenger.Broadcast<int>("Mod_HardCurrency", 1);
			base.StartCoroutine(this.Popup(t, 1, "Icon_hard_currency", time));
		}
		else
		{
			this.GetRandomCard();
			base.StartCoroutine(this.Popup(t, 1, "Icon_burn_card", time));
		}
		Messenger.Broadcast("SaveData");
	}

	/// <summary>
	/// After the delay it spawns a "+val" label with the matching icon under t. Both label and icon
	/// fade to transparent over time seconds, starting one second later.
	/// </summary>
	private IEnumerator Popup(Transform t, int val, string spriteName, float time)
	{
		yield return new WaitForSeconds(time);
		GameObject go = UnityEngine.Object.Instantiate(Resources.Load("FloatingTextItem")) as GameObject;
		tk2dSprite sprite = go.transform.FindChild("Type").GetComponent<tk2dSprite>();
		sprite.SetSprite(spriteName);
		go.transform.parent = t;
		tk2dTextMesh textMesh = go.GetComponent<tk2dTextMesh>();
		textMesh.text = "+" + val;
		textMesh.transform.localPosition = Vector2.up * 0.25f;
		DOTween.ToAlpha(() => textMesh.color, delegate(Color c)
		{
			textMesh.color = c;
		}, 0f, time).SetDelay(1f);
		DOTween.ToAlpha(() => sprite.color, delegate(Color c)
		{
			sprite.color = c;
		}, 0f, time).SetDelay(1f);
		yield break;
	}

	/// <summary>
	/// Picks one usable card uniformly at random and adds one to its quantity.
	/// </summary>
	private void GetRandomCard()
	{
		List<CardData> cards = DatabaseAsset<CardData>.Where((CardData c) => c.IsUseable).ToList<CardData>();
		int rand = UnityEngine.Random.Range(0, cards.Count);
		cards[rand].Quantity++;
		Messenger.Broadcast("RefreshCard");
	}

	private bool HasAmenity(string key)
	{
		return this.actualServiceRooms.Any((ServiceRoom r) => r.roomData.key == key && !r.Locked);
	}

	private bool HasRoom(string roomKey)
	{
		return this.actualServiceRooms.Any((ServiceRoom r) => !r.Locked && r.roomData.key == roomKey);
	}

	private bool HasAmenities()
	{
		return this.actualServiceRooms.Any((ServiceRoom r) => r.roomData.isamenity && !r.Locked);
	}

	/// <summary>
	/// Picks uniformly among unlocked amenity service rooms, or returns null when none exist.
	/// </summary>
	private BuildableRoom GetRandomAmenity()
	{
		IEnumerable<ServiceRoom> amenities = from r in this.actualServiceRooms
		where r.roomData.isamenity && !r.Locked
		select r;
		if (amenities.Count<ServiceRoom>() > 0)
		{
			List<ServiceRoom> matches = amenities.ToList<ServiceRoom>();
			return Utils.GetRandom<ServiceRoom>(matches);
		}
		return null;
	}

	/// <summary>
	/// Sets the PlayMaker flag "unoccupiedRoom" to true if any occupiable room has no guest,
	/// including rooms still under construction.
	/// </summary>
	private void RefreshFSMBool()
	{
		Messenger.Request<bool>("IsQueueFull");
		FsmVariables.GlobalVariables.FindFsmBool("unoccupiedRoom").Value = false;
		foreach (OccupiableRoom room in this.occupiableRooms)
		{
			if (room.Occupant == null)
			{
				FsmVariables.GlobalVariables.FindFsmBool("unoccupiedRoom").Value = true;
				break;
			}
		}
	}

	/// <summary>
	/// Returns the first room in list order whose guest is hungry, or logs an error and returns
	/// null.
	/// </summary>
	private GameObject GetHungryRoom()
	{
		int i = 0;
		while (i < this.occupiableRooms.Count)
		{
			OccupiableRoom room = this.occupiableRooms[i];
			if (room.Occupant && room.Occupant.IsHungry)
			{
				return room.gameObject;
			}
			i++;
		}
		DisableLogging.Logger.LogError("No hungry monsters found");
		return null;
	}

	private void ForceHungry()
	{
		using (List<OccupiableRoom>.Enumerator enumerator = this.occupiableRooms.GetEnumerator())
		{
			while (enumerator.MoveNext())
			{
				OccupiableRoom room = enumerator.Current;
				if (room.Occupant && !room.Occupant.IsHungry)
				{
					break;
				}
			}
		}
	}

	/// <summary>
	/// Returns the first hotel room whose guest's monster data is not marked custom, or null.
	/// </summary>
	private GameObject GetRoomWithVip()
	{
		IEnumerable<HotelRoom> allMonsters = from r in HotelManager.hotelRooms
		where (r.Occupant != null) && !r.Occupant.data.custom
		select r;
		if (allMonsters.Any<HotelRoom>())
		{
			return allMonsters.FirstOrDefault<HotelRoom>().gameObject;
		}
		return null;
	}

	/// <summary>
	/// Searches placed rooms by data key first, then the fixed service rooms.
	/// </summary>
	private GameObject GetSpecificRoom(string key)
	{
		IEnumerable<BuildableRoom> match = from r in this.allRooms
		where r.roomData.key == key
		select r;
		if (match.Any<BuildableRoom>())
		{
			return match.FirstOrDefault<BuildableRoom>().gameObject;
		}
		IEnumerable<ServiceRoom> match2 = from r in this.actualServiceRooms
		where r.roomData.key == key
		select r;
		return match2.FirstOrDefault<ServiceRoom>().gameObject;
	}

	/// <summary>
	/// Returns the name of the first complete room without a guest, or an empty string if there is
	/// none.
	/// </summary>
	private string GetUnoccupiedRoom()
	{
		foreach (OccupiableRoom room in this.occupiableRooms)
		{
			if (room.Occupant == null && room.buildState == BuildState.COMPLETE)
			{
				return room.name;
			}
		}
		return string.Empty;
	}

	/// <summary>
	/// Returns the name of the first room with any dirt, or null.
	/// </summary>
	private string GetDirtyRoom()
	{
		using (List<OccupiableRoom>.Enumerator enumerator = this.occupiableRooms.GetEnumerator())
		{
			while (enumerator.MoveNext())
			{
				OccupiableRoom room = enumerator.Current;
				if (room.dirtiness > 0)
				{
					return room.name;
				}
			}
		}
		return null;
	}

	/// <summary>
	/// Prefers a dirty room with a guest, falls back to any dirty room, and returns null when no
	/// room is dirty.
	/// </summary>
	private GameObject GetDirtyOccupied()
	{
		IEnumerable<OccupiableRoom> dirtyRooms = from r in this.occupiableRooms
		where r.dirtiness > 0
		select r;
		if (dirtyRooms.Any<OccupiableRoom>())
		{
			IEnumerable<OccupiableRoom> occupied = from r in dirtyRooms
			where r.Occupant != null
			select r;
			if (occupied.Any<OccupiableRoom>())
			{
				return occupied.FirstOrDefault<OccupiableRoom>().gameObject;
			}
			return dirtyRooms.FirstOrDefault<OccupiableRoom>().gameObject;
		}
		return null;
	}

	/// <summary>
	/// Adds mess to the first occupiable room only when no room is dirty yet, and saves it.
	/// </summary>
	private void ForceDirtyRoom()
	{
		IEnumerable<OccupiableRoom> dirtyRooms = from r in this.occupiableRooms
		where r.dirtiness > 0
		select r;
		if (!dirtyRooms.Any<OccupiableRoom>())
		{
			OccupiableRoom firstRoom = this.occupiableRooms.FirstOrDefault<OccupiableRoom>();
			firstRoom.AddMess();
			firstRoom.Save(true);
		}
	}

	/// <summary>
	/// Stores the new level and cancels any pending placement through "DenyRoomSnap".
	/// </summary>
	private void OnLevelUp(int level)
	{
		Messenger.Broadcast<int>("Set_LastHotelLevel", level);
		Messenger.Broadcast("DenyRoomSnap");
	}

	/// <summary>
	/// Runs only until the feeding tutorial is complete. It announces a hungry guest if one exists;
	/// otherwise it tries to force a food request on the first guest and announces only if that
	/// works.
	/// </summary>
	private void FeedingTut()
	{
		if (!Messenger.Request<bool, string>("IsTutorialNameComplete", "FeedingTut"))
		{
			IEnumerable<OccupiableRoom> occupiedRooms = from r in this.occupiableRooms
			where r.Occupant != null
			select r;
			IEnumerable<OccupiableRoom> hungryRooms = from r in occupiedRooms
			where r.Occupant.IsHungry
			select r;
			if (hungryRooms.Any<OccupiableRoom>())
			{
				Messenger.Broadcast("HungryMonster");
			}
			else if (occupiedRooms.Any<OccupiableRoom>())
			{
				HotelMonster monster = occupiedRooms.FirstOrDefault<OccupiableRoom>().Occupant;
				if (monster.State.ForceRequest(monster, HotelMonsterState.CheckedIn.Request.Food, string.Empty))
				{
					Messenger.Broadcast("HungryMonster");
				}
			}
		}
	}

	/// <summary>
	/// The possum is placed at the room's second waypoint, so the room needs at least two. Possum
	/// and room are linked both ways.
	/// </summary>
	private void SpawnPossum(OccupiableRoom room)
	{
		HotelPossum chaosPossum = UnityEngine.Object.Instantiate<HotelPossum>(this.hotelPossum);
		chaosPossum.transform.parent = room.transform;
		chaosPossum.transform.position = room.waypoints[1].position;
		chaosPossum.buildableRoom = room;
		room.possum = chaosPossum;
	}

	/// <summary>
	/// Counts guests with an active request, stopping at 4. The limit is half the room count
	/// clamped to 1–4. For example, 5 rooms give a limit of 2, so 2 active requests block a new
	/// one; 1 room gives 1, and 10 rooms give 4.
	/// </summary>
	private bool CanMakeRequest()
	{
		int requestsCount = 0;
		int roomCount = 0;
		foreach (OccupiableRoom occupiableRoom in this.occupiableRooms)
		{
			if (occupiableRoom.Occupant && occupiableRoom.Occupant.State.CurrentRequest != HotelMonsterState.CheckedIn.Request.None)
			{
				if (++requestsCount == 4)
				{
					return false;
				}
			}
			roomCount++;
		}
		int max = Mathf.Clamp(roomCount / 2, 1, 4);
		return requestsCount < max;
	}

	/// <summary>
	/// Travelling if tracker 4 is active. Otherwise field 1 of the saved "TravelMonster4" string is
	/// the destination, and the detective counts as travelling when it differs from home; fewer
	/// than two fields means not travelling.
	/// </summary>
	private bool IsDetectiveTravelling()
	{
		if (this.travelTrackers[4].IsActive)
		{
			return true;
		}
		string json = Messenger.Request<string>("Get_TravelMonster4");
		string[] token = json.Split(new char[]
		{
			','
		});
		if (token.Length < 2)
		{
			return false;
		}
		string travelDestination = token[1];
		string home = Messenger.Request<string>("Get_Home");
		return home != travelDestination;
	}

	private void ForceLureNext()
	{
		HotelMonster.lureNext = true;
		Messenger.Broadcast("CardSucceeded");
	}

	public int GetUnReadStories()
	{
		return this.unreadStories;
	}

	/// <summary>
	/// Every call queues one line, and only one coroutine runs at a time.
	/// </summary>
	private void Story()
	{
		this.punchStory = true;
		if (this.vipStory == null)
		{
			this.vipStory = base.StartCoroutine(this.TellingStory());
		}
	}

	/// <summary>
	/// Visits packs bit 0 (kept unchanged), bit 1 (story read) and the story index in bits 2 and
	/// up. For example, Visits = 9 means unread with story 2, so the count becomes that story's
	/// line count; a read story reports 0.
	/// </summary>
	public void SetUnreadStoryCount()
	{
		HotelMonster monster = (this.currentRoom as HotelRoom).Occupant;
		VipStory story = DatabaseAsset<VipData>.Get(monster.data.vipKey).stories;
		int visitMask = monster.data.Visits;
		bool alreadyRead = (2 & visitMask) != 0;
		int storyIndex = visitMask >> 2;
		List<string> list = story.stories[storyIndex].list;
		if (!alreadyRead)
		{
			this.unreadStories = list.Count;
			Messenger.Broadcast<string>("SetVipUnreadStoryCount", this.unreadStories.ToString());
		}
		else
		{
			Messenger.Broadcast<string>("SetVipUnreadStoryCount", "0");
			this.unreadStories = 0;
		}
	}

	/// <summary>
	/// A story already read replays the previous one, with the index clamped into the list. The
	/// loop runs until the hotel returns to Idle and shows one line per Story call.
	/// </summary>
	private IEnumerator TellingStory()
	{
		int index = 0;
		HotelMonster monster = this.GetCurrentHotelRoom().Occupant;
		VipStory story = DatabaseAsset<VipData>.Get(monster.data.vipKey).stories;
		int visitMask = monster.data.Visits;
		bool alreadyRead = (2 & visitMask) != 0;
		int storyIndex = visitMask >> 2;
		if (alreadyRead)
		{
			storyIndex--;
		}
		storyIndex = Mathf.Clamp(storyIndex, 0, story.stories.Count - 1);
		List<string> list = story.stories[storyIndex].list;
		this.unreadStories = list.Count;
		while (this.currentState != HotelState.Idle)
		{
			if (this.punchStory)
			{
				monster.Comment(Utils.Localize(list[index]));
				// Lines cycle through the list. For example, with 3 unread lines the count goes 2,
				// 1, and then 0 when the index wraps on the third line.
				index = (index + 1) % list.Count;
				if (!alreadyRead && index != 0)
				{
					this.unreadStories = list.Count - index;
					Messenger.Broadcast<string>("SetVipUnreadStoryCount", this.unreadStories.ToString());
				}
				else
				{
					Messenger.Broadcast<string>("SetVipUnreadStoryCount", "0");
					this.unreadStories = 0;
				}
				// Finishing an unread story advances the stored index and sets the read bit. For
				// example, Visits 9 with 4 stories becomes 1 | 2 | (3 << 2) = 15. Then XP, a
				// drop-table reward and a chance at a guestbook token are granted and the game
				// saves.
				if (!alreadyRead && index == 0)
				{
					storyIndex = (storyIndex + 1) % story.stories.Count;
					int visits = monster.data.Visits & 1;
					visits |= 2;
					visits |= storyIndex << 2;
					monster.data.Visits = visits;
					alreadyRead = true;
					int vipStoryXp = Messenger.Request<int, string>("GetIntProperty", "VipStoryXp");
					int thirdRewardLevel = Messenger.Request<int, string>("GetIntProperty", "VipThirdRewardLevel");
					bool includeThird = Messenger.Request<int>("Get_Level") >= thirdRewardLevel;
					// Third currency stays in the drop table only once the player's level reaches
					// the configured reward level.
					this.vipStoryDropTable.Include(RewardType.ThirdCurrency, includeThird);
					GameObject gameObj = this.GetCurrentHotelRoom().gameObject;
					int amountXP = GeneralUtils.CalculateReward("VIPStoryXP", vipStoryXp);
					Messenger.Broadcast<FloatToUI.Type, int, string, GameObject>("SpawnFloatToUI", FloatToUI.Type.XP, amountXP, "level_star", gameObj);
					Drop.Item reward = this.vipStoryDropTable.Drop();
					int val = int.Parse(reward.parameters[0]);
					switch (reward.type)
					{
					case RewardType.SoftCurrency:
					{
						int amountSoft = GeneralUtils.CalculateReward("VIPStorySoft", val);
						Messenger.Broadcast<FloatToUI.Type, int, string, GameObject>("SpawnFloatToUI", FloatToUI.Type.SoftCurrency, amountSoft, "Icon_soft_currency", gameObj);
						break;
					}
					case RewardType.Premium:
					{
						int amountHard = GeneralUtils.CalculateReward("VIPStoryHard", val);
						Messenger.Broadcast<FloatToUI.Type, int, string, GameObject>("SpawnFloatFlopCollect", FloatToUI.Type.HardCurrency, amountHard, "Icon_hard_currency", gameObj);
						break;
					}
					case RewardType.ThirdCurrency:
					{
						int amountThird = GeneralUtils.CalculateReward("VIPStoryThird", val);
						Messenger.Broadcast<FloatToUI.Type, int, string, GameObject>("SpawnFloatToUI", FloatToUI.Type.ThirdCurrency, amountThird, "Icon_third_currency", gameObj);
						break;
					}
					}
					float chance = Messenger.Request<float, string>("GetFloatProperty", "VipStoryTokenChance");
					if (UnityEngine.Random.value < chance)
					{
						Messenger.Broadcast<GameObject>("SpawnRandomGuestbookToken", gameObj);
					}
					Messenger.Broadcast("ListenedStory");
					Messenger.Broadcast("SaveData");
				}
				this.punchStory = false;
			}
			yield return null;
		}
		this.vipStory = null;
		yield break;
	}

	private List<BuildableRoom> GetAllRooms()
	{
		return this.allRooms;
	}

	/// <summary>
	/// Clears the deleted room's save key, then renames the remaining rooms Room0..n-1, saves each
	/// and clears key Room{n}. For example, deleting Room1 of four renames three rooms to
	/// Room0–Room2 and clears Room3. This keeps keys contiguous for LoadRooms.
	/// </summary>
	private void DeleteRoom(HotelRoom room)
	{
		this.allRooms.Remove(room);
		this.occupiableRooms.Remove(room);
		HotelManager.hotelRooms.Remove(room);
		// A room still in its ribbon state grants its build XP on deletion.
		if (room.buildState == BuildState.RIBBON)
		{
			room.AwardXp(room.roomData.xp);
		}
		Messenger.Broadcast<string, string>("SetString", room.name, string.Empty);
		for (int i = 0; i <= this.allRooms.Count; i++)
		{
			if (i < this.allRooms.Count)
			{
				BuildableRoom buildRoom = this.allRooms[i];
				buildRoom.name = string.Format("Room{0}", i);
				buildRoom.Save(false);
			}
			else
			{
				Messenger.Broadcast<string, string>("SetString", string.Format("Room{0}", i), string.Empty);
			}
		}
		room.BoxUpAllFurniture(false);
		room.Clear();
		// Floating reward labels are detached first, so destroying the room does not take them
		// with it.
		FloatToUI[] toParent = room.GetComponentsInChildren<FloatToUI>();
		foreach (FloatToUI float2UI in toParent)
		{
			float2UI.transform.parent = null;
		}
		UnityEngine.Object.Destroy(room.gameObject);
	}

	private void DeleteCurrentRoom()
	{
		this.DeleteRoom(this.GetCurrentHotelRoom());
	}

	/// <summary>
	/// While decorating, each piece fades out over half a second before the furniture is boxed. The
	/// room then recomputes its happiness.
	/// </summary>
	private void BoxUpCurrentRoomFurniture()
	{
		HotelRoom current = this.GetCurrentHotelRoom();
		if (current != null)
		{
			if (this.currentState == HotelState.Decorating)
			{
				foreach (HotelFurniture furniture in current.Furniture)
				{
					furniture.FadeOut(0.5f);
				}
			}
			current.BoxUpAllFurniture(true);
			Messenger.Broadcast("FurnitureReleased");
			current.SendMessage("RefreshHappiness");
		}
	}

	private void CancelFusion()
	{
		this.SetCurrentState(HotelState.Idle);
	}

	/// <summary>
	/// Only hides borders; the list is cleared at the start of the next GetTemplateMatch.
	/// </summary>
	private void HideTemplateHighlights()
	{
		foreach (HotelRoom room in this.highlightedRooms)
		{
			room.HideBorder();
		}
	}

	/// <summary>
	/// Treats every hotel room as the top-left corner of a template-sized rectangle and collects
	/// the distinct rooms in its cells, clipped to the grid. A match needs at least two rooms that
	/// all lie fully inside. For example, a 2x1 rectangle at (4,6) fails if the room at (5,6) is
	/// two wide, since 5+2-1 = 6 is not below 6.
	/// </summary>
	private GameObject GetTemplateMatch(FusionTemplateData template, bool highlight)
	{
		GameObject validTarget = null;
		this.highlightedRooms.Clear();
		foreach (HotelRoom room in HotelManager.hotelRooms)
		{
			bool isValid = true;
			if (this.hotelGrid.IsRangeOccupied(room.gridX, room.gridY, (int)template.dimensions.x, (int)template.dimensions.y))
			{
				List<HotelRoom> roomsInRange = new List<HotelRoom>();
				for (int x = room.gridX; x < room.gridX + (int)template.dimensions.x && x < this.hotelGrid.width; x++)
				{
					for (int y = room.gridY; y < room.gridY + (int)template.dimensions.y && y < this.hotelGrid.height; y++)
					{
						HotelRoom target = this.hotelGrid.GetGridOccupant(x, y) as HotelRoom;
						if (target != null && !roomsInRange.Contains(target))
						{
							roomsInRange.Add(target);
						}
					}
				}
				foreach (HotelRoom r in roomsInRange)
				{
					bool rangeLeftValid = r.gridX >= room.gridX;
					bool rangeRightValid = r.gridX + r.width - 1 < room.gridX + (int)template.dimensions.x;
					bool rangeTopValid = r.gridY >= room.gridY;
					bool rangeBottomValid = r.gridY + r.height - 1 < room.gridY + (int)template.dimensions.y;
					if (!rangeLeftValid || !rangeRightValid || !rangeTopValid || !rangeBottomValid)
					{
						isValid = false;
						break;
					}
				}
				if (isValid && roomsInRange.Count > 1)
				{
					// Later matches overwrite earlier ones, so the last valid corner in hotelRooms
					// order is returned, while every valid group is highlighted.
					validTarget = room.gameObject;
					if (highlight)
					{
						foreach (HotelRoom r2 in roomsInRange)
						{
							this.highlightedRooms.Add(r2);
							r2.ShowBorder("yellow");
						}
					}
				}
			}
		}
		return validTarget;
	}

	private GameObject GetValid2x1Arrangement()
	{
		return this.GetTemplateMatch(DatabaseAsset<FusionTemplateData>.Get("double"), false);
	}

	private void HighlightValidRooms(FusionTemplateData template)
	{
		this.GetTemplateMatch(template, true);
	}

	/// <summary>
	/// Reads the next guest's paint, room-type and optional theme requirements. Rooms holding
	/// furniture of that theme are preferred when any exist. The result is the highest-rated
	/// complete room of the right type that is not already in the required colour, or null.
	/// </summary>
	private GameObject GetPaintTutRoom()
	{
		HotelMonster upcomingMonster = Messenger.Request<HotelMonster>("GetElevatorMonster");
		int paintColourParam = upcomingMonster.Requirements.SingleOrDefault((RoomRequirements.Base r) => r.Icon == "Icon_paint_bucket").parameter;
		PaintColourData paintColour = DatabaseAsset<PaintColourData>.Get(paintColourParam);
		int roomParam = upcomingMonster.Requirements.SingleOrDefault((RoomRequirements.Base r) => r.DescriptionKey == "Room").parameter;
		RoomRequirements.Base themeReq = upcomingMonster.Requirements.SingleOrDefault((RoomRequirements.Base r) => r.data.category == RequirementCategory.THEME);
		int themeParam = (themeReq != null) ? themeReq.parameter : -1;
		IEnumerable<HotelRoom> themedRooms = null;
		if (themeParam >= 0)
		{
			themedRooms = from h in HotelManager.hotelRooms
			where h.Furniture.Any((HotelFurniture f) => f.ThemeData.index == themeParam)
			select h;
		}
		IOrderedEnumerable<HotelRoom> matchingRooms;
		if (themedRooms != null && themedRooms.Any<HotelRoom>())
		{
			matchingRooms = from h in themedRooms
			where h.paintColour != paintColour.key && h.buildState == BuildState.COMPLETE && h.roomData.index == roomParam
			orderby h.Rate descending
			select h;
		}
		else
		{
			matchingRooms = from h in HotelManager.hotelRooms
			where h.paintColour != paintColour.key && h.buildState == BuildState.COMPLETE && h.roomData.index == roomParam
			orderby h.Rate descending
			select h;
		}
		if (matchingRooms.Any<HotelRoom>())
		{
			List<HotelRoom> paintableMatches = matchingRooms.ToList<HotelRoom>();
			return paintableMatches[0].gameObject;
		}
		return null;
	}

	/// <summary>
	/// Builds a new list on each call, so callers may change it freely.
	/// </summary>
	private List<HotelRoom> GetOccupiedRooms()
	{
		return (from r in HotelManager.hotelRooms
		where r.Occupant != null
		select r).ToList<HotelRoom>();
	}

	/// <summary>
	/// Loads the CSV from server data or the bundled asset. Column 0 indexes a stored "GridSpaces"
	/// bitmask, and a space is created only while its bit is clear. A missing mask is created with
	/// one bit per data row and saved.
	/// </summary>
	public IEnumerator ParseLockedSpaces()
	{
		this.cloudRoot.gameObject.SetActive(true);
		List<List<string>> lines;
		if (GameInitialization.Instance.loadType == GameInitialization.LoadType.Server)
		{
			string text = GameInitialization.GetData(this.lockedSpacesCSV.name);
			lines = CSVParser.Parse(text);
		}
		else
		{
			lines = CSVParser.Parse(this.lockedSpacesCSV.text);
		}
		string roundtrip = Messenger.Request<string, string>("GetString", "GridSpaces");
		BitmaskString bitmask;
		if (string.IsNullOrEmpty(roundtrip))
		{
			bitmask = new BitmaskString(lines.Count - 1);
			Messenger.Broadcast<string, string>("SetString", "GridSpaces", bitmask.Text);
		}
		else
		{
			bitmask = new BitmaskString(roundtrip);
		}
		float gradientStep = 0.5f / (float)lines.Count;
		bool seenConcertSmog = true;
		// If the CSV has more rows than the mask holds, the mask is grown and saved.
		// seenConcertSmog stays true unless that growth happened with a stored length of at most
		// 72.
		if (lines.Count - 1 > bitmask.MaxLength)
		{
			seenConcertSmog = (bitmask.MaxLength > 72);
			bitmask.ChangeLength(lines.Count);
			Messenger.Broadcast<string, string>("SetString", "GridSpaces", bitmask.Text);
		}
		Dictionary<int, int> darkIndexMap = new Dictionary<int, int>();
		// Rows are read until the first empty row. Column 9 "TRUE" marks a dark space, which is
		// held back by row in darkIndexMap when seenConcertSmog is false.
		for (int i = 1; i < lines.Count && lines[i].Count > 0; i++)
		{
			List<string> tokens = lines[i];
			int index = int.Parse(tokens[0]);
			if (!bitmask.IsSet(index))
			{
				bool dark = tokens.Count > 9 && tokens[9] == "TRUE";
				if (!seenConcertSmog && dark)
				{
					darkIndexMap.Add(i, index);
				}
				else
				{
					LockedGridSpace space = this.CreatedLockedGridSpace(index, tokens);
					space.isDark = dark;
					if (space.isDark)
					{
						space.filler.gameObject.SetActive(false);
						space.SetCloudColour(ColourPalette.cloudSelect);
					}
				}
			}
		}
		yield return null;
		// After a frame, the parent of the cloud root is shown only once the smog tutorial is
		// complete.
		bool smogTutOn = Messenger.Request<bool, string>("IsTutorialNameComplete", "TutorialSmogAttack");
		this.cloudRoot.parent.gameObject.SetActive(smogTutOn);
		if (darkIndexMap.Any<KeyValuePair<int, int>>())
		{
			// Held-back dark spaces are created when the concert room would have been locked.
			// Otherwise their bits are set and saved, so they are not created on later loads.
			ConcertRoom concertRoom = UnityEngine.Object.FindObjectOfType<ConcertRoom>();
			if (concertRoom.WouldHaveBeenLocked)
			{
				foreach (KeyValuePair<int, int> pair in darkIndexMap)
				{
					List<string> tokens = lines[pair.Key];
					LockedGridSpace space = this.CreatedLockedGridSpace(pair.Value, tokens);
					space.isDark = true;
					space.filler.gameObject.SetActive(false);
					space.SetCloudColour(ColourPalette.cloudSelect);
				}
			}
			else
			{
				foreach (KeyValuePair<int, int> pair2 in darkIndexMap)
				{
					bitmask.Set(pair2.Value, true);
				}
				Messenger.Broadcast<string, string>("SetString", "GridSpaces", bitmask.Text);
			}
		}
		yield break;
	}

	/// <summary>
	/// Columns 1–8 give grid X, grid Y, width, height, unlock level, soft cost, third-currency cost
	/// and a "TRUE" balloon flag.
	/// </summary>
	private LockedGridSpace CreatedLockedGridSpace(int index, List<string> tokens)
	{
		LockedGridSpace clone = UnityEngine.Object.Instantiate<LockedGridSpace>(this.lockedSpacePrefab);
		clone.transform.parent = this.cloudRoot;
		clone.index = index;
		clone.name = string.Format("LockedSpace{0}", clone.index);
		clone.gridX = int.Parse(tokens[1]);
		clone.gridY = int.Parse(tokens[2]);
		clone.width = int.Parse(tokens[3]);
		clone.height = int.Parse(tokens[4]);
		clone.levelUnlocked = int.Parse(tokens[5]);
		clone.softCost = int.Parse(tokens[6]);
		clone.thirdCost = int.Parse(tokens[7]);
		clone.hasBalloon = (tokens[8] == "TRUE");
		return clone;
	}

	/// <summary>
	/// Stores the current zoom, then zooms to 1 and moves the camera to the target with the offset,
	/// both over 0.3 s.
	/// </summary>
	private void ZoomInOnRoom(GameObject target, Vector3 offset)
	{
		this.prevZoom = this.mainCamera.mainCamera.ZoomFactor;
		Messenger.Broadcast<float, float>("SetCameraZoom", 1f, 0.3f);
		Messenger.Broadcast<GameObject, Vector3, float, bool>("SetCameraTarget", target, offset, 0.3f, false);
	}

	private void ZoomOutFromRoom()
	{
		Messenger.Broadcast<float, float>("SetCameraZoom", this.prevZoom, 0.3f);
	}

	/// <summary>
	/// Broadcasts a skip-ahead of the configured number of seconds.
	/// </summary>
	private void OnMargotPower()
	{
		int key = Messenger.Request<int, string>("GetIntProperty", "MargotSkipSeconds");
		Messenger.Broadcast<int>("SkipAhead", key);
	}

	/// <summary>
	/// Cleans the configured number of dirt layers, reports cleaning finished and saves.
	/// </summary>
	private void OnLouiePower()
	{
		int dirtLayers = Messenger.Request<int, string>("GetIntProperty", "LouiePowerDirtLayers");
		Messenger.Broadcast<int>("CleanDirtLayers", dirtLayers);
		Messenger.Broadcast("FinishedCleaning");
		Messenger.Broadcast("SaveData");
	}

	private void OnMirandaPower()
	{
		float multiplier = Messenger.Request<float, string>("GetFloatProperty", "MirandaPowerMultiplier");
		Messenger.Broadcast<float>("SetRoomCurrenCheckinBonus", multiplier);
	}

	/// <summary>
	/// Puts every current guest into a feeding frenzy and makes each hungry.
	/// </summary>
	private void OnJeffPower()
	{
		foreach (OccupiableRoom occupiableRoom in this.occupiableRooms)
		{
			if (occupiableRoom.Occupant)
			{
				occupiableRoom.Occupant.feedingFrenzy = true;
				occupiableRoom.Occupant.ForceHungry(string.Empty);
			}
		}
	}

	/// <summary>
	/// Among service rooms still building a resource, finishes the one with the most remaining
	/// time: ascending order on whole seconds, then Last. The camera then stops following.
	/// </summary>
	private void OnSpencerPower()
	{
		BuildableServiceRoom[] serviceRooms = UnityEngine.Object.FindObjectsOfType<BuildableServiceRoom>();
		IEnumerable<BuildableServiceRoom> constructingResourceRooms = from r in serviceRooms
		where r.IsBuildingResource()
		select r;
		if (constructingResourceRooms.Any<BuildableServiceRoom>())
		{
			BuildableServiceRoom toEdge = constructingResourceRooms.OrderBy((BuildableServiceRoom b) => (int)b.realTimer.Remaining.TotalSeconds).Last<BuildableServiceRoom>();
			toEdge.realTimer.Cheat();
			Messenger.Broadcast("StopCameraFollow");
		}
	}
}
