using DG.Tweening;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Amenity room that loses maintenance while guests occupy it, drops third currency on each drain
/// step, and is repaired point by point or upgraded; wear during offline time is applied shortly
/// after load.
/// </summary>
public class AmenityRoom : BuildableServiceRoom {
    private const int MAX_DROPS_ON_LOAD = 5;
    protected const float MAINTENANCE_BAR_TIME = 0.1f;
    /// <summary>
    /// Static so it is shared by every amenity room: a monster counted in one room's offline drain
    /// is skipped by the others, and it is only reset when a level loads.
    /// </summary>
    private static List<HotelMonster> visitedMonsters;

    public int minOccupyTime = 30;
    public int maxOccupyTime = 50;
    public TextAsset infoCsv;
    public tk2dUIProgressBar maintenanceBar;
    public int maintenanceDrain; //The amount of maintenance drained for each drainTime
    public int drainTime; //Each time a monster visits the amenity space, this rate will be drained by each time a monster stays in said space
    public AmenityUpgradeInfo[] upgradeInfo; //The amount of UI to be used up in order to repair the amenity
    public float[] maintenanceTiers; //[0] is the low - medium boundary, [1] is medium - high
    public int[] thirdTiers; //[0] is the low, [1] is the medium, [2] is the high ammount
    public GameObject[] repairPoints; //The brushes around the amenity hit box to randomly pick from when repairing
    public GameObject[] mess;
	public tk2dSprite doonies;
    protected int currentMaintenance; //The current maintenance level
    protected Dictionary<HotelMonster, RealTimer> monsterTimers; //Dictinary of monsters that hold timers for each monster.
    protected GameObject currentPoint; //Stores the 'brush' that is currently being clicked 
    protected string loadTimestamp; //Stores the start time of the last recorded loadTimestamp for offline purposes;
    protected bool upgrading;

	private int dooniesToCollect;

	/// <summary>
	/// Setting this also shows or hides the currency sprite, so assign through the property rather
	/// than the field to keep the sprite in step.
	/// </summary>
	private int DooniesToCollect {
		get { return dooniesToCollect; }
		set { 
			dooniesToCollect = value;
			doonies.gameObject.SetActive(dooniesToCollect > 0);
		}
	}

	/// <summary>
	/// Level is 1-based while upgradeInfo is 0-based, so Level 1 reads upgradeInfo[0]; at Level 0
	/// this indexes -1 and throws.
	/// </summary>
	private AmenityUpgradeInfo CurrentInfo {
		get { return upgradeInfo[Level - 1]; }
	}

	#region BuildableServiceRoom overrides
	protected override void Awake() {
        base.Awake();
        Messenger.AddListener<bool>(string.Format("CanEnter{0}", saveKey), CanEnter);
        Messenger.AddListener<HotelMonster>(string.Format("MonsterEnter{0}", saveKey), OnMonsterEnter);
        Messenger.AddListener<HotelMonster>(string.Format("MonsterExit{0}", saveKey), OnMonsterExit);
        Messenger.AddListener<string>("OpenRepair", OnOpenRepair);
        Messenger.AddListener("ClosedMaintenanceWindow", OnCloseRepair);
        Messenger.AddListener<float>(string.Format("Get{0}Maintenance", saveKey), GetMaintenance);
		doonies.gameObject.SetActive(false);
    }

    protected override void Start() {
        base.Start();
        monsterTimers = new Dictionary<HotelMonster, RealTimer>();
        Transform title = transform.Find("Sprites/TextMesh");
        if(title) {
            TMPro.TextMeshPro text = title.GetComponent<TMPro.TextMeshPro>();
            text.text = Utils.Localize(roomData.title).ToUpper();
        }

        //Only show the MaintenanceBar when we are complete and opened
        if(Opened && buildState == BuildState.COMPLETE) {
            maintenanceBar.gameObject.SetActive(true);
        } else {
			maintenanceBar.gameObject.SetActive(false);
        }
        HidePoints();
        overlay.SetActive(false);
    }
	#endregion

