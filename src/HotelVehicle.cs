/*
 * A vehicle driven by three configurable message names: one drives it in, one snaps it to the
 * hotel and one sends it away. Driving in is held back until SceneFadedIn has arrived. Go
 * broadcasts "{type}Appear" and tweens from start to the hotel, timing the stop animation to end
 * on arrival. AtHotel then plays the unload animation, and when it completes the object's name
 * plus "UnloadComplete" is broadcast. ToEnd plays the start animation, then driving, moves to end
 * after 1.5 seconds and deactivates the vehicle.
 */
using UnityEngine;

using DG.Tweening;

using Spine.Unity;

/// <summary>
/// Hotel vehicle drives into place, unloads patrons, then leaves.
/// </summary>
public class HotelVehicle : MonoBehaviour {

	public SkeletonAnimation vehicle;
	public float speed;

	public Transform start;
	public Transform end;

	public Transform hotel;

	public string skin;

	public string toHotelMessage;
	public string atHotelMessage;
	public string leaveHotelMessage;

	protected string type;

	bool waitingForFadeIn;
	bool sceneFadedIn;

	protected virtual void Awake() {
		// Hidden until Go or AtHotel shows it.
		vehicle.gameObject.SetActive( false );

		Messenger.AddListener( toHotelMessage, ToHotel );
		Messenger.AddListener( atHotelMessage, AtHotel );
		Messenger.AddListener( leaveHotelMessage, ToEnd );

		Messenger.AddListener( "SceneFadedIn", OnFadedIn );
	}

	void OnDestroy() {
	
		Messenger.RemoveListener( toHotelMessage, ToHotel );
		Messenger.RemoveListener( atHotelMessage, AtHotel );
		Messenger.RemoveListener( leaveHotelMessage, ToEnd );
		Messenger.RemoveListener( "SceneFadedIn", OnFadedIn );
	}

	protected virtual void Start() {

		string first = skin.ToUpper();
		string second = skin;
		second = second.Remove( 0, 1 );

		// Capitalises the first letter of skin, so "limo" becomes "Limo" and the broadcast is
		// "LimoAppear".
		type = first[ 0 ] + second;
	}

	protected virtual void ToHotel() {
	
		if( sceneFadedIn ) {
		
			Go();
		}
		else {
			// Go is deferred until OnFadedIn.
			waitingForFadeIn = true;
		}
	}

	void OnFadedIn() {
		
		if( waitingForFadeIn ) {
		
			Go();
		}

		// After the first fade-in, later ToHotel calls start the drive at once.
		sceneFadedIn = true;
		waitingForFadeIn = false;
	}

	void Go() {
	
		Messenger.Broadcast( string.Format( "{0}Appear", type ) );
		
		vehicle.gameObject.SetActive( true );

		vehicle.transform.position = start.position;
		vehicle.Reset();
		vehicle.state.SetAnimation( 0, string.Format( "{0}_driving", skin ), true );

		Tweener tween = vehicle.transform.DOMove( hotel.position, speed ).SetSpeedBased().SetEase( Ease.OutQuad ).OnComplete( () => {
		
			AtHotel();

			Messenger.Broadcast( string.Format( "{0}AtHotel", type ) );
		} );

		Spine.Animation stop =  vehicle.state.Data.SkeletonData.FindAnimation( string.Format( "{0}_stop", skin ) );

		// The stop animation is scheduled to finish as the vehicle arrives. For 20 units at speed
		// 10 the drive takes 2 seconds, so a 0.5 second stop animation is started at 1.5 seconds.
		Invoke( "PlayStopAnimation", Vector3.Distance( start.position, hotel.position ) / speed - stop.Duration );
	}

	/// <summary>
	/// Reached either from the end of the drive tween or directly from the atHotel message, so it
	/// reactivates the vehicle and snaps it into place.
	/// </summary>
	protected virtual void AtHotel() {

		// Snap to the hotel position to begin unloading

		vehicle.gameObject.SetActive( true );
		vehicle.transform.position = hotel.position;
		vehicle.state.SetAnimation( 0, string.Format( "{0}_unload", skin ), false );
		vehicle.state.Complete += FinishedUnload;
	}

	protected virtual void ToEnd() {

		Messenger.Broadcast( string.Format( "{0}LeavingHotel", type ) );

		vehicle.state.SetAnimation( 0, string.Format( "{0}_start", skin ), false );
		// Every Complete event replays the looping drive animation until VehicleEnd removes this
		// handler.
		vehicle.state.Complete += PlayDrivingAnimation;

		vehicle.transform.DOMove( end.position, speed ).SetSpeedBased().SetDelay( 1.5f ).SetEase( Ease.InQuad ).OnComplete( () => {
		
			VehicleEnd();
		} );
	}

	protected virtual void VehicleEnd() {
	
		vehicle.state.Complete -= PlayDrivingAnimation;

		vehicle.gameObject.SetActive( false );
	}

	protected void PlayDrivingAnimation( Spine.AnimationState state, int x, int y ) {
	
		vehicle.state.SetAnimation( 0, string.Format( "{0}_driving", skin ), true );
	}

	protected void PlayStopAnimation() {
	
		vehicle.state.SetAnimation( 0, string.Format( "{0}_stop", skin ), false );
	}

	protected virtual void FinishedUnload( Spine.AnimationState state, int x, int y ) {
	
		// Removed first so the broadcast happens once per unload.
		vehicle.state.Complete -= FinishedUnload;

		Messenger.Broadcast( name + "UnloadComplete" );
	}
}
