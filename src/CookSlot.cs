/*
 * Drives one cooking slot through the empty, queued, cooking and cooked states, and saves each
 * change as a comma-separated string under saveKey through the Messenger GetString, SetString and
 * SaveData messages. Initialize rebuilds the state from that string at load. Drop fills an empty
 * slot, either queued or cooking at once. StartCooking starts realTimer, OnCooked finishes the
 * meal, and Served empties the slot again. The saved string is "index,Q" while queued,
 * "index,stamp" while cooking, "index," once cooked, and empty when the slot is free.
 */
using UnityEngine;
using System;
using System.Text;
using System.Linq;

public class CookSlot : MonoBehaviour {

	public MealData meal;
	public string saveKey;

	public RealTimer realTimer;
	public GameObject progressBar;
	public TimeLabel timeLabel;
	public UISprite icon;
	public GameObject queuedIndicator;
	
	/// <summary>
	/// Only Initialize, Drop, StartCooking, OnCooked and Served change this; other code reads it
	/// through TestState.
	/// </summary>
	CookState state;
	/// <summary>
	/// Shared buffer for the save strings; every writer clears it with Length = 0 before appending.
	/// </summary>
	StringBuilder sb = new StringBuilder(32);
	
	/// <summary>
	/// Picks the state from the length of the second saved field: length 0 means cooked, length 1
	/// means queued, and anything longer is a timer stamp. The timer argument is read only for a
	/// queued slot. realTimer is disabled before it is returned in every branch.
	/// </summary>
	public RealTimer Initialize (RealTimer timer)
	{
		string saveData = Messenger.Request<string, string>("GetString", saveKey);
		
		if (string.IsNullOrEmpty(saveData)) {
			state = CookState.EMPTY;
		} else {
			string[] split = saveData.Split(',');
			
			// The first field is the meal index, matched against MealData.index in the database.
			int mealIndex = int.Parse(split[0]);
			
			meal = DatabaseAsset<MealData>.Where(m => m.index == mealIndex).FirstOrDefault();
			
			icon.spriteName = meal.icon;
			icon.MakePixelPerfect();
			icon.gameObject.SetActive(true);

			string cookState = split[1];
			if (cookState.Length == 0) {
				state = CookState.COOKED;
				Messenger.Broadcast("MealCooked", this);
			} else if (cookState.Length == 1) {
				// A queued meal starts once the given timer has completed, and that timer's end
				// time becomes this slot's start stamp. For example, a timer started at 10:00 for
				// 15 minutes gives this meal a cooking start of 10:15.
				if (timer.IsComplete) {
					// Start cook
					DateTimeOffset endTime = timer.startTime + timer.Duration;
					state = CookState.COOKING;
					realTimer.Initialize(TimeSpan.FromMinutes(meal.minutes), OnCooked, endTime.ToString());
					timeLabel.SetTimer(realTimer);
					progressBar.SetActive(true);
				} else {
					// Queued
					state = CookState.QUEUED;
					queuedIndicator.SetActive(true);
				}
			} else {
				state = CookState.COOKING;
				realTimer.Initialize(TimeSpan.FromMinutes(meal.minutes), OnCooked, cookState);
				timeLabel.SetTimer(realTimer);
				progressBar.SetActive(true);
			}
		}
		
		// This is registered on every Initialize, and HidePreview only acts while the slot is
		// still empty.
		Messenger.AddListener("MealReleased", HidePreview);
		realTimer.enabled = false;
		
		return realTimer;
	}
	
	public bool TestState (CookState _state)
	{
		return state == _state;
	}
	
	public void ShowPreview(string spriteName)
	{
		icon.spriteName = spriteName;
		icon.alpha = 0.5f;
		icon.MakePixelPerfect();
		icon.gameObject.SetActive(true);
	}
	
	public void HidePreview()
	{
		if (TestState(CookState.EMPTY)) {
			icon.gameObject.SetActive(false);
			icon.alpha = 1f;
		}
	}
	
	/// <summary>
	/// Only an empty slot accepts a meal; otherwise Error is broadcast and nothing changes. The
	/// meal's quantity drops by one before it is queued or cooked.
	/// </summary>
	public void Drop(MealData _meal, bool queued)
	{
		if (TestState(CookState.EMPTY)) {
			meal = _meal;
			icon.spriteName = meal.icon;
			icon.alpha = 1f;
			icon.MakePixelPerfect();
			icon.gameObject.SetActive(true);
			
			sb.Length = 0;
			
			meal.ModifyQuantity(-1);
			
			
			if (queued) {
				state = CookState.QUEUED;
				queuedIndicator.SetActive(true);
				sb.AppendFormat("{0},Q", meal.index);
				Save(sb.ToString());
			} else {
				StartCooking();
			}
			
			Messenger.Broadcast("DroppedMeal");
		} else {
			Messenger.Broadcast("Error");
		}
	}
	
	public void StartCooking()
	{
		sb.Length = 0;
		
		state = CookState.COOKING;
		
		Messenger.Broadcast("StartedCooking");
		
		realTimer.Initialize(TimeSpan.FromMinutes(meal.minutes), OnCooked);
		timeLabel.SetTimer(realTimer);
		progressBar.SetActive(true);
		queuedIndicator.SetActive(false);
		
		// TimeStamp is read after Initialize, and at load Initialize passes this saved stamp back
		// to realTimer as its third argument.
		sb.AppendFormat("{0},{1}", meal.index, realTimer.TimeStamp);
		Save(sb.ToString());
	}
	
	void OnCooked (RealTimer timer)
	{
		// The guard makes any repeat call do nothing, so only the first of the timer callback and
		// SpeedUp has an effect.
		if (!TestState(CookState.COOKING)) {
			return;
		}
		
		progressBar.SetActive(false);
		
		state = CookState.COOKED;
		Messenger.Broadcast("MealCooked", this);
		Messenger.Broadcast("FinishedCooking");
		
		sb.Length = 0;
		// The trailing comma leaves an empty second field, which Initialize reads as cooked.
		sb.AppendFormat("{0},", meal.index);
		Save(sb.ToString());

		Messenger.Broadcast("PopUI");
	}
	
	public void Served()
	{
		state = CookState.EMPTY;
		icon.gameObject.SetActive(false);
		Messenger.Broadcast("MealServed", this);
		Messenger.Broadcast("FedMonster");
		Messenger.Broadcast("EnableInput");
		Messenger.Broadcast("Unfocus");
		
		Save(string.Empty);
	}
	
	private void Save (string value)
	{
		Messenger.Broadcast("SetString", saveKey, value);
		Messenger.Broadcast("SaveData");
	}
	
	void OnClick ()
	{
		if (TestState(CookState.COOKING)) {
			// Costs 1 hard currency per started 5 minutes; e.g. 12 minutes left gives 12/5+1 = 3.
			// Remaining.TotalMinutes includes hours, so 1h10m counts as 70 minutes.
			int hard = (int)realTimer.Remaining.TotalMinutes/5 + 1;

            Messenger.Broadcast("CookAccelerateConfirm");
            // SpeedUp is handed to the popup as its callback instead of being called here; it
            // finishes the meal through OnCooked.
            Messenger.Broadcast("ConfirmPopup", new ConfirmInfo {
				hard = hard,
				title = Utils.Localize("ConfirmSpeedUp"),
				desc = Utils.Localize("ConfirmSpeedUpDesc"),
				icon = "Hourglass_icon",
				callback = SpeedUp
			});
		}
	}
	
	void SpeedUp()
	{
		OnCooked(realTimer);

        Messenger.Broadcast("OpenKitchen");
    }
}
