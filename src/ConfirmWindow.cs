/*
 * Confirmation and payment window driven by messages. A "ConfirmPopup" request shows the info's
 * prices and, on Confirm, runs again as an immediate purchase; "MakePurchase" goes straight to
 * that step. The immediate purchase measures each currency shortfall and any hard cost to finish
 * the constructing room or speed up occupants. It then opens a buy-missing or construction prompt,
 * reports missing hard currency, or completes at once. Completing deducts the info's own prices
 * and runs its callback; the constructing room is static, so every instance shares it.
 */
using UnityEngine;
using System;
using System.Linq;

/// <summary>
/// Request carried by the purchase messages: prices in three currencies, a build time for the time
/// widget, texts, icon and the callback run once payment succeeds.
/// </summary>
public class ConfirmInfo{
	public int soft;
	public int third;
	public int hard;
	public bool showFree;
	public int buildTime;
	public string title, desc;
	public EventDelegate.Callback callback;
	public string icon = "Icon_alert";
	/// <summary>
	/// identifies that the Confirmed action is a construction room completion
	/// </summary>
	public bool checkConstruction;
	/// <summary>
	/// Each occupant must carry a RealTimer whose SpeedUpCost is added to the hard price; on a
	/// construction confirm each occupant is checked out.
	/// </summary>
	public HotelMonster[] occupants;
}

public class ConfirmWindow : MonoBehaviour {
    /// <summary>
    /// Selects what Confirm does: pay for missing currency, run the immediate purchase, or pay for
    /// a speed-up.
    /// </summary>
    private enum Type
    {
        BuyMissing, Confirm, Construction
    }

	/// <summary>
	/// Static, so it outlives any one window; it is assigned only through the SetConstructingRoom
	/// message.
	/// </summary>
	private static BuildableRoom constructingRoom;

    /// <summary>
    /// Matching breakpoints for the conversions: the i-th entry of each table is worth the i-th
    /// HardPlateau amount, with straight lines between entries.
    /// </summary>
    private static float[] HardPlateau = { 1, 10, 30, 210, 1260, 6300 };
    private static float[] ThirdPlateau = { 5, 50, 500, 5000, 50000, 500000 };
    private static float[] SoftPlateau = { 40, 500, 4000, 40000, 500000, 5000000 };

    // Menu segment
    private ConfirmInfo currentInfo;
	private Type currentType;

    /// <summary>
    /// Hard price of the buy-missing prompt: speed-up costs plus converted shortfalls.
    /// </summary>
    private int hardToBuyMissing;
    /// <summary>
    /// Shortfalls from CheckCurrency; Confirm credits them before CompletePurchase deducts the full
    /// prices.
    /// </summary>
    private int neededSoft;
    private int neededThird;
    private int neededHard;

    // Construction segment
    private int finishConstructionHard;
    private int accelCheckoutHard;

    // UI segment
    public UILabel title;
    public UILabel softCurrency;
    public UILabel thirdCurrency;
    public UILabel hardCurrency;
    public ColorizedLabel desc;
    public UISprite icon;
    public UIGrid currencyGrid;
    public Transform timeWidget;
    public UILabel timeLabel;
    public UIWidget backgroundAnchor;
    public float timeTopAbs;
    public float timeBottomAbs;
    private float bottomRel;
    private float topRel;
    private float bottomAbs;
    private float topAbs;
    private Vector3 currencyDefaultPos;
    private Vector3 timeDefaultPos;
    /// <summary>
    /// Set once the background's original anchor offsets and widget positions have been cached.
    /// </summary>
    private bool anchorSet;
    private float noCurrencyBottomAbs = -50;
    private float timeOnlyBottomAbs = -132;

	void Awake()
	{
		Messenger.AddListener<ConfirmInfo>("MakePurchase", ImmediatePurchase);
		Messenger.AddListener<ConfirmInfo>("ConfirmPopup", ConfirmPurchase);
		Messenger.AddListener<BuildableRoom>("SetConstructingRoom",SetConstructingRoom);
		Messenger.AddListener<BuildableRoom>("GetConstructingRoom", GetConstructingRoom);

		Messenger.MarkAsPermanent("MakePurchase");
		Messenger.MarkAsPermanent("SetConstructingRoom");
		Messenger.MarkAsPermanent("GetConstructingRoom");
		Messenger.MarkAsPermanent("ConfirmPopup");
    }


