/*
 * Moves a Spine-animated boat from start to the hotel and later on to end, broadcasting
 * "BoatAppear", "BoatAtHotel" and "BoatLeavingHotel". Both moves are speed-based tweens, so speed
 * is distance per second and travel time grows with distance.
 */
using UnityEngine;
using DG.Tweening;

public class CriticBoat : HotelVehicle {

	protected virtual void Start () {
		// Every broadcast name is built from type, for example "BoatAtHotel".
		type = "Boat";
	}

	protected override void ToHotel ()
	{
		Messenger.Broadcast (string.Format ("{0}Appear", type));
		vehicle.gameObject.SetActive (true);
		vehicle.transform.position = start.position;
		vehicle.Reset ();
		vehicle.state.SetAnimation (0, "boat", true);
		DOTween.To (() => vehicle.transform.position, p => vehicle.transform.position = p, hotel.position, speed).SetSpeedBased (true).SetEase (Ease.OutQuad).OnComplete (()=>{
			AtHotel();
			Messenger.Broadcast (string.Format ("{0}AtHotel", type));
		});
	}

	protected override void AtHotel ()
	{
		vehicle.gameObject.SetActive (true);
		vehicle.transform.position = hotel.position;
	}

	protected override void ToEnd ()
	{
		Messenger.Broadcast (string.Format ("{0}LeavingHotel", type));
		// Departure waits 1.5 s, then eases in, matching the ease-out arrival.
		DOTween.To (() => vehicle.transform.position, p => vehicle.transform.position = p, end.position, speed).SetSpeedBased (true).SetDelay (1.5f).SetEase (Ease.InQuad).OnComplete(VehicleEnd);
	}

	protected override void VehicleEnd ()
	{
		vehicle.gameObject.SetActive (false);
	}
}