	protected virtual void LoadData() {
        // Upgrade rows and drain settings come from the server copy or from the bundled CSV text,
        // depending on the load type.
        AmenityResourceData ard = DatabaseAsset<AmenityResourceData>.Get(DatabaseAsset<RoomData>.Get(roomKey).amenityResourceKey);
        switch (GameInitialization.Instance.loadType) {
            case GameInitialization.LoadType.Server:
            ParseUpgrade(GameInitialization.GetData(ard.upgradeCSV.name));
            break;

            case GameInitialization.LoadType.Local:
            ParseUpgrade(ard.upgradeCSV.text);
            break;
        }

        switch (GameInitialization.Instance.loadType) {
            case GameInitialization.LoadType.Server:
            ParseInfo(GameInitialization.GetData(infoCsv.name));
            break;

            case GameInitialization.LoadType.Local:
            ParseInfo(infoCsv.text);
            break;
        }
    }

    private void ParseUpgrade(string serverData) {
        List<List<string>> data = CSVParser.Parse(serverData);
        // Row 0 is the header, so a CSV with N rows yields N-1 levels; column 0 of each row is not
        // read.
        upgradeInfo = new AmenityUpgradeInfo[data.Count - 1];

        for (int i = 1; i < data.Count; i++) {
            List<string> lvl = data[i];
            upgradeInfo[i - 1] = new AmenityUpgradeInfo();
            AmenityUpgradeInfo uInfo = upgradeInfo[i - 1];

            uInfo.playerLvReq = int.Parse(lvl[1]);
            uInfo.cost = int.Parse(lvl[2]);
            uInfo.time = int.Parse(lvl[3]);
            uInfo.maxMaintenance = int.Parse(lvl[4]);
            uInfo.repairCost = int.Parse(lvl[5]);
            uInfo.capacity = int.Parse(lvl[6]);
        }
    }

    /// <summary>
    /// Integer maintenance over the level maximum, e.g. 35 / 50 = 0.7; the cast to float avoids
    /// integer division to 0.
    /// </summary>
    public float MaintenancePercent {
        get {
            return (float)currentMaintenance / CurrentInfo.maxMaintenance;
        }
    }

    public bool Upgrading {
        get {
            return upgrading;
        }
    }

    /// <summary>
    /// All four must hold; a room at zero maintenance or at capacity turns monsters away.
    /// </summary>
    protected virtual bool CanEnter() {
        return Opened
            && monsterTimers.Count < CurrentInfo.capacity
            && MaintenancePercent > 0
            && buildState == BuildState.COMPLETE;
    }

    protected virtual float GetMaintenance() {
        return MaintenancePercent;
    }

    public int MaxMaintenance {
        get {
            return CurrentInfo.maxMaintenance;
        }
    }

    public AmenityUpgradeInfo NextLevelInfo {
        get {
            //Check to see if we are at the max. They'll be one value that is out of bounds that is accurate (i.e. Arena 5 will be 5 because index starts at 0 so this doesn't go out of bounds )
            return Level < upgradeInfo.Length ? upgradeInfo[Level] : null;
        }
    }

    protected override void Clicked() {
		if(DooniesToCollect == 0) {
			base.Clicked();
		}
		else {
			Messenger.Broadcast<FloatToUI.Type, int, string, GameObject>("SpawnFloatToUI", FloatToUI.Type.ThirdCurrency, DooniesToCollect, "Icon_third_currency", doonies.gameObject);
			DooniesToCollect = 0;
		}
    }

	#region Business Logic

	protected void OnMonsterEnter(HotelMonster monster) {
        RealTimer rt = monster.gameObject.AddComponent<RealTimer>();
        monsterTimers.Add(monster, rt);
        // Each monster gets its own repeating timer, so two occupants drain twice as fast; adding
        // the same monster twice throws in Dictionary.Add.
        rt.Initialize(System.TimeSpan.FromSeconds(drainTime), DrainMaintenance, null, true);
    }