    /// <summary>
    /// Lays out the time widget and stretches the background to fit. With a build time and prices,
    /// the bottom follows the time widget. With a build time alone, the widget takes the currency
    /// grid's spot, 20 units lower. Without a build time, the bottom follows the description, using
    /// the cached offset or noCurrencyBottomAbs.
    /// </summary>
    private void SetTime(ConfirmInfo info)
    {
        // Cache the original anchors on first use so later layouts start from them, not from the
        // last layout's changes.
        if (!anchorSet)
	    {
            bottomRel = backgroundAnchor.bottomAnchor.relative;
            topRel = backgroundAnchor.topAnchor.relative;
            bottomAbs = backgroundAnchor.bottomAnchor.absolute;
            topAbs = backgroundAnchor.topAnchor.absolute;
            timeDefaultPos = timeWidget.localPosition;
            currencyDefaultPos = currencyGrid.transform.localPosition; 
            anchorSet = true;
        }

        // showFree counts as currency so the hard row showing FREE keeps its space.
        bool thereIsCurrency = info.soft > 0 || info.hard > 0 || info.third > 0 || info.showFree;
        // Clamp to Abs top and bottom depending on currency displayed
        if (info.buildTime > 0)
        {
            timeLabel.text = Utils.SecondsToFormattedTime(info.buildTime, false, 0, 2);
            timeWidget.gameObject.SetActive(true);
            if (thereIsCurrency)
            {
                timeWidget.localPosition = timeDefaultPos;
                backgroundAnchor.bottomAnchor.Set(timeWidget, bottomRel, timeBottomAbs);
                backgroundAnchor.topAnchor.Set(desc.transform, topRel, topAbs);
            }
            else
            {
                timeWidget.localPosition = currencyDefaultPos + Vector3.up * -20;
                backgroundAnchor.bottomAnchor.Set(desc.transform, bottomRel, timeOnlyBottomAbs);
                backgroundAnchor.topAnchor.Set(desc.transform, topRel, topAbs);
            }
        }
        else
        {
            timeWidget.gameObject.SetActive(false);
            backgroundAnchor.bottomAnchor.Set(desc.transform, bottomRel, thereIsCurrency ? bottomAbs : noCurrencyBottomAbs);
            backgroundAnchor.topAnchor.Set(desc.transform, topRel, topAbs);
        }
        // Anchor targets may have changed, so the anchors are reset and recomputed.
        backgroundAnchor.ResetAndUpdateAnchors();
    }

