/*
 * Runs the detective room: it unlocks on level-up, keeps three walkers wandering, and turns taps
 * into detective, travel or speed-up actions through Messenger. One investigation is tracked as
 * the current location, a RealTimer and a list of visited location indices. These are saved as one
 * comma-separated string under "MapDetective" and restored in Start. When the delivery box is
 * clicked, the room either plays the clue-found PlayMaker FSM or records a failed location. The
 * clue FSM also runs after a monster reward, and both runs end by clearing the saved
 * investigation.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using DG.Tweening;
using TMPro;

public class DetectiveRoom : ServiceRoom {
	public TextMeshPro timeLabel;
	public GameObject hudButton;
	public GameObject monsters;
	public GameObject buttonAlert;
	public RoomWalker douglas;
	public RoomWalker pax;
	public RoomWalker kyle;
	public List<Transform> bottomWaypoints;

	public GameObject[] travelButtons;
	/// <summary>
	/// Null until an investigation is restored from save; while set, its progress drives the
	/// progress bar and the speed-up popups.
	/// </summary>
	RealTimer investigateTimer = null;
	/// <summary>
	/// Indices of locations already searched without finding the clue; saved after the other fields
	/// as a '|'-separated list.
	/// </summary>
	List<int> visited;
	LocationData currentLocation;
	
	protected override void Awake() {
		base.Awake();
		roomData = DatabaseAsset<RoomData>.Get(roomKey);

		visited = new List<int>();

		// Levelup check
		int playerLevel = Messenger.Request<int, string>("GetInt", "Level");
		// The LevelUp listener is only added while the player is below the unlock level; DoUnlock
		// then checks each new level.
		if (playerLevel < roomData.levelUnlocked) {
			Messenger.AddListener<int>("LevelUp", DoUnlock);
		}

		Messenger.AddListener("BoxClick", OnBoxClick);
		Messenger.AddListener("MonsterFoundRewardOpened", OnMonsterFound);
		Messenger.AddListener("TryOpenDetective", OpenDetective);
		Messenger.AddListener("ActivateDetectiveHUDButton", ActivateButton);
		Messenger.AddListener("AlertDetective", Alert);

		SetSortableRenderers();

		// Douglas walks the room's main waypoints while Pax and Kyle share the bottom set.
		douglas.SetWayPoints(waypoints);
		douglas.Wander();

		pax.SetWayPoints(bottomWaypoints);
		pax.Wander();

		kyle.SetWayPoints(bottomWaypoints);
		kyle.Wander();
	}

	void ActivateButton() {
		hudButton.SetActive(true);
		foreach (GameObject btn in travelButtons) {
			btn.SetActive(true);
		}
	}

	protected override void Start() {
		base.Start();

		progressBar.gameObject.SetActive(false);
		
		bool engaged = Messenger.Request<bool, string>("IsTutorialNameComplete", "StoryFirstClue");
		hudButton.SetActive(engaged);
		monsters.SetActive(engaged);
		
		buttonAlert.SetActive(false);

		bool tutorialInvestigo = Messenger.Request<bool, string>("IsTutorialNameComplete", "TutorialFirstInvestigate");
		foreach (GameObject btn in travelButtons) {
			btn.SetActive(tutorialInvestigo);
		}

		// The alert turns on for the first case that is not set and either has its first clue
		// unlocked (the "Poster" case is skipped here) or has its first lead unlocked; scanning
		// stops at the first match.
		foreach (CaseData all in DatabaseAsset<CaseData>.All) {
			
			List<ClueStatus> status = all.GetStatus();
			
			if (status.Count > 0 && status[0].unlocked && !all.IsSet) {
				if (all.key == "Poster") {
					continue;
				}
				buttonAlert.SetActive(true);
				break;
			}
			
			if(!all.IsSet && all.UnlockedFirstLead) {
				buttonAlert.SetActive(true);
				break;
			}
		}


		// Loading runs after the alert check, so UpdateProgress can hide the alert again while a
		// restored timer is still running.
		LoadMapDetective();
	}

	void Alert() {
		buttonAlert.SetActive(true);
	}
	
	void DeliverRewards(RealTimer rt) {
		Messenger.Broadcast("SendTruckToHotel");
	}
	
	void DoUnlock(int level) {
		RoomData roomData = DatabaseAsset<RoomData>.Get(roomKey);
		if (level >= roomData.levelUnlocked) {
			StartOpen();
		}
	}

	protected override void LockFail(string character = "", string skin = "") {
		base.LockFail("donny", "donny_happy");
	}

	/// <summary>
	/// Polls the timer once per frame and hides Douglas and the alert meanwhile; it also ends if
	/// the timer becomes null.
	/// </summary>
	IEnumerator UpdateProgress() {
		progressBar.gameObject.SetActive(true);
		douglas.gameObject.SetActive(false);
		buttonAlert.gameObject.SetActive(false);
		while (investigateTimer != null && investigateTimer.PercentElapsed < 1f) {
			progressBar.Value = investigateTimer.PercentElapsed;
			yield return null;
		}
		progressBar.gameObject.SetActive(false);
		douglas.gameObject.SetActive(true);
		buttonAlert.gameObject.SetActive(true);
	}

	// Pick Room
	protected override void Clicked() {
		if (this.Locked) {
			base.Clicked();
			return;
		}

		GridObject curRoom = Messenger.Request<GridObject>("GetCurrentRoom");
		// Tapping the room that is already current does nothing.
		if (curRoom != this) {
			if (curRoom) {
				curRoom.SendMessage("DeselectRoom");
			}
			
			BaseSelectRoom();
			
			// A running investigation shows its build time instead of opening the room; otherwise
			// clickMessage is sent only in the Normal or RoomSelected hotel state.
			if (investigateTimer != null && investigateTimer.PercentElapsed < 1f) {
				Messenger.Broadcast<RealTimer>("SetBuildTime", investigateTimer);
				Messenger.Broadcast("OpenDetectiveTravelButton");
			} else {			
				HotelState curState = Messenger.Request<HotelState>("GetCurrentState");
				if (curState != HotelState.Normal && curState != HotelState.RoomSelected) {
					return;
				}
	
				Messenger.Broadcast(clickMessage);
			}

			Messenger.Broadcast("TappedRoom");
		}
	}
	
	public override void AccelerateOccupant() {
		TimeSpan remaining = investigateTimer.Remaining;
		// The speed-up popup is only offered while time remains; a finished timer just deselects
		// the room.
		if (remaining.TotalSeconds > 0) {
			Messenger.Broadcast<ConfirmInfo>("ConfirmPopup", new ConfirmInfo() {
				hard = investigateTimer.SpeedUpCost,
				title = Utils.Localize("ConfirmAccelInvestigate"),
				desc = Utils.Localize("ConfirmAccelInvestigateDesc"),
				icon = "Icon_magnifying_glass",
				callback = new EventDelegate.Callback(Accelerate),
			});
		} else {
			Messenger.Broadcast("DeselectCurrentRoom");
		}
	}

	void OpenDetective() {
		// Checks run in priority order: a running investigation offers a speed-up, then a visible
		// box is clicked, then a truck on the way gets a dialogue line, and only then does the
		// current clue pick Travel or Detective.
		if (!Locked && Opened) {
			if (BitmaskAsset<ClueData>.IsAnySet) {
				if (progressBar.gameObject.activeSelf && investigateTimer.PercentElapsed < 1f) {	
					// Set Camera to Room...
					Messenger.Broadcast<float, float>("SetCameraZoom", 1f, 1f);
					Messenger.Broadcast<GameObject, Vector3, float, bool>("SetCameraTarget", gameObject, Vector3.zero, 1f, false);
					
					Messenger.Broadcast<ConfirmInfo>("ConfirmPopup", new ConfirmInfo() {
						hard = investigateTimer.SpeedUpCost,
						title = Utils.Localize("ConfirmAccelInvestigate"),
						desc = Utils.Localize("ConfirmAccelInvestigateDesc"),
						icon = "Icon_magnifying_glass",
						callback = new EventDelegate.Callback(Accelerate),
					});
				} else if (DeliveryTruck.boxVisible) {
					Messenger.Broadcast("BoxClick");
				} else if (DeliveryTruck.truckDelivering) {
					Messenger.Broadcast<string, string>("Dialogue", "douglas", Utils.Localize("DetectiveDeliveryComing"));
				} else {
					ClueData activeClue = DatabaseAsset<ClueData>.Get(Messenger.Request<string>("Get_CurrentClue"));
					CaseData activeCase = DatabaseAsset<CaseData>.Get(Messenger.Request<string>("Get_CurrentCase"));

					ClueStatus status = null;
					if (activeClue != null) {
						// The clue's status sits at the same index in the case's GetStatus list as
						// the clue key does in the case's clues list.
						for (int i = 0; i < activeCase.clues.Count; i++) {
							if (activeCase.clues[i] == activeClue.key) {
								status = activeCase.GetStatus()[i];
								break;
							}
						}
					}

					if (status != null && status.FoundRequiredLeads) {
						Messenger.Broadcast("OpenTravel");
					} else {
						Messenger.Broadcast("OpenDetective");
					}
				}
			} else {
				Messenger.Broadcast<string, string>("Dialogue", "doyle", Utils.Localize("DetectiveNoClue"));
			}
		}
	}

	void Accelerate() {
		if (MapMonster.NotifKey >= 0) {
			Messenger.Broadcast<int>("UnscheduleLocalNotification", MapMonster.NotifKey);
		}

		Messenger.Broadcast("DeselectCurrentRoom");

		progressBar.gameObject.SetActive(false);
		douglas.gameObject.SetActive(true);
		buttonAlert.gameObject.SetActive(true);
		
		// The timer is disabled first and then re-initialized with a zero duration and
		// DeliverRewards as its callback.
		investigateTimer.enabled = false;
		investigateTimer.Initialize(TimeSpan.FromSeconds(0), DeliverRewards, null, true);
		
		SaveMapDetective();
		
		UIElement.PopToBase();
	}

	void GoToTravel() {
		Messenger.Broadcast<string>("SwitchScene", "Travel");
	}

	protected override void OpenRoom() {
		Messenger.Broadcast<string, int>("SetInt", saveKey, 1);
		Messenger.Broadcast("SaveData");
		
		lockedRoot.SetActive(false);
		gameObject.GetComponent<BoxCollider2D>().enabled = true;

		if (BitmaskAsset<ClueData>.IsAnySet) {
			Messenger.Broadcast(clickMessage);
		}
	}
	
	void SaveMapDetective() {
		// Writes "index,timestamp,duration,ids". For example location 2 with visited 1 and 4 gives
		// "2,<stamp>,<dur>,1|4"; timestamp and duration stay empty unless the timer is enabled.
		StringBuilder sb = new StringBuilder();
		if (currentLocation != null) {
			sb.Append(currentLocation.index);
			sb.Append(',');
			sb.Append(investigateTimer != null && investigateTimer.enabled ? investigateTimer.TimeStamp : string.Empty);
			sb.Append(',');
			sb.Append(investigateTimer != null && investigateTimer.enabled ? investigateTimer.Duration.ToString() : string.Empty);
			sb.Append(',');
			foreach (int id in visited) {
				sb.Append(id.ToString());
				sb.Append('|');
			}
			// Drops the final '|'; with no visited ids it drops the last comma instead, leaving
			// three fields. Without a location the saved string is empty.
			sb.Length--;
		}
		Messenger.Broadcast<string, string>("SetString", "MapDetective", sb.ToString());
		Messenger.Broadcast("SaveData");
	}

	void LoadMapDetective() {
		string data = Messenger.Request<string, string>("GetString", "MapDetective");
		if (!string.IsNullOrEmpty(data)) {

			string[] split = data.Split(',');

			int pos = 0;

			int loc = -1;
			int.TryParse(split[pos], out loc);
			if (loc > -1 && loc < DatabaseAsset<LocationData>.Size) {
				currentLocation = DatabaseAsset<LocationData>.Get(loc);
			}
			pos++;

			string timestamp = split[pos];
			pos++;
			string duration = split[pos];

			// An empty timestamp means no investigation was running, so no timer or notification
			// is created.
			if (!string.IsNullOrEmpty(timestamp)) {
				TimeSpan time = TimeSpan.Parse(duration);
				investigateTimer = gameObject.AddComponent<RealTimer>();
				investigateTimer.Initialize(time, DeliverRewards, timestamp, true);
				StartCoroutine(UpdateProgress());

				if (MapMonster.NotifKey >= 0) {
					Messenger.Broadcast<int>("UnscheduleLocalNotification", MapMonster.NotifKey);
				}

				// Any earlier notification is cancelled first so only one completion notification
				// stays scheduled for the remaining seconds.
				MapMonster.NotifKey = Messenger.Request<int, string, float, bool>("ScheduleLocalNotification", Utils.Localize("NotificationInvestigationComplete"), (float)investigateTimer.Remaining.TotalSeconds, true);
			}

			pos++;
			// Only a fourth field carries visited ids; ids that fail to parse are skipped.
			if (split.Length > 3) {
				string[] intSplit = split[pos].Split('|');
				int idInt;
				// Visited ids
				foreach (string id in intSplit) {
					if (int.TryParse(id, out idInt)) {
						visited.Add(idInt);
					}
				}
			}
		}
	}

	protected override void TimerSave() {
		SaveMapDetective();
	}
	
	void OnBoxClick() {
		CaseData activeCase = DatabaseAsset<CaseData>.Get(Messenger.Request<string>("Get_CurrentCase"));

		// A location with collectable rewards plays the clue-found FSM; otherwise, while the case
		// is not set, the location is marked visited and saved before the clue reward opens.
		if (MapDetective.CollectRewards(currentLocation.key)) {
			StartCoroutine(PlayClueFSM());

		} else if (!activeCase.IsSet) {
			visited.Add(currentLocation.index);
			Messenger.Broadcast("OpenClueReward");
			SaveMapDetective();

			// The listener is added on every such click and removes itself when it fires.
			Messenger.AddListener("ClosedClueReward", OnClosedClueReward);
		}
	}

	/// <summary>
	/// Removing itself before the coroutine starts makes each registration fire only once.
	/// </summary>
	private void OnClosedClueReward() {
		Messenger.RemoveListener("ClosedClueReward", OnClosedClueReward);
		StartCoroutine(PlayClueNotFound());
	}

	IEnumerator PlayClueNotFound() {
		CaseData caseData = DatabaseAsset<CaseData>.Get(Messenger.Request<string>("Get_CurrentCase"));
		
		string dialogue = string.Format(Utils.Localize("YetiClueNotFound"), Utils.Localize(currentLocation.title));
		Messenger.Broadcast<string, string>("Dialogue", "douglas", dialogue);

		// Waits for Douglas's dialogue to close before offering to travel again.
		while(DialogueCharacter.IsActive) {
			yield return null;
		}

		ConfirmInfo info = new ConfirmInfo() {
			icon = "Icon_magnifying_glass",
			title = Utils.Localize("ConfirmTryInvestiagteAgain"),
			desc = Utils.Localize("ConfirmTryInvestiagteAgainDesc"),
			callback = new EventDelegate.Callback(GoToTravel),
		};

		Messenger.Broadcast<ConfirmInfo>("ConfirmPopup", info);
	}

	/// <summary>
	/// With final true (after a monster reward) it waits one second and then gives rewards plus
	/// mythical furniture; otherwise it announces the clue and opens the clue reward.
	/// </summary>
	IEnumerator PlayClueFSM(bool final = false) {
		ClueData clueData = DatabaseAsset<ClueData>.Get(Messenger.Request<string>("Get_CurrentClue"));
		CaseData caseData = DatabaseAsset<CaseData>.Get(Messenger.Request<string>("Get_CurrentCase"));

		if (final) {
			yield return new WaitForSeconds(1f);
		}

		PlayMakerFSM fsm = gameObject.AddComponent<PlayMakerFSM>();
		fsm.SetFsmTemplate(clueData.clueFoundFsm);
		fsm.Fsm.Start();

		while(!fsm.Fsm.Finished) {
			yield return null;
		}

		// The FSM component is added per run and destroyed once it finishes.
		Destroy(fsm);

		if (!final) {
			// Notification
			Messenger.Broadcast("FoundClue");
			yield return new WaitForSeconds(1f);

			// Go to Clue Rewards
			Messenger.Broadcast("OpenClueReward");

		} else {
			// Determine rewards
			List<Reward> rewards = MapDetective.DetermineRewards();

			// Final location, give advance furniture
			Reward mythicalFurniture = new Reward("furniture", MapDetective.GetMythicalFurniture(caseData));
			DatabaseAsset<FurnitureData>.Get(mythicalFurniture.key).Quantity++;
			rewards.Add(mythicalFurniture);

			// The string "empty" marks a clue with no follow-up, which ends the case with plain
			// rewards.
			if (clueData.leadsToClue != "empty") {
				ClueData nextClue = DatabaseAsset<ClueData>.Get(clueData.leadsToClue);
				MapDetective.UnlockNextCase(nextClue);
				Messenger.Broadcast<string, CaseData, string, List<Reward>>("SetClueReward", nextClue.Thumbnail, caseData, currentLocation.key, rewards);

			} else {
				// No More Clues, simple Case is finished
				Messenger.Broadcast<string, List<Reward>>("SetRewards", currentLocation.key, rewards);
			}
		}

		// Both the current clue and the saved investigation are cleared, so the next load restores
		// no timer.
		Messenger.Broadcast<string, string>("SetString", "CurrentClue", string.Empty);
		Messenger.Broadcast<string, string>("SetString", "MapDetective", string.Empty);
		Messenger.Broadcast("SaveData");

		// Prompt
		Messenger.AddListener("AcceptInvestigate", LoadDetectiveScene);
	}
	
	void LoadDetectiveScene() {
		Messenger.Broadcast<string>("SwitchScene", "Detective");
	}

	void OnMonsterFound() {
		StartCoroutine(PlayClueFSM(true));
	}
	
	protected override void OnLevelledUp(int value) {
		if(roomData.levelUnlocked == value) {
			Messenger.Broadcast<string>("UnlockedRoom", saveKey);
		}
	}
}