    protected void OnMonsterExit(HotelMonster monster) {
        if (monster != null) {
            if (monsterTimers.ContainsKey(monster)) {
                Destroy(monsterTimers[monster]);
                monsterTimers.Remove(monster);
            }
        }
    }

    protected override void BuildComplete() {
        base.BuildComplete();
        // Level is raised here and maintenance refilled to the new level's maximum, so CurrentInfo
        // already points at the new row below.
        buildingLevel++;
        upgrading = false;
        HideRate(); //When finished upgrading, remove the 'upgrade' overlay
        CheckUpgradeAvailable(Messenger.Request<int>("Get_Level"));
        maintenanceBar.gameObject.SetActive(true);
        currentMaintenance = MaxMaintenance;
        RefreshBar();
        Save();
    }

    /// <summary>
    /// Dranes maintenance based on current maintenance based on drainTime rate until maintenance reaches 0. On drain, calls RefreshBar() to 
    /// lower the maintenance overlay on the status bar.
    /// </summary>
    protected void DrainMaintenance(RealTimer rt) {
        // Stops at zero so an empty room neither drains nor drops currency; the timer is re-armed
        // only while maintenance remains.
        if (currentMaintenance > 0 & rt != null) {
            currentMaintenance -= maintenanceDrain;
            currentMaintenance = Mathf.Clamp(currentMaintenance, 0, MaxMaintenance);
			// The drop is looked up after the drain, so the tier reflects the lowered maintenance.
			DooniesToCollect += GetThirdDrop();
            RefreshBar();
            rt.Initialize(rt.Duration, DrainMaintenance, null, true);
            Save();
        }
    }

    /// <summary>
    /// Tiers are checked low to high and the first boundary at or above the percent wins; e.g.
    /// tiers {0.3, 0.6} and percent 0.5 give thirdTiers[1]. Above the last boundary the result is
    /// thirdTiers[2].
    /// </summary>
    protected int GetThirdDrop() {
        for (int i = 0; i < maintenanceTiers.Length; i++) {
            if (MaintenancePercent <= maintenanceTiers[i]) {
                return thirdTiers[i];
            }
        }
        return thirdTiers[maintenanceTiers.Length];
    }

    /// <summary>
    /// Resfreshes the maintenance bar progress based on the current maintenace of the amenity room. Also changes the main bar color based
    /// on the current tiered level of maintenance.
    /// </summary>
    protected void RefreshBar() {
		// Finishes any running bar tween first so quick successive refreshes start from the true
		// value instead of stacking tweens.
		DOTween.Complete(maintenanceBar);
		DOTween.To(() => maintenanceBar.Value, x => maintenanceBar.Value = x, MaintenancePercent, MAINTENANCE_BAR_TIME)
			.SetEase(Ease.Linear).SetId(maintenanceBar);

		Color barColorTarget = Color.white;
        if (MaintenancePercent <= maintenanceTiers[0]) { //Red setting
            barColorTarget = new Color32(171, 22, 43, 255);
        }
        else if (MaintenancePercent <= maintenanceTiers[1]) { //Gold Setting
            barColorTarget = new Color32(255, 209, 0, 255);
        }
        else { //Green Setting
            barColorTarget = new Color32(130, 188, 0, 255);
        }

        //Show mess based on maintenance level.
        for (int i = maintenanceTiers.Length - 2; i >= 0; i--) {
            mess[i].SetActive(MaintenancePercent <= maintenanceTiers[i]);
        }

        maintenanceBar.slicedSpriteBar.color = barColorTarget;
    }

    /// <summary>
    /// Saves the data to disk if the game loses focus
    /// </summary>
    /// <param name="focused"></param>
    private void OnApplicationFocus(bool focused) {
        if (!focused) {
            Save();
        }
    }

    protected override void CheckUpgradeAvailable(int playerLevel) {
        if (Opened && Level < upgradeInfo.Length) {
            if (playerLevel >= NextLevelInfo.playerLvReq
                 && buildState == BuildState.COMPLETE) { //Can't upgrade until you collect what you've collected
                upgradeIcon.SetActive(true);
            }
            else {
                upgradeIcon.SetActive(false);
            }
        }
        else {
            upgradeIcon.SetActive(false);
        }
    }

