/*
 * A service room that is unlocked, built and upgraded through levels, and once open produces
 * resource bundles on a real-time timer that the player collects by tapping. Start restores its
 * state from a comma-separated save string through Load. LoadResourceState then either resumes a
 * running timer or shows the finished-resource callout. BuildResource starts a production timer
 * and schedules a local notification, EndResourceBuild marks it complete, and SelectRoom either
 * collects the result or opens the selection UI. Save and Load share one field order, with SubSave
 * and SubLoad adding the bundle index. All other coordination goes through Messenger broadcasts
 * and requests.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class BuildableServiceRoom : ServiceRoom {
	public const float POPUP_DELAY = 0.5f;

	/// <summary>
	/// Save stores these values offset by 3, so they never collide with BuildState codes, which
	/// Load treats as anything below 3.
	/// </summary>
	public enum ResourceState { None, Building, Complete }
	public GameObject resourceCallout;
	public TMPro.TextMeshPro overlayText;
	public string resourceIconSprite;
	public GameObject unopenedRoot;
	public GameObject openedRoot;
	protected ResourceState resourceState = ResourceState.None;
	/// <summary>
	/// Fourth save field, read by Load; it holds "_" when no timer was running, or null if the save
	/// string ends early.
	/// </summary>
	protected string timestamp;
	protected int buildingLevel;
	protected ParticleSystem collectParticles;
	[HideInInspector]
	public AmenityResourceData.Bundle buildingBundle;
	[HideInInspector]
	public AmenityResourceData.Bundle oldBundle;
	public Spine.Unity.SkeletonAnimation lockIcon;
	public GameObject upgradeIcon;
	public string broadcastMsg;
	protected AmenityResourceData.Bundle bundleToBuild;
	/// <summary>
	/// True while the lock icon's burst animation plays; Clicked ignores taps during that time.
	/// </summary>
	private bool unlockingAnimation;
	protected bool opened;
	protected AmenityResourceData resourceData;
	public tk2dBaseSprite[] calloutRenderers;
	/// <summary>
	/// Captured in Start so that StartBuild can put the progress bar back in its resting position.
	/// </summary>
	private Vector3 originalBarPos;
	
	public int Level {
		get { return buildingLevel; }
	}
	public override bool Opened {
		get { return opened; }
	}
	public AmenityResourceData ResourceData { get { return resourceData; } }

	protected override void Start() {
		originalBarPos = progressBar.transform.localPosition;

		if(!collectParticles) {
			collectParticles = GameObject.Find("HotelRoot/Collect Sparkle").GetComponent<ParticleSystem>();
		}

		// The stored string is copied into saveData and later split on commas for Load.
		string saveResult = Messenger.Request<string, string>("GetString", saveKey);
		saveData.Length = 0;
		saveData.Append(saveResult);
		broadcastMsg = string.Format("Refresh{0}Footer", saveKey);
		roomData = DatabaseAsset<RoomData>.Get(roomKey);
		
		resourceCallout.SetActive(false);
		resourceData = DatabaseAsset<AmenityResourceData>.Get(roomData.amenityResourceKey);
		resourceData.buildingName = Utils.Localize(roomData.title);
		// OnDestroy removes this handler, so quantity changes stop calling into a destroyed room.
		resourceData.callback += OnResourceChanged;

		// Load runs only at home, and it runs before base.Start and LoadResourceState so that
		// buildState, timestamp and resourceState are already restored when those run.
		if(HotelManager.isHome && !string.IsNullOrEmpty(saveResult)) {
			string[] strArr = saveResult.Split(',');
			IEnumerator<string> se = ((IEnumerable<string>)strArr).GetEnumerator();
			Load(se);
		}

		base.Start();
		Messenger.AddListener("DimServiceRooms", Dim);
		Messenger.AddListener("UndimServiceRooms", Undim);
		Messenger.AddListener("ClosedElevator", Undim);
		Messenger.AddListener<int>("LevelUp", CheckUpgradeAvailable);

		LoadResourceState();
		lockIcon.gameObject.SetActive(false);
		lockedRoot.SetActive(false);
		unopenedRoot.SetActive(false);
		openedRoot.SetActive(false);
		overlay.SetActive(false);

		// Visuals are chosen only for a finished construction: the locked root, the unopened root
		// with its lock icon, or the opened root with the quantity overlay.
		if(buildState == BuildState.COMPLETE) {
			if(Locked) {
				lockedRoot.SetActive(true);
			} else if(!Opened) {
				lockIcon.gameObject.SetActive(true);
				unopenedRoot.SetActive(true);
			} else {
				openedRoot.SetActive(true);
				ShowOverlay();
			}
		}
		CheckUpgradeAvailable(Messenger.Request<int>("Get_Level"));

		// Replays one broadcast per reached level, so listeners see every step; at Level 3 this
		// sends "1", "2" and "3".
		for(int i = 0; i < Level; i++)
			Messenger.Broadcast<string, string>("BuildingLevel", roomData.key, ((i + 1)).ToString());

		// Rooms shown away from home take no taps.
		if(!HotelManager.isHome)
			GetComponent<Collider2D>().enabled = false;

		if(activateProgressBar) {
			activateProgressBar = false;
			StartCoroutine("UpdateProgressBar");
		}
	}
	protected virtual TimeSpan ResourceBuildSeconds {
		get { return TimeSpan.FromSeconds(buildingBundle.seconds); }
	}
	/// <summary>
	/// The state branches carry the decision here, because Save writes "_" rather than an empty
	/// timestamp when idle. A Building room resumes its timer from the saved timestamp, and a
	/// Complete room goes straight to EndResourceBuild to show its callout.
	/// </summary>
	protected virtual void LoadResourceState() {
		if(!string.IsNullOrEmpty(timestamp)) {
			if(resourceState == ResourceState.Building) {
				realTimer.Initialize(ResourceBuildSeconds, EndResourceBuild, timestamp);

				string mainMsg = string.Format(Utils.Localize("NotificationResourceBuilt"), Utils.Localize(roomData.Title), buildingBundle.LocalizedTitle);
				// The notification is scheduled for the time left after resuming.
				notificationKey = Messenger.Request<int, string, float, bool>("ScheduleLocalNotification", mainMsg, (float)realTimer.Remaining.TotalSeconds, false);

				InitResourceBuilding();
			} else if(resourceState == ResourceState.Complete) {
				EndResourceBuild(null);
			}
		}
	}
	void OnDestroy() {
		resourceData.callback -= OnResourceChanged;
	}
	/// <summary>
	/// Runs when construction or an upgrade finishes. The level rises only when the resource data
	/// has an upgradeLevelKey, and the level broadcast reads, for example, "{key}_Level2".
	/// </summary>
	protected override void BuildComplete() {
		opened = true;
		Messenger.Broadcast(string.Format("{0}Built", roomData.key));

		DestroyCallout();
		ShowOverlay();
		if(!string.IsNullOrEmpty(resourceData.upgradeLevelKey)) {
			buildingLevel++;
			Messenger.Broadcast<string, string>("BuildingLevel", roomData.key, buildingLevel.ToString());
			Messenger.Broadcast<int>("Set_" + resourceData.upgradeLevelKey, buildingLevel);
			Save(true);
		}
		Messenger.Broadcast(string.Format("{0}_Level{1}", roomData.key, Level));

		progressBar.Value = 1f;
		progressBar.gameObject.SetActive(false);
		StopCoroutine("UpdateProgressBar");
	}
	/// <summary>
	/// Reuses the construction path for an upgrade: the build time becomes sec and building
	/// restarts with the overlay hidden.
	/// </summary>
	public override void OnUpgrade(int sec) {
		roomData.buildTime = sec;
		buildState = BuildState.BUILDING;
		StartBuild();
		overlay.SetActive(false);
	}
	/// <summary>
	/// Relies on buildingBundle having been set already, for example by the purchase flow that
	/// DoMake starts.
	/// </summary>
	public virtual void BuildResource() {
		Messenger.Broadcast(string.Format("{0}Started", saveKey));

		BuildResource(buildingBundle, TimeSpan.FromSeconds(buildingBundle.seconds));
		Messenger.Broadcast(broadcastMsg);
	}
	/// <summary>
	/// A bundle still in progress is collected first, so starting a new order never discards it.
	/// Both bundle fields then point at the new order, and the timer, notification, hidden contents
	/// and save follow.
	/// </summary>
	public virtual void BuildResource(AmenityResourceData.Bundle bundle, TimeSpan timeSpan) {
		if(oldBundle != null && resourceState == ResourceState.Building)
			CollectResources();

		buildingBundle = bundle;
		oldBundle = bundle;
		resourceState = ResourceState.Building;
		realTimer.Initialize(timeSpan, EndResourceBuild);

		string mainMsg = string.Format(Utils.Localize("NotificationResourceBuilt"), Utils.Localize(roomData.Title), bundle.LocalizedTitle);
		notificationKey = Messenger.Request<int, string, float, bool>("ScheduleLocalNotification", mainMsg, (float)timeSpan.TotalSeconds, false);
		
		InitResourceBuilding();
		Save(true);
	}

	void ShowOverlay() {
		if(buildState == BuildState.COMPLETE) {
			overlay.SetActive(true);
		} else {
			overlay.SetActive(false);
		}
		// Refreshes the overlay count from the current resource quantity.
		OnResourceChanged(null);
	}
	protected virtual void OnResourceChanged(ConsumableData d) {
		overlayText.text = resourceData.Quantity.ToString();
	}
	protected void InitResourceBuilding() {
		ActivateContents(false);
		StartCoroutine("UpdateProgressBar");
	}
	/// <summary>
	/// Reached from the timer callback, the resume path in LoadResourceState, and AcceptSpeedUp.
	/// The selection is dropped only when this room is the current one.
	/// </summary>
	protected virtual void EndResourceBuild(RealTimer rt = null) {
		StopCoroutine("UpdateProgressBar");
		resourceState = ResourceState.Complete;
		progressBarWasActive = false;
		progressBar.gameObject.SetActive(false);
		resourceCallout.SetActive(true);
		if(this == Messenger.Request<GridObject>("GetCurrentRoom")) {
			Messenger.Broadcast("DeselectCurrentRoom");
			Messenger.Broadcast<string>("BuildingResourceCompleted", roomData.key);
		}
	}
	public override void RefreshSortingOrder(int x, int y) {
		base.RefreshSortingOrder(x, y);

		// Callout sprites sit far above the room's own sprites. With a baseSortingOrder of 50,
		// they get 10051, 10052 and so on, in array order.
		int order = baseSortingOrder + 10000;
		foreach(tk2dBaseSprite r in calloutRenderers) {
			r.SortingOrder = ++order;
		}
	}
	protected virtual int GetResourceQuantity { get { return buildingBundle.quantity; } }
	/// <summary>
	/// Credits oldBundle rather than buildingBundle, so the amount is still known after SelectRoom
	/// clears buildingBundle.
	/// </summary>
	protected virtual void CollectResources() {
		collectParticles.transform.position = transform.position;
		collectParticles.Play();
		resourceData.ModifyQuantity(oldBundle.quantity);

		Messenger.Broadcast<FloatToUI.Type, int, string, GameObject>("SpawnFloatFadeAway", FloatToUI.Type.Other, oldBundle.quantity, resourceData.icon, gameObject);
	}
	public override void SelectRoom() {
		// If we're on the top ui layer we want to move to the base ui layer.
		if(!UIElement.OnBaseUILayer) {
			Messenger.Broadcast("PopUIBase");
		}
		// A Building room shows its remaining time and then continues into normal selection. A
		// Complete room collects its bundle, resets to None and returns without being selected.
		if(resourceState == ResourceState.Building) {
			Messenger.Broadcast<RealTimer>("SetOccupiedTime", realTimer);
			Messenger.Broadcast("SelectOccupiedRoom");

			SetProgessBar();
		} else if(resourceState == ResourceState.Complete) {
			CollectResources();
			Messenger.Broadcast("SaveData");
			resourceCallout.SetActive(false);
			ActivateContents(true);
			resourceState = ResourceState.None;
			buildingBundle = null;
			Save(true);
			return;
		}

		Messenger.Broadcast<GridObject>("SetCurrentRoom", this);
		Messenger.Broadcast<HotelState>("SetCurrentState", HotelState.RoomSelected);
		ShowBorder("yellow");

		Messenger.Broadcast<BuildableServiceRoom>("SelectServiceRoom", this);
		Messenger.Broadcast("OpenServiceRoomSelect");

		Messenger.Broadcast("SelectedServiceRoom");
		Messenger.Broadcast(string.Format("Select{0}", saveKey));
		// Only Building or None can reach this point, since Complete returned above.
		if(resourceState == ResourceState.Building) {
			Messenger.Broadcast("SelectBuildingResourceRoom");
		} else if(resourceState == ResourceState.None) {
			Messenger.Broadcast("SelectIdleResourceRoom");
		}
	}
	public virtual void SetProgessBar() {
	}
	public virtual void DoMake() {
		Messenger.Broadcast("DeselectCurrentRoom");
		// Pays the bundle's soft cost; BuildResource runs as the confirmation callback.
		Messenger.Broadcast<ConfirmInfo>("MakePurchase", new ConfirmInfo { soft = buildingBundle.cost, callback = BuildResource });
	}
	public override void DeselectRoom() {
		base.DeselectRoom();
		Messenger.Broadcast("DeselectOccupiedRoom");
		Messenger.Broadcast("DeselectHouseKeeping");
	}
	protected override void Dim() {
		resourceCallout.SetActive(false);
		overlay.SetActive(false);
		base.Dim();
	}
	protected override void Undim() {
		// Undimming is skipped unless the hotel is idle, so the room stays dimmed during other
		// interactions.
		if(Messenger.Request<HotelState>("GetCurrentState") != HotelState.Idle) {
			return;
		}

		if(progressBarWasActive) {
			progressBar.gameObject.SetActive(true);
		}
		if(resourceState == ResourceState.Complete) {
			resourceCallout.SetActive(true);
		} else if(resourceState == ResourceState.Building) {
			progressBar.gameObject.SetActive(true);
		}

		dim.SetActive(false);
		if(buildState == BuildState.COMPLETE && Opened) {
			overlay.SetActive(true);
		} else {
			overlay.SetActive(false);
		}
	}
	public override void Save(bool toDisk = false) {
		if(onGrid) {
			// Packs both enums into one field. With resourceState None, the raw buildState is
			// stored; otherwise the value is resourceState + 3, so Building becomes 4 and Complete
			// becomes 5.
			int state = resourceState == ResourceState.None ? (int)buildState : (int)resourceState + 3;
			saveData.Length = 0;
			saveData.AppendFormat("{0},{1}", buildingLevel, state);
			// "_" holds the timestamp slot when no construction or production timer is running.
			string ts = "_";
			if(buildState == BuildState.BUILDING || resourceState == ResourceState.Building) {
				ts = realTimer.TimeStamp;
			}
			// Example: level 2, producing, opened, bundle index 1 gives "2,4,y,<timestamp>,1".
			saveData.AppendFormat(",{0},{1}", opened ? 'y' : 'n', ts);
			SubSave();
			Messenger.Broadcast<string, string>("SetString", saveKey, saveData.ToString());
			Messenger.Broadcast("SaveData");
			Messenger.Broadcast("RefreshRoomMenu");
		}
	}
	protected virtual void SubSave() {
		// -1 means no bundle is in progress.
		saveData.AppendFormat(",{0}", buildingBundle == null ? -1 : resourceData.bundles.IndexOf(buildingBundle));
	}
	/// <summary>
	/// Fields are read in exactly the order Save writes them.
	/// </summary>
	public override void Load(IEnumerator<string> se) {
		se.MoveNext();
		buildingLevel = int.Parse(se.Current);
		se.MoveNext();
		int loadedState = int.Parse(se.Current);
		se.MoveNext();
		opened = se.Current == "y";
		timestamp = se.MoveNext() ? se.Current : null;

		// Codes below 3 are construction states. For levels 1 to 3, the build time comes from
		// upgradeInfo[level - 1], so level 2 uses upgradeInfo[1].seconds.
		if(loadedState < 3) {
			resourceState = ResourceState.None;
			if(buildingLevel > 0 && buildingLevel < 4) {
				AmenityResourceData ard = DatabaseAsset<AmenityResourceData>.Get(roomData.amenityResourceKey);
				roomData.buildTime = ard.upgradeInfo[buildingLevel - 1].seconds;
			}
			StartInState((BuildState)loadedState, timestamp);
		} else {
			// Subtracting 3 undoes Save's offset; buildState is not passed to StartInState on this
			// path.
			resourceState = (ResourceState)loadedState - 3;
			SubLoad(se);
		}
	}
	protected virtual void SubLoad(IEnumerator<string> se) {
		se.MoveNext();
		int buildingBundleIndex = int.Parse(se.Current);
		// A stored -1 leaves both bundle fields unchanged.
		if(buildingBundleIndex >= 0) {
			buildingBundle = resourceData.bundles[buildingBundleIndex];
			oldBundle = buildingBundle;
		}
	}
	public bool IsBuildingResource() {
		return resourceState == ResourceState.Building;
	}
	public virtual void AccelerateNewOrder(AmenityResourceData.Bundle toBuild) {
		bundleToBuild = toBuild;
	}

	public override void AccelerateOccupant() {
		// The hard-currency cost comes from the timer; AcceptSpeedUp runs if the player confirms.
		int speedupCost = realTimer.SpeedUpCost;
		string bundleName = buildingBundle.LocalizedTitle;
		Messenger.Broadcast( "ConfirmCustom", new ConfirmInfo { hard = speedupCost, title = Utils.Localize(resourceData.popupTitle),
			desc = string.Format(Utils.Localize("PopupBody"), bundleName), icon = "Hourglass_icon",
			callback = AcceptSpeedUp } );
	}

	/// <summary>
	/// Finishes production at once and stops the timer. Saving afterwards stores the Complete
	/// state, so the callout comes back after a reload.
	/// </summary>
	public virtual void AcceptSpeedUp() {
		Messenger.Broadcast("DeselectCurrentRoom");
		Messenger.Broadcast("PopUI");
		EndResourceBuild(null);
		realTimer.IsActive = false;
		Save(true);
	}

	protected override void StartedDrag() {
		base.StartedDrag();
		Messenger.Broadcast("DeselectHouseKeeping");
	}
	protected override void Pressed(GridObject currentRoom, HotelState currentState) {
	}
	protected override void Clicked() {
		if(unlockingAnimation) {
			return;
		}
		// A finished but unopened room plays the lock's tap animation before base handling; every
		// other case goes to BuildableClicked.
		if(!Opened && buildState == BuildState.COMPLETE) {
			lockIcon.state.SetAnimation(0, "tap", false);
			base.Clicked();
		} else {
			BuildableClicked();
		}
	}
	/// <summary>
	/// The collider stays off until the burst animation completes; the completion handler then
	/// starts construction, hides the locked visuals, saves and re-enables taps.
	/// </summary>
	protected void StartOpening() {
		buildState = BuildState.BUILDING;
		progressBar.gameObject.SetActive(false);
		GetComponent<Collider2D>().enabled = false;
		lockIcon.state.SetAnimation(0, "burst", false);
		Messenger.Broadcast("UnlockedServiceRoom");
		Messenger.Broadcast(string.Format("Unlocked{0}", saveKey));
		unlockingAnimation = true;

		lockIcon.state.Complete += delegate {
			StartBuild();
			lockedRoot.SetActive(false);
			overlay.SetActive(false);
			dim.SetActive(false);
			Save(false);
			GetComponent<Collider2D>().enabled = true;
			unlockingAnimation = false;
			unopenedRoot.SetActive(false);
		};
		Messenger.Broadcast<BuildableRoom>("SetConstructingRoom", this);
	}
	protected override void StartOpen() {
		OpenRoom();
	}
	protected override void StartBuild() {
		base.StartBuild();
		upgradeIcon.SetActive(false);
		progressBar.transform.localPosition = originalBarPos;
	}
	/// <summary>
	/// Shows the unlock confirmation with the room's cost and build time; StartOpening runs on
	/// confirm.
	/// </summary>
	protected override void OpenRoom() {
		if(!Opened) {
			Messenger.Broadcast<ConfirmInfo>("ConfirmPopup", new ConfirmInfo {
				soft = roomData.cost, title = string.Format(Utils.Localize("ConfirmUnlockBuilding"), Utils.Localize(roomData.Title)),
				desc = string.Format(Utils.Localize("ConfirmUnlockBuildingDesc"), Utils.Localize(roomData.Title)),
				icon = roomData.icon, callback = StartOpening, buildTime = (int)roomData.buildTime, checkConstruction = true
			});
		}
	}
	[ContextMenu("Empty Resources")]
	public void EmptyResources() {
		resourceData.Quantity = 0;
	}
	public override void RefreshBaseSortingOrder(int x, int y) {
		base.RefreshBaseSortingOrder(x, y);
	}
	/// <summary>
	/// Runs for rooms that are unlocked but not yet opened. The unopened visuals appear after the
	/// notice's rip animation, or immediately if there is no notice. Attention is drawn only when
	/// the new level equals the room's unlock level.
	/// </summary>
	protected override void OnLevelledUp(int value) {
		if(!Locked && !Opened) {
			Action<Spine.AnimationState, int, int> onRipComplete = delegate(Spine.AnimationState state, int trackIndex, int loopCount) {
				lockIcon.gameObject.SetActive(true);
				lockedRoot.SetActive(false);
				unopenedRoot.SetActive(true);
				if(roomData.levelUnlocked == value) {
					CallAttention();
					Messenger.Broadcast<string>("UnlockedRoom", saveKey);
				}
			};
			if(notice == null) {
				onRipComplete(null, 0, 0);
				return;
			}
			notice.state.SetAnimation(0, "rip", false);
			notice.state.Complete += onRipComplete.Invoke;
		}
	}
	/// <summary>
	/// The icon appears only for an opened room with a further upgrade entry, finished
	/// construction, and enough player level. At Level 1 with three upgradeInfo entries, it checks
	/// upgradeInfo[0].playerLvReq.
	/// </summary>
	protected virtual void CheckUpgradeAvailable(int playerLevel) {
		if(Opened && Level < ResourceData.upgradeInfo.Count) {
			if(playerLevel >= ResourceData.upgradeInfo[Level - 1].playerLvReq && buildState == BuildState.COMPLETE) {
				upgradeIcon.SetActive(true);
			} else {
				upgradeIcon.SetActive(false);
			}
		} else {
			upgradeIcon.SetActive(false);
		}
	
	}
	/// <summary>
	/// Switches to the opened visuals and refreshes sorting before the base behaviour runs.
	/// </summary>
	public override void RollUpTarp(float d, bool enableCollider = true) {
		unopenedRoot.SetActive(false);
		lockedRoot.SetActive(false);
		openedRoot.SetActive(true);
		SetSortableRenderers();
		RefreshBaseSortingOrder(gridX, gridY);
		RefreshSortingOrder(gridX, gridY);
		base.RollUpTarp(d, enableCollider);
	}
}
