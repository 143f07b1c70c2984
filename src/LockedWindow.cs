/*
 * Unlock sends the configured message when soft currency covers cost, and otherwise opens a
 * purchase of that much soft currency.
 */
using UnityEngine;

public class LockedWindow : MonoBehaviour {
	public int cost;
	public string message;
	
	void Start () {
	
	}
	
	void Update () {
	
	}
	
	public void Unlock () {
		if ( Messenger.Request<int, string>("GetInt", "SoftCurrency") >= cost ) {
			Messenger.Broadcast(message);
		}
		else { // you cant afford it! buy some coins
			Messenger.Broadcast("BuyResource", cost, "SoftCurrency");
		}
	}
}