    /// <summary>
    /// Branch order matters. Missing soft and third, then third alone, then soft alone open a
    /// buy-missing prompt priced in hard. Missing hard only broadcasts OpenNotEnoughHardCurrency.
    /// Speed-up costs open a construction prompt; otherwise the purchase completes at once.
    /// </summary>
    private void ImmediatePurchase(ConfirmInfo info)
	{
        currentInfo = info;
        SetTime(info);

        // Each value is the shortfall, not the price: a soft price of 300 with a balance of 100
        // gives 200.
        neededSoft = CheckCurrency("SoftCurrency", info.soft);
        neededThird = CheckCurrency("ThirdCurrency", info.third);
        neededHard = CheckCurrency("HardCurrency", info.hard);

        // Only requests marked checkConstruction pay to finish the shared constructing room.
        if (currentInfo.checkConstruction && constructingRoom != null)
        {
            finishConstructionHard = constructingRoom.realTimer.SpeedUpCost;
        }
        else
        {
            finishConstructionHard = 0;
        }

        accelCheckoutHard = 0;
        // A null occupants array adds nothing.
        if (currentInfo.occupants != null)
        {
            foreach (var o in currentInfo.occupants)
            {
                accelCheckoutHard += o.GetComponent<RealTimer>().SpeedUpCost;
            }
        }

        // Speed-up costs go into the buy-missing price too, so one hard payment covers everything.
        hardToBuyMissing = finishConstructionHard;
        hardToBuyMissing += accelCheckoutHard;
        
		if (neededSoft > 0 && neededThird > 0){
            // A soft shortfall of 250 adds 6 hard, on the line from (40, 1) to (500, 10).
            hardToBuyMissing += SoftToHard(neededSoft);
            hardToBuyMissing += ThirdToHard(neededThird);
            if (finishConstructionHard > 0 && accelCheckoutHard > 0)
            {
                Set("Icon_hard_currency", "ConfirmCompleteConstruction".Localize(), string.Format("ConfirmCompleteConstructionAccelOccupantsBuyThirdSoftDesc".Localize(), constructingRoom.roomData.Title.Localize()), 0, 0, hardToBuyMissing);                
            }
            else if (finishConstructionHard > 0)
            {
                Set("Icon_build", "ConfirmCompleteConstruction".Localize(), string.Format("ConfirmCompleteConstructionBuyThirdSoftDesc".Localize(), constructingRoom.roomData.Title.Localize()), 0, 0, hardToBuyMissing);                
            }
            else if (accelCheckoutHard > 0)
            {
                Set("Hourglass_icon", "ConfirmAccelOccupants".Localize(), "ConfirmAccelOccupantsBuyThirdSoftDesc".Localize(), 0, 0, hardToBuyMissing);                
            }
            else
            {
                Set("Icon_hard_currency", "BuyThirdAndSoftCurrency".Localize(), string.Format("BuyThirdAndSoftCurrencyDesc".Localize(), neededSoft.ToString("n0"), neededThird.ToString("n0")), 0, 0, hardToBuyMissing);
            }
            
            Open(Type.BuyMissing);
		}
		else if (neededThird > 0){
			hardToBuyMissing += ThirdToHard( neededThird );
            if (finishConstructionHard > 0 && accelCheckoutHard > 0)
            {
                Set("Icon_hard_currency", "ConfirmCompleteConstruction".Localize(), string.Format("ConfirmCompleteConstructionAccelOccupantsBuyThirdDesc".Localize(), constructingRoom.roomData.Title.Localize(), neededThird.ToString("n0")), 0, 0, hardToBuyMissing);                
            }
            else if (finishConstructionHard > 0)
            {
                Set("Icon_build", "ConfirmCompleteConstruction".Localize(), string.Format("ConfirmCompleteConstructionBuyThirdDesc".Localize(), constructingRoom.roomData.Title.Localize(), neededThird.ToString("n0")), 0, 0, hardToBuyMissing);                
            }
            else if (accelCheckoutHard > 0)
            {
                Set("Hourglass_icon", "ConfirmAccelOccupants".Localize(), string.Format("ConfirmAccelOccupantsBuyThirdDesc".Localize(), neededThird), 0, 0, hardToBuyMissing);                
            }
            else
            {
                Set("Icon_hard_currency", "BuyThirdCurrency".Localize(), string.Format("BuyThirdCurrencyDesc".Localize(), neededThird), 0, 0, hardToBuyMissing);
            }
			Open(Type.BuyMissing);
		}else if (neededSoft > 0){
            hardToBuyMissing += SoftToHard(neededSoft);
            if (finishConstructionHard > 0 && accelCheckoutHard > 0)
            {
                Set("Icon_hard_currency", "ConfirmCompleteConstruction".Localize(), string.Format("ConfirmCompleteConstructionAccelOccupantsBuySoftDesc".Localize(), constructingRoom.roomData.Title.Localize(), neededSoft.ToString("n0")), 0, 0, hardToBuyMissing);                
            }
            else if (finishConstructionHard > 0)
            {
                Set("Icon_build", "ConfirmCompleteConstruction".Localize(), string.Format("ConfirmCompleteConstructionBuySoftDesc".Localize(), constructingRoom.roomData.Title.Localize(), neededSoft.ToString("n0")), 0, 0, hardToBuyMissing);                
            }
            else if (accelCheckoutHard > 0)
            {
                Set("Hourglass_icon", "ConfirmAccelOccupants".Localize(), string.Format("ConfirmAccelOccupantsBuySoftDesc".Localize(), neededSoft.ToString("n0")), 0, 0, hardToBuyMissing);                
            }
            else
            {
                Set("Icon_hard_currency", "BuySoftCurrency".Localize(), string.Format("BuySoftCurrencyDesc".Localize(), neededSoft.ToString("n0")), 0, 0, hardToBuyMissing);
            }
            Open(Type.BuyMissing);
		}
		else if (neededHard > 0)
		{
            // No prompt opens here and the purchase is left unfinished.
            Messenger.Broadcast("OpenNotEnoughHardCurrency");
		}
        else if (finishConstructionHard > 0 && accelCheckoutHard > 0)
        {
            // Until the TutorialFusing tutorial is complete, the speed-up is shown and charged at
            // zero.
            if (!Messenger.Request<bool, string>("IsTutorialNameComplete", "TutorialFusing"))
            {
                accelCheckoutHard = 0;
                finishConstructionHard = 0;
            }
            Set("Icon_build", "ConfirmCompleteConstruction".Localize(), string.Format("ConfirmCompleteConstructionAccelOccupantsDesc".Localize(), constructingRoom.roomData.Title.Localize()), 0, 0, finishConstructionHard + accelCheckoutHard);
            Open(Type.Construction);
        }
        else if (finishConstructionHard > 0)
        {
            if (!Messenger.Request<bool, string>("IsTutorialNameComplete", "TutorialFusing"))
            {
                finishConstructionHard = 0;
            }
            
            Set("Icon_build","ConfirmCompleteConstruction".Localize(),string.Format("ConfirmCompleteConstructionDesc".Localize(), constructingRoom.roomData.Title.Localize()), 0, 0, finishConstructionHard);
            Open(Type.Construction);
        }
        else if (accelCheckoutHard > 0)
        {
            if (!Messenger.Request<bool, string>("IsTutorialNameComplete", "TutorialFusing"))
            {
                accelCheckoutHard = 0;
            }
            
            Set("Hourglass_icon", "ConfirmAccelOccupants".Localize(), "ConfirmAccelOccupantsDesc".Localize(), 0, 0, accelCheckoutHard);
            Open(Type.Construction);
        }
        else
		{
			// Nothing is missing and nothing needs speeding up, so the prices are taken without a
			// prompt.
			CompletePurchase();
		}
	}