    /// <summary>
    /// Sets the current overlay active to false, restores current maintenence by the MaxMaintenance/10, clamps current Maintenance, refreshes the bar and saves
    /// </summary>
    private void RestoreMaintenance() {
        currentPoint.SetActive(false);
        // One repair point restores a tenth of the maximum, e.g. 10 of 100, clamped so it cannot
        // exceed the maximum.
        currentMaintenance += MaxMaintenance / 10;
        currentMaintenance = Mathf.Clamp(currentMaintenance, 0, MaxMaintenance);
        Messenger.Broadcast(string.Format("RepairedPoint_{0}", roomData.key));
        RefreshBar();
        Save();
    }

    #endregion



    #region Maintenance Repair Methods
    /// <summary>
    /// When considering repairs, show maintenance overlay that overlays the amenity to see what you will earn, activate layer mask
    /// </summary>
    private void ShowRate() {
        if (Level > 0) {
            int toRepair = Mathf.RoundToInt((MaxMaintenance - currentMaintenance) / 10f);
            toRepair = Mathf.Min(toRepair, 10);
            overlay.SetActive(true);
            overlayText.text = CurrentInfo.repairCost.ToString();
        }
    } 

    /// <summary>
    /// Stops consideration for repair, hide overlay
    /// </summary>
    private void HideRate() {
        overlay.gameObject.SetActive(false);
    }

    /// <summary>
    /// When selecting an amenity room to preview purchasing stuff and seeing physical breakdown of maintenance
    /// </summary>
    public override void SelectRoom() {
        //We need to know which room was selected so when we enter repair mode, we only show this rooms points
        Messenger.Broadcast<GridObject>("SetCurrentRoom", this);
        Messenger.Broadcast<HotelState>("SetCurrentState", HotelState.RoomSelected);

        //Open the MaintenanceSelect UI and fire the event for we SelectAm/enityRoom
        Messenger.Broadcast("OpenMaintenanceSelect");
        ShowBorder("yellow");
        Messenger.Broadcast<BuildableServiceRoom>("SelectAmenityRoom", this); //Fires the Function in HotelState to show the amenity repair points randomly based on level of maintenance
    }

    /// <summary>
    /// A method that the bottom menu will call when opening repair 
    /// </summary>
    public void OnOpenRepair(string roomKey) {
        if (roomData.key == roomKey) {
            //Show our info about maintainence as an overlay
            ShowRate();
            //When entering repair mode, zoom in on the amenity to preview possible repairs
            Messenger.Broadcast<GameObject, Vector3>("ZoomInOnRoom", gameObject, Vector3.zero);
            //How many repairs this room needs.
            int repairs = Mathf.CeilToInt((1 - MaintenancePercent) * 10);
            int repairLayer = LayerMask.NameToLayer("Repair");
            // The camera mask is switched after the bar tween time so only repair-layer objects
            // take clicks in repair mode.
            Invoke("SetRepairLayer", MAINTENANCE_BAR_TIME);
            //Setup repair points.
            List<GameObject> choices = repairPoints.ToList<GameObject>();
            for (int i = 0; i < repairs && i < 10; i++) {
                // Picked points are removed from the choices so none is shown twice; this needs at
                // least as many repair points as requested repairs.
                GameObject point = Utils.GetRandom(choices);
                point.layer = repairLayer;
                point.SetActive(true);
                choices.Remove(point);
            }
            ShowBorder("yellow");
            upgradeIcon.SetActive(false);
        }
    }

    private void SetRepairLayer() {
        int repairLayer = LayerMask.NameToLayer("Repair");
        GameObject.Find("HotelCamera").GetComponent<UICamera>().eventReceiverMask = 1 << repairLayer;
    }

