/*
 * A store window that lists in-app currency products for one tab at a time, where each tab is a
 * currency name. Opening goes through the OpenCurrency message to OnOpen. If purchasing is not
 * ready, OnOpen stops and shows an alert; otherwise it shows the third tab from level 7 and fills
 * the hard tab. PopupCurrency opens the window if needed and then switches to the requested tab.
 * Item select and deselect messages go to the base window's handlers.
 */
using NORBERIO;
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public class CurrencyWindow : CardBuyingWindow
{
    public ProductAsset moneyAsset;
    public Transform storeItemPrefab;
	public RadioButton hardTab;
	public RadioButton softTab;
	public RadioButton thirdTab;
	public UIGrid tabGrid;

    string currentTab;

    void Awake()
    {
        Messenger.AddListener<string>("PopupCurrency", OpenWithTab);
        Messenger.AddListener("OpenCurrency", OnOpen);
        Messenger.AddListener<StoreItem>(selectMessage, SetCurrentItem);
        Messenger.AddListener(deselectMessage, DeselectCurrentItem);
        Messenger.MarkAsPermanent("OpenCurrency");
        Messenger.MarkAsPermanent(selectMessage);
        Messenger.MarkAsPermanent(deselectMessage);
        Messenger.MarkAsPermanent("PopupCurrency");
        Messenger.MarkAsPermanent("OpenBuyCurrency");
    }

	void OpenWithTab(string tab)
	{
		// If the window is already active, OnOpen is skipped. Otherwise OnOpen selects hard first
		// and the SelectTab below replaces it. SelectTab runs even when OnOpen stopped early for
		// unsupported purchasing.
		if(!gameObject.activeInHierarchy)
		{
			Messenger.Broadcast("OpenCurrency");
		}

		SelectTab(tab);
	}

    void OnOpen()
    {
        moneyAsset.Init();

        if (LGSingleton<PurchaseManager>.Instance.CurrentState == PurchaseManager.State.Unsupported ||
            LGSingleton<PurchaseManager>.Instance.CurrentState == PurchaseManager.State.Uninitialized ||
            LGSingleton<PurchaseManager>.Instance.CurrentState == PurchaseManager.State.Initializing)
        {
            Invoke("Unsupported", 0.1f);
            return;
        }
        
        int level = Messenger.Request<int>("Get_Level");
        // The third-currency tab shows only from level 7 upward, and the grid is repositioned to
        // close the gap when it is hidden.
        thirdTab.gameObject.SetActive(level >= 7);
        tabGrid.repositionNow = true;
        SelectTab("hard");
    }

    void Unsupported()
    {
        Messenger.Broadcast("PopUILayer");
        Messenger.Broadcast("AlertPopup", Utils.Localize("PurchasesUnsupported"), Utils.Localize("PurchasesUnsupportedDesc"), "Icon_dollar");
    }

    public void SelectTab(string tab = "hard")
    {
        List<ProductAsset.Data> chips = moneyAsset.items.Where(m => m.currency == tab && m.available).ToList();

        // Stops any population coroutine from the base window that is still running before the
        // grid is refilled.
        if(populating != null)
        {
            StopCoroutine(populating);
        }

        Utils.PopulateGrid(chips, itemGrid, (d, t) => 
        {
            if (d.title.Contains("CoinBundle"))
            {
                // Bundle amounts are recalculated from originalAmount on every fill, so switching
                // tabs again and again does not stack the reward calculation.
                d.amount = GeneralUtils.CalculateReward("IAPSoft", d.originalAmount);
            }
            else if (d.title.Contains("DoonieBundle"))
            {
                d.amount = GeneralUtils.CalculateReward("IAPThird", d.originalAmount);
            }

            StoreItem store = t.GetComponent<StoreItem>();
            store.Set(d);
            store.selectMessage = selectMessage;
            store.deselectMessage = deselectMessage;
            t.name = d.title;
        }, storeItemPrefab);
        itemGrid.repositionNow = true;
        scrollView.ResetPosition();

        // Nested tables are repositioned as well as the outer grid.
        foreach (UITable table in itemGrid.GetComponentsInChildren<UITable>())
        {
            table.repositionNow = true;
        }
    }

    /// <summary>
    /// Closing resets the tabs so hard is selected again.
    /// </summary>
    void OnClose()
    {
        Messenger.Broadcast("PopUILayer");
		softTab.Deselect();
		thirdTab.Deselect();
		hardTab.Select();
    }
}