	/// <summary>
	/// Button handler for the open prompt, acting on currentType; AcceptConfirm is broadcast after
	/// every branch, even when hard currency is short.
	/// </summary>
	public void Confirm()
	{
		switch(currentType){
			case Type.BuyMissing:
                // The hard balance is checked again here, since the prompt only showed the price.
                if (CheckCurrency("HardCurrency", hardToBuyMissing) > 0)
                {
                    Messenger.Broadcast("OpenNotEnoughHardCurrency");
                }
                else
                {
					Messenger.Broadcast("Mod_HardCurrency", -hardToBuyMissing);
					// Credit exactly the shortfall so CompletePurchase can deduct the full price:
					// a balance of 100 against a price of 300 becomes 300, then 0.
					Messenger.Broadcast("Mod_SoftCurrency", neededSoft);
					Messenger.Broadcast("Mod_ThirdCurrency", neededThird);
					if (constructingRoom != null && finishConstructionHard > 0)
                    {
                        constructingRoom.AccelerateBuild();
                    }

                    CompletePurchase();
                }
				break;
			case Type.Confirm:
				// A plain confirmation re-enters the immediate purchase, which can open a second
				// prompt if currency is short.
				ImmediatePurchase(currentInfo);
				break;
			case Type.Construction:
                if (CheckCurrency("HardCurrency", finishConstructionHard + accelCheckoutHard) > 0)
                {
                    Messenger.Broadcast("OpenNotEnoughHardCurrency");
                }
                else
                {
					Messenger.Broadcast("Mod_HardCurrency", -finishConstructionHard - accelCheckoutHard);
					// After payment the room is sped up when the request is marked
					// checkConstruction, and each occupant is checked out. CompletePurchase then
					// takes the request's own prices and runs its callback.
					if (currentInfo.checkConstruction && constructingRoom)
					{
						constructingRoom.AccelerateBuild();
					}
					if (currentInfo.occupants != null)
					{
						foreach (var o in currentInfo.occupants)
						{
							o.AcceptCheckOut();
						}
					}

					CompletePurchase();
                }
				break;
		}
        Messenger.Broadcast("AcceptConfirm");
	}

	/// <summary>
	/// Fills the prompt; a currency row shows only for a positive amount, and the hard row also
	/// shows when showFree is set, where a zero price reads FREE.
	/// </summary>
	private void Set(string _icon, string _title, string _desc, int soft, int third, int hard)
	{
		icon.spriteName = _icon;
		icon.MakePixelPerfect();
		title.text = _title;
		desc.text = _desc;
        softCurrency.transform.parent.gameObject.SetActive(soft > 0);
        thirdCurrency.transform.parent.gameObject.SetActive(third > 0);
		hardCurrency.transform.parent.gameObject.SetActive(hard > 0 || currentInfo.showFree);
        softCurrency.text = soft.ToString("n0");
        thirdCurrency.text = third.ToString("n0");
		hardCurrency.text = hard == 0 && currentInfo.showFree ? "FREE" : hard.ToString("n0");
	}