    /// <summary>
    /// A method that the bottom menu will call when closing repair mode and zooming out of the room. Hide all the repair overlays
    /// </summary>
    private void OnCloseRepair() {
        if(roomData.key == roomKey) {
            Messenger.Broadcast("ZoomOutFromRoom");
            Messenger.Broadcast("DeselectCurrentRoom");
            HidePoints();
            HideRate();
            CheckUpgradeAvailable(Messenger.Request<int>("Get_Level"));
        }
    }

    private void HidePoints() {
        for (int i = 0; i < repairPoints.Length; i++) {
            repairPoints[i].SetActive(false);
        }
    }

    /// <summary>
    /// When repairing by clicking a repair point, activates a confirm menu to make sure the player wants to make the purchase. Callsback to RestoreMaintenance()
    /// </summary>
    /// <param name="point"></param>
    public void RepairPoint(GameObject point) {
        currentPoint = point;
        Messenger.Broadcast("MakePurchase", new ConfirmInfo() { soft = CurrentInfo.repairCost, callback = RestoreMaintenance }); 
    }
    #endregion


    public override void Save(bool toDisk = false) {
        int state = (int)buildState;
        saveData.Length = 0;
        // Field order here must match Load: level, build state, upgrading, timer stamp,
        // maintenance, save time, opened, currency.
        saveData.AppendFormat("{0},{1},{2}", buildingLevel, state, upgrading ? 'y' : 'n');

        string t = "_";
        if (buildState == BuildState.READY || resourceState == ResourceState.Building) {
            t = realTimer.TimeStamp;
        }
        //Add in a timestamp to check if we want to drain based on offline play
        saveData.AppendFormat(",{0},{1},{2},{3},{4}", t, currentMaintenance, System.DateTimeOffset.Now, Opened ? 'y' : 'n', DooniesToCollect);
        Messenger.Broadcast("SetString", saveKey, saveData.ToString());
        Messenger.Broadcast("SaveData");
    }

    public override void Load(IEnumerator<string> se) {
        LoadData();
        se.MoveNext();
        buildingLevel = int.Parse(se.Current);
        se.MoveNext();
        BuildState state = (BuildState)int.Parse(se.Current);
        se.MoveNext();
        upgrading = se.Current == "y";
        if (se.MoveNext()) {
            timestamp = se.Current;
        } else {
            timestamp = null;
        }
        if(upgrading) {
            // While upgrading, the build timer must use the next level's duration before the state
            // is restored.
            roomData.buildTime = NextLevelInfo.time;
        }
        StartInState(state, timestamp);
        se.MoveNext();
        currentMaintenance = int.Parse(se.Current);
        se.MoveNext();
        loadTimestamp = se.Current;

        se.MoveNext();
        opened = se.Current == "y";

		// The currency field is optional, so older saves without it still load.
		if(se.MoveNext()) {
			DooniesToCollect = int.Parse(se.Current);
		}

		if(Opened) {
            //Allow the drain to wait 
            Invoke("DrainOnLoad", 0.1f);
        }
    }
    
    /// <summary>
    /// Loads whether monsters still in amenity space have drained it lower since loading
    /// </summary>
    private void OnLevelWasLoaded(int a) {
        if (visitedMonsters != null) {
             visitedMonsters = null;
        }
    }

