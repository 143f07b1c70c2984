/*
 * Shows one currency product: its localized title, price, amount, and an icon named after the
 * currency (for example "soft" becomes Icon_soft_currency). When clicked, it broadcasts the
 * matching Mod_ message with the product's amount.
 */
using UnityEngine;

public class CurrencyItem : MonoBehaviour
{
	public UILabel title;
	public UILabel cost;
	public UILabel amount;
	public UISprite icon;

	ProductAsset.Data data;

	public void Init(ProductAsset.Data dat)
	{
		data = dat;

		title.text = Utils.Localize(data.title);
		cost.text = data.Cost;
		amount.text = data.amount.ToString();
		icon.spriteName = string.Format("Icon_{0}_currency", data.currency);
		icon.MakePixelPerfect();
	}

	public void OnClick()
	{
		// Currencies other than soft, third and hard broadcast nothing.
		if(data.currency == "soft")
		{
			Messenger.Broadcast("Mod_SoftCurrency", data.amount);
		}
		else if(data.currency == "third")
		{
			Messenger.Broadcast("Mod_ThirdCurrency", data.amount);
		}
		else if(data.currency == "hard")
		{
			Messenger.Broadcast("Mod_HardCurrency", data.amount);
		}
	}
}
