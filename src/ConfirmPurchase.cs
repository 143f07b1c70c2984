/*
 * Popup for a single-currency purchase: the message named by activateMessage fills it with a
 * price, icon and callback, and compares the price with the current soft or hard balance. Accept
 * pays and runs the callback only when the balance covers the price.
 */
using UnityEngine;

public class ConfirmPurchase : MonoBehaviour {
	public UILabel header;
	public UISprite icon;
	public UILabel mainLabel;
	public UILabel currencyLabel;
	public UISprite currencyIcon;
	public TweenScale tween;
	public TweenAlpha dimTween;
	public string activateMessage;
	private int amount;
	private bool enough;
	private bool isSoft;
	private EventDelegate.Callback callback;

	void Awake(){
		Messenger.AddListener<PurchaseConfirmData>(activateMessage, OnPopup);
		// Starts at zero scale and hidden, so the scale tween grows it from zero when it first
		// opens.
		tween.transform.localScale = Vector3.zero;
		gameObject.SetActive(false);
	}

	void OnPopup(PurchaseConfirmData data){
		amount = data.amount;
		callback = data.callback;
		gameObject.SetActive(true);
		header.text = data.header;
		icon.spriteName = data.icon;
		icon.MakePixelPerfect();
		isSoft = data.type == CurrencyType.SOFT;
		int current = Messenger.Request<int>(isSoft ? "Get_SoftCurrency" : "Get_HardCurrency");
		currencyIcon.spriteName = isSoft ? "Icon_soft_currency" : "Icon_hard_currency";
		currencyLabel.text = amount.ToString();
		// A price of 50 with a balance of 30 shows the not-enough text and leaves Accept doing
		// nothing.
		if (current < amount){
			enough = false;
			mainLabel.text = (isSoft ? "NotEnoughSoftCurrency" : "NotEnoughHardCurrency").Localize();
			Messenger.Broadcast("Error");
		}else{
			enough = true;
			mainLabel.text = data.message;
		}
		tween.PlayForward();
		dimTween.PlayForward();
	}

	public void Accept(){
		if (enough){
			Messenger.Broadcast(isSoft ? "Mod_SoftCurrency" : "Mod_HardCurrency", -amount);
			callback();
		}
	}
	public void Close(){
		gameObject.SetActive(false);
		Messenger.Broadcast("EnableInput");
	}
}
