/*
 * Spawns and manages the monsters around the hotel: street walkers that cross a rectangle centred
 * on this object, check-in guests for the lobby queue, and VIP guests for the VIP queue. Init
 * registers the Messenger listeners, overrides inspector tuning with CSV values, finds the queue
 * transforms and builds lookup data; Start waits for Init and then runs the endless
 * street-spawning coroutine. Two RealTimers, queueTimer and vipTimer, drive timed arrivals; their
 * callbacks spawn as many guests as the elapsed time covers and restart with the remainder. Queue
 * contents are saved as fixed-width digit strings under Queue{i} and VipQueue{i} keys and rebuilt
 * by LoadQueue. Local notifications are scheduled from the time left until the queues fill, and
 * their keys are kept in a static list so they can be cancelled.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using HutongGames.PlayMaker;
using System;
using DisableLogging;
using System.Linq;
using Logger = DisableLogging.Logger;

/// <summary>
/// RequireComponent makes Unity add a RealTimer with this component, and Init adds two more
/// (queueTimer and vipTimer) with AddComponent, so the object holds at least three.
/// </summary>
[RequireComponent(typeof(RealTimer))]
public class MonsterSpawner : MonoBehaviour
{
    /// <summary>
    /// Street spawning stops while the spawner has this many direct children, and
    /// StartStreetWalkers places half of it (integer division, so 7 gives 3) at load. A "MaxSpawns"
    /// CSV row overrides it.
    /// </summary>
    public int maxSpawns = 8;
    /// <summary>
    /// Bounds in seconds of the random delay before each street spawn in StreetSpawning; CSV rows
    /// can override both.
    /// </summary>
    public float minWaitTime = 2f;
    public float maxWaitTime = 10f;
    /// <summary>
    /// Street monsters get a random speed in this range. Check-in and VIP guests walk at
    /// maxWalkSpeed * 2.
    /// </summary>
    public float minWalkSpeed = 0.5f;
    public float maxWalkSpeed = 2f;
    /// <summary>
    /// Init sets this to 0 when the player is not at home and restores the home value from
    /// oldSpawnChance otherwise.
    /// </summary>
    [Tooltip("Chance that a street monster will be lurable")]
    public float lureableSpawnChance = 0.2f;
    public float giftChance = 0.05f;
    /// <summary>
    /// SetRandomRequirement rolls against this only once the hotel level reaches
    /// spawnWithPreferencesLevel; below it every queued guest gets a plain random quote.
    /// </summary>
    [Tooltip("Chance that a monster will request a specific room type")]
    public float preferenceChance = .2f;
    /// <summary>
    /// Rows of key,value pairs read by ParseServer when the load type is Local; for Server loads
    /// only its name is used to look up the downloaded text.
    /// </summary>
    public TextAsset csv;
    public HotelMonster monsterPrefab;
    /// <summary>
    /// Each entry's playerLevel acts as a weight when Init builds spawnLevelList and
    /// spawnLevelIndex.
    /// </summary>
    public SpawnLevelAsset spawnLevelAsset;
    public PropertyAsset hotelSaveData;
    public SkeletonDataAsset customMonster;

    /// <summary>
    /// Its length is set in the inspector and never changed here; a "LureCostWeights" CSV row
    /// overwrites each existing element, and the array is handed out as-is by GetLureCostWeights.
    /// </summary>
    [Tooltip("The element number is the cost, the value is the percent. Make sure they add up to 1f")]
    public float[] lureCostWeights;

    /// <summary>
    /// Half extents of the street area around this transform: walkers enter at x ± spawnArea.x with
    /// y within ± spawnArea.y, and queue guests start on the top edge at y + spawnArea.y.
    /// OnDrawGizmos draws spawnArea * 2 as the full box.
    /// </summary>
    public Vector2 spawnArea;
    /// <summary>
    /// Every monster made by Spawn is added here; RefreshThoughts walks this list to re-roll street
    /// quotes.
    /// </summary>
    List<HotelMonster> streetMonsters = new List<HotelMonster>();
    /// <summary>
    /// Kept in EnterQueue arrival order so UpdateQueueCallouts can show callouts for the first
    /// three entries.
    /// </summary>
    List<HotelMonster> queueMonsters = new List<HotelMonster>();
    /// <summary>
    /// Seconds between lobby arrivals and between VIP arrivals; both come only from the CSV and are
    /// also used to space notifications.
    /// </summary>
    float timeToNextCheckin;
    float timeToNextVip;
    int spawnWithPreferencesLevel;

    public string speceficMonsterName;

    /// <summary>
    /// -1 means the home value has not been captured yet; Init copies lureableSpawnChance here the
    /// first time it runs at home.
    /// </summary>
    float oldSpawnChance = -1;
    /// <summary>
    /// Set while a WaitAndSpawn delay is pending so StreetSpawning never starts a second one.
    /// </summary>
    bool waitingToSpawn;
    /// <summary>
    /// Counts of localization keys starting with each StreetThought prefix; GetRandomQuote picks an
    /// index below the count.
    /// </summary>
    int maxStreetThoughtsDay;
    int maxStreetThoughtsTravel;
    int maxStreetThoughtsNight;
    /// <summary>
    /// Passed as the hard price on the confirm popup that FillQueue shows.
    /// </summary>
    int fillQueueCost;
    float terminalLastSpawnTime = float.MaxValue;
    /// <summary>
    /// Shared builder for save keys and serialized monsters; SaveQueue copies each serialized
    /// string out before clearing it for the key.
    /// </summary>
    StringBuilder sb = new StringBuilder();
    /// <summary>
    /// Reused buffers, cleared before each fill by GetRandomMonster, SpawnVip and Spawn.
    /// </summary>
    BetterList<MonsterData> monsterList = new BetterList<MonsterData>();
    BetterList<RoomData> amenityList = new BetterList<RoomData>();
    /// <summary>
    /// Holds each spawn level index repeated playerLevel times, so a uniform pick from it is
    /// weighted by playerLevel.
    /// </summary>
    BetterList<int> spawnLevelList = new BetterList<int>();

    /// <summary>
    /// Counts every active HotelMonster anywhere under the lobby queue, including one still walking
    /// to the "Door" child, so a monster counts as queued from the moment WalkToLobby parents it.
    /// </summary>
    public int LobbyQueueCount
    {
        get { return lobbyQueue.GetComponentsInChildren<HotelMonster>().Count(); }
    }

    public int VipQueueCount
    {
        get { return vipQueue.GetComponentsInChildren<HotelMonster>().Count(); }
    }

    /// <summary>
    /// Compares against the queue size requested from the Messenger on every read, so an upgraded
    /// lobby takes effect immediately.
    /// </summary>
    public bool IsLobbyQueueFull { 
        get {
            return LobbyQueueCount >= Messenger.Request<int>("Get_LobbyQueueSize");
        }
    }

    /// <summary>
    /// Below hotel level 3 this is always false, since the level check short-circuits before the
    /// VIP count.
    /// </summary>
    public bool IsVipQueueFull { 
        get {
            return Messenger.Request<int>("Get_Level") >= 3 && VipQueueCount >= Messenger.Request<int>("Get_LobbyVipQueueSize");
        }
    }

    public GameObject LobbyQueue { get { return lobbyQueue.gameObject; } }
    public GameObject VipQueue { get { return vipQueue.gameObject; } }

    /// <summary>
    /// Children are queue slots; child 0's position is the reference point for ForceSpawn's lerp
    /// and for AddQueueMonster's distance sort.
    /// </summary>
    Transform lobbyQueue;
    Transform terminalQueue;
    int terminalQueueCount;
    int terminalMaxInQueue;
    float terminalLastSpawnCheckTime;
    Vector3[] pathToTerminal;
    RealTimer terminalTimer;

    HotelMonster vipMonster;
    Transform vipQueue;
    Vector3[] pathToVipLobby;

    /// <summary>
    /// Bits from MonsterData.BitFlag: Dequeued sets a VIP's bit, OnCheckedOut clears it, and
    /// SpawnVip resets the whole mask to 0.
    /// </summary>
    int checkedInVipMask;
    /// <summary>
    /// Static, so keys outlive this instance; Start cancels any left from an earlier spawner before
    /// new ones are scheduled.
    /// </summary>
    static List<int> notifKeys;

    public RealTimer queueTimer;
    public RealTimer vipTimer;

    /// <summary>
    /// Rooms whose prefab has a HotelRoom with a non-null slots transform that has at least one
    /// child.
    /// </summary>
    List<RoomData> roomsWithSlots;
    /// <summary>
    /// Running totals of the playerLevel weights: weights 2 and 3 give [2, 5].
    /// </summary>
    int[] spawnLevelIndex;

    /// <summary>
    /// Created only when the TapMonster5 goal is registered, so TappedStreetMonster relies on
    /// RegisterThoughtPoliceGoal having run.
    /// </summary>
    List<HotelMonster> thoughtMonsters;
    /// <summary>
    /// Start and the FillQueue coroutine wait on this, so anything that reads the queue transforms
    /// runs only after Init.
    /// </summary>
    bool initialized;

    /// <summary>
    /// Must be called from outside before Start's coroutine can continue. Listeners are registered
    /// first, then the CSV overrides inspector defaults, and only then are timers created and
    /// queues looked up; GameObject.Find returns null when "Lobby/Queue" or "Lobby/VipQueue" is
    /// missing, and the following .transform then throws. Calling Init twice registers every
    /// listener twice.
    /// </summary>
    public void Init()
    {
        Messenger.AddListener<HotelMonster>("LeftLobbyQueue", Dequeued);
        Messenger.AddListener<bool>("IsQueueFull", IsQueueFull);
        Messenger.AddListener<HotelMonster>("WalkToLobby", WalkToLobby);
        Messenger.AddListener<string>("GetRandomQuote", GetRandomQuote);
        Messenger.AddListener<int>("LevelUp", OnLevelUp);
        Messenger.AddListener("UnwrappedLobby", OnLobbyUpgrade);
        Messenger.AddListener("FillQueue", FillQueue);
        Messenger.AddListener("UseYetiPower", OnYetiPower);
        Messenger.AddListener<HotelMonster>("CheckedOut", OnCheckedOut);
        Messenger.AddListener<SpawnData, Vector3, bool>("SpawnMonster", SpawnSpecific);
        Messenger.AddListener("SaveQueue", SaveQueue);
        Messenger.AddListener<bool>("QueuedMonsterHasPreference", QueuedMonsterHasPreference);
        Messenger.AddListener("SpawnCheckinMonster", SpawnCheckinMonster);
        Messenger.AddListener<GameObject>("SpawnLurableMonster", SpawnLurableMonster);
        Messenger.AddListener("ManualSpawnVip", DoSpawnVip);
        Messenger.AddListener("ToggleSpawnTimer", ToggleDebug);
        Messenger.AddListener<SpawnData, Vector3, StreetType, bool>("SpawnNonQueuedMonster", SpawnMonster);
        Messenger.AddListener<float>("GetStreetRightEdge", GetRightEdge);
        Messenger.AddListener("BeginLobbyUpgrade", ScheduleLocalNotificationDefault);
        Messenger.AddListener("RemoveFromQueue", OnCheckedIn);
        Messenger.AddListener("RemoveFromVipQueue", OnVipCheckedIn);
        Messenger.AddListener("MonsterLured", OnMonsterLured);
        Messenger.AddListener<float[]>("GetLureCostWeights", GetLureCostWeights);
        Messenger.AddListener<List<MonsterData>>("GetQuque", GetQueue);
        Messenger.AddListener<List<MonsterData>>("GetVipQuque", GetVipQueue);
        Messenger.AddListener<int>("AddQueueMonster", AddQueueMonster);
        Messenger.AddListener<HotelMonster>("LeftQueue", LeftQueue);
        Messenger.AddListener<HotelMonster>("EnterQueue", EnteredQueue);
        Messenger.AddListener<string>("ForceSpawnVip", ForceSpawnVip);
        Messenger.AddListener("ScheduleLocalNotificationsConsolidated", ScheduleLocalNotificationsConsolidated);

        // Server loads fetch text by the CSV asset's name, Local loads use the asset's own text,
        // and any other load type keeps the inspector values.
        if (GameInitialization.Instance.loadType == GameInitialization.LoadType.Server)
            ParseServer(GameInitialization.GetData(csv.name));
        else if (GameInitialization.Instance.loadType == GameInitialization.LoadType.Local)
            ParseServer(csv.text);

        if (notifKeys == null)
            notifKeys = new List<int>();

        queueTimer = gameObject.AddComponent<RealTimer>();
        vipTimer = gameObject.AddComponent<RealTimer>();
        lobbyQueue = GameObject.Find("Lobby/Queue").transform;
        vipQueue = GameObject.Find("Lobby/VipQueue").transform;
        // Counts keys with the prefix, so keys StreetThoughtDay0 to StreetThoughtDay4 give 5 and
        // Random.Range(0, 5) later returns 0 to 4.
        maxStreetThoughtsDay = Localization.dictionary.Keys.Count(k => k.StartsWith("StreetThoughtDay"));
        maxStreetThoughtsNight = Localization.dictionary.Keys.Count(k => k.StartsWith("StreetThoughtNight"));
        maxStreetThoughtsTravel = Localization.dictionary.Keys.Count(k => k.StartsWith("StreetThoughtTravel"));

        // Runs after ParseServer, so on the first home Init the CSV value of lureableSpawnChance
        // is what gets captured into oldSpawnChance.
        if (Messenger.Request<bool>("IsHome"))
        {
            if (oldSpawnChance < 0)
                oldSpawnChance = lureableSpawnChance;

            lureableSpawnChance = oldSpawnChance;
        }
        else
            lureableSpawnChance = 0f;

        // Builds both lookups in one pass: weights [1, 3] give spawnLevelList [0, 1, 1, 1] and
        // spawnLevelIndex [1, 4].
        spawnLevelList.Clear();
        List<SpawnLevel> v = spawnLevelAsset.spawnLevels;

        spawnLevelIndex = new int[v.Count];
        int count = 0;
        for (int i=0; i<v.Count; i++)
        {
            int weight = v[i].playerLevel;

            for (int j = 0; j < weight; j++)
                spawnLevelList.Add(i);

            count += weight;
            spawnLevelIndex[i] = count;
        }

        roomsWithSlots = DatabaseAsset<RoomData>.Where(r => { 
            if (r.Prefab == null)
                return false;

            HotelRoom room = r.Prefab.GetComponent<HotelRoom>();
            if (room)
                return room.slots != null && room.slots.childCount > 0;

            return false;
        }).ToList();

        // When the goal is not active yet, AddGoal registers the tap listeners later once
        // "TapMonster5" is added.
        if (Messenger.Request<bool, string>("IsGoalActive", "TapMonster5"))
            RegisterThoughtPoliceGoal();
        else
            Messenger.AddListener<string>("AddGoal", AddGoal);

        HotelMonster.luringEnabled = true;

        initialized = true;
    }

    /// <summary>
    /// Waits for HotelManager.isLoading to clear, places maxSpawns / 2 walkers at random x, then
    /// checks five times at one-second intervals for gift-capable walkers whose x changed by less
    /// than 0.1 and starts them walking again. ogMonsters is a copy because StreetSpawning keeps
    /// adding to streetMonsters meanwhile.
    /// </summary>
    IEnumerator StartStreetWalkers()
    {
        while (HotelManager.isLoading)
            yield return null;

        for (int i = 0; i < maxSpawns / 2; i++)
        {
            float x = UnityEngine.Random.Range(transform.position.x - spawnArea.x, transform.position.x + spawnArea.x);
            SpawnRandom(x);
        }

        List<float> xpos = new List<float>();
        List<HotelMonster> ogMonsters = new List<HotelMonster>(streetMonsters);

        foreach (HotelMonster monster in ogMonsters)
            xpos.Add(monster.transform.position.x);

        yield return new WaitForSeconds(2f);

        for (int t = 0; t < 5; t++)
        {
            for (int i = 0; i < ogMonsters.Count; i++)
            {
                HotelMonster monster = ogMonsters[i];
                Vector3 currentPos = monster.transform.position;
                // xpos holds each walker's x from the previous check, so a walker counts as stuck
                // when it moved under 0.1 units in that second.
                if (monster.canGift)
                {
                    if (Mathf.Abs(monster.transform.position.x - xpos[i]) < .1f)
                    {
                        Vector3 pos = currentPos;
                        // FlipX true sends the walker to the right edge, false to the left edge.
                        pos.x = transform.position.x + (monster.anim.skeleton.FlipX ? spawnArea.x : -spawnArea.x);
                        monster.State.StartWalk(monster, pos, null, true);
                    }
                }

                xpos[i] = currentPos.x;
            }

            yield return new WaitForSeconds(1f);
        }
    }

    /// <summary>
    /// Only the first string is read. Column 0 is the key and column 1 the value; unknown keys are
    /// ignored, but every row needs a second column because row[1] is read before the switch.
    /// Integers use int.Parse with the current culture, floats use InvariantCulture so "0.5" parses
    /// on any device locale.
    /// </summary>
    void ParseServer(params string[] serverData)
    {
        List<List<string>> data = CSVParser.Parse(serverData[0]);

        for (int i = 0; i < data.Count; i++)
        {
            List<string> row = data[i];
            string val = row[1];
            switch (row[0])
            {
                case "TimeToNextCheckin":
                    timeToNextCheckin = int.Parse(val);
                    break;
                case "TimeToNextVIP":
                    timeToNextVip = int.Parse(val);
                    break;
                case "SpawnWithPreferencesLevel":
                    spawnWithPreferencesLevel = int.Parse(val);
                    break;
                case "MaxSpawns":
                    maxSpawns = int.Parse(val);
                    break;
                case "MinWaitTime":
                    minWaitTime = float.Parse(val, System.Globalization.CultureInfo.InvariantCulture);
                    break;
                case "MaxWaitTime":
                    maxWaitTime = float.Parse(val, System.Globalization.CultureInfo.InvariantCulture);
                    break;
                case "MinWalkSpeed":
                    minWalkSpeed = float.Parse(val, System.Globalization.CultureInfo.InvariantCulture);
                    break;
                case "MaxWalkSpeed":
                    maxWalkSpeed = float.Parse(val, System.Globalization.CultureInfo.InvariantCulture);
                    break;
                case "LureableSpawnChance":
                    lureableSpawnChance = float.Parse(val, System.Globalization.CultureInfo.InvariantCulture);
                    break;
                case "LureCostWeights":
                    // Reads columns 1 to Length of the row: with three weights, row[1], row[2] and
                    // row[3]; a shorter row throws.
                    for (int j = 0; j < lureCostWeights.Length; j++)
                    {
                        lureCostWeights[j] = float.Parse(row[j + 1], System.Globalization.CultureInfo.InvariantCulture);
                    }
                    break;
                case "GiftChance":
                    giftChance = float.Parse(val, System.Globalization.CultureInfo.InvariantCulture);
                    break;
                case "PreferenceChance":
                    preferenceChance = float.Parse(val, System.Globalization.CultureInfo.InvariantCulture);
                    break;
                case "FillQueueCost":
                    fillQueueCost = int.Parse(val);
                    break;
            }
        }
    }

    /// <summary>
    /// Unity runs this coroutine once. Leftover notifications from an earlier instance are
    /// cancelled at once, then it waits one frame end and until Init has finished before reading
    /// vipQueue and starting street spawning.
    /// </summary>
    IEnumerator Start()
    {
        Messenger.AddListener("StartSunset", RefreshThoughts);
        Messenger.AddListener("StartSunrise", RefreshThoughts);

        Messenger.AddListener("EnableQueue", EnableQueue);
        Messenger.AddListener("DisableQueue", DisableQueue);

        if (notifKeys != null)
            UnscheduleLocalNotification();

        yield return new WaitForEndOfFrame();

        while (!initialized)
            yield return null;

        Vector3 vipBack = vipQueue.GetChild(0).position;
        pathToVipLobby = new Vector3[] { vipBack };

        StartCoroutine(StreetSpawning());
    }

    /// <summary>
    /// Marks the queues active and starts each arrival timer only when that queue has space.
    /// </summary>
    void EnableQueue()
    {
        queueEnabled = true;

        if (!IsLobbyQueueFull)
        {
            // The lobby timer gets the saved LastSpawnTime as read, so on a first run it receives
            // an empty string and the current time is written afterwards; the VIP branch writes
            // its fallback first and passes that.
            string last = MonoSingleton<SaveManager>.Instance.Get<string>("LastSpawnTime");
            queueTimer.Initialize(TimeSpan.FromSeconds(timeToNextCheckin), EndQueueTimer, last, false);
            Messenger.Broadcast<RealTimer>("Set_LobbyQueueTimer", queueTimer);

            if (string.IsNullOrEmpty(last))
            {
                last = DateTimeOffset.Now.ToString();
                MonoSingleton<SaveManager>.Instance.Set("LastSpawnTime", last);
            }

            ScheduleLocalNotification();
        }

        if (!IsVipQueueFull)
        {
            string last = MonoSingleton<SaveManager>.Instance.Get<string>("LastVipTime");

            if (string.IsNullOrEmpty(last))
            {
                last = DateTimeOffset.Now.ToString();
                MonoSingleton<SaveManager>.Instance.Set("LastVipTime", last);
            }

            vipTimer.Initialize(TimeSpan.FromSeconds(timeToNextVip), EndVipTimer, last, false);
        }
    }

    /// <summary>
    /// Also writes the PlayMaker global "spaceInQueue" so state machines can read whether the lobby
    /// has room; the return value is its inverse.
    /// </summary>
    bool IsQueueFull()
    {
        FsmBool fsmbool = FsmVariables.GlobalVariables.FindFsmBool("spaceInQueue");
        fsmbool.Value = !IsLobbyQueueFull;
        return !fsmbool.Value;
    }

    void DisableQueue()
    {
        queueEnabled = false;
    }

    public float[] GetLureCostWeights()
    {
        return lureCostWeights;
    }

    float GetRightEdge()
    {
        return spawnArea.x;
    }

    /// <summary>
    /// Listener for "LeftLobbyQueue". A regular guest leaving an emptied lobby triggers
    /// "LobbyQueueEmptied"; the current VIP leaving instead clears vipMonster and records its bit
    /// in checkedInVipMask. The queue is saved either way.
    /// </summary>
    void Dequeued(HotelMonster monster)
    {
        if (monster != vipMonster)
        {
            if (LobbyQueueCount == 0)
                Messenger.Broadcast("LobbyQueueEmptied");
        }
        else
        {
            vipMonster = null;
            checkedInVipMask |= (int)monster.data.BitFlag;
        }

        SaveQueue();
    }

    void OnCheckedIn()
    {
        // Restarts the timer only when LobbyQueueCount is exactly one below the queue size (size 6
        // with 5 counted), which is the state EndQueueTimer leaves unrestarted when the queue
        // fills; otherwise the running timer is kept.
        if (LobbyQueueCount + 1 == Messenger.Request<int>("Get_LobbyQueueSize") && queueEnabled)
        {
            queueTimer.Initialize(TimeSpan.FromSeconds(timeToNextCheckin), EndQueueTimer);
            Messenger.Broadcast<RealTimer>("Set_LobbyQueueTimer", queueTimer);

            MonoSingleton<SaveManager>.Instance.Set("LastSpawnTime", DateTimeOffset.Now.ToString());
            MonoSingleton<SaveManager>.Instance.Save();
        }

        ScheduleLocalNotification();
    }

    /// <summary>
    /// Same rule for the VIP queue, but without broadcasting the timer to the display.
    /// </summary>
    void OnVipCheckedIn()
    {
        if (VipQueueCount + 1 == Messenger.Request<int>("Get_LobbyVipQueueSize") && queueEnabled)
        {
            vipTimer.Initialize(TimeSpan.FromSeconds(timeToNextVip), EndVipTimer);

            MonoSingleton<SaveManager>.Instance.Set("LastVipTime", DateTimeOffset.Now.ToString());
            MonoSingleton<SaveManager>.Instance.Save();
        }
    }

    void OnCheckedOut(HotelMonster monster)
    {
        checkedInVipMask &= ~(int)monster.data.BitFlag;
    }

    /// <summary>
    /// Custom monsters get exactly one of Room, Theme or Paint; non-custom monsters of rank above 2
    /// get rank requirements from distinct categories, and lower ranks get a single Paint
    /// requirement. restrictThemes does not change the result.
    /// </summary>
    void AddRandomRequirements(HotelMonster monster, bool restrictThemes)
    {
        RarityData rarity = DatabaseAsset<RarityData>.Get(monster.data.rarity);

        if (monster.data.custom)
        {
            // With 3 choices Random.Range(0, 3) can return 2, which picks Paint; before
            // TutorialPaint is complete the range is 0 to 1, so Paint cannot be picked.
            int length = Messenger.Request<bool, string>("IsTutorialNameComplete", "TutorialPaint") ? 3 : 2;


            RequirementData r = null;
            switch (UnityEngine.Random.Range(0, length))
            {
                case 0:
                    r = DatabaseAsset<RequirementData>.Get("Room");
                    break;
                case 1:
                    r = DatabaseAsset<RequirementData>.Get("Theme");
                    break;
                default:
                    r = DatabaseAsset<RequirementData>.Get("Paint");
                    break;
            }

            RoomRequirements.Base rb = r.Create(RequirementData.NO_PARAM);
            monster.AddRequirement(rb);
            return;
        }

        if (rarity.rank > 2)
        {
            List<RequirementData> data = DatabaseAsset<RequirementData>.All.ToList();
            int requirementCount = rarity.rank;
            for (int i = 0; i < requirementCount; i++)
            {
                RequirementData r = data.GetRandom();
                RoomRequirements.Base rb = r.Create(RequirementData.NO_PARAM);
                monster.AddRequirement(rb);

                // Removes every remaining entry in the picked category, so rank 3 yields three
                // requirements from three different categories. The inner while handles adjacent
                // matches that shift into slot j after RemoveAt.
                for (int j = 0; j < data.Count; j++)
                {
                    while (j < data.Count && data[j].category == r.category)
                        data.RemoveAt(j);
                }
            }

            monster.SortRequirements();
        }
        else
        {
            RequirementData r = DatabaseAsset<RequirementData>.Get("Paint");
            RoomRequirements.Base rb = r.Create(RequirementData.NO_PARAM);
            monster.AddRequirement(rb);
        }
    }

    /// <summary>
    /// True when at least one monster under the lobby queue has any requirement.
    /// </summary>
    bool QueuedMonsterHasPreference()
    {
        if (LobbyQueueCount > 0)
        {
            HotelMonster[] queued = lobbyQueue.GetComponentsInChildren<HotelMonster>();
            return queued.Any(m => m.Requirements.Any());
        }

        return false;
    }



    /// <summary>
    /// A deferred iterator: GetComponentsInChildren runs only when the sequence is enumerated, so
    /// GetRandomMonster's Except sees the queue as it is at that moment.
    /// </summary>
    IEnumerable<MonsterData> GetQueuedMonsters()
    {
        HotelMonster[] queued = lobbyQueue.GetComponentsInChildren<HotelMonster>();
        foreach (HotelMonster monster in queued)
        {
            yield return monster.data;
        }
    }

    /// <summary>
    /// Answers "GetVipQuque"; the list is a new snapshot in child order.
    /// </summary>
    List<MonsterData> GetVipQueue()
    {
        List<MonsterData> queue = new List<MonsterData>();
        HotelMonster[] queued = vipQueue.GetComponentsInChildren<HotelMonster>();
        foreach (HotelMonster monster in queued)
        {
            queue.Add(monster.data);
        }

        return queue;
    }

    List<MonsterData> GetQueue()
    {
        List<MonsterData> queue = new List<MonsterData>();
        HotelMonster[] queued = lobbyQueue.GetComponentsInChildren<HotelMonster>();
        foreach (HotelMonster monster in queued)
        {
            queue.Add(monster.data);
        }

        return queue;
    }

    /// <summary>
    /// Picks uniformly among custom monsters not already in the given sequence; Except also drops
    /// duplicates.
    /// </summary>
    MonsterData GetRandomMonster(IEnumerable<MonsterData> queued)
    {
        monsterList.Clear();

        IEnumerable<MonsterData> monsters = DatabaseAsset<MonsterData>.Where(m => m.custom == true).Except(queued);

        foreach (MonsterData data in monsters)
            monsterList.Add(data);

        return monsterList[UnityEngine.Random.Range(0, monsterList.size)];
    }

    /// <summary>
    /// Spawns only once the lobby build state is COMPLETE.
    /// </summary>
    void TrySpawn(float percentToLobby)
    {
        if (Messenger.Request<BuildState>("Get_LobbyBuildState") == BuildState.COMPLETE)
        {
            ForceSpawn(percentToLobby);
        }
    }

    /// <summary>
    /// 1.1 is at least 1, so ForceSpawn places the guest straight into a free slot. Notifications
    /// are kept only while the queue has room and is enabled; otherwise they are cancelled and the
    /// timer display cleared.
    /// </summary>
    public void SpawnCheckinMonster()
    {
        ForceSpawn(1.1f);

        if (!IsLobbyQueueFull && queueEnabled)
            ScheduleLocalNotification();
        else
        {
            UnscheduleLocalNotification();
            Messenger.Broadcast<RealTimer>("Set_LobbyQueueTimer", null);
        }
        SaveQueue();
        Messenger.Broadcast("SaveData");
    }

    /// <summary>
    /// ForceSpawn reads speceficMonsterName, so the name is set only for this call and reset to
    /// empty afterwards.
    /// </summary>
    void ForceSpawnVip(string monsterName)
    {
        speceficMonsterName = monsterName;
        ForceSpawn();
        speceficMonsterName = string.Empty;
    }

    /// <summary>
    /// rare and legendary arrive by limo, deluxe by parachute, every other rarity walks.
    /// </summary>
    SpawnData.ArrivalType RarityToArrival(string rarity)
    {
        if (rarity == "rare" || rarity == "legendary")
            return SpawnData.ArrivalType.Limo;
        
        if (rarity == "deluxe")
            return SpawnData.ArrivalType.Parachute;

        return SpawnData.ArrivalType.Walk;
    }

    /// <summary>
    /// Picks the top-left or top-right corner with equal chance and moves x toward lobby slot 0 by
    /// percentToLobby: corner -10, lobby 2 and 0.5 give -10 + 12 * 0.5 = -4. Values below 0 push
    /// further out (-0.2 gives -12.4) and values of 1 or more take the in-slot branch.
    /// </summary>
    public void ForceSpawn(float percentToLobby = 0)
    {
        Vector3 pos = GetTopLeft();

        if (UnityEngine.Random.value < .5f)
            pos = GetTopRight();

        float xx = pos.x;

        Vector3 lobbyPos = lobbyQueue.GetChild(0).position;
        pos.x = xx + ((lobbyPos.x - pos.x) * percentToLobby);

        MonsterData data;
        if (speceficMonsterName.Equals(String.Empty))
        {
            IEnumerable<MonsterData> queued = GetQueuedMonsters();
            data = GetRandomMonster(queued);
        }
        else
        {
            data = DatabaseAsset<MonsterData>.Get(speceficMonsterName);
        }

        // Non-custom monsters are routed through SpawnSpecific with their guestbook requirements,
        // so the corner position computed above is not used for them.
        if (!data.custom)
        {
            var guestbookProgress = Messenger.Request<Guestbook.Progress, string>("GetGuestbookProgress", data.key);

            SpawnData spawnData = new SpawnData();
            spawnData.monster = data.key;
            spawnData.transportation = RarityToArrival(data.rarity);

            // A "buddy" with no recorded check-ins takes the requirements from its VipData instead
            // of the guestbook.
            if (guestbookProgress.checkIns == 0 && data.key == "buddy")
            {
                VipData tempdata = DatabaseAsset<VipData>.Get(data.vipKey);
                spawnData.requirements = tempdata.requirements;
            }
            else
            {
                spawnData.requirements = guestbookProgress.Requirements;
            }

            SpawnSpecific(spawnData, Vector3.zero, false);
            return;
        }

        if (percentToLobby < 1f)
        {
            HotelMonster monster = SpawnMonster(data, pos, StreetType.CHECK_IN, true);
            monster.WalkSpeed = maxWalkSpeed * 2f;
            SetRandomRequirement(monster);
            WalkToLobby(monster);
        }
        else
        {
            HotelMonster monster = SpawnMonster(data, pos, StreetType.CHECK_IN, true);
            SetRandomRequirement(monster);
            // Scans slots from the last index down and takes the first empty one; if none is empty
            // the guest stays under the spawner but is still set to InQueue.
            for (int i = lobbyQueue.childCount - 1; i >= 0; i--)
            {
                if (lobbyQueue.GetChild(i).childCount == 0)
                {
                    monster.transform.SetParent(lobbyQueue.GetChild(i));
                    monster.transform.localPosition = Vector3.zero;
                    // Slots 0–3 and 10 upward are flipped, 4–9 are not; LoadQueue uses the same
                    // rule.
                    monster.anim.skeleton.FlipX = i < 4 || i > 9;
                    break;
                }
            }
            monster.SetState(new HotelMonsterState.InQueue());
        }
    }

    Vector3 GetTopLeft()
    {
        return new Vector3(transform.position.x - spawnArea.x, transform.position.y + spawnArea.y);
    }

    Vector3 GetTopRight()
    {
        return new Vector3(transform.position.x + spawnArea.x, transform.position.y + spawnArea.y);
    }

    /// <summary>
    /// Sets bit 0 of Visits; SpawnVip prefers candidates whose Visits is still 0.
    /// </summary>
    void MarkVisited(MonsterData data)
    {
        data.Visits |= 1;
    }

    

    /// <summary>
    /// Listener for "ManualSpawnVip": picks any non-custom monster and skips all queue, level and
    /// build checks that SpawnVip applies.
    /// </summary>
    void DoSpawnVip()
    {
        MonsterData data = DatabaseAsset<MonsterData>.Where(m => !m.custom).ToList().GetRandom();
        Guestbook.Progress guestbookProgress = Messenger.Request<Guestbook.Progress, string>("GetGuestbookProgress", data.key);
        SpawnSpecific(new SpawnData()
        {
            monster = data.key,
            requirements = guestbookProgress.Requirements,
            transportation = RarityToArrival(data.rarity)
        }, Vector3.zero, false);
    }

    /// <summary>
    /// Returns false unless the VIP queue has room, the lobby is built and the hotel level is at
    /// least 3. Candidates are completed VIPs not already in the scene, minus legendary ones whose
    /// CaseData is missing or not set; never-visited candidates are preferred when any exist.
    /// </summary>
    [ContextMenu("Spawn VIP")]
    public bool SpawnVip(bool spawnInQueue = false)
    {
        if (!IsVipQueueFull && Messenger.Request<BuildState>("Get_LobbyBuildState") == BuildState.COMPLETE && Messenger.Request<int>("Get_Level") >= 3)
        {
            int maxVips = Messenger.Request<int>("Get_LobbyVipQueueSize");
            int playerLevel = Messenger.Request<int>("Get_Level");
            checkedInVipMask = 0;

            // inScene is a deferred query, so FindObjectsOfType runs again each time notInScene is
            // enumerated.
            IEnumerable<MonsterData> inScene = FindObjectsOfType<HotelMonster>().Where(m => !m.data.custom).Select(m => m.data);
            IEnumerable<MonsterData> completedVips = Messenger.Request<IEnumerable<MonsterData>>("GetCompletedVips");
            IEnumerable<MonsterData> notInScene = completedVips.Where(m => !inScene.Contains(m));

            //Legendary monsters whose case entry is missing or not set may not spawn
            IEnumerable<MonsterData> dlcsSet = completedVips.Where(m =>
                {
                    if (m.rarity == "legendary")
                    {
                        CaseData rigCase = DatabaseAsset<CaseData>.Get(m.vipKey);
                        if (rigCase == null || !rigCase.IsSet)
                            return true;
                    }
                    return false;
                });

            IEnumerable<MonsterData> notInSceneReal = notInScene.Except(dlcsSet); //Whatever is left are the ones who can spawn
            if (!notInSceneReal.Any())
                return false;

            monsterList.Clear();
            var list = notInSceneReal.Where(v => v.Visits == 0);
            if (list.Any())
            {
                notInSceneReal = list;
            }
            foreach (var mons in notInSceneReal)
            {
                monsterList.Add(mons);
            }
            MonsterData data = monsterList[UnityEngine.Random.Range(0, monsterList.size)];
            SpawnData.ArrivalType transportation = SpawnData.ArrivalType.Walk;
            if (data.key == "buddy")
            {
                transportation = SpawnData.ArrivalType.Walk;
            }
            else if (!data.custom)
            {
                transportation = SpawnData.ArrivalType.Random;
            }

            var guestbookProgress = Messenger.Request<Guestbook.Progress, string>("GetGuestbookProgress", data.key);

            // The transportation chosen above is not passed on; arrival comes from
            // RarityToArrival.
            SpawnSpecific(new SpawnData()
            {
                monster = data.key,
                requirements = guestbookProgress.Requirements,
                transportation = RarityToArrival(data.rarity)
            }, Vector3.zero, spawnInQueue);

            MarkVisited(data);
            return true;
        }
        else
            return false;
    }

    /// <summary>
    /// Editor context-menu helper: writes fixed hard-tip values into the jack VipData record,
    /// spawns jack with its VipData requirements and the default arrival of a new SpawnData, marks
    /// it visited and saves.
    /// </summary>
    [ContextMenu("Spawn Jack")]
    public bool SpawnJack()
    {
        var data = DatabaseAsset<MonsterData>.Get("jack");
        data.Set(true);
        VipData vipData = DatabaseAsset<VipData>.Get(data.vipKey);
        vipData.hardChance = 1f;
        vipData.hardTipLow = 2;
        vipData.hardTipHigh = 2;

        SpawnSpecific(new SpawnData()
        {
            monster = data.key,
            requirements = vipData.requirements
        }, Vector3.zero, false);
        MarkVisited(data);
        Messenger.Broadcast("SaveData");
        return true;
    }

    /// <summary>
    /// Spawns at the top-left corner, parents the guest to VIP slot 0 and walks it there with
    /// random requirements and a matching quote.
    /// </summary>
    HotelMonster SpawnVip(MonsterData monsterData)
    {
        Vector3 pos = new Vector3(transform.position.x - spawnArea.x, transform.position.y + spawnArea.y);

        HotelMonster monster = SpawnMonster(monsterData, pos, StreetType.CHECK_IN, true);
        monster.WalkSpeed = maxWalkSpeed * 2f;
        monster.transform.parent = vipQueue.GetChild(0);

        AddRandomRequirements(monster, true);
        monster.SetQuoteFromRequirements();
        monster.SetState(new HotelMonsterState.Walking(vipQueue.GetChild(0).position, true, null));

        SaveQueue();

        return monster;
    }

    /// <summary>
    /// Cancels every stored key and empties the list, so a key is never cancelled twice.
    /// </summary>
    void UnscheduleLocalNotification()
    {
        foreach (int notifKey in notifKeys)
        {
            Messenger.Broadcast<int>("UnscheduleLocalNotification", notifKey);
        }

        notifKeys.Clear();
    }

    void ScheduleLocalNotificationDefault()
    {
        ScheduleLocalNotification();
    }

    /// <summary>
    /// The "Default" setting uses one consolidated notification. Any other setting clears old keys
    /// and, while the lobby has space, schedules the queue-full notice; "All" also adds one notice
    /// per future arrival except the one that fills the queue.
    /// </summary>
    void ScheduleLocalNotification()
    {
        string notifType = Messenger.Request<string>("Get_NotificationSetting");
        if (notifType != "Default")
        {
            UnscheduleLocalNotification();

            int qLength = Messenger.Request<int>("Get_LobbyQueueSize");
            int qLenVip = Messenger.Request<int>("Get_LobbyVipQueueSize");
            int spacesLeft = qLength - LobbyQueueCount;
            int vipSpacesLeft = qLenVip - VipQueueCount;
            float maxTimeToFullQueue = TimeToFullQueue();

            if (spacesLeft > 0)
            {
                if (notifType == "All")
                {
                    float initialQueueTime = (float)queueTimer.Remaining.TotalSeconds;
                    for (int i = 0; i < spacesLeft - 1; i++)
                    {
                        // Remaining 40 s, interval 300 s and 3 spaces give notices at 40 and 340;
                        // the third arrival is covered by the queue-full notice.
                        float time = (i == 0) ? initialQueueTime : timeToNextCheckin * i + initialQueueTime;
                        notifKeys.Add(Messenger.Request<int, string, float, bool>("ScheduleLocalNotification", Utils.Localize("NotificationMonsterQueued"), time, false));
                    }

                    float initialVipQueueTime = (float)vipTimer.Remaining.TotalSeconds;
                    // The VIP notices are scheduled only inside the lobby-space check, so a full
                    // lobby also suppresses them.
                    for (int i = 0; i < vipSpacesLeft - 1; i++)
                    {
                        float time = (i == 0) ? initialVipQueueTime : timeToNextVip * i + initialVipQueueTime;
                        notifKeys.Add(Messenger.Request<int, string, float, bool>("ScheduleLocalNotification", Utils.Localize("NotificationVIPQueued"), time, false));
                    }

                }

                notifKeys.Add(Messenger.Request<int, string, float, bool>("ScheduleLocalNotification", Utils.Localize("NotificationQueueFull"), maxTimeToFullQueue, true));
            }
        }
        else
            ScheduleLocalNotificationsConsolidated();
    }

    /// <summary>
    /// Returns the later of the two fill times: lobby remaining 40 s with 3 spaces at 300 s gives
    /// 40 + 2 * 300 = 640, VIP remaining 100 s with 1 space gives 100, so 640.
    /// </summary>
    float TimeToFullQueue()
    {
        int qLength = Messenger.Request<int>("Get_LobbyQueueSize");
        int qLenVip = Messenger.Request<int>("Get_LobbyVipQueueSize");
        int spacesLeft = qLength - LobbyQueueCount;
        int vipSpacesLeft = qLenVip - VipQueueCount;
        float initialQueueTime = (float)queueTimer.Remaining.TotalSeconds + (spacesLeft - 1) * timeToNextCheckin;
        float initialVipQueueTime = (float)vipTimer.Remaining.TotalSeconds + (vipSpacesLeft - 1) * timeToNextVip;

        return initialQueueTime > initialVipQueueTime ? initialQueueTime : initialVipQueueTime;
    }

    /// <summary>
    /// Schedules a single notice at the latest of queue fill and all-checkout; below the
    /// MergeBuildNotificationLevel property, with a room under construction, the build timer also
    /// counts and the text changes.
    /// </summary>
    void ScheduleLocalNotificationsConsolidated()
    {
        UnscheduleLocalNotification();

        float maxTimeToFullQueue = TimeToFullQueue();
        float timeToAllCheckout = HotelMonster.TimeToAllCheckout();
        float longestNotif = maxTimeToFullQueue > timeToAllCheckout ? maxTimeToFullQueue : timeToAllCheckout;

        string notifText = Utils.Localize("NotificationMonstersConsolidated");

        BuildableRoom room = Messenger.Request<BuildableRoom>("GetConstructingRoom");
        if (Messenger.Request<int>("Get_Level") < Messenger.Request<int, string>("GetIntProperty", "MergeBuildNotificationLevel") && room != null)
        {
            notifText = Utils.Localize("NotificationMonstersConsolidatedBuild");
            float roomTotalTimeRemaining = (float)room.realTimer.Remaining.TotalSeconds;
            longestNotif = roomTotalTimeRemaining > longestNotif ? roomTotalTimeRemaining : longestNotif;
        }

        notifKeys.Add(Messenger.Request<int, string, float, bool>("ScheduleLocalNotification", notifText, longestNotif, true));
    }

    /// <summary>
    /// Parents the guest under the lobby "Door" child before checking fullness, so the walking
    /// guest already counts toward LobbyQueueCount and can trigger "LobbyQueueFilled".
    /// </summary>
    void WalkToLobby(HotelMonster monster)
    {
        monster.transform.SetParent(lobbyQueue.FindChild("Door"));
        monster.SetState(new HotelMonsterState.Walking(monster.transform.parent.position, true));

        if (IsQueueFull())
            Messenger.Broadcast("LobbyQueueFilled");

        Messenger.Broadcast("GetLobbyQueueCount", LobbyQueueCount);
    }

    /// <summary>
    /// Level must reach spawnWithPreferencesLevel and the roll must pass: with preferenceChance
    /// 0.2, about one guest in five gets requirements.
    /// </summary>
    void SetRandomRequirement(HotelMonster monster)
    {
        if (Messenger.Request<int>("Get_Level") >= spawnWithPreferencesLevel && UnityEngine.Random.value < preferenceChance)
        {
            AddRandomRequirements(monster, true);
            monster.SetQuoteFromRequirements();
        }
        else
        {
            monster.SetRandomQuote();
        }
    }

    /// <summary>
    /// Enters at the left or right edge with equal chance.
    /// </summary>
    void SpawnRandom()
    {
        float x = transform.position.x + (spawnArea.x * (UnityEngine.Random.value < .5f ? -1 : 1));

        SpawnRandom(x);
    }

    /// <summary>
    /// Picks a random y in the band and targets the opposite edge: centre 0, spawnArea.x 10 and x
    /// -3 give target 10; an x exactly at the centre targets the left edge.
    /// </summary>
    void SpawnRandom(float x)
    {
        float y = transform.position.y + UnityEngine.Random.Range(-spawnArea.y, spawnArea.y);

        Vector3 pos = new Vector3(x, y);

        x = transform.position.x + (x < transform.position.x ? spawnArea.x : -spawnArea.x);

        StreetType streetType = StreetType.RANDOM;

        Spawn(pos, new Vector3(x, y), streetType);
    }

    /// <summary>
    /// Always enters at the left edge and walks right; Spawn turns it into a plain RANDOM walker
    /// while the queue is disabled.
    /// </summary>
    GameObject SpawnLurableMonster()
    {
        float y = transform.position.y + UnityEngine.Random.Range(-spawnArea.y, spawnArea.y);

        float x = transform.position.x + (spawnArea.x * -1f);

        Vector3 pos = new Vector3(x, y);

        x = transform.position.x + (x < transform.position.x ? spawnArea.x : -spawnArea.x);

        StreetType streetType = StreetType.LURE;

        return Spawn(pos, new Vector3(x, y), streetType).gameObject;
    }

    HotelMonster SpawnMonster(Vector3 pos, StreetType streetType)
    {
        MonsterData data = DatabaseAsset<MonsterData>.GetRandom();
        return SpawnMonster(data, pos, streetType, true);
    }

    /// <summary>
    /// Listener for "SpawnNonQueuedMonster": spawns the named monster without requirements, state
    /// or quote.
    /// </summary>
    void SpawnMonster(SpawnData data, Vector3 pos, StreetType streetType, bool delayPosition = true)
    {
        MonsterData d = DatabaseAsset<MonsterData>.Get(data.monster);
        HotelMonster monster = SpawnMonster(d, pos, streetType, true);
    }

    /// <summary>
    /// Shared setup for every spawn path. The guest is parented to the spawner, so it counts toward
    /// maxSpawns until moved to a queue. Custom monsters get a random location whose key is written
    /// back into data.country.
    /// </summary>
    HotelMonster SpawnMonster(MonsterData data, Vector3 pos, StreetType streetType, bool delayPosition = true)
    {
        HotelMonster monster = monsterPrefab.Spawn(pos);

        monster.data = data;
        monster.SetSkeleton(data.skeleton);
        monster.name = data.key;
        monster.transform.parent = transform;
        monster.WalkSpeed = UnityEngine.Random.Range(minWalkSpeed, maxWalkSpeed);
        monster.streetType = streetType;
        monster.canGift = true;
        monster.SetPersonality();
        LocationData location = DatabaseAsset<LocationData>.Get(monster.data.custom ? DatabaseAsset<LocationData>.GetRandom().key : monster.data.country);
        monster.data.country = location.key;
        // Sorting order comes from the spawner's own y, not the guest's: y 1.5 gives -150.
        monster.SetSortingOrder((int)(transform.position.y * -100f));
        monster.transform.position = pos;

        monster.SetAnimation("idle", true);

        return monster;
    }

    /// <summary>
    /// Sets the position one frame later, at the end of the frame.
    /// </summary>
    IEnumerator DelayedPosition(Transform t, Vector3 pos)
    {
        yield return new WaitForEndOfFrame();
        t.position = pos;
    }

    /// <summary>
    /// Gives the guest the spawn data's requirements, with random ones created without a parameter.
    /// When a requirement type is missing from the database the guest just walks off flipped at
    /// maxWalkSpeed and is not queued or saved.
    /// </summary>
    void SpawnSpecific(SpawnData data, Vector3 startOffset, bool spawnInQueue)
    {
        {
            MonsterData d = DatabaseAsset<MonsterData>.Get(data.monster);

            Vector3 pos = new Vector3(transform.position.x - spawnArea.x, transform.position.y + spawnArea.y);
            pos += startOffset;
            HotelMonster monster = SpawnMonster(d, pos, StreetType.CHECK_IN, true);
            bool tooSoon = false;
            for (int i = 0; i < data.requirements.Count; i++)
            {
                var req = data.requirements[i];
                RequirementData rd = DatabaseAsset<RequirementData>.Get(req.type);
                if (rd != null)
                {
                    RoomRequirements.Base newReq = req.random ? rd.Create(RequirementData.NO_PARAM) : rd.Create(req.parameter);
                    monster.AddRequirement(newReq);
                }
                else
                {
                    tooSoon = true;
                    break;
                }
            }

            if (!tooSoon)
            {
                bool hasRequirements = data.requirements.Count > 0;

                if (hasRequirements)
                    monster.SetQuoteFromRequirements();
                else
                    monster.SetRandomQuote();
                 
                monster.WalkSpeed = maxWalkSpeed * 2f;
                vipMonster = monster;

                Transform queue = null;

                // Takes the highest-index empty VIP slot; when all are occupied the loop ends on
                // slot 0, which is then used.
                for (int i = vipQueue.transform.childCount - 1; i >= 0; i--)
                {
                    queue = vipQueue.GetChild(i);
                    if (queue.childCount == 0)
                        break;
                }

                monster.transform.parent = queue;

                if (!spawnInQueue)
                {
                    // Random arrival resolves to limo for "mystery" and "mrcreeps"; otherwise v
                    // above 0.66 gives limo, above 0.33 parachute, else walk, so 0.5 gives
                    // parachute.
                    if (data.transportation == SpawnData.ArrivalType.Random)
                    {
                        if (monster.data.key == "mystery" || monster.data.key == "mrcreeps")
                        {
                            data.transportation = SpawnData.ArrivalType.Limo;
                        }
                        else
                        {
                            float v = UnityEngine.Random.value;
                            if (v > 0.66f)
                            {
                                data.transportation = SpawnData.ArrivalType.Limo;
                            }
                            else if (v > 0.33f)
                            {
                                data.transportation = SpawnData.ArrivalType.Parachute;
                            }
                            else
                            {
                                data.transportation = SpawnData.ArrivalType.Walk;
                            }
                        }
                    }

                    switch (data.transportation)
                    {
                        case SpawnData.ArrivalType.Limo:
                            monster.KillTween();
                            Messenger.Broadcast<HotelMonster>("SetLimoMonster", monster);
                            Messenger.Broadcast("SendLimo");
                            break;

                        case SpawnData.ArrivalType.Parachute:
                            monster.SetState(new HotelMonsterState.Parachuting());
                            break;

                        // Custom guests head to the lobby door through WalkToLobby, the others
                        // walk to their VIP slot.
                        case SpawnData.ArrivalType.Walk:
                            if (monster.data.custom)
                                WalkToLobby(monster);
                            else
                                monster.SetState(new HotelMonsterState.Walking(queue.position, true));

                            break;
                    }
                }
                else
                {
                    // Spawning in queue places the guest on its slot and walks it to the same
                    // point.
                    monster.transform.position = queue.position;
                    monster.SetState(new HotelMonsterState.Walking(queue.position, true));
                }

                SaveQueue();
            }
            else
            {
                monster.WalkSpeed = maxWalkSpeed;
                monster.SetAnimation("walking", true);
                monster.anim.skeleton.FlipX = true;
            }
        }
    }

    /// <summary>
    /// Street walkers are custom monsters not already in the scene; when that pick returns null the
    /// fallback allows repeats.
    /// </summary>
    HotelMonster Spawn(Vector3 pos, Vector3 target, StreetType streetType)
    {
        if (!queueEnabled)
            streetType = StreetType.RANDOM;

        monsterList.Clear();

        IEnumerable<MonsterData> basicMonsters = DatabaseAsset<MonsterData>.Where(m => m.rarity == "basic");
        foreach (MonsterData data in basicMonsters)
        {
            monsterList.Add(data);
        }

        IEnumerable<MonsterData> inScene = FindObjectsOfType<HotelMonster>().Where(m => m.data.custom).Select(m => m.data);
        MonsterData d = DatabaseAsset<MonsterData>.Where(m => m.custom && !inScene.Contains(m)).ToList().GetRandom();
        if (d == null)
        {
            d = DatabaseAsset<MonsterData>.Where(m => m.custom).ToList().GetRandom();
        }

        HotelMonster monster = SpawnMonster(d, pos, streetType, true);
        monster.SetRandomQuote();
        monster.SetState(new HotelMonsterState.Walking(target, true));
        streetMonsters.Add(monster);

        return monster;
    }

    /// <summary>
    /// Day and sunrise use day keys, night and sunset use night keys; any other DayCycle state
    /// leaves quote null before Localize.
    /// </summary>
    public string GetRandomQuote()
    {
        string quote = null;

        if (DayCycle.State == DayCycle.TimeOfDay.MIDDAY || DayCycle.State == DayCycle.TimeOfDay.SUNRISE)
        {
            quote = "StreetThoughtDay" + UnityEngine.Random.Range(0, maxStreetThoughtsDay);
        }
        else if (DayCycle.State == DayCycle.TimeOfDay.NIGHT || DayCycle.State == DayCycle.TimeOfDay.SUNSET)
        {
            quote = "StreetThoughtNight" + UnityEngine.Random.Range(0, maxStreetThoughtsNight);
        }

        return Utils.Localize(quote);
    }

    /// <summary>
    /// Checks every frame; after a spawn the next wait starts only while the spawner has fewer than
    /// maxSpawns direct children, queue guests still under it included.
    /// </summary>
    IEnumerator StreetSpawning()
    {
        while (true)
        {
            if (!waitingToSpawn && transform.childCount < maxSpawns)
            {
                float waitTime = UnityEngine.Random.Range(minWaitTime, maxWaitTime);
                waitingToSpawn = true;
                yield return StartCoroutine(WaitAndSpawn(waitTime));
            }

            yield return null;
        }
    }

    /// <summary>
    /// Clears waitingToSpawn only after the spawn so StreetSpawning starts the next delay
    /// afterwards.
    /// </summary>
    IEnumerator WaitAndSpawn(float time)
    {
        yield return new WaitForSeconds(time);

        SpawnRandom();

        waitingToSpawn = false;
    }

    void OnDrawGizmos()
    {
        Gizmos.color = Color.red;
        Gizmos.DrawWireCube(transform.position, spawnArea * 2);
    }

    /// <summary>
    /// Fixed-width digits: monster index (2), stay minutes (3), then per requirement its index (2)
    /// and parameter (2, or "-1" outside 0–99). Index 7, 95 min and requirement 12 with parameter 3
    /// give "070951203". DeserializeMonster reads by width, so indexes must stay in 0–99 and
    /// minutes in 0–999.
    /// </summary>
    string SerializeMonster(HotelMonster monster, StringBuilder _sb)
    {
        _sb.Length = 0;
        _sb.Append(monster.data.index.ToString("D2"));

        int mins = (int)monster.duration.TotalMinutes;
        _sb.Append(mins.ToString("D3"));

        foreach (RoomRequirements.Base data in monster.Requirements)
        {
            _sb.Append(data.data.index.ToString("D2"));
            if (data.parameter >= 0 && data.parameter < 100)
                _sb.Append(data.parameter.ToString("D2"));
            else
                _sb.Append("-1");
        }



        return _sb.ToString();
    }

    /// <summary>
    /// Stores DateTimeOffset.MinValue as "LastTerminalSpawn" and asks for a save.
    /// </summary>
    void TimerSave()
    {
        string val;

        val = DateTimeOffset.MinValue.ToString();

        Messenger.Broadcast("SetString", "LastTerminalSpawn", val);
        Messenger.Broadcast("SaveData");
    }

    /// <summary>
    /// Writes one key per slot in both queues, with an empty string for empty slots so stale
    /// entries are overwritten. Nothing is saved away from home.
    /// </summary>
    void SaveQueue()
    {
        if (!HotelManager.isHome)
            return;

        for (int i = lobbyQueue.childCount - 1; i >= 0; i--)
        {
            string val = string.Empty;
            HotelMonster m = lobbyQueue.GetChild(i).GetComponentInChildren<HotelMonster>();
            if (m != null)
            {
                // The serialized string is copied out before sb is cleared for the key, since both
                // use the same builder.
                val = SerializeMonster(m, sb);
            }

            sb.Length = 0;
            sb.AppendFormat("Queue{0}", i);
            string key = sb.ToString();

            MonoSingleton<SaveManager>.Instance.Set(key, val);
        }

        for (int i = vipQueue.childCount - 1; i >= 0; i--)
        {
            string val = string.Empty;
            HotelMonster m = vipQueue.GetChild(i).GetComponentInChildren<HotelMonster>();
            if (m != null)
            {
                val = SerializeMonster(m, sb);
            }

            sb.Length = 0;
            sb.AppendFormat("VipQueue{0}", i);
            string key = sb.ToString();

            MonoSingleton<SaveManager>.Instance.Set(key, val);
        }

        MonoSingleton<SaveManager>.Instance.Save();
    }

    /// <summary>
    /// Reads widths matching SerializeMonster: "070951203" gives monster 7, 95 minutes, then from
    /// index 5 in steps of 4 requirement 12 with parameter 3. A trailing chunk shorter than 4
    /// characters throws. The caller has to parent and place the monster.
    /// </summary>
    HotelMonster DeserializeMonster(string val)
    {
        int data = int.Parse(val.Substring(0, 2));
        int minutes = int.Parse(val.Substring(2, 3));
        MonsterData md = DatabaseAsset<MonsterData>.Get(data);

        HotelMonster monster = monsterPrefab.Spawn();
        monster.name = md.key;
        monster.data = md;
        monster.SetSkeleton(md.skeleton);
        monster.anim.skeleton.FlipX = true;
        monster.streetType = StreetType.CHECK_IN;

        monster.duration = TimeSpan.FromMinutes(minutes);

        for (int i = 5; i < val.Length; i += 4)
        {
            int requirementIndex = int.Parse(val.Substring(i, 2));
            int param = int.Parse(val.Substring(i + 2, 2));
            RequirementData rd = DatabaseAsset<RequirementData>.Get(requirementIndex);
            RoomRequirements.Base rb = rd.Create(param);
            monster.AddRequirement(rb);
        }

        return monster;
    }

    /// <summary>
    /// Rebuilds both queues from saved keys only when the lobby is built, then schedules
    /// EnableQueue, fills the lobby directly if the hotel level rose since the last visit, records
    /// the level and starts the street walkers.
    /// </summary>
    public void LoadQueue(PropertyAsset asset)
    {
        List<HotelMonster> hList = new List<HotelMonster>();
        List<Transform> podiums = new List<Transform>();
        int queuedCount = 0;
        if (Messenger.Request<BuildState>("Get_LobbyBuildState") == BuildState.COMPLETE)
        {
            for (int i = lobbyQueue.childCount - 1; i >= 0; i--)
            {
                Transform podium = lobbyQueue.GetChild(i);

                sb.Length = 0;
                sb.AppendFormat("Queue{0}", i);
                string key = sb.ToString();
                string val = asset.Get<string>(key);

                if (!string.IsNullOrEmpty(val))
                {
                    queuedCount++;
                    HotelMonster monster = DeserializeMonster(val);
                    monster.transform.parent = podium;
                    monster.transform.localPosition = Vector3.zero;
                    monster.SetState(new HotelMonsterState.InQueue());
                    monster.anim.skeleton.FlipX = i < 4 || i > 9;
                    hList.Add(monster);
                }
            }
        }

        bool showPhone = false;
        int vipQueuedCount = 0;
        if (Messenger.Request<BuildState>("Get_LobbyBuildState") == BuildState.COMPLETE)
        {
            for (int i = vipQueue.childCount - 1; i >= 0; i--)
            {
                Transform podium = vipQueue.GetChild(i);

                sb.Length = 0;
                sb.AppendFormat("VipQueue{0}", i);
                string key = sb.ToString();
                string val = asset.Get<string>(key);

                if (!string.IsNullOrEmpty(val))
                {
                    vipQueuedCount++;
                    HotelMonster monster = DeserializeMonster(val);
                    monster.transform.parent = podium;
                    monster.transform.localPosition = Vector3.zero;
                    monster.SetState(new HotelMonsterState.InQueue());
                    monster.anim.skeleton.FlipX = i < 4 || i > 9;

                    // A saved mystery or mrcreeps VIP restores the limo-at-hotel state and
                    // switches the music.
                    if (monster.data.key == "mystery" || monster.data.key == "mrcreeps")
                    {
                        Messenger.Broadcast("LimoAtHotel");
                        Messenger.Broadcast<Transform>("DGMLockControl", this.gameObject.transform);
                        Messenger.Broadcast<string, string, Transform, float>("DGMChangeSong", DynamicMusicController.DEFAULT_PLAYLIST, DynamicMusicController.MYSTERY_MUSIC, this.gameObject.transform, 5f);
                    }
                    hList.Add(monster);
                }
            }
        }

        if (HotelManager.isHome && queueEnabled)
        {
            // EnableQueue is invoked after 0.1 s when home and either queue has room; a completed
            // TutorialDecorate invokes it again, so it can run twice.
            if (vipQueuedCount < Messenger.Request<int>("Get_LobbyVipQueueSize") || queuedCount < Messenger.Request<int>("Get_LobbyQueueSize"))
            {
                Invoke("EnableQueue", 0.1f);
            }
        }

        StartCoroutine(SetLobbyMonsterLayers(hList, showPhone));

        if (Messenger.Request<bool, string>("IsTutorialNameComplete", "TutorialDecorate"))
            Invoke("EnableQueue", 0.1f);
        int last = Messenger.Request<int>("Get_LastHotelLevel");
        int current = Messenger.Request<int>("Get_Level"); 
        if (last < current)
        {
            TryFillQueue(1f);
        }
        Messenger.Broadcast("Set_LastHotelLevel", current);
        StartCoroutine(StartStreetWalkers());
    }

    /// <summary>
    /// Re-zeroes local positions after 0.25 s so guests end on their slots after any movement in
    /// the first frames.
    /// </summary>
    IEnumerator SetLobbyMonsterLayers(List<HotelMonster> list, bool showPhone)
    {
        yield return new WaitForSeconds(.25f);
        foreach (HotelMonster monster in list)
        {
            monster.transform.localPosition = Vector3.zero;
        }

        if (showPhone)
        {
            Messenger.Broadcast("PhoneRing");
        }
    }

    /// <summary>
    /// 1.1 puts each new guest straight into a slot.
    /// </summary>
    void OnLobbyUpgrade()
    {
        TryFillQueue(1.1f);
    }

    /// <summary>
    /// Level-ups and the yeti power use 0, which lures the nearest street monsters first.
    /// </summary>
    void OnLevelUp(int a)
    {
        TryFillQueue(0f);
    }

    void OnYetiPower()
    {
        TryFillQueue(0f);
    }

    /// <summary>
    /// Shows the paid confirm popup; confirming runs OnLobbyUpgrade, which fills the queue
    /// directly.
    /// </summary>
    void FillQueue()
    {
        Messenger.Broadcast<ConfirmInfo>("ConfirmPopup", new ConfirmInfo() { hard = fillQueueCost, title = Utils.Localize("BuyCheckInMonster"), desc = Utils.Localize("BuyCheckInMonsterDesc"), icon = "Icon_bell_arrow", callback = OnLobbyUpgrade });
    }

    /// <summary>
    /// StartCoroutine runs FillQueue up to its first yield at once, so when Init is done the lobby
    /// spawns happen before the timer displays are cleared.
    /// </summary>
    void TryFillQueue(float percent)
    {
        StartCoroutine(FillQueue(percent));
        Messenger.Broadcast<RealTimer>("Set_LobbyQueueTimer", null);
        Messenger.Broadcast<RealTimer>("Set_LobbyVipQueueTimer", null);
        Messenger.Broadcast("SaveData");
    }

    /// <summary>
    /// Lures the num street monsters closest to lobby slot 0; when the spawner has fewer, the rest
    /// spawn at percentages 0, -0.1, -0.2 …, each further out. Four requested with two walkers: two
    /// are lured, two spawn at 0 and -0.1.
    /// </summary>
    void AddQueueMonster(int num)
    {
        List<HotelMonster> monsters = GetComponentsInChildren<HotelMonster>().ToList();
        monsters = monsters.OrderBy(m => (m.transform.position - lobbyQueue.GetChild(0).position).magnitude).ToList();
        int j = 0;

        for (int i = 0; i < num; i++)
        {
            if (i < monsters.Count) {
                monsters[i].Lure();
            }
            else
            {
                ForceSpawn(j * -0.1f);
                j++;
            }
        }

        SaveQueue();
    }

    /// <summary>
    /// Below 1 the free lobby places are filled by luring and walking; at 1 or more they are placed
    /// directly. VIPs are then added up to the free count while the VIP queue has room, placed in
    /// slot when percent is at least 1 and one second apart otherwise.
    /// </summary>
    IEnumerator FillQueue(float percent)
    {
        while (!initialized)
            yield return null;
        
        int queueSize = Messenger.Request<int>("Get_LobbyQueueSize");
        int numToSpawn = Messenger.Request<int>("Get_LobbyQueueSize") - LobbyQueueCount;
        int vipToSpawn = Messenger.Request<int>("Get_LobbyVipQueueSize") - VipQueueCount;

        if (percent < 1f)
        {
            AddQueueMonster(numToSpawn);
        }
        else
        {
            for (int i = 0; i < numToSpawn; i++)
            {
                ForceSpawn(percent);
                Logger.Log("SPAWNED " + (i + 1));
            }
        }

        SaveQueue();

        UnscheduleLocalNotification();

        for (int i = 0; i < vipToSpawn && !IsVipQueueFull; i++)
        {
            SpawnVip(percent >= 1f);
      
            if (percent < 1f) yield return new WaitForSeconds(1f);

            SaveQueue();
        }
    }

    /// <summary>
    /// Lure walkers keep their quote; the rest re-roll at sunrise and sunset.
    /// </summary>
    void RefreshThoughts()
    {
        foreach (HotelMonster m in streetMonsters)
        {
            if (m.streetType != StreetType.LURE)
                m.SetRandomQuote();
        }
    }

    void OnDisable()
    {
        Logger.Log("Spawner disabled");
    }

    void AddGoal(string goal)
    {
        if (goal == "TapMonster5")
            RegisterThoughtPoliceGoal();
    }

    void RegisterThoughtPoliceGoal()
    {
        thoughtMonsters = new List<HotelMonster>();

        Messenger.AddListener<HotelMonster>("TappedStreetMonster", TappedStreetMonster);
        Messenger.AddListener<HotelMonster>("StreetMonsterLeft", StreetMonsterLeft);
    }

    /// <summary>
    /// Broadcasts "ThoughtPolice" once per monster; StreetMonsterLeft removes it, so the same
    /// monster tapped after leaving counts again.
    /// </summary>
    void TappedStreetMonster(HotelMonster monster)
    {
        if (!thoughtMonsters.Contains(monster))
        {
            Messenger.Broadcast("ThoughtPolice");
            thoughtMonsters.Add(monster);
        }
    }

    void StreetMonsterLeft(HotelMonster monster)
    {
        thoughtMonsters.Remove(monster);
    }

    /// <summary>
    /// Spawns floor(elapsed / interval) VIPs, capped at free places: interval 600 and elapsed 1500
    /// give 2. Elapsed more than one second past the interval counts as a late finish, so the next
    /// timer runs only the remainder (1500 % 600 = 300) and LastVipTime is set 300 s back. A full
    /// queue leaves the timer stopped until OnVipCheckedIn restarts it.
    /// </summary>
    void EndVipTimer(RealTimer rt)
    {
        int numToSpawn = Mathf.FloorToInt((float)rt.Elapsed.TotalSeconds / timeToNextVip);

        bool spawnMonsterOnFinish = rt.Elapsed.TotalSeconds > timeToNextVip + 1;

        numToSpawn = Mathf.Min(numToSpawn, Messenger.Request<int>("Get_LobbyVipQueueSize") - this.VipQueueCount);
        for (int i = 0; i < numToSpawn && !IsVipQueueFull ; i++)
        {
            SpawnVip(true);
        }

        if (!IsVipQueueFull)
        {
            if (spawnMonsterOnFinish)
            {
                float secondsLeftOver = (float)rt.Elapsed.TotalSeconds % timeToNextVip;
                vipTimer.Initialize(TimeSpan.FromSeconds(timeToNextVip - secondsLeftOver), EndVipTimer);

                DateTimeOffset last = DateTimeOffset.Now - TimeSpan.FromSeconds(secondsLeftOver);

                MonoSingleton<SaveManager>.Instance.Set("LastVipTime", last.ToString());
            }
            else
            {
                vipTimer.Initialize(TimeSpan.FromSeconds(timeToNextVip), EndVipTimer);
                MonoSingleton<SaveManager>.Instance.Set("LastVipTime", DateTimeOffset.Now.ToString());
            }
        }
    }


    /// <summary>
    /// Late finishes place floor(elapsed / interval) guests straight into slots: interval 300 and
    /// elapsed 1000 give 3, and the next timer runs 300 - 100 = 200 s. An on-time finish adds one
    /// guest through AddQueueMonster(1). When the queue ends full, notifications are cancelled and
    /// the timer display is cleared.
    /// </summary>
    void EndQueueTimer(RealTimer rt)
    {
        int numToSpawn = Mathf.FloorToInt((float)rt.Elapsed.TotalSeconds / timeToNextCheckin);

        bool spawnMonsterOnFinish = rt.Elapsed.TotalSeconds > timeToNextCheckin + 1;
        
        if (spawnMonsterOnFinish)
        {
            Logger.Log("SPAWN MONSTERS ON RESUME");
            Logger.Log(string.Format("Time passed: {0}", rt.Elapsed.TotalSeconds));
            Logger.Log(string.Format("Spawns: {0}", numToSpawn));

            for (int i = 0; i < numToSpawn && IsLobbyQueueFull == false; i++)
            {
                ForceSpawn(1f);
            }
        }
        else if (!IsLobbyQueueFull)
        {
            AddQueueMonster(1);
        }

        if (!IsLobbyQueueFull)
        {
            if (spawnMonsterOnFinish)
            {
                float secondsLeftOver = (float)rt.Elapsed.TotalSeconds % timeToNextCheckin;
                queueTimer.Initialize(TimeSpan.FromSeconds(timeToNextCheckin - secondsLeftOver), EndQueueTimer);
                Messenger.Broadcast<RealTimer>("Set_LobbyQueueTimer", queueTimer);

                DateTimeOffset last = DateTimeOffset.Now - TimeSpan.FromSeconds(secondsLeftOver);

                MonoSingleton<SaveManager>.Instance.Set("LastSpawnTime", last.ToString());

                
            }
            else
            {
                queueTimer.Initialize(TimeSpan.FromSeconds(timeToNextCheckin), EndQueueTimer);
                Messenger.Broadcast<RealTimer>("Set_LobbyQueueTimer", queueTimer);
                MonoSingleton<SaveManager>.Instance.Set("LastSpawnTime", DateTimeOffset.Now.ToString());
            }

            ScheduleLocalNotification();
        }
        else
        {
            UnscheduleLocalNotification();
            Messenger.Broadcast<RealTimer>("Set_LobbyQueueTimer", null);
        }
            
        SaveQueue();
    }

    /// <summary>
    /// Luring can fill the queue without the timer, so the notifications are cancelled here in that
    /// case.
    /// </summary>
    void OnMonsterLured()
    {
        if (IsLobbyQueueFull)
        {
            UnscheduleLocalNotification();
            Messenger.Broadcast<RealTimer>("Set_LobbyQueueTimer", null);
        }
    }

    void EnteredQueue(HotelMonster monster)
    {
        queueMonsters.Add(monster);
        UpdateQueueCallouts();
    }

    void LeftQueue(HotelMonster monster)
    {
        queueMonsters.Remove(monster);
        UpdateQueueCallouts();
    }

    /// <summary>
    /// Only the first three list entries can show a callout, and entries not in queue still take up
    /// an index, so the fourth arrival stays hidden even if an earlier one is not in queue.
    /// </summary>
    void UpdateQueueCallouts()
    {
        for (int i = 0; i < queueMonsters.Count; i++)
        {
            HotelMonster m = queueMonsters[i];

            if (m.IsInQueue)
            {
                if (i < 3)
                {
                    m.frontOfQueue = true;
                    m.State.ShowCallout(m);
                }
                else
                {
                    m.frontOfQueue = false;
                    m.State.HideCallout(m);
                }
            }
        }
    }

    bool showDebug;
    GUIStyle style;

    void ToggleDebug()
    {
        showDebug = !showDebug;
    }

    void OnGUI()
    {
        if (!showDebug)
            return;

        // The style is created lazily because GUI.skin can only be read inside OnGUI.
        if (style == null)
        {
            style = new GUIStyle(GUI.skin.label);
            style.normal.textColor = Color.white;
            style.alignment = TextAnchor.MiddleCenter;
        }

        GUI.color = Color.white;
        startRect = GUI.Window(1, startRect, DoMyWindow, string.Empty);
    }

    public Rect startRect = new Rect(100f, 10f, 100f, 50f);
    StringBuilder timerSb = new StringBuilder();
    /// <summary>
    /// Set by EnableQueue and DisableQueue; when false, timer restarts are skipped and every new
    /// street walker is a plain RANDOM walker.
    /// </summary>
    private bool queueEnabled;

    /// <summary>
    /// The drag area covers the whole window, so the label can be dragged from anywhere on it.
    /// </summary>
    void DoMyWindow(int windowID)
    {
        GUI.Label(new Rect(0, 0, startRect.width, startRect.height), timerSb.ToString(), style);
        GUI.DragWindow(new Rect(0, 0, Screen.width, Screen.height));
    }
}
