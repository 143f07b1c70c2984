/*
 * Controls the dock building. It saves its level and its build or resource state in one compact
 * string, and answers "IsDockOpened" requests. Selecting it opens critic prizes while a hotel
 * critic is in progress and shows a dialogue otherwise. Opening goes through a cost confirmation
 * popup, and the dock always draws at a fixed sorting order.
 */
using UnityEngine;

public class DockRoom : BuildableServiceRoom {

	protected override void Start() {
		base.Start();

		Messenger.AddListener<bool>("IsDockOpened", IsOpened);
		
		RefreshSortingOrder(gridX, gridY);
	}
	
	bool IsOpened() {
		return Opened;
	}
	
	public override void Save(bool toDisk = false) {
		// Both states share one integer: build states are stored as-is and resource states are
		// offset by 3, so a resource state of 1 is saved as 4.
		int shiftedState = resourceState == ResourceState.None ? (int)buildState : (int)resourceState + 3;
		saveData.Length = 0; // clear the string builder first
		saveData.AppendFormat("{0},{1}", buildingLevel, shiftedState);
		
		// "_" stands for the timestamp when nothing is building, so the string keeps four fields.
		string stamp = "_";
		if (buildState == BuildState.BUILDING || resourceState == ResourceState.Building) {
			stamp = realTimer.TimeStamp;
		}
		
		saveData.AppendFormat(",{0},{1}", opened ? 'y' : 'n', stamp);
		
		SubSave();
		Messenger.Broadcast("SetString", saveKey, saveData.ToString());
		Messenger.Broadcast("SaveData");
		Messenger.Broadcast("RefreshRoomMenu");
	}
	
	public override void SelectRoom() {
		if (!UIElement.OnBaseUILayer) {
			Messenger.Broadcast("PopUIBase");
		}
		
		Messenger.Broadcast("Select" + saveKey);

		if (HotelCritic.InProgress) {
			Messenger.Broadcast("OpenCriticPrizes");
		} else {
			// Dialogue shown when no critic is in progress.
			Messenger.Broadcast("Dialogue+", new DialogueCharacter.Options() {
				character = "doyle",
				messages = new string[] {
					Utils.Localize("Dialogue_NoCriticNow"),
				},
				skin = "default",
				allowOverUI = false,
			});
		}
	}
	
	protected override void OpenRoom() {
		// Prompt to open
		if (!Opened) {
			Messenger.Broadcast<ConfirmInfo>("ConfirmPopup", new ConfirmInfo() {
				soft = roomData.SoftCost,
				third = roomData.ThirdCost,
				title = string.Format(Utils.Localize("ConfirmUnlockBuilding"), Utils.Localize(roomData.Title)),
				desc = string.Format(Utils.Localize("ConfirmUnlockBuildingDesc"), Utils.Localize(roomData.Title)),
				icon = roomData.icon,
				callback = StartOpening,
				buildTime = (int)roomData.buildTime,
				checkConstruction = true,
			});
		}
	}

	public override void RefreshSortingOrder(int x, int y) {
		// Includes inactive children and ignores the grid position: every renderer goes to the
		// Default layer at order 1000.
		Renderer[] rendList = GetComponentsInChildren<Renderer>(true);
		foreach (Renderer rend in rendList) {
			rend.sortingLayerName = "Default";
			rend.sortingOrder = 1000;
		}
	}
	
	protected override void OnResourceChanged(ConsumableData d) {}
	
	public override void RefreshBaseSortingOrder(int x, int y) {}
}
