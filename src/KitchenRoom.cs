/*
 * Cooks meals of a chosen category and rarity tier over a real-time timer and grants them on
 * collection. DoMake parks the order in the queue fields and asks for a purchase, and the
 * callback, StartMakingMeal, passes it to BuildResource. BuildResource records the order as
 * current and old, sets state Building, schedules a notification, starts the timer with
 * EndResourceBuild as its end callback, sets jimmy cooking and saves. SubSave and SubLoad persist
 * the make's unlockLevel, the category index and the metJimmy flag, in that order. The overlay
 * shows how many meals exist for the current meal time.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Linq;
using System.Collections.Generic;
using Debug = UnityEngine.Debug;
using Rand = UnityEngine.Random;

public class KitchenRoom : BuildableServiceRoom
{
	public KitchenWindow window;
	public tk2dBaseSprite overlayBg;
	public tk2dSprite overlayIcon;
	public bool metJimmy;
	public RoomWalker jimmy;

	public KitchenWindow.MakeCost currentMake;
	public MealCategoryData category;

	/// <summary>
	/// Copies of the last started order. CollectResources reads these while a build is running.
	/// </summary>
	private KitchenWindow.MakeCost oldMake;
	private MealCategoryData oldCategory;

	/// <summary>
	/// These hold the order between DoMake and the purchase callback, which takes no arguments.
	/// </summary>
	private KitchenWindow.MakeCost queueMake;
	private MealCategoryData queueCat;

	public KitchenWindow.MakeCost OldMake {
		get { return oldMake; }
		set 
		{
			// A null value is ignored, so the previous copy stays. Otherwise each field is copied
			// into this room's own instance rather than keeping the caller's reference.
			if(value != null)
			{
				if(oldMake == null)  oldMake = new KitchenWindow.MakeCost();
				oldMake.amount = value.amount;
				oldMake.cost = value.cost;
				oldMake.rarity = value.rarity;
				oldMake.time = value.time;
				oldMake.unlockLevel = value.unlockLevel;
			}
		}
	}

	public MealCategoryData OldCategory {
		get { return oldCategory; }
		set 
		{ 
			if(value != null)
				oldCategory = value; 
		}
	}

	#region Virtual Functions
	protected override TimeSpan ResourceBuildSeconds
	{
		get
		{
			if (currentMake != null) 
			{
				return System.TimeSpan.FromSeconds((double)currentMake.time);
			}
			
			// When no make is set, the result is TimeSpan.MinValue rather than zero.
			return System.TimeSpan.MinValue;
		}
	}

	protected override void Start()
	{
		base.Start();
		
		Messenger.AddListener("FedMonster", CheckMealTime);
		
		// The overlay refreshes when a monster is fed and also every 5 seconds, starting after 5
		// seconds.
		InvokeRepeating("CheckMealTime", 5, 5);
		
		jimmy.SetWayPoints(waypoints);

	    Messenger.AddListener("OnBaseLayer", Undim);
	}
	
	protected override void LoadResourceState()
	{
		// With no saved timestamp there is no build to restore.
		if(string.IsNullOrEmpty(timestamp)) 
			return;
		
		switch(resourceState)
		{
			case ResourceState.Building:
				string itemName = string.Format(Utils.Localize("NotificationResourceBuilt"), Utils.Localize(roomData.Title), Utils.Localize(category.Title));
			    // Passing the saved timestamp resumes the timer, and the notification is
			    // rescheduled for only the remaining seconds.
			    realTimer.Initialize(TimeSpan.FromSeconds(currentMake.time), EndResourceBuild, timestamp, true);
				notificationKey = Messenger.Request<int, string, float, bool>("ScheduleLocalNotification", itemName, (float)realTimer.Remaining.TotalSeconds, false);
				InitResourceBuilding();				
				jimmy.KillTween();
				jimmy.SetAnimation("cooking", true);				
				SetProgessBar();
				break;
				
			case ResourceState.Complete:
				// A build that finished while the game was closed is ended at once, and jimmy goes
				// back to idling.
				EndResourceBuild(null);
				jimmy.anim.Reset();
				jimmy.SetAnimation("idle", true);
				jimmy.Wander(null);
				break;
		}		
	}
	
	protected override void CollectResources()
	{		
		collectParticles.transform.position = transform.position;
		collectParticles.Play();

		IEnumerable<MealData> validMeals = null;
		int amt = 0;
		
		// While a build is running, the meals come from the previous order in the old copies;
		// otherwise they come from the current order.
		if (IsBuildingResource()) 
		{
			validMeals = DatabaseAsset<MealData>.All.Where(m => 
			                                     m.include && m.category == oldCategory.key && m.rarity == oldMake.rarity).ToList();
			amt = oldMake.amount;
		} else 
		{
			validMeals = DatabaseAsset<MealData>.All.Where(m => 
			                                     m.include && m.category == category.key && m.rarity == currentMake.rarity).ToList();
			amt = currentMake.amount;
		}
		
		// Meals the player has none of are picked first. Each pick moves that meal to the non-zero
		// list, so it cannot be drawn from the zero list again. For example, with amt 3 and zero
		// list {A, B}, A and B are granted in random order, and the third meal is drawn at random
		// from the non-zero list, which now includes both.
		List<MealData> nonZeroQuantityMeals = validMeals.Where(m => m.Quantity > 0).ToList();
		List<MealData> zeroQuantityMeals = validMeals.Where(m => m.Quantity == 0).ToList();

		for (int i = 0; i < amt; i++) {
			MealData newMeal = null;
			if (zeroQuantityMeals.Count > 0) {
				newMeal = Utils.GetRandom(zeroQuantityMeals);
				nonZeroQuantityMeals.Add(newMeal);
				zeroQuantityMeals.Remove(newMeal);
			} else {
				newMeal = Utils.GetRandom(nonZeroQuantityMeals);
			}

			newMeal.ModifyQuantity(1);
			Messenger.Broadcast("MealMade", newMeal);

			UnityEngine.Debug.Log(string.Format("Received {0}: {1}", category, newMeal.key));
		}
				
		OnResourceChanged(null);
		Messenger.Broadcast("CollectMeal");
		// The floating label shows amt with the category icon.
		Messenger.Broadcast("SpawnFloatFadeAway", FloatToUI.Type.Other, amt, category.icon, gameObject);
	}
	
	public override void AccelerateOccupant()
	{
		Messenger.Broadcast<ConfirmInfo>("ConfirmPopup", new ConfirmInfo
		                                 {
			hard = realTimer.SpeedUpCost, 
			title = Utils.Localize("RushJimmy"),
			desc = string.Format(Utils.Localize("AccelerateFood"), Utils.Localize(category.title)), 
			icon = "Hourglass_icon",
			callback = () =>
			{
				resourceState = ResourceState.Complete;
				CollectResources();
				AcceptSpeedUp();
				// The rush completes, collects and resets the room, then closes the window.
				window.Close();
			}
		});
	}
	
	public void AccelerateNewOrder(KitchenWindow.MakeCost mc)
	{
		Messenger.Broadcast<ConfirmInfo>("ConfirmPopup", new ConfirmInfo{
				hard = realTimer.SpeedUpCost, 
				title = Utils.Localize(resourceData.popupTitle), 
				desc = string.Format(Utils.Localize("PopupBodyKitchen"), Utils.Localize(oldCategory.title)), 
				icon = "Hourglass_icon",
				callback = () =>
				{
					// The previous order is collected and the room reset before the new make
					// starts with the window's current category. DoMake still asks for the
					// purchase.
					CollectResources();
					AcceptSpeedUp();
					DoMake(mc, window.Category);
				}
			});
	}
	
	public void DoMake(KitchenWindow.MakeCost mc, MealCategoryData cat)
	{
		queueMake = mc;
		queueCat = cat;
				
		Messenger.Broadcast<ConfirmInfo>("MakePurchase", new ConfirmInfo{soft = mc.cost, callback = StartMakingMeal});
	}
	
	private void StartMakingMeal()
	{
		BuildResource(queueMake, queueCat);
	}

	public override void AcceptSpeedUp(){
		
		base.AcceptSpeedUp();
		
		Messenger.Broadcast("SaveData");
		
		resourceCallout.SetActive(false);
		
		// Unlike the base flow, this also clears buildingBundle.
		buildingBundle = null;
		
		ActivateContents(true);
		
		resourceState = ResourceState.None;
		
		Save(true);
	}

	private void CheckMealTime()
	{
		OnResourceChanged(null);
	}
	
	protected override void SubSave()
	{
		// This appends ",unlockLevel,categoryIndex,y|n", writing -1 for a missing make or
		// category. For example, unlockLevel 2, index 0 and met gives ",2,0,y".
		saveData.AppendFormat(",{0},{1},{2}",
		                       currentMake == null ? -1 : currentMake.unlockLevel,
		                       category == null ? -1 : category.index,
		                       metJimmy ? 'y' : 'n');
	}
	
	protected override void SubLoad(IEnumerator<string> se)
	{
		se.MoveNext();
		int uLevel = int.Parse(se.Current);
		// This reads in the same order SubSave writes. An unlockLevel of 2 maps to makeCosts[1],
		// while 0 or -1 gives no make.
		currentMake = uLevel > 0 ? window.makeCosts[uLevel-1] : null;
		OldMake = currentMake;
		
		se.MoveNext();
		int c = int.Parse(se.Current);
		category = c >= 0 ? DatabaseAsset<MealCategoryData>.Get(c) : null;
		OldCategory = category;
		window.Category = category;
		
		se.MoveNext();
		metJimmy = se.Current == "y";
	}
	
	protected override void OnResourceChanged(ConsumableData d)
	{
		// This local shadows the category field. It is the meal-time key, and the count sums
		// Quantity over all meals with that category, with a red background when the sum is zero.
		string category = DayCycle.MealTime;
		int amount = DatabaseAsset<MealData>.Where(m => m.category == category).Sum(m => m.Quantity);
		
		overlayText.text = amount.ToString();
		overlayBg.SetSprite(amount > 0 ? "room_rate" : "room_rate_red");
		overlayIcon.SetSprite(string.Format("Icon_{0}", category));
	}	
	#endregion

	public void BuildResource(KitchenWindow.MakeCost mc, MealCategoryData cat)
	{
		Messenger.Broadcast("StartMeal");
		
		// The order is stored both as current and as old copies before the state changes to
		// Building.
		category = cat;
		OldCategory = category;
		currentMake = mc;
		OldMake = currentMake;
		
		resourceState = ResourceState.Building;
		Messenger.Broadcast("BuildingResource");
		
		string itemName = string.Format(Utils.Localize("NotificationResourceBuilt"), Utils.Localize(roomData.Title), Utils.Localize(cat.Title));
		// The notification is scheduled with the full make time, because this is a fresh start.
		notificationKey = Messenger.Request<int, string, float, bool>("ScheduleLocalNotification", itemName, mc.time, false);
		// A null timestamp starts the timer fresh, unlike the resume in LoadResourceState.
		realTimer.Initialize(TimeSpan.FromSeconds(currentMake.time), EndResourceBuild, null, true);
		InitResourceBuilding();
		
		jimmy.KillTween();
		jimmy.SetAnimation("cooking", true);
		SetProgessBar();
		
		Save(true);
	}
	
	public override void SetProgessBar()
	{
		// Outside a build, the bar text is blanked and no colour is set.
		if(resourceState != ResourceState.Building)
		{
			Messenger.Broadcast("SetAccelProgressBarText", string.Empty);
			return;
		}
		
		RarityData rd = DatabaseAsset<RarityData>.Get(currentMake.rarity);
		Messenger.Broadcast("SetAccelProgressBarTextColour", Utils.Localize(category.title), rd.Colour);
	}	
	
	void SetCurrentMealColour()
	{
	}

	void SetCurrentMealName()
	{
	}

	protected override void Undim()
	{
		base.Undim();
	}

	protected override void EndResourceBuild(RealTimer rt = null)
	{
		// Jimmy stops cooking and wanders before the base class completes the build.
		jimmy.anim.Reset();
		jimmy.Wander(null);
		base.EndResourceBuild(rt);
	}
}
