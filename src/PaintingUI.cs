/*
 * Runs the paint tool on the swipe-stroke flow. A colour chosen through SetPaintColour caches its
 * PaintColourData. The tool is enabled only when a colour is set, the room's paintNeeded is in
 * stock and the colour differs from the room's current one. Shortfalls go through NotEnough, which
 * shows an alert or a soft-currency purchase confirm. AcceptPayment then adds the missing amount.
 * The current room is fetched on OpenPaint, and openedStore makes a return from the store re-check
 * stock. A completed swipe repaints the room.
 */
using UnityEngine;

public class PaintingUI : RoomSwipingUI {
	private string paintColour;
	public UISprite paintTip;
	private PaintColourData data;

	private HotelRoom currentHotelRoom;
	public BoxCollider outOfPaint;

	protected override void Start() {
		base.Start();
		Messenger.AddListener<string>("GetPaintColour", GetPaintColour);
		Messenger.AddListener("OpenPaint", OnOpen);
		Messenger.AddListener("ClosedStore", OnResume);
		Messenger.AddListener("ClosedPaint", OnClose);
	}

	void OnOpen() {
		currentHotelRoom = Messenger.Request<HotelRoom>("GetCurrentHotelRoom");
		// The IsNullOrEmpty test short-circuits before data is touched while no colour has been
		// picked.
		EnableTool(!string.IsNullOrEmpty(paintColour) && (currentHotelRoom.roomData.paintNeeded <= data.Quantity) && paintColour != currentHotelRoom.paintColour);
	}

	protected override void OnClose() {
		base.OnClose();
		Messenger.Broadcast("DeselectCurrentRoom");
	}

	/// <summary>
	/// Set by OpenStore and consumed once by OnResume when the store closes.
	/// </summary>
	bool openedStore;

	void OnResume() {
		if(currentHotelRoom && openedStore) {
			openedStore = false;
			SufficientResources(currentHotelRoom.roomData.paintNeeded);
		}
	}

	string GetPaintColour() {
		return paintColour;
	}

	public void SetPaintColour(string key) {
		paintColour = key;
		paintTip.color = DatabaseAsset<PaintColourData>.Get(key).colour;
		data = DatabaseAsset<PaintColourData>.Get(key);

		dragDropTool.PositonToOGPos();

		// Until OpenPaint has supplied a room there is nothing to check against.
		if(currentHotelRoom) {
			int paintNeeded = currentHotelRoom.roomData.paintNeeded;
			SufficientResources(paintNeeded);
		}
	}

	protected override bool StartCondition() {
		if(string.IsNullOrEmpty(paintColour) || (UIElement.CurrentLayer != "Paint")) {
			return false;
		}

		if(currentHotelRoom.paintColour == paintColour) {
			return false;
		}

		PaintColourData pcd = DatabaseAsset<PaintColourData>.Get(paintColour);

		if(pcd == null) {
			return false;
		}
		
		// Only one unit is required to start. The full paintNeeded amount is gated by the tool
		// collider that SufficientResources sets.
		return pcd.Quantity > 0;
	}

	protected override void ConditionFail() {
	}

	protected override bool SufficientResources(int required) {
		if(required > data.Quantity) {
			EnableTool(false);
			NotEnough();
			return false;
		}
		
		// Even with enough paint, the tool stays off when the room already has this colour.
		EnableTool(paintColour != currentHotelRoom.paintColour);
		return true;
	}

	void EnableTool(bool on) {
		dragDropTool.GetComponent<BoxCollider>().enabled = on;
		outOfPaint.enabled = !on;
	}

	int paintNeeded;

	public void NotEnough() {
		// Skips the prompt while a confirm popup is already up, so prompts don't stack.
		if(UIElement.CurrentLayer == "Confirm") {
			return;
		}

		if(paintColour == currentHotelRoom.paintColour) {
			//same colour
			Messenger.Broadcast<string, string, string>("AlertPopup", "BucketOfPaint", "PaintSame", "Icon_paint_room");
		} else if(data == null) {
			//pick one
			Messenger.Broadcast<string, string, string>("AlertPopup", "BucketOfPaint", "PaintSelect", "Icon_paint_room");
		} else {
			//not enough paint
			paintNeeded = currentHotelRoom.roomData.paintNeeded - data.Quantity;
			// Cost / packSize is integer division done before the multiply: Cost 100, packSize 30
			// gives 3 per unit, so a shortfall of 5 costs 15.
			int cost = paintNeeded * (data.Cost / data.packSize);

			Messenger.Broadcast<ConfirmInfo>("ConfirmPopup", new ConfirmInfo() {
				soft = cost,
				title = Utils.Localize("OutOfPaint"),
				desc = string.Format(Utils.Localize("OutOfPaintDesc"), paintNeeded, Utils.Localize(data.title)),
				icon = "Icon_paint_room",
				callback = AcceptPayment
			});
		}

		//reset our pick
		Messenger.Broadcast<string, bool>("DeselectRadioButtonGroup", "PaintColour", false);
	}

	void AcceptPayment() {
		EnableTool(true);
		// paintNeeded here is the shortfall stored by the last NotEnough call.
		data.ModifyQuantity(paintNeeded);
		Messenger.Broadcast("ConfirmedPurchase");
		Messenger.Broadcast("SaveData");
	}

	protected void OpenStore() {
		openedStore = true;
		Messenger.Broadcast("PopUILayer");
		// After this, OnResume re-checks paint when ClosedStore arrives.
		Messenger.Broadcast("OpenStoreToTab", "paint");
	}

	protected override bool CompleteCondition() {
		// Repaints at once, so completion never fails for painting.
		currentHotelRoom.RefreshPaint(paintColour, true);
		return true;
	}

	protected override void OnComplete() {
		OnDragEnd();
	}
}
