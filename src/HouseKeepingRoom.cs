/*
 * Runs a service room that produces a resource bundle over a real-time build and lets the player
 * rush it for hard currency through broadcast popups. DoMake starts a build in one of two ways
 * depending on firstTime. When it is set, the player first pays buildingBundle.cost through
 * "MakePurchase". When it is clear, the room switches to bundleToBuild with no purchase step.
 * AccelerateNewOrder clears the flag before showing its popup, so the popup's DoMake callback
 * takes the switch path.
 */
using UnityEngine;
using Rand = UnityEngine.Random;
using System;

public class HouseKeepingRoom : BuildableServiceRoom 
{
	/// <summary>
	/// While true, DoMake charges through "MakePurchase" and then builds. AccelerateNewOrder sets
	/// it false, and the private BuildResource sets it true again after each start.
	/// </summary>
	private bool firstTime = true;
	
	protected override void Start()
	{
		base.Start();
	}
	
	protected override void BuildComplete()
	{
		base.BuildComplete();
	}
	
	public override void AccelerateOccupant()
	{
		int h = realTimer.SpeedUpCost;
		string itemName = buildingBundle.LocalizedTitle;
		Messenger.Broadcast<ConfirmInfo>("ConfirmPopup", new ConfirmInfo
		                                 {
			hard = h, 
			title = Utils.Localize(resourceData.popupTitle), 
			desc = string.Format(Utils.Localize("AccelerateResource"), itemName),
			icon = "Hourglass_icon",
			callback = () =>
			{
                // The build is marked finished before collecting, then AcceptSpeedUp resets the
                // room to state None.
                resourceState = ResourceState.Complete;
				CollectResources();
				AcceptSpeedUp();
			}
		});
	}
	
	protected override void LoadResourceState()
	{
		base.LoadResourceState();

        // The progress bar is only restored when the save was taken mid-build.
        if (resourceState == ResourceState.Building)
        {
            SetProgessBar();
        }
	}
	
	private void BuildResource()
	{
		Messenger.Broadcast("HousekeepingStarted");
        // The build length comes from the bundle's seconds field.
        BuildResource(buildingBundle, TimeSpan.FromSeconds((double)buildingBundle.seconds));
		Messenger.Broadcast(broadcastMsg);		
		firstTime = true;
	}

    public override void BuildResource(AmenityResourceData.Bundle bundle, TimeSpan timeSpan)
    {
        base.BuildResource(bundle, timeSpan);
        SetProgessBar();
    }

    public override void SetProgessBar()
    {
        RarityData rd = DatabaseAsset<RarityData>.Get("basic");
        // The text colour always comes from the "basic" rarity, whatever the bundle is.
        Messenger.Broadcast<string, Color>("SetAccelProgressBarTextColour", buildingBundle.LocalizedTitle, rd.Colour);
    }

    public override void AccelerateNewOrder(AmenityResourceData.Bundle toBuild)
    {
        base.AccelerateNewOrder(toBuild);
        firstTime = false;
        Messenger.Broadcast<ConfirmInfo>("ConfirmPopup", new ConfirmInfo
        {
            soft = bundleToBuild.cost, 
            hard = realTimer.SpeedUpCost, 
            title = Utils.Localize("RushCleanSupplies"), 
            desc = string.Format(Utils.Localize("PopupBody"), buildingBundle.LocalizedTitle),
            icon = "Hourglass_icon",
            callback = DoMake
        });
    }
	
	public override void AcceptSpeedUp()
	{
		base.AcceptSpeedUp();
		
		// AcceptSpeedUp hides the callout, shows the contents and clears the state before
		// persisting with Save(true).
		Messenger.Broadcast("SaveData");
		
		resourceCallout.SetActive(false);
		
		ActivateContents(true);
		
		resourceState = ResourceState.None;
		
		Save(true);
	}

    public override void DoMake()
    {
        Messenger.Broadcast("DeselectCurrentRoom");

        if (firstTime)
        {
            firstTime = false;
            Messenger.Broadcast<ConfirmInfo>("MakePurchase", new ConfirmInfo
            {
                soft = buildingBundle.cost,
                callback = () =>
                {
                    BuildResource();
                }
            });
        }
        else
        {
            // The previous bundle is kept in oldBundle, and the queued bundleToBuild becomes the
            // one built, with no purchase step.
            oldBundle = buildingBundle;
            buildingBundle = bundleToBuild;
            BuildResource();
        }
    }

    protected override void CollectResources()
    {
        base.CollectResources();
        Messenger.Broadcast("HousekeepingCollected");
    }
}
