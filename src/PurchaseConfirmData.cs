/// <summary>
/// A purchase for ConfirmPurchase to confirm: the price in one currency and what to do on accept.
/// </summary>
public class PurchaseConfirmData
{
	public int amount;
	public CurrencyType type;
	public string icon;
	public string header;
	public string message;
	public EventDelegate.Callback callback;
}