	/// <summary>
	/// Records the prompt type for Confirm, then repositions the currency grid because Set has just
	/// toggled its rows.
	/// </summary>
	private void Open(Type type)
	{
		currentType = type;
		Messenger.Broadcast("OpenConfirm");
        currencyGrid.Reposition();
		if (type == Type.BuyMissing){
			Messenger.Broadcast("NotEnoughMoney");
		}
	}

	/// <summary>
	/// Deducts the request's own three prices, runs its callback, and closes the Confirm layer only
	/// if it is the current layer.
	/// </summary>
	private void CompletePurchase()
	{
		Messenger.Broadcast("Mod_SoftCurrency", -currentInfo.soft);
		Messenger.Broadcast("Mod_ThirdCurrency", -currentInfo.third);
		Messenger.Broadcast("Mod_HardCurrency", -currentInfo.hard);
		currentInfo.callback();
        if (UIElement.CurrentLayer == "Confirm")
		{
			UIElement.PopLayer();
		}

	}

	private void ConfirmPurchase(ConfirmInfo info)
	{
		currentInfo = info;
        SetTime(info);
        Set(info.icon, info.title, info.desc, info.soft, info.third, info.hard);
		Open(Type.Confirm);
	}

    /// <summary>
    /// Shortfall against the saved balance, never below 0: a cost of 50 with a balance of 80 gives
    /// 0.
    /// </summary>
    private int CheckCurrency(string currType, int cost)
    {
        int currencyAmount = Messenger.Request<int, string>("GetInt", currType);
        int toReturn = Mathf.Max(cost - currencyAmount, 0);

        return toReturn;
    }

	private void SetConstructingRoom(BuildableRoom room)
	{
		constructingRoom = room;
	}

	private BuildableRoom GetConstructingRoom()
	{
		return constructingRoom;
	}

    /// <summary>
    /// Piecewise-linear conversion rounded up: the first breakpoint at or above the amount picks
    /// the segment, and anything up to 500 uses the first one. So 250 soft gives 9/460*250 + 0.217
    /// ≈ 5.11, rounded up to 6.
    /// </summary>
    public static int SoftToHard(int amount)
    {
        int toReturn = 1;
        for (int i = 1; i < SoftPlateau.Length; i++)
        {
            if (amount <= SoftPlateau[i])
            {
                float m = (HardPlateau[i] - HardPlateau[i - 1])
                        / (SoftPlateau[i] - SoftPlateau[i - 1]);

                float b = HardPlateau[i] - m * SoftPlateau[i];
                toReturn = Mathf.CeilToInt(m * amount + b);
                break;
            }
        }

        // Beyond the last breakpoint the last segment is extended: 10,000,000 soft gives
        // 0.00112*10,000,000 + 700 = 11,900 hard.
        if (amount > SoftPlateau[SoftPlateau.Length - 1])
        {
            int i = SoftPlateau.Length - 1;
            float m = (HardPlateau[i] - HardPlateau[i - 1])
                / (SoftPlateau[i] - SoftPlateau[i - 1]);

            float b = HardPlateau[i] - m * SoftPlateau[i];
            toReturn = (int)Math.Ceiling(m * amount + b);
        }

        return toReturn;
    }

    /// <summary>
    /// Same scheme on the ThirdPlateau table: 100 falls in the 50 to 500 segment with slope 20/450,
    /// giving 4.44 + 7.78 = 12.22, rounded up to 13.
    /// </summary>
    public static int ThirdToHard(int amount)
    {
        int toReturn = 1;
        for (int i = 1; i < ThirdPlateau.Length; i++)
        {
            if (amount <= ThirdPlateau[i])
            {
                float m = (HardPlateau[i] - HardPlateau[i - 1])
                        / (ThirdPlateau[i] - ThirdPlateau[i - 1]);

                float b = HardPlateau[i] - m * ThirdPlateau[i];
                toReturn = Mathf.CeilToInt(m * amount + b);
                break;
            }
        }

        // Extended along the last segment, slope 5040/450000, intercept 700.
        if (amount > ThirdPlateau[ThirdPlateau.Length - 1])
        {
            int i = ThirdPlateau.Length - 1;
            float m = (HardPlateau[i] - HardPlateau[i - 1])
                / (ThirdPlateau[i] - ThirdPlateau[i - 1]);

            float b = HardPlateau[i] - m * ThirdPlateau[i];
            toReturn = (int)Math.Ceiling(m * amount + b);
        }

        return toReturn;
    }
}
