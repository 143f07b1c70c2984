/*
 * Drives a placeable hotel room through its build lifecycle: a blueprint that is snapped to the
 * grid starts a RealTimer build (StartBuild), the timer's end or a paid speed-up moves it to
 * RIBBON, and a tap unwraps it to COMPLETE. Unwrapping either tweens the room to screen centre and
 * waits for a "TappedUnwrappedRoom" event (AnimateUnwrap, then FinishUnwrap), or waits briefly and
 * rolls the tarp up (UnanimatedUnwrap, then RollUpTarp); both routes end in FinishBuild. The class
 * talks to the rest of the game through Messenger broadcasts and requests, and subscribes in Start
 * and unsubscribes in OnDestroy. buildState, gridX/gridY and the timer stamp are written by
 * SaveBasic and restored through StartInState, while RefreshSortingOrder layers the room's
 * renderers by grid position.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using System.Text;
using UnityEngine;
using DG.Tweening;

public class BuildableRoom : GridObject {
	public const float TARP_ROLLUP_TIME = 0.5f;
	public const float MAX_FLOATER_SCALE_XP = 2f;
	public const float MIN_FLOATER_XP = 10f;
	public const float MAX_FLOATER_XP = 50f;
	public const float MAX_FLOATER_SCALE_COINS = 2f;
	public const float MIN_FLOATER_COINS = 1f;
	public const float MAX_FLOATER_COINS = 100f;
	public const float MAX_FLOATER_SCALE_HAPPINESS = 2f;
	public const float MIN_FLOATER_HAPPINESS = 1f;
	public const float MAX_FLOATER_HAPPINESS = 50f;

	/// <summary>
	/// Holds the id returned by ScheduleLocalNotification so AccelerateBuild can unschedule it; it
	/// stays 0 when the consolidated-notification branch is taken instead.
	/// </summary>
	protected int notificationKey = 0;
	public ParticleSystem unwrapParticles;
	public ParticleSystem bowParticles;
	public tk2dBaseSprite tarp;
	public GameObject roof;
	public GameObject wrapping;
	public Transform constructionRoot;
	public tk2dUIProgressBar progressBar;
	public RealTimer realTimer;
	public RoomData roomData;
	public float innerWallEdge = 0f;
	/// <summary>
	/// Set by StartInState and consumed once in Start, so a restored BUILDING room starts its
	/// progress bar only if the flag is set before Start runs.
	/// </summary>
	public bool activateProgressBar = false;
	public GameObject overlay;
	public GameObject dim;
	public Transform signAnchor;

	public BuildState buildState = BuildState.COMPLETE;

	public bool fusing = false;
	private PlayMakerFSM fsm;

	public Spine.Unity.SkeletonAnimation dave;
	public Spine.Unity.SkeletonAnimation kevin;

	public List<Transform> waypoints;
	public List<GameObject> hideOnConstruction;

	private bool selectable = true;
	protected StringBuilder saveData = new StringBuilder();

	/// <summary>
	/// Remembers whether the progress bar was showing when Dim hid it, so Undim shows it again only
	/// in that case.
	/// </summary>
	protected bool progressBarWasActive = false;

	/// <summary>
	/// Set on press only when this room is already the current room, and cleared on release; OnDrag
	/// uses it so that a drag starting elsewhere can't pick the room up.
	/// </summary>
	private bool canMove = false;
	/// <summary>
	/// Grid position saved before the unwrap tween centres the room, and restored by FinishUnwrap.
	/// </summary>
	protected Vector3 prevPos;
	protected override void Start() {
		base.Start();
		Messenger.AddListener("HideMIA", HideMIA);
		Messenger.AddListener<GridObject>("DimAllExcept", DimAllExcept);
		Messenger.AddListener("OnUnfocus", Unfocus);
		Messenger.AddListener<String>("OpenFusionTemplate", DimByTemplate);
		// The flag is cleared before the string-named coroutine starts, so the progress bar is
		// started only once even if Start logic runs again in a subclass.
		if (activateProgressBar) {
			activateProgressBar = false;
			StartCoroutine("UpdateProgressBar");
		}
	}

	void HideMIA() {
		if (!dragged) {
			HideBorder();
		}
	}

	protected virtual void TimerSave() {
		Save();
	}

	void OnDestroy() {
		// Listener removal is skipped when SceneManager.ClearedMessenger is set.
		if (!SceneManager.ClearedMessenger) {
			RemoveListeners();
		}
	}

	protected virtual void RemoveListeners() {
		Messenger.RemoveListener("HideMIA", HideMIA);
		Messenger.RemoveListener<GridObject>("DimAllExcept", DimAllExcept);
		Messenger.RemoveListener("OnUnfocus", Unfocus);
		Messenger.RemoveListener<String>("OpenFusionTemplate", DimByTemplate);
	}

	protected override void SetSortableRenderers() {
		sortableRenderers.AddRange(transform.Find("Sprites").GetComponentsInChildren<Renderer>(true));
	}

	protected override void OnDrag(Vector2 delta) {
		base.OnDrag(delta);

		// Dragging must pass 3 units on the grid or 1 unit off it, so a delta of magnitude 2 lifts
		// an off-grid room but not a placed one.
		float limit = onGrid ? 3.0f : 1.0f; // arbitrary - showing the border a little before `dragged==true`.
		if (canMove && selectable && !lockedToGrid && delta.magnitude > limit && !draggable) {
			// Forcing the MoveTimer completion starts the move at once instead of waiting for the
			// press timer, and the broadcasts close any occupied or dirty-room selection.
			OnTimerComplete("MoveTimer");
			Messenger.Broadcast("DeselectOccupiedRoom");
			Messenger.Broadcast("DeselectDirtyRoom");
		}
	}

	protected override void Pressed(GridObject currentRoom, HotelState currentState) {
		// Presses are ignored while decorating, cleaning, painting or feeding; pressing the
		// already-current room only arms canMove instead of passing the press to the base class.
		if (selectable && currentState != HotelState.Decorating && currentState != HotelState.Cleaning && currentState != HotelState.Painting && currentState != HotelState.Feeding) {
			if (currentRoom == GetComponent<GridObject>()) {
				canMove = true;
			}else {
				base.Pressed(currentRoom, currentState);
			}
		}
		// A negative gridX marks a room not yet placed on the hotel grid, and pressing it
		// announces a new-room press.
		if (gridX < 0) {
			Messenger.Broadcast("PressNewRoom");
		}
	}

	protected virtual void Unwrap() {
		// disable renderers immediately.
		GetComponent<Renderer>().enabled = false;
		HideBorder();
		DestroyCallout();
		Messenger.Broadcast("HideRoomHandles");
		// Don't play animation for the boiler room (due to the furnace's unbalanced sprite).
		//      Also don't play animation on 1x1 size rooms to prevent clipping.
		///     Instead, show the reward sequence immediately.
		if (!RoomAsset.IsSet(roomData) && this.width > 6 && roomData.tag == "guest") {
			RoomAsset.Set(roomData);
			SetSortingLayerName("UnwrappingRoom");
			HotelState currentState = Messenger.Request<HotelState>("GetCurrentState");
			if (currentState != HotelState.MovingRoom) {
				Messenger.Broadcast("DeselectCurrentRoom");
			}
			Messenger.Broadcast("DisableDrag");
			// Input and drag stay disabled until FinishUnwrap's tween completes and re-enables
			// drag.
			Game.DisableInput(this);
			prevPos = transform.position;
			Vector3 screenCenter = Utils.GetScreenWorldCenter();
			float scale = 1f;
			// OnKill fires when the centring tween finishes and is killed, and that is what starts
			// the unwrap animation.
			DOTween.To(()=> transform.position, x=> transform.position = x, screenCenter, 0.25f).SetEase(DG.Tweening.Ease.InQuad).OnKill(()=>AnimateUnwrap());
			DOTween.To(()=> transform.localScale, x=> transform.localScale = x, new Vector3(scale, scale, scale), 0.25f).SetEase(DG.Tweening.Ease.InQuad);
		} else {
			StartCoroutine(UnanimatedUnwrap());
		}
		var eventData = new Dictionary<string, string>() {
			{ "Key", roomData.key }
		};
		Messenger.Broadcast("LogAnalyticEvent", "ROOM_BUILT", eventData, false);
	}
	protected IEnumerator UnanimatedUnwrap() {
		// The collider stays off until RollUpTarp's completion re-enables it by its enableCollider
		// argument.
		GetComponent<BoxCollider2D>().enabled = false;
		yield return new WaitForSeconds(0.15f);

		buildState = BuildState.COMPLETE;
		Messenger.Broadcast("AddRoomIntensity", this);
		wrapping.SetActive(false);
		Messenger.Broadcast("BowBurst");
		foreach (ParticleSystem ps in bowParticles.GetComponentsInChildren<ParticleSystem>()) {
			ps.Play();
		}
		RollUpTarp(TARP_ROLLUP_TIME, true);
	}

	public void AwardXp(int xp) {
		if (xp > 0) {
			Messenger.Broadcast("SpawnFloatToUI", FloatToUI.Type.XP, xp, "level_star", gameObject);
		}
	}

	private void AnimateUnwrap() {
		Messenger.Broadcast("LockCamera", (MonoBehaviour)this);
		// The size label counts 6-unit cells, so a room of width 12 and height 6 sends "2x1".
		Messenger.Broadcast("BeginUnwrapAnimation", this, string.Format("{0}x{1}", width / 6, height / 6));
		// I don't like binding to an animation. Would be better if there was a singal at the 'burst' point.
		Messenger.AddListener("TappedUnwrappedRoom", FinishUnwrap);
		// DontRequireReceiver means no error is raised when no component on the object has a
		// ShowRate method.
		SendMessage("ShowRate", SendMessageOptions.DontRequireReceiver); //would like to delay this bit more, but this shows before the room unwraps and things go haywire
	}

	private void FinishUnwrap() {
		// The room returns to the position it had before centring, and only after that tween
		// completes is the build finished, the collider re-enabled and the room saved.
		DOTween.To(()=> transform.position, x=> transform.position = x, prevPos, 0.25f).SetEase(DG.Tweening.Ease.InQuad).OnComplete(()=> {
			FinishBuild();
			SetSortingLayerName("Default");
			GetComponent<BoxCollider2D>().enabled = true;
			Messenger.Broadcast("EnableDrag");
			Messenger.Broadcast(String.Format("Unwrap{0}", roomData.key));
			Save(false);
		});
		DOTween.To(()=> transform.localScale, x=> transform.localScale = x, Vector3.one, 0.25f).SetEase(DG.Tweening.Ease.InQuad);
		Messenger.RemoveListener("TappedUnwrappedRoom", FinishUnwrap);
		Messenger.Broadcast("UnlockCamera", (MonoBehaviour)this);
	}

	public void ActivateContents(bool on) {
		foreach (GameObject go in hideOnConstruction) {
			go.SetActive(on);
		}
	}

	/// <summary>
	/// Shared finish for both unwrap routes: it marks the room complete, announces it, runs the
	/// subclass hook, then re-enables the contents hidden during construction.
	/// </summary>
	protected void FinishBuild() {
		buildState = BuildState.COMPLETE;
		Messenger.Broadcast("BuildRoom");
		Messenger.Broadcast("BuiltRoom", roomData.key);
		BuildComplete();
		ActivateContents(true);
	}

	protected override void Clicked() {
		BuildableClicked();
	}

	protected virtual void BuildableClicked() {
		HotelState currentState = Messenger.Request<HotelState>("GetCurrentState");
		GridObject currentRoom = Messenger.Request<GridObject>("GetCurrentRoom");
		// Clicking the room that is already current does nothing here; the other actions apply
		// only in UI-enabled, room-selected or facade-building states.
		if (currentRoom != this) {
			if (currentState == HotelState.UIEnabled || currentState == HotelState.RoomSelected || currentState == HotelState.BuildingFacades) {
				// Unwrap - ignore all other room-click actions.
				if (buildState == BuildState.RIBBON && (UIElement.OnBaseUILayer || currentState == HotelState.RoomSelected || currentState == HotelState.UIEnabled)) {
					Unwrap();
					if (!UIElement.OnBaseUILayer) {
						UIElement.PopLayer();
					}
					return;
				}
				// Don't allow other actions while the facade picker is being constructed.
				if (ConstructingFacade()) {
					return;
				}
				// Deselect any rooms currently selected.
				if (currentRoom != null) {
					currentRoom.SendMessage("DeselectRoom");
				}
                // Blueprints open the build panel with this room's timer, complete rooms use the
                // overridable SelectRoom, and rooms in other states are only deselected elsewhere
                // and announce the tap.
                if (buildState == BuildState.BLUEPRINT) {
                    BaseSelectRoom();
                    Messenger.Broadcast("SetBuildTime", realTimer);
                    Messenger.Broadcast("OpenBuildingRoom");
                }else if (buildState == BuildState.COMPLETE) {
					SelectRoom();
				}
				Messenger.Broadcast("TappedRoom");
			}
		}
	}

	protected override void StartedDrag() {
		Messenger.Broadcast("HideSign");
	}

	protected override void EndedDrag() {
		Messenger.Broadcast("ShowSign");
	}

	protected virtual void BuildComplete() {}

	public override void ShowBorder(string colour) {
		// An affordable blueprint keeps green, but one whose SoftCost exceeds the player's soft
		// currency turns yellow, for example cost 500 with 300 in hand.
		if (buildState == BuildState.BLUEPRINT && colour == "green" && roomData.SoftCost > Messenger.Request<int>("Get_SoftCurrency")) {
			colour = "yellow";
		}
		base.ShowBorder(colour);
	}

	protected void BaseSelectRoom() {
		Messenger.Broadcast("SetCurrentRoom", (GridObject)this);
		Messenger.Broadcast("SetCurrentState", HotelState.RoomSelected);
		Messenger.Broadcast("SelectRoom");
		if (!lockedToGrid) {
			// Move handles are shown only for rooms not locked to the grid.
			Messenger.Broadcast("ShowRoomHandles", this);
		}
		ShowBorder("yellow");
	}

	public virtual void SelectRoom() {
		BaseSelectRoom();
	}

	public virtual void DeselectRoom() {
		HideBorder();
		Messenger.Broadcast("HideRoomHandles");
	}

	void DimAllExcept(GridObject go) {
		if (this != go) {
			Dim();
		} else {
			Focus();
		}
	}

	protected virtual void Focus() {}

    protected virtual void Unfocus() {
        Undim();
        selectable = true;
    }

	protected virtual void Dim() {
        // activeInHierarchy is read before hiding, so a bar that was already off stays off after
        // Undim.
        progressBarWasActive = progressBar.gameObject.activeInHierarchy;
        progressBar.gameObject.SetActive(false);
        dim.SetActive(true);
    }

    protected virtual void Undim() {
        if (progressBarWasActive) {
            progressBar.gameObject.SetActive(true);
        }
        dim.SetActive(false);
	}

	protected IEnumerator UpdateProgressBar() {
		progressBar.gameObject.SetActive(true);
		// The do-while pushes at least one value to the bar and stops once the timer's
		// PercentElapsed reaches 1, then hides the bar.
		do {
			progressBar.Value = realTimer.PercentElapsed;
			yield return null;
		} while (progressBar.Value < 1);
		progressBar.gameObject.SetActive(false);
	}

	protected override void OnTimerComplete(string label) {
		// Timers are ignored while the room waits for its ribbon tap; a finished MoveTimer opens
		// the placement confirm except during facade building, fusing or moving.
		if (buildState != BuildState.RIBBON) {
			base.OnTimerComplete(label);
			if (label == "MoveTimer") {
				HotelState currentState = Messenger.Request<HotelState>("GetCurrentState");
				if (currentState != HotelState.BuildingFacades && currentState != HotelState.FusingRooms && currentState != HotelState.MovingRoom) {
					Messenger.Broadcast("OpenRoomConfirm", signAnchor);
				}
			}
		}
	}

	public override bool SnapToGrid(int x, int y) {
		bool snapped = base.SnapToGrid(x, y);
		if (snapped) {
			// Only a blueprint whose timer isn't running starts building, so re-snapping a room
			// that is already building doesn't restart its timer.
			if (buildState == BuildState.BLUEPRINT && !realTimer.IsActive) {
				StartBuild();
			}
			Utils.SetLayer("HotelRoom", transform);
		}
		return snapped;
	}

	protected override void Released(GridObject currentRoom, HotelState currentState) {
		canMove = false;
		base.Released(currentRoom, currentState);
	}

	protected override void RemoveFromGrid() {
		Messenger.Broadcast("RoomPickedUp");
		HotelState currentState = Messenger.Request<HotelState>("GetCurrentState");
		// While fusing, a lifted room is drawn over the UI; otherwise the state becomes MovingRoom
		// unless facades are being built.
		if (currentState == HotelState.FusingRooms) {
			Utils.SetLayer("OverUI", transform);
		}else if(currentState != HotelState.BuildingFacades) {
			Messenger.Broadcast("SetCurrentState", HotelState.MovingRoom);
		}
		UIElement.PopToBase();
		Messenger.Broadcast("HideRoomHandles");
		Messenger.Broadcast("OpenRoomConfirm", signAnchor);
		Messenger.Broadcast("OpenRoomConfirmDeny");
		// The UI teardown and confirm prompts run before the base class removes the room from the
		// grid.
		base.RemoveFromGrid();
	}

	public void SetAnimation(string eventName) {
		string currentState = Messenger.Request<HotelState>("GetCurrentState").ToString();
		// The PlayMaker FSM is looked up lazily on first use and cached.
		if (fsm == null) {
			fsm = GetComponent<PlayMakerFSM>();
		}
		fsm.SendEvent(eventName);

		if (eventName == "build_idle") {
			// Both builders are reset, play their appear clip once, then loop the construction
			// clip queued with no delay.
			this.kevin.Reset();
			this.kevin.state.SetAnimation(0, "kevin_appear", false);
			this.dave.Reset();
			this.dave.state.SetAnimation(0, "dave_appear", false);

			this.kevin.state.AddAnimation(0, "kevin_construction", true, 0f);
			this.dave.state.AddAnimation(0, "dave_construction", true, 0f);
		}

		// The Unity object check keeps rooms without builder skeletons from failing on the finish
		// event.
		if (eventName == "build_finish" && kevin && dave) {
			this.kevin.state.SetAnimation(0, "kevin_disappear", false);
			this.dave.state.SetAnimation(0, "dave_disappear", false);
		}
		// Every event but build_explode re-applies the grid position after the FSM event.
		if (eventName != "build_explode") {
			PositionOnGrid(gridX, gridY);
		}
	}

	protected virtual void StartBuild() {
		tarp.scale = new Vector3(1, 1, 1);
		SetAnimation("build_idle");
		// EndBuild is the timer callback, so it runs when roomData.buildTime seconds have passed.
		realTimer.Initialize(TimeSpan.FromSeconds(roomData.buildTime), EndBuild);

		StartCoroutine("UpdateProgressBar");

        ActivateContents(false);
		Messenger.Broadcast("RefreshRoomIntensity");
		Messenger.Broadcast("AddRoomIntensity", this);
		Save(false);
		Messenger.Broadcast("SaveData");
		Messenger.Broadcast("BuildRoomSfx");
		Messenger.Broadcast("SetConstructingRoom", this);
		// Below the MergeBuildNotificationLevel with default notifications, builds use one
		// consolidated notification; otherwise this room schedules its own and keeps its key.
		if (Messenger.Request<string>("Get_NotificationSetting") == "Default" && Messenger.Request<int>("Get_Level") < Messenger.Request<int, string>("GetIntProperty", "MergeBuildNotificationLevel")) {
			Messenger.Broadcast("ScheduleLocalNotificationsConsolidated");
		}else {
			notificationKey = Messenger.Request<int, string, float, bool>("ScheduleLocalNotification", Utils.Localize("NotificationRoomBuilt"), roomData.buildTime, true);
		}
		PositionOnGrid(gridX, gridY);
	}

	public virtual void EndBuild(RealTimer rt = null) {
		EndBuildBasic();
		// If this room is still selected when the timer ends, a pending off-grid placement is
		// denied and the selection cleared.
		if (this == Messenger.Request<GridObject>("GetCurrentRoom")) {
			if (!onGrid) {
				Messenger.Broadcast("DenyRoomSnap");
			}
			Messenger.Broadcast("DeselectCurrentRoom");
		}
		Messenger.Broadcast("BuildingTimedOut");
	}

	private void EndBuildBasic() {
		SetAnimation("build_finish");
		// The string-named StopCoroutine matches the string-named StartCoroutine calls, which
		// Unity needs to stop the progress loop.
		realTimer.FinishDontDisable();
		buildState = BuildState.RIBBON;
		progressBar.gameObject.SetActive(false);
		StopCoroutine("UpdateProgressBar");
		CreateCallout();
		Messenger.Broadcast("SetConstructingRoom", (BuildableRoom)null);
		Save(false);
		Messenger.Broadcast("SaveData");
	}

	private void OpenRoom() {
		buildState = BuildState.COMPLETE;
		Save(false);
		Messenger.Broadcast("SaveData");
	}

	public virtual void TryAccelerateBuild() {
		int hard = realTimer.SpeedUpCost;
		// The 2x1 room is free to speed up until the fusing tutorial is complete.
		if (roomData.key == "room2x1" && !Messenger.Request<bool, string>("IsTutorialNameComplete", "TutorialFusing")) {
			hard = 0;
		}
		Messenger.Broadcast("ConfirmPopup", new ConfirmInfo() {
			showFree = true,
			hard = hard,
			title = Utils.Localize("ConfirmSpeedUp"),
			desc = Utils.Localize("ConfirmSpeedUpDesc"),
			icon = "Hourglass_icon",
			callback = AccelerateBuild
		});
	}

	public virtual void AccelerateBuild() {
		EndBuildBasic();
		// During fusing the quick coroutine is used instead of Unwrap, so no screen-centring tween
		// runs.
		if (Messenger.Request<HotelState>("GetCurrentState") == HotelState.FusingRooms) {
			StartCoroutine(UnanimatedUnwrap());
		}else {
			Unwrap();
		}
		DestroyCallout();
		SendMessage("ShowRate", SendMessageOptions.DontRequireReceiver);
		// The level check picks the notification path without the setting check used at
		// scheduling, and the key path unschedules the room's own notification.
		if (Messenger.Request<int>("Get_Level") < Messenger.Request<int, string>("GetIntProperty", "MergeBuildNotificationLevel")) {
			Messenger.Broadcast("ScheduleLocalNotificationsConsolidated");
		}else {
			Messenger.Broadcast("UnscheduleLocalNotification", notificationKey);
		}
		if (Messenger.Request<GridObject>("GetCurrentRoom") == this) {
			Messenger.Broadcast("DeselectCurrentRoom");
		}
	}

	public virtual void AccelerateOccupant() {}

	public override void RefreshSortingOrder(int x, int y) {
		GetComponent<Renderer>().sortingOrder = baseSortingOrder + 10;
		// Rows are 100 apart and columns 1 apart from int.MinValue, so x=4, y=31 gives
		// int.MinValue+4 and contents order by row first while x stays below 100.
		innerSortingOrder = int.MinValue + ((y - 31) * 100 + x * 1);
		foreach (Renderer renderer in SortableRenderers) {
			renderer.sortingLayerName = "Default";
			if (renderer.CompareTag("ExteriorWall")) {
				int siblingIndex = renderer.transform.GetSiblingIndex();
				// Exterior walls move down two rows per sibling index, so sibling 0 at x=4, y=31,
				// width 12 gives int.MinValue+(31+2-32)*100+16 = int.MinValue+116.
				int offset = 2 * (siblingIndex + 1);
				renderer.sortingOrder = int.MinValue + ((y + offset - 32) * 100 + (x + width) * 1); // 1 higher than the XOver.
			}else if (renderer.CompareTag("InnerWall")) {
				renderer.sortingOrder = baseSortingOrder - 5;
			}else if (renderer.CompareTag("Roof")) {
				renderer.sortingOrder = baseSortingOrder;
			}else if (renderer.CompareTag("HotelFurniture")) {
				renderer.sortingOrder = innerSortingOrder + 2;
			}else if (renderer.CompareTag("Mess")) {
				renderer.sortingOrder = innerSortingOrder + 1;
			}else if (renderer.CompareTag("FurnitureSlot")) {
				renderer.sortingOrder = innerSortingOrder + 3;
			}else if (renderer.name == "Border" || renderer.transform.parent.name == "Railing") {
				renderer.sortingOrder = baseSortingOrder + 50;
			}else if (renderer.transform.IsChildOf(constructionRoot) || renderer.CompareTag("LockedRoom")) {
				renderer.sortingOrder = baseSortingOrder + 9;
			}else{
				renderer.sortingOrder = innerSortingOrder;
			}
		}
        if (kevin && dave) {
            RefreshConstructorSortingOrder(dave);
            RefreshConstructorSortingOrder(kevin);
        }
        if (unwrapParticles) {
            unwrapParticles.GetComponent<ParticleSystemRenderer>().sortingOrder = baseSortingOrder + 10;
        }
        if (bowParticles) {
            bowParticles.GetComponent<ParticleSystemRenderer>().sortingOrder = baseSortingOrder + 10;
        }
    }

    protected void SaveBasic() {
		saveData.Length = 0;
		// The record is "index,state,gridX,gridY,stamp", where state is the enum's integer and
		// stamp is the timer's TimeStamp only for blueprints, "_" otherwise.
		saveData.AppendFormat("{0},{1},{2},{3},{4}", roomData.index, (int)buildState, gridX, gridY, buildState == BuildState.BLUEPRINT ? realTimer.TimeStamp : "_");
	}

	protected void DimByTemplate(String t) {
		bool dim = true;
		FusionTemplateData ft = DatabaseAsset<FusionTemplateData>.Get(t);
		string size = string.Format("{0}x{1}", width / 6, height / 6);
		if (dim) {
			Dim();
		}
		// The room is dimmed and unselectable until Unfocus restores selectable.
		selectable = !dim;
	}

	protected override void UpdateDrag() {
		if (!fusing) {
			base.UpdateDrag();
			if (!IsValidSnapNode(snapX, snapY)) {
				Messenger.Broadcast("InvalidGridNode");
			}
		} else {
			// While fusing, the room can't snap, and the base drag update and the invalid-node
			// warning are skipped.
			canSnap = false;
		}
	}

	public virtual void Load(IEnumerator<string> se) {}

	/// <summary>
	/// Restores a saved room: BUILDING resumes the timer from the saved stamp and hides contents,
	/// RIBBON shows the finished builders and callout, and other states only set buildState.
	/// </summary>
	public void StartInState(BuildState state, string timestamp) {
		buildState = state;
		switch (buildState) {
		case BuildState.BUILDING:
			SetAnimation("build_idle");
			realTimer.Initialize(TimeSpan.FromSeconds(roomData.buildTime), EndBuild, timestamp);
            ActivateContents(false);
			Messenger.Broadcast("SetConstructingRoom", this);
			if (Messenger.Request<string>("Get_NotificationSetting") == "Default" && Messenger.Request<int>("Get_Level") < Messenger.Request<int, string>("GetIntProperty", "MergeBuildNotificationLevel")) {
				Messenger.Broadcast("ScheduleLocalNotificationsConsolidated");
			}else{
				// The notification fires after the remaining time, so a 600-second build with 150
				// seconds elapsed is scheduled 450 seconds ahead.
				notificationKey = Messenger.Request<int, string, float, bool>("ScheduleLocalNotification", Utils.Localize("NotificationRoomBuilt"), roomData.buildTime - (float)realTimer.Elapsed.TotalSeconds, true);
			}
			activateProgressBar = true;
			break;
		case BuildState.RIBBON:
			SetAnimation("build_finish");
			CreateCallout();
            ActivateContents(false);
            break;
		}
	}

    public void RefreshConstructorSortingOrder(Spine.Unity.SkeletonAnimation builder) {

        if(builder != null){
            // Every child renderer of the builder skeleton is drawn 10 above the room's base
            // order, matching the particles and main renderer.
            Renderer[] renderers = builder.GetComponentsInChildren<Renderer>();
                foreach(Renderer r in renderers)
                {
                    r.sortingOrder = baseSortingOrder + 10;
                    r.sortingLayerName = "default";
                }

        }

    }

    public virtual void OnUpgrade(int sec) { }

	public virtual void UnrollTarp(float d) {
		roof.SetActive(false);
		constructionRoot.gameObject.SetActive(true);
		tarp.scale = new Vector3(1, 0, 1);

        // Building Rolldown Animation
		Sequence mySequence = DOTween.Sequence();

        // The tarp overshoots to 1.1 height over 85% of the duration, then settles to 1 over the
        // last 15%; for d=0.5 that is 0.425s then 0.075s.
        Tweener unscrollTweener = DOTween.To(()=> tarp.scale, x=> tarp.scale = x, new Vector3(1, 1.1f, 1), d * 0.85f)
			.SetEase(DG.Tweening.Ease.InQuad)
			.Pause();

        mySequence.Insert(0f, unscrollTweener);

        Tweener scrollLoveTweener = DOTween.To(()=> tarp.scale, x=> tarp.scale = x, new Vector3(1, 1, 1), d * 0.15f)
			.SetEase(DG.Tweening.Ease.OutQuad)
			.Pause();

        mySequence.Insert(d*0.85f, scrollLoveTweener);

        mySequence.Play();
	}

	public virtual void RollUpTarp(float d, bool enableCollider = true) {
		Messenger.Broadcast("RollUpTarp");
		unwrapParticles.Play();
		tarp.scale = new Vector3(1, 1, 1);
		// Build completion, XP, collider state and the save happen only when the roll-up tween
		// completes.
		DOTween.To(()=> tarp.scale, x=> tarp.scale = x, new Vector3(1, 0, 1), d).SetEase(DG.Tweening.Ease.OutQuad).OnComplete(()=> {
			FinishBuild();
			SetAnimation("build_explode");
			Messenger.Broadcast("UnwrapRoom");
			Messenger.Broadcast(String.Format("Unwrap{0}", roomData.key));
			AwardXp(roomData.xp);
			GetComponent<BoxCollider2D>().enabled = enableCollider;
			SendMessage("ShowRate", SendMessageOptions.DontRequireReceiver);
			Save(false);
		});
	}
}
