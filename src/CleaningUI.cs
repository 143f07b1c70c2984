/*
 * Runs the soap-based cleaning tool on top of the shared swipe-stroke flow in RoomSwipingUI. When
 * a room is activated, BeginTool records its dirtiness and checks stock against soap-per-dirtiness
 * times dirtiness. A shortfall opens a confirm popup priced in hard currency by
 * CalculateSoapHardCost, and AcceptPayment passes the recorded shortfall to the soap resource. The
 * tool's collider is switched on only while soap covers the need, and is re-evaluated each time
 * the soap resource's callback fires. Each finished stroke set cleans one mess, then either closes
 * the layer once dirtiness is zero or restarts cleaning.
 */
using UnityEngine;
using DG.Tweening;

public class CleaningUI : RoomSwipingUI {
	public UILabel currentSoap;

	int soapToBuy;
	/// <summary>
	/// Paired price curves: buying SoapPlateau[i] soap costs HardPlateau[i], with a linear scale
	/// between neighbouring points, continued past the last point.
	/// </summary>
	float[] HardPlateau = new float[]{ 1, 5, 25, 125 };
	float[] SoapPlateau = new float[]{ 5, 30, 220, 6000 };
	bool accepted;

	protected override void Start() {
		base.Start();

		resource = DatabaseAsset<AmenityResourceData>.Get("soap");
		resource.callback += SoapModified;

		Messenger.AddListener("OpenClean", Refresh);
		// OutOfSoap is answered by SufficientResources through Messenger.Request, which
		// ConditionFail and FirstStroke use to reopen the purchase prompt.
		Messenger.AddListener<bool, int>("OutOfSoap", SufficientResources);
		Messenger.AddListener("ClosedConfirm", OnCloseConfirm);
		Messenger.AddListener("ClosedClean", OnClose);
	}

	public void Close() {
		Messenger.Broadcast("PopUILayer");
	}

	void SoapModified(ConsumableData data) {
		RefreshSoap(data.Quantity);
		if(currentRoom) {
			// This compares stock against a single round's soap cost, not the soap times dirtiness
			// total that BeginTool checks.
			dragDropTool.GetComponent<BoxCollider>().enabled = currentRoom.roomData.soap <= resource.Quantity;
		}
	}

	void OnDestroy() {
		resource.callback -= SoapModified;
	}

	void Refresh() {
		accepted = false;
		RefreshSoap(resource.Quantity);
	}

	void RefreshSoap(int soap) {
		currentSoap.text = soap.ToString();
		currentSoap.transform.parent.DOScale(1.5f, 0.25f).SetLoops(2, LoopType.Yoyo).SetEase(Ease.InCubic);
	}

	protected override void BeginTool(OccupiableRoom room) {
		base.BeginTool(room);
		room.prevDirtiness = room.dirtiness;
		int soapRequired = currentRoom.roomData.soap;
		SufficientResources(soapRequired * room.dirtiness);
	}

	protected override bool SufficientResources(int required) {
		int soap = resource.Quantity;
		if(required > soap) {
			int difference = required - soap;
			soapToBuy = difference;
			int hard = CalculateSoapHardCost(difference);
			// Cleared so that closing the confirm popup without paying makes OnCloseConfirm pop
			// the Clean layer.
			accepted = false;
			Messenger.Broadcast<ConfirmInfo>("ConfirmPopup", new ConfirmInfo() { 
				hard = hard, 
				title = Utils.Localize("ConfirmSoapUpgrade"), 
				desc = string.Format(Utils.Localize("ConfirmSoapUpgradeDesc"), difference), 
				icon = "Icon_soap",
				callback = AcceptPayment,
			});
			
			dragDropTool.GetComponent<BoxCollider>().enabled = false;
			return false;
		}

		dragDropTool.GetComponent<BoxCollider>().enabled = true;
		return true;
	}

	/// <summary>
	/// Piecewise-linear lookup over the plateau pairs, rounded up. For 100 soap, segment 1 gives
	/// (100-30)/((220-30)/(25-5)) + 5 = 70/9.5 + 5 ≈ 12.37, which becomes 13. For 12000, the last
	/// segment gives (12000-220)/57.8 + 25 ≈ 228.8, which becomes 229.
	/// </summary>
	int CalculateSoapHardCost(int value) {
		for(int i = 0; i < SoapPlateau.Length - 1; i++) {
			// The i == Length-2 test keeps the last segment open-ended, so amounts at or above
			// 6000 extend its slope instead of falling out of the loop.
			if(value >= SoapPlateau[i] && (value < SoapPlateau[i + 1] || i == SoapPlateau.Length - 2)) {
				float cost = (value - SoapPlateau[i]) / ((SoapPlateau[i + 1] - SoapPlateau[i]) / (HardPlateau[i + 1] - HardPlateau[i])) + HardPlateau[i];
				return Mathf.CeilToInt(cost);
			}
		}

		// Reached only for amounts below the first plateau, including zero or negative amounts.
		return 1;
	}

	void AcceptPayment() {
		accepted = true;
		// soapToBuy must already hold the shortfall from the latest SufficientResources call.
		resource.ModifyQuantity(soapToBuy);
		Messenger.Broadcast("SaveData");
	}

	protected override bool StartCondition() {
		return DatabaseAsset<AmenityResourceData>.Get("soap").Quantity >= currentRoom.roomData.soap;
	}

	protected override void ConditionFail() {
		Messenger.Request<bool, int>("OutOfSoap", currentRoom.roomData.soap);
	}

	protected override void FirstStroke() {
		if(DatabaseAsset<AmenityResourceData>.Get("soap").Quantity < currentRoom.roomData.soap) {
			Messenger.Request<bool, int>("OutOfSoap", currentRoom.roomData.soap);
			Release();
		}
	}

	protected override bool CompleteCondition() {
		// The mess is cleaned before the check. The result is true when the room is now clean or
		// when one more round is affordable. Otherwise a purchase popup opens and OnComplete is
		// skipped.
		currentRoom.CleanMess(false);
		return currentRoom.dirtiness == 0 || SufficientResources(currentRoom.roomData.soap);
	}

	protected override void OnClose() {
		base.OnClose();
		Messenger.Broadcast("DeselectCurrentRoom");
	}

	void OnCloseConfirm() {
		// Pops only when the popup was dismissed without payment and Clean is still the top layer.
		if(!accepted && UIElement.CurrentLayer == "Clean") {
			UIElement.PopLayer();
		}
	}

	protected override void OnComplete() {
		if(currentRoom.dirtiness == 0) {
			OnDragEnd();
			Messenger.Broadcast("PopUILayer");
		} else {
			// The room is still dirty, so it is told to start another cleaning round.
			currentRoom.SendMessage("BeginClean");
		}
	}
}
