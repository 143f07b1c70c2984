/*
 * Shows travel details for a country chosen by a SetCountryWindow message; on confirm it charges
 * the current clue's soft-currency travel cost and starts the investigation there.
 */
using UnityEngine;

using System;

public class CountryWindow : MonoBehaviour
{
	public UILabel title;
	public UILabel info;
	public UILabel cost;
	public UILabel time;
	public UISprite flag;
	
	LocationData country;
	ClueData clue;
	
	void Awake()
	{		
		Messenger.AddListener("ClosedCountryWindow", OnClose);	
		Messenger.AddListener<LocationData>("SetCountryWindow", Set);	
	}
	
	void Start()
	{
        // Set reads cost and time from this clue, which is fetched once here.
        clue = Messenger.Request<ClueData>("GetCurrentClueData");
	}
	
	void OnClose()
	{
	}
	
	void Set(LocationData data)
	{
		country = data;
		title.text = Utils.Localize(data.title);
		info.text = Utils.Localize(data.description);
		flag.spriteName = data.flag;
		
		cost.text = clue.travelCost.ToString();
		
		// travelTime is in seconds; under an hour it shows whole minutes, otherwise truncated
		// whole hours, so 1800 gives "30M" and 5400 gives "1H".
		TimeSpan ts = TimeSpan.FromSeconds(clue.travelTime);
		
		if(ts.TotalMinutes < 60)
		{
			time.text = string.Format("{0}M",(int)ts.TotalMinutes);
		}
		else
		{
			time.text = string.Format("{0}H",(int)ts.TotalHours);
		}
		
		int currentSoft = Messenger.Request<int>("Get_SoftCurrency");
		
		cost.color = currentSoft >= clue.travelCost ? ColourPalette.lightBlueTitleFill : ColourPalette.invalidRed;
		
		flag.MakePixelPerfect();
	}
	
	public void TryInvestigate()
	{
		// StartInvestigate is passed as the purchase callback and is not called directly.
		Messenger.Broadcast("MakePurchase", new ConfirmInfo{
			soft = clue.travelCost,
			callback =	delegate{StartInvestigate();}
		});
	}
	
	void StartInvestigate()
	{
		UIElement.PopToBase();
		Messenger.Broadcast("BeginInvestigate", country);
	}
}
