/*
 * A hotel service room that stays locked until a named tutorial is complete and no locked grid
 * cell remains in its footprint; it can then be bought, built, unwrapped and opened. Once opened
 * it spawns one monster for each set case and restores each monster's cooldown from a saved
 * comma-separated list indexed by case. Start is replaced by a coroutine that loads saved state,
 * waits 0.1 seconds, builds the render-texture screen, and then takes either the locked path or
 * the base start. Concert cinematics, curtains and the screen camera are driven by Messenger
 * events registered in Awake.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Text;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using DarkTonic.MasterAudio;
using Spine;
using Spine.Unity;

public class ConcertRoom : ServiceRoom {

	public static int recentMythicalNotification = -1;

	// Inspector
	public tk2dSpriteFromTexture screenSprite;
	public tk2dSpriteFromTexture endScreenSprite;
	public tk2dBaseSprite screenFilter;
	public tk2dBaseSprite endScreenFilter;
	public Camera screenCam;
	public ConcertRoomMonster mythicalPrefab;
	public Transform sortRoot;
	public GameObject[] layers;
	public Transform curtainRoot;
	public SkeletonAnimation chainTL;
	public SkeletonAnimation chainTR;
	public SkeletonAnimation chainBL;
	public SkeletonAnimation chainBR;
	public SkeletonAnimation LockSkel;

	// Private vars
	string[] timestamps;
	bool opened = false;
	bool cloudRootWasActive = false;

	/// <summary>
	/// Set by SpawnMythicals to the monster with the most cooldown time left, or null when no
	/// monster is on cooldown.
	/// </summary>
	public static ConcertRoomMonster sleepiestMonster;
	/// <summary>
	/// Number of monsters still on cooldown at the last SpawnMythicals call; reset to zero at its
	/// start.
	/// </summary>
	public static int multiplecooldowns = 0;

	public override bool Opened { get { return opened; } }
	
	/// <summary>
	/// Scans columns gridX to gridX+width-1 and rows low to high-1, with high exclusive, and
	/// returns true as soon as any occupant carries a LockedGridSpace.
	/// </summary>
	bool CheckLocked(int low, int high) {
		for (int i = gridX; i < gridX+width; i++) {
			for (int j = low; j < high; j++) {
				if (GridObject.hotelGrid.IsNodeOccupied(i, j)) {
					GridObject obj = GridObject.hotelGrid.GetGridOccupant(i, j);
					LockedGridSpace space = obj.GetComponent<LockedGridSpace>();
					if (space != null) {
						return true;
					}
				}
			}
		}
		return false;
	}

	/// <summary>
	/// Checks only the single row just below the room's footprint.
	/// </summary>
	public bool WouldHaveBeenLocked {
		get { return CheckLocked(gridY-1, gridY); }
	}

	/// <summary>
	/// The tutorial check comes first, so the room reads as locked until TutorialSmogAttack is
	/// complete, whatever the grid holds.
	/// </summary>
	public override bool Locked {
		get {
			// Check if locked to force tutorial first
			if (!Messenger.Request<bool, string>("IsTutorialNameComplete", "TutorialSmogAttack")) {
				return true;
			}

			return CheckLocked(gridY, gridY+height);
		}
	}

	/// <summary>
	/// Listeners are registered before base.Awake runs.
	/// </summary>
	protected override void Awake() {
		Messenger.AddListener("MythicalisNull", SpawnMythicals);
		Messenger.AddListener("MonsterFoundRewardOpened", RespawnMythicals);
		Messenger.AddListener("DrawConcertCurtains", DrawCurtains);
		Messenger.AddListener("StartMythicalConcert", OnConcertStart);
		Messenger.AddListener("FinishMythicalConcert", OnConcertEnd);
		Messenger.AddListener<GameObject, Vector3>("FocusScreenCamera", FocusScreenCamera);
		base.Awake();
	}

	protected override void Start() {
		StartCoroutine(FakeStart());
	}

	/// <summary>
	/// Build time is read into roomData before Load restores the opened flag, cooldown stamps and
	/// build state.
	/// </summary>
	IEnumerator FakeStart() {
		// Copied from base with modifications so we can wait without changing the state of the class
		roomData.buildTime = Messenger.Request<int, string>("GetIntProperty", "ConcertBuildSeconds");
		
		Load();
		cloudRootWasActive = false;

		// Wait briefly for data to load
		yield return new WaitForSeconds(0.1f);

		StartCoroutine(SetupScreen());

		// Deactivate all monsters
		foreach (GameObject go in layers) {
			go.SetActive(false);
		}

		// While locked, the room is snapped to the grid but detached from it (gridObjects cleared,
		// onGrid false). Its free cells are then claimed through FillEmptySpace. The collider
		// stays enabled only while the smog tutorial is unfinished, and cloudRootWasActive selects
		// the smog dialogue in Clicked.
		if (Locked) {
			Messenger.AddListener("OpenLockedGridSpace", OnClearCloud);
			if (!onGrid) {
				ForceSnap(gridX, gridY);
			}
			lockedRoot.SetActive(buildState == BuildState.COMPLETE);
			gridObjects.Clear();
			onGrid = false;
			bool sawSmogAttack = Messenger.Request<bool, string>("IsTutorialNameComplete", "TutorialSmogAttack");
			GetComponent<Collider2D>().enabled = !sawSmogAttack;
			cloudRootWasActive = sawSmogAttack;
			FillEmptySpace();
		} else {
			base.Start();
			Unlock();
			// The locked overlay is shown only for a completed build that has not yet been opened.
			lockedRoot.gameObject.SetActive(Opened == false && buildState == BuildState.COMPLETE);
			if (Opened == true) {
				OpenRoom();
			}
		}
	}

	/// <summary>
	/// Both screen sprites share one 815x360 render texture with a 24-bit depth buffer. The screen
	/// filter is held white for one frame, then its original colour is applied to both filters.
	/// </summary>
	IEnumerator SetupScreen() {
		RenderTexture screenTexture = new RenderTexture(815, 360, 24);
		screenCam.targetTexture = screenTexture;
		screenSprite.texture = screenTexture;
		screenSprite.ForceBuild();

		endScreenSprite.texture = screenTexture;
		endScreenSprite.ForceBuild();

		Color c = screenFilter.color;
		screenFilter.color = Color.white;

		yield return null;

		screenFilter.color = c;
		endScreenFilter.color = c;
	}

	/// <summary>
	/// ConcertRoomStamp is stored as "timestamp,state". A saved string without a comma splits into
	/// one element, so no build state is restored.
	/// </summary>
	void Load() {
		LoadCoolDowns();

		opened = Messenger.Request<int, string>("GetInt", saveKey) == 1;

		// Get timestamp for when building started
		string[] data = Messenger.Request<string, string>("GetString", "ConcertRoomStamp").Split(',');
		int nState = -1;
		if (data.Length > 1 && int.TryParse(data[1], out nState)) {
			BuildState state = (BuildState)nState;
			StartInState(state, data[0]);
			if (state == BuildState.INCOMPLETE) {
				// Start timer coroutine
				StartCoroutine(UpdateProgressBar());
			}
		}
	}

	/// <summary>
	/// Locked rooms show a character dialogue. Unopened rooms route to the build screen, unwrap or
	/// base handling depending on build state. Opened rooms open the select screen only if a
	/// ConcertRoomMonster child exists; otherwise they show an alert.
	/// </summary>
	protected override void Clicked() {
		if (Locked) {
			string[] messages = new string[]{cloudRootWasActive ? Utils.Localize("StreetTapConcertHallSmog") : Utils.Localize("StreetTapConcertHall")};
			Messenger.Broadcast("Dialogue+", new DialogueCharacter.Options(){
				character = "doyle",
				messages = messages,
				isService = true,
				skeletonData = null,
				skin = "default"
			});
		} else if (Opened == false) {
			if (buildState == BuildState.INCOMPLETE) {
				BaseSelectRoom();
				// Tell HotelGame to open the build screen for this room
				Messenger.Broadcast("SetBuildTime", realTimer);
				Messenger.Broadcast("OpenBuildingRoom");
			} else if (buildState == BuildState.RIBBON) {
				Unwrap();
			} else {
				base.Clicked();
			}
		} else {
			Messenger.Broadcast("DeselectCurrentRoom");
			ConcertRoomMonster monster = base.gameObject.GetComponentInChildren<ConcertRoomMonster>();
			if (monster) {
				BaseSelectRoom();
				Messenger.Broadcast("OpenConcertRoomSelect");
			} else {
				Messenger.Broadcast("TapEmptyConcertRoom");
				Messenger.Broadcast("AlertPopup", Utils.Localize("AlertNoMythicals"), Utils.Localize("AlertNoMythicalsDesc"), "Icon_na");
			}
		}
	}

	/// <summary>
	/// Runs on every OpenLockedGridSpace event. While still locked it re-claims any freed cells.
	/// Once unlocked it stops listening, plays the chain animations and schedules Unlock,
	/// FinishBuild and OpenRoom after the same 2.333 second delay.
	/// </summary>
	void OnClearCloud() {
		if (!Locked) {
			Messenger.RemoveListener("OpenLockedGridSpace", OnClearCloud);
			RemoveChains();
			Invoke("Unlock", 2.333f);
			Invoke("FinishBuild", 2.333f);
			Invoke("OpenRoom", 2.333f);
		} else {
			FillEmptySpace();
		}
	}

	void Unlock() {
		cloudRootWasActive = false;
		GetComponent<Collider2D>().enabled = true;
	}

	/// <summary>
	/// Confirming the purchase calls RemoveChainsBuild.
	/// </summary>
	protected override void StartOpen() {
		Messenger.Broadcast("ConfirmPopup", new ConfirmInfo() {
			soft = roomData.SoftCost,
			third = roomData.ThirdCost,
			icon = "Icon_build",
			title = Utils.Localize("ConfirmBuyConcertRoom"),
			desc = Utils.Localize("ConfirmBuyConcertRoomDesc"),
			checkConstruction = true,
			callback = RemoveChainsBuild
		});
	}

	/// <summary>
	/// StartBuild is delayed by the same 2.333 seconds used after the chain animations in
	/// OnClearCloud.
	/// </summary>
	void RemoveChainsBuild() {
		RemoveChains();
		Invoke("StartBuild", 2.333f);
	}

	void RemoveChains() {
		chainTL.AnimationName = "unlock_top_left";
		chainBL.AnimationName = "unlock_bottom_left";
		chainTR.AnimationName = "unlock_top_right";
		chainBR.AnimationName = "unlock_bottom_right";
		LockSkel.AnimationName = "unlock";
	}

	/// <summary>
	/// BUILDING is set before the base build runs.
	/// </summary>
	protected override void StartBuild() {
		buildState = BuildState.BUILDING;
		base.StartBuild();
	}

	/// <summary>
	/// Persists the opened flag before the locked overlay is destroyed and the monsters are
	/// spawned.
	/// </summary>
	protected override void OpenRoom() {
		opened = true;
		Save();
		Destroy(lockedRoot);
		SpawnMythicals();
	}

	protected override void LockFail(string character, string skin) {
		// Allow overwrite
	}

	/// <summary>
	/// For each monster it instantiates the prefab and places it at the MonsterAnchor of the layer
	/// whose name matches the monster's. It flips the monster when that anchor has negative x scale
	/// and hides the matching static instrument sprite. A temporary RealTimer tests the saved stamp
	/// for a running cooldown. With the Default notification setting, each running monster gets
	/// StartCooldownSimple and only the one with the most time left gets StartCooldownN. Example:
	/// with 120 and 300 seconds left, the 300-second monster and its total cooldown are chosen.
	/// </summary>
	void SpawnMythicals() {
		sleepiestMonster = null;
		multiplecooldowns = 0;
		List<MonsterData> data = DatabaseAsset<CaseData>.Where(m => m.IsSet).Select(c => DatabaseAsset<MonsterData>.Get(c.monsterKey)).ToList();
		List<CaseData> monsterCases = DatabaseAsset<CaseData>.All.ToList();
		int longestTime = 0;
		string greatestTime = null;
		double greatestRemaining = 0.0;
		string NotificationPreferences = Messenger.Request<string>("Get_NotificationSetting");
		for (int i = 0; i < data.Count; i++) {
			ConcertRoomMonster monster = Instantiate(mythicalPrefab);
			MonsterData mytData = data[i];
			monster.transform.parent = sortRoot;
			monster.room = this;
			monster.monsterData = mytData;
			monster.anim.GetComponent<Renderer>().sortingOrder = baseSortingOrder;
			monster.anim.skeletonDataAsset = mytData.skeleton;
			monster.anim.Reset();
			monster.SetAnimation("idle_ready", true);
			foreach (GameObject vectro in layers) {
				if (vectro.name == mytData.name) {
					vectro.SetActive(true);
					Transform anchor = vectro.transform.Find("MonsterAnchor");
					monster.transform.position = anchor.position;
					if (anchor.localScale.x < 0) {
						monster.anim.skeleton.FlipX = true;
					}
					break;
				}
			}
			transform.FindChild(string.Format("Sprites/Monsters/{0}_Instrument", mytData.name)).gameObject.SetActive(false);
			CaseData caseData = null;
			for (int j = 0; j < monsterCases.Count; j++) {
				if (monsterCases[j].monsterKey == mytData.key) {
					caseData = monsterCases[j];
					break;
				}
			}
			// The monster's case is found by matching monsterKey; its index selects the saved
			// cooldown stamp.
			monster.name = caseData.key;
			int index = caseData.index;
			string timeStamp = timestamps[index];
			if (!string.IsNullOrEmpty(timeStamp)) {
				int timeTotal = Messenger.Request<int, string>("GetIntProperty", string.Format("Cooldown_{0}", caseData.key));
				RealTimer timer = gameObject.AddComponent<RealTimer>();
				timer.Initialize(TimeSpan.FromSeconds(timeTotal), timestamp: timeStamp);
				if (!timer.IsComplete) {
					double remaining = timer.Remaining.TotalSeconds;

					multiplecooldowns++;

					Destroy(timer);
					if (NotificationPreferences != "Default") {
						monster.StartCooldown(timeStamp, timeTotal);
					}
					else {
						monster.StartCooldownSimple(timeStamp, timeTotal);
					}

					if (remaining > greatestRemaining) {
						longestTime = timeTotal;
						sleepiestMonster = monster;
						greatestTime = timeStamp;
						greatestRemaining = remaining;
					}
				}
			}
			
			
		}
		
		if (multiplecooldowns >0 && NotificationPreferences == "Default") {
			sleepiestMonster.StartCooldownN(longestTime, true);
		}

		// Reset sorting order of everything else in the scene
		RefreshSortingOrder(gridX, gridY);
	}

	/// <summary>
	/// Exterior walls sort from int.MinValue by row and column, with dy = 2*(siblingIndex+1).
	/// Example: y=40, siblingIndex 0, x=5, width 3 gives dy=2 and an offset of (40-32+2)*100 + 8 =
	/// 1008 above int.MinValue. Inner walls sit at baseSortingOrder-5 plus their sibling index, and
	/// all other renderers sit at baseSortingOrder.
	/// </summary>
	public override void RefreshSortingOrder(int x, int y) {
		for (int i = 0, count = SortableRenderers.Count; i < count; i++) {
			SortableRenderers[i].sortingLayerName = "Default";
			if (SortableRenderers[i].CompareTag("ExteriorWall")) {
				// Set walls to be in front of everything in tile
				int sibIndex = SortableRenderers[i].transform.GetSiblingIndex();
				int dy = 2 * (sibIndex + 1);
				SortableRenderers[i].sortingOrder = int.MinValue + (((y - 32 + dy) * 100) + (x + width) * 1);
			} else if (SortableRenderers[i].CompareTag("InnerWall")) {
				// Calculate the inner wall sorting order
				SortableRenderers[i].sortingOrder = (baseSortingOrder - 5) + SortableRenderers[i].transform.GetSiblingIndex();
			} else {
				// Calculate normal building sorting order
				SortableRenderers[i].sortingOrder = baseSortingOrder;
			}
		}
	}

	/// <summary>
	/// The cached renderer is visible only while the press is held.
	/// </summary>
	protected override void OnPress(bool isDown) {
		base.OnPress(isDown);
		if (isDown == true) {
			cachedRenderer.enabled = true;
		} else {
			cachedRenderer.enabled = false;
		}
	}

	/// <summary>
	/// The array always has one slot per case. Saved entries fill slots up to the shorter of the
	/// two lengths, and any slot left unfilled stays null.
	/// </summary>
	void LoadCoolDowns() {
		timestamps = new string[DatabaseAsset<CaseData>.Size];
		string previous = Messenger.Request<string, string>("GetString", "MythicalCooldowns");
		if (!string.IsNullOrEmpty(previous)) {
			string[] all = previous.Split(',');
			for (int i = 0; i < DatabaseAsset<CaseData>.Size && i < all.Length; i++) {
				timestamps[i] = all[i];
			}
		}
	}

	/// <summary>
	/// Each monster's case is looked up with Single, which throws if zero or several cases match.
	/// Monsters without a cooldown timer keep their previous stamp.
	/// </summary>
	void TimerSave() {
		ConcertRoomMonster[] monsters = sortRoot.GetComponentsInChildren<ConcertRoomMonster>();
		for (int i = 0, count = monsters.Length; i < count; i++) {
			ConcertRoomMonster monster = monsters[i];
			CaseData caseData = DatabaseAsset<CaseData>.All.Single(c => c.monsterKey == monster.monsterData.key);
			int index = caseData.index;
			if (monster.CooldownTimer != null)
				timestamps[index] = monster.CooldownTimer.TimeStamp;
		}
		Save();
	}

	/// <summary>
	/// The build timestamp is written only while INCOMPLETE, so other states save as ",state".
	/// Cooldowns are joined with a trailing comma that is then trimmed, and null entries become
	/// empty fields. Example: [null, "t"] saves as ",t".
	/// </summary>
	public override void Save(bool toDisk = false) {
		string startTimeStamp = string.Empty;
		if (buildState == BuildState.INCOMPLETE) {
			startTimeStamp = realTimer.TimeStamp;
		}
		Messenger.Broadcast("SetString", "ConcertRoomStamp", string.Format("{0},{1}", startTimeStamp, (int)buildState));
		Messenger.Broadcast("SetInt", saveKey, opened ? 1 : 0);
		StringBuilder builder = new StringBuilder();
		for (int i = 0; i < timestamps.Length; i++) {
			builder.AppendFormat("{0},", timestamps[i]);
		}
		builder.Length -= 1;
		Messenger.Broadcast("SetString", "MythicalCooldowns", builder.ToString());
		Messenger.Broadcast("SaveData");
	}

	/// <summary>
	/// Each tiled sprite, inactive ones included, shrinks to zero width over 3 seconds after a 4
	/// second delay. On completion it restores its width and hides the curtain root.
	/// FinishDrawCurtains is broadcast once per sprite.
	/// </summary>
	void DrawCurtains() {
		foreach (tk2dTiledSprite sprite in curtainRoot.GetComponentsInChildren<tk2dTiledSprite>(true)) {
			// A per-iteration copy gives each closure its own sprite.
			tk2dTiledSprite theSprite = sprite;
			float startWidth = theSprite.dimensions.x;
			DOTween.To(() => theSprite.dimensions, d => theSprite.dimensions = d, new Vector2(0f, theSprite.dimensions.y), 3f).SetDelay(4f).SetEase(Ease.Linear).OnComplete(() => {
				Messenger.Broadcast("FinishDrawCurtains");
				theSprite.dimensions = new Vector2(startWidth, theSprite.dimensions.y);
				curtainRoot.gameObject.SetActive(false);
			});
		}
	}

	/// <summary>
	/// Any running tween with id screenCam is killed first, so repeated calls do not compete over
	/// the camera position.
	/// </summary>
	void FocusScreenCamera(GameObject target, Vector3 offset) {
		DOTween.Kill(screenCam);
		DOTween.To(() => screenCam.transform.position, p => screenCam.transform.position = p, target.transform.position + offset, 1f).SetId(screenCam);
	}

	/// <summary>
	/// Destroys every ConcertRoomMonster in the scene, not only this room's, before spawning again.
	/// </summary>
	void RespawnMythicals() {
		// Reset monsters
		ConcertRoomMonster[] monsters = FindObjectsOfType<ConcertRoomMonster>();
		for (int i = 0, count = monsters.Length; i < count; i++) {
			Destroy(monsters[i].gameObject);
		}

		SpawnMythicals();
	}

	/// <summary>
	/// Claims only empty cells in the footprint and leaves existing occupants in place.
	/// </summary>
	void FillEmptySpace() {
		for (int x = gridX; x < gridX + width; x++) {
			for (int y = gridY; y < gridY + height; y++) {
				GridObject occupant = GridObject.hotelGrid.GetGridOccupant(x, y);
				if (!occupant) {
					GridObject.hotelGrid.SetGridOccupant(x, y, this);
				}
			}
		}
	}

	/// <summary>
	/// Input is disabled with this room as owner, and OnConcertEnd re-enables it with the same
	/// owner.
	/// </summary>
	void OnConcertStart() {
		Messenger.Broadcast("DeselectCurrentRoom");
		Messenger.Broadcast("OpenCinematicBars");
		PlaylistController.Instances[0].PausePlaylist();
		Messenger.Broadcast("SetCameraTarget", gameObject, Vector3.zero, 2f, true);
		Messenger.Broadcast("SetCameraZoom", 0.53f, 2f);
		Game.DisableInput(this, true);
	}

	/// <summary>
	/// Credits open one second after the concert ends, only once StoryAllMythicals is complete.
	/// </summary>
	void OnConcertEnd() {
		Game.EnableInput(this);
		PlaylistController.Instances[0].ResumePlaylist();
		Messenger.Broadcast("StopCameraFollow");
		UIElement.PopToBase();

		if (Messenger.Request<bool, string>("IsTutorialNameComplete", "StoryAllMythicals")) {
			DOVirtual.DelayedCall(1f, () => {
				Messenger.Broadcast("OpenCredits");
			});
		}
	}

	/// <summary>
	/// Does nothing for this room.
	/// </summary>
	public override void CallAttention() {

	}

	/// <summary>
	/// Does nothing for this room.
	/// </summary>
	protected override void OnLevelledUp(int value) {
		
	}
}
