/*
 * Displays the current and maximum soap counts, and keeps the refill button enabled only while the
 * two differ. It also turns refill and upgrade taps into purchase requests sent over Messenger.
 * Values either arrive through the Set_Soap and Set_SoapMax messages or are pulled with GetInt on
 * Start and on OpenClean. Both routes pass through the same two refresh methods, which cache the
 * numbers that the prices and the button state read.
 */
using UnityEngine;
using System.Text;

public class HouseKeeping : MonoBehaviour {

	public UILabel					currentSoap;
	public UILabel					maxSoap;
	public UIButton					refillButton;
	public HouseKeepingRoom			houseKeeping;
	
	/// <summary>
	/// Cached copies of the last shown soap and maximum, read by the refill check, both prices and
	/// the button state.
	/// </summary>
	int								current;
	int								max;
	
	void Awake () {
		Messenger.AddListener<int>("Set_Soap", 		RefreshSoap);
		Messenger.AddListener<int>("Set_SoapMax", 	RefreshMaxSoap);
		Messenger.AddListener("OpenClean", 			Refresh);
	}

	void Start () {
		RefreshSoap(Messenger.Request<int, string>("GetInt", "Soap"));
		RefreshMaxSoap(Messenger.Request<int, string>("GetInt", "SoapMax"));
	}
	
	public void Refresh () {
		RefreshSoap(Messenger.Request<int, string>("GetInt", "Soap"));
		RefreshMaxSoap(Messenger.Request<int, string>("GetInt", "SoapMax"));
	}
	
	void RefreshSoap (int value) {
		currentSoap.text = value.ToString();
		current = value;
		RefreshRefillButtonState();
	}
	
	void RefreshMaxSoap (int value) {
		StringBuilder sb = new StringBuilder();
		sb.AppendFormat("/{0}", value);
		maxSoap.text = sb.ToString();
		max = value;
		RefreshRefillButtonState();
	}
	
	public void RefillSoap () {
		// only works on valid points
		if (current < max) {
			// The price scales with capacity rather than with the missing amount: a maximum of 20
			// asks 1000 soft currency, however much soap is left.
			int soft = max * 50;
			int totalSoft = Messenger.Request<int, string>("GetInt", "SoftCurrency");
		
			Messenger.Broadcast("ConfirmPopup", new ConfirmInfo() { 
	                      soft = (int)soft,
	                      title = Utils.Localize("ConfirmBuySoap"), 
	                      desc = Utils.Localize("ConfirmBuySoapDesc"), 
	                      icon="Icon_soap",
						  callback = AcceptBuySoap });
		}
	}
	
	void AcceptBuySoap () {
		// Accepting refills to the cached maximum by broadcasting Set_Soap, which also reaches
		// this object's own RefreshSoap listener.
		Messenger.Broadcast("Set_Soap", max);
		Messenger.Broadcast("SaveData");
		Messenger.Broadcast("PopUIBase");
		Messenger.Broadcast ("CloseHouseKeeping");
	}
	
	public void TryUpgradeSoap () {
		// An upgrade costs soft currency equal to the current maximum and, once paid, raises the
		// maximum by 10.
		int soft = max;
		
		Messenger.Broadcast("MakePurchase", new ConfirmInfo() { 
	                      soft = (int)soft,
	                      callback = UpgradeSoap});
	}
	
	void UpgradeSoap () {
		Messenger.Broadcast("Mod_SoapMax", 10);
		Messenger.Broadcast("SaveData");
	}
	
	void RefreshRefillButtonState () {
		if ( refillButton ) {
			if ( current == max ) {
				refillButton.isEnabled = false;
			}
			else {
				refillButton.isEnabled = true;
			}
		}
	}
}
