/*
 * Handles the feed flow for an occupied room's monster. CheckStatus reads the current room's
 * occupant and, if hungry, remembers its kitchen menu and broadcasts how many meals of that
 * category are in stock. OnPressedFeed routes the feed press on the kitchen's state: locked, still
 * being built, or ready. It also marks the popup as owned here so Accept re-enables input only for
 * popups this class opened. The kitchen menu and rare-meal answers are served from the cached
 * monster.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class OccupiedUI : MonoBehaviour
{
    private HotelMonster currentMonster;
    private string kitchenMenu;
    private bool isMyConfirm;
    private BuildableServiceRoom kitchen;

    private void Awake ()
    {
        Messenger.AddListener("SelectOccupiedRoom", CheckStatus);
        Messenger.AddListener("PressedFeed", OnPressedFeed);
        Messenger.AddListener("CancelConfirm", Accept);

        Messenger.AddListener<string>("GetKitchenMenu", GetKitchenMenu);
        Messenger.AddListener<bool>("WantsRareMeal", WantsRareMeal);
    }

    public void CheckStatus ()
    {
        // Rooms that are not OccupiableRoom give null here, leaving the cached monster unchanged.
        OccupiableRoom r = Messenger.Request<GridObject>("GetCurrentRoom") as OccupiableRoom;

        if(r)
        {
            this.currentMonster = r.Occupant;
            if(this.currentMonster && this.currentMonster.IsHungry)
            {
                this.kitchenMenu = this.currentMonster.kitchenMenu;

                IEnumerable<MealData> meals = DatabaseAsset<MealData>.Where(m => m.category == this.kitchenMenu);

                // Sums stock over every meal in the monster's category; e.g. quantities 2, 0 and 5
                // broadcast "7".
                int sum = meals.Sum(m => m.Quantity);

                Messenger.Broadcast<string>("SetAvailableMeals", (sum).ToString());
            }
        }
    }

    /// <summary>
    /// Clearing the monster makes the next WantsRareMeal call re-run CheckStatus.
    /// </summary>
    private void OnDisable ()
    {
        this.currentMonster = null;
    }

    private void OnPressedFeed ()
    {
        // The kitchen is looked up by scene path once and cached for later presses.
        if(this.kitchen == null)
        {
            GameObject g = GameObject.Find("Rooms/Kitchen");
            this.kitchen = g.GetComponent<BuildableServiceRoom>();
        }

        if(!this.kitchen.Locked)
        {
            // A kitchen still under its first build at level 0 triggers a speed-up confirm priced
            // from its timer instead of the feed screen.
            if(this.kitchen.buildState == BuildState.BUILDING && this.kitchen.Level == 0)
            {
                int cost = this.kitchen.GetComponent<RealTimer>().SpeedUpCost;
                string desc = string.Format(Utils.Localize("AccelerateServiceRoom"), Utils.Localize(this.kitchen.roomData.title), cost);
                Messenger.Broadcast<ConfirmInfo>("ConfirmPopup", new ConfirmInfo(){
                    hard = cost,
                    title = Utils.Localize("ConfirmSpeedUp"),
                    desc = desc,
                    icon = "Hourglass_icon",
                    callback = this.kitchen.AccelerateBuild
                });
            }
            else
            {
                Messenger.Broadcast("OpenFeed");
                MealCategoryData d = this.currentMonster != null ? DatabaseAsset<MealCategoryData>.Get(this.currentMonster.kitchenMenu) : null;
            }
        }
        else
        {
            // A locked kitchen gets an alert asking the player to build it, with Accept as the
            // close callback.
            Messenger.Broadcast<string, string, string, EventDelegate.Callback>("AlertPopupCB", string.Format("{0} {1}", Utils.Localize("Build"), Utils.Localize("RoomKitchen")), Utils.Localize("BuildKitchen"), "Icon_kitchen",Accept);
        }
        // Set after every branch so the next Accept knows the popup came from here.
        this.isMyConfirm= true;
    }

    private string GetKitchenMenu()
    {
        return this.kitchenMenu;
    }
    private bool WantsRareMeal()
    {
        // With no cached monster, CheckStatus is run first; the answer is false if there is still
        // no monster.
        if(this.currentMonster == null)
        {
            this.CheckStatus();
        }
        return this.currentMonster != null && this.currentMonster.wantsRareMeal;
    }

    private void Accept ()
    {
        // Input is re-enabled only once per press, since the flag is cleared right after.
        if(this.isMyConfirm)
        {
            Messenger.Broadcast("EnableInput");
        }
        this.isMyConfirm= false;
    }

    private void Cancel ()
    {
        if(this.isMyConfirm)
            this.Accept();
    }
}