    private void DrainOnLoad() {
        if (buildState == BuildState.COMPLETE) {
            if (visitedMonsters == null) {
                visitedMonsters = new List<HotelMonster>();
            }
            List<HotelRoom> rooms = Messenger.Request<List<HotelRoom>>("GetOccupiedRooms");
            DateTimeOffset dto;
            if (DateTimeOffset.TryParse(loadTimestamp, out dto)) {
                //See how long the app was out of commision
                TimeSpan ts = DateTimeOffset.Now - dto;
                int seconds = (int)ts.TotalSeconds;
                int additionalThirds = 0;
                int drop = 0;
                // Under five minutes offline nothing is drained.
                if (seconds > 300) { //Short boost time before the good stuff is available
                    foreach (HotelRoom room in rooms) {
                        HotelMonster monster = room.Occupant;
                        // The chance a guest came in scales with maintenance, so a worn room gets
                        // fewer offline visits.
                        if (monster.requestsMade < room.roomData.maxRequests && UnityEngine.Random.value < MaintenancePercent && !visitedMonsters.Contains(monster)) {
                            visitedMonsters.Add(monster);
                            int left;
                            // A monster still on its timer could have stayed the whole offline
                            // span; one that already finished only counts the time up to its
                            // finish.
                            if (monster.timerInfo.RemainingSeconds > 0) {
                                left = seconds;
                            }
                            else {
                                DateTimeOffset monsterFinish = (monster.timerInfo.start + monster.timerInfo.duration);
                                TimeSpan elapsedWhenDone = monsterFinish - dto;
                                left = (int)elapsedWhenDone.TotalSeconds;
                            }
                            if (left > 0) {
                                monster.requestsMade++;
                                int spaceTime = UnityEngine.Random.Range(minOccupyTime, maxOccupyTime);
                                // A visit lasts a random occupy time, e.g. 40 s with drainTime 10
                                // gives 4 drain steps, capped by the offline seconds.
                                left = Mathf.Min(left, spaceTime);
                                //Keep going until we're out of play time or out of maintenance.
                                for (int i = left / drainTime; i > 0; i--) {
                                    // A step is skipped when less than one full drain remains, so
                                    // maintenance never goes below zero here.
                                    if (currentMaintenance >= maintenanceDrain) {
                                        currentMaintenance -= maintenanceDrain;
                                        currentMaintenance = Mathf.Clamp(currentMaintenance, 0, MaxMaintenance);
                                        drop++;
                                        additionalThirds += GetThirdDrop();
                                    }
                                }
                            }
                        }
                    }
                }
                DooniesToCollect += additionalThirds;
                RefreshBar();
                overlay.SetActive(false);
            }
        }

        RefreshBar();
    }

    /// <summary>
    /// Used by outside sources to missing maintenance doesnt stop our upgrade and user is able to update amenities even when they are low on maintenance
    /// </summary>
    public void Upgrade() {
        // Upgrading is allowed at any maintenance level; the bar is hidden until the build
        // completes.
        Messenger.Broadcast("BeginAmenityUpgrade", roomData.key);
        upgrading = true;
        maintenanceBar.gameObject.SetActive(false);
        OnUpgrade(NextLevelInfo.time);
        Save();
        Messenger.Broadcast("PopUILayer");
    }

    protected override void Undim() {
        base.Undim();
        overlay.SetActive(false);
    }

    private void ParseInfo(string serverData) {
        List<List<string>> data = CSVParser.Parse(serverData);
        List<string> row = data[1];

        maintenanceDrain = int.Parse(row[0]);
        drainTime = int.Parse(row[1]);
        string[] tierString = row[2].Split(';');
        // Only as many tiers are read as the serialized array already holds; extra values in the
        // CSV are ignored.
        for (int i = 0; i < maintenanceTiers.Length; i++) {
            maintenanceTiers[i] = float.Parse(tierString[i], System.Globalization.CultureInfo.InvariantCulture);
        }

        tierString = row[3].Split(';');
        thirdTiers = new int[tierString.Length];
        for (int i = 0; i < thirdTiers.Length; i++) {
            thirdTiers[i] = int.Parse(tierString[i]);
        }

        // Occupy times are optional columns; without them the inspector values stay.
        if(row.Count > 4) {
            minOccupyTime = int.Parse(row[4]);
            maxOccupyTime = int.Parse(row[5]);
        }
    }

	#region Structs

	[Serializable]
    public class AmenityUpgradeInfo {
        //The requirements for the amenity to build and unlock new stuff at the levels
        public int playerLvReq;
        public int maxMaintenance; //How much work we can put into this each day
        public int repairCost; //How much vit to repair per point, must be placed in array to querry length for how many new bars
        public int cost; //how many UI it will cost for the amenity for upgrade
        public int time; //how long it takes to build the amenity
        public int capacity;
    }
    #endregion

    public override void AccelerateBuild() {
        base.AccelerateBuild();
        HideRate();
    }

}
