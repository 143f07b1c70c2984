/*
 * Prompts the player to top up when a purchase costs more than they hold. Both open methods take
 * the shortfall as cost minus the "GetInt" balance for the type and pick text, title and icon per
 * resource type. They show the window and broadcast "OpenPurchaseWindow" only when the shortfall
 * is positive. The shortfall and type are kept for ConfirmPurchase, which broadcasts the matching
 * modify message for that amount and then "SaveData".
 */
using UnityEngine;
using System.Text;

public class PurchaseWindow : MonoBehaviour {

	public UILabel label;
	public UILabel header;
	public UISprite sprite;

	/// <summary>
	/// Holds the shortfall, not the full cost: a cost of 150 with 100 held stores 50.
	/// </summary>
	private int savedCost;
	private string savedType;

	private StringBuilder sb = new StringBuilder();

	public string softCurrencyText;
	public string softCurrencyTitle;
	public string softCurrencyIcon;
	public string fuelText;
	public string fuelTitle;
	public string fuelIcon;
    public string hardCurrenyText;
    public string hardCurrencyTitle;
    public string hardCurrencyIcon;

	void Start()
	{
		Messenger.AddListener<int, string>("BuyResource", OpenWindow);
		Messenger.AddListener<int, string, string>("BuyResourceItem", OpenWindowItem);
	}

	public void OpenWindow(int cost, string type)
	{
		// Zero or negative means the balance already covers the cost, so the window stays closed;
		// the saved fields below are still overwritten.
		int amount = cost - Messenger.Request<int, string>("GetInt", type);
		
		string text;
		string title;
		string icon = string.Empty;
		
		savedCost = amount;
		savedType = type;
		
		if(type == "SoftCurrency")
		{
			text = softCurrencyText;
			title = softCurrencyTitle;
			icon = softCurrencyIcon;
		}
        else if (type == "HardCurrency")
        {
            text = hardCurrenyText;
			title = hardCurrencyTitle;
			icon = hardCurrencyIcon;
        }
		else if(type == "Fuel")
		{
			text = fuelText;
			title = fuelTitle;
			icon = fuelIcon;
		}
		else
		{
			// Unrecognised types get a built-in format and title, and the icon stays empty.
			text = "Need {0} more " + type;
			title = type;
		}
		
		if(amount > 0)
		{
			// Resetting Length reuses the shared builder instead of allocating a new one.
			sb.Length = 0;
            // {0} is the shortfall and {1} is the fixed phrase "this item"; a configured text may
            // use either placeholder.
            sb.AppendFormat(text, amount, "this item");
			label.text = sb.ToString();
			header.text = title;
			sprite.spriteName = icon;
			sprite.MakePixelPerfect();
			gameObject.SetActive(true);
			
			Messenger.Broadcast("OpenPurchaseWindow");
		}
	}

    public void OpenWindowItem(int cost, string type, string item)
    {
        int amount = cost - Messenger.Request<int, string>("GetInt", type);

        string text;
        string title;
        string icon = string.Empty;

        savedCost = amount;
        savedType = type;

        if (type == "SoftCurrency")
        {
            text = softCurrencyText;
            title = softCurrencyTitle;
            icon = softCurrencyIcon;
        }
        else if (type == "HardCurrency")
        {
            text = hardCurrenyText;
            title = hardCurrencyTitle;
            icon = hardCurrencyIcon;
        }
        else if (type == "Fuel")
        {
            text = fuelText;
            title = fuelTitle;
            icon = fuelIcon;
        }
        else
        {
            text = "Need {0} more " + type;
            title = type;
        }

        if (amount > 0)
        {
            sb.Length = 0;
            // Here {1} is the item name passed by the caller rather than the fixed phrase.
            sb.AppendFormat(text, amount, item);
            label.text = sb.ToString();
            header.text = title;
            sprite.spriteName = icon;
            sprite.MakePixelPerfect();
            gameObject.SetActive(true);

            Messenger.Broadcast("OpenPurchaseWindow");
        }
    }

	public void ConfirmPurchase()
	{
		// Any other type sends no modify message, but "SaveData" is still broadcast.
		if(savedType == "SoftCurrency")
		{
			Messenger.Broadcast<int>("Mod_SoftCurrency", savedCost);
		}
		else if(savedType == "Fuel")
		{
			Messenger.Broadcast<int>("Mod_Fuel", savedCost);
		}
        else if(savedType == "HardCurrency")
        {
            Messenger.Broadcast<int>("Mod_HardCurrency", savedCost);
        }

		Messenger.Broadcast("SaveData");
	}
}
