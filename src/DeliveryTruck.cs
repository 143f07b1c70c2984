/*
 * Runs a delivery vehicle that drops off a collectable box at the hotel. ToHotel starts a trip
 * only while the vehicle isn't already showing. At the hotel the box appears one second before the
 * unload animation's length has passed, and the vehicle moves on when its next animation
 * completes. Tapping the box plays its collect animation, pays out the saved delivery rewards and
 * hides it. The static flags let other code see whether a delivery is under way or a box is
 * waiting.
 */
using System.Collections.Generic;
using UnityEngine;
using Spine.Unity;

public class DeliveryTruck : HotelVehicle {
	public SkeletonAnimation box;
	public static bool boxVisible;
	public static bool truckDelivering;
	
	protected override void Awake () {
		base.Awake ();
		box.transform.position = hotel.position;
		box.gameObject.SetActive (false);
		Messenger.AddListener ("BoxClick", OnBoxClick);
	}
	protected override void Start () {
		base.Start ();
	}

	protected override void ToHotel() {
		if (vehicle.gameObject.activeInHierarchy) {
			return;
		}
		truckDelivering = true;
		base.ToHotel ();
	}

	protected override void AtHotel() {
		base.AtHotel ();
		vehicle.state.Complete += ToEnd;
		// Schedules the box to show one second before the full length of the truck_unload
		// animation has passed.
		Invoke ("ShowBox", vehicle.skeleton.Data.FindAnimation ("truck_unload").Duration - 1f);
	}

	/// <summary>
	/// Unsubscribes itself after one call, so only the first completion sends the vehicle on.
	/// </summary>
	void ToEnd(Spine.AnimationState state, int x, int y) {
		ToEnd ();
		vehicle.state.Complete -= ToEnd;
	}
	protected override void VehicleEnd() {
		base.VehicleEnd ();
	}

	void OnBoxClick() {
		Messenger.Broadcast ("DeselectCurrentRoom");
		box.state.SetAnimation(0, "box_collect", false);
		box.state.Complete += HideBox;

		// The box pays the rewards saved under Delivery (type,key pairs from Reward.SendRewards)
		// and lists them in the delivery window.
		string saved = Messenger.Request<string, string>("GetString", "Delivery");
		if (!string.IsNullOrEmpty(saved)) {
			string[] pairs = saved.Split(',');
			List<Reward> rewards = new List<Reward>();
			// Entries are read in pairs, so four entries give two rewards, and a trailing odd
			// entry is skipped.
			for (int i = 0; i + 1 < pairs.Length; i += 2) {
				rewards.Add(new Reward(pairs[i], pairs[i + 1]));
				Reward.AddToInventory(pairs[i], pairs[i + 1]);
			}
			// The saved string is cleared and saved before the window opens, so the same rewards
			// aren't paid twice.
			Messenger.Broadcast<string, string>("SetString", "Delivery", string.Empty);
			Messenger.Broadcast("SaveData");
			Messenger.Broadcast<List<Reward>>("OpenDeliveryWindow", rewards);
		}
	}

	/// <summary>
	/// Default arguments let it be called directly as well as from the Complete event.
	/// </summary>
	void HideBox(Spine.AnimationState state=null, int x=0, int y=0) {
		box.gameObject.SetActive (false);
		box.state.Complete -= HideBox;
		boxVisible = false;
	}

	void ShowBox() {
		box.gameObject.SetActive (true);
		box.skeleton.SetToSetupPose ();
		box.state.SetAnimation (0, "box_idle", true);
		boxVisible = true;
		truckDelivering = false;
	}
}
