/*
 * An Idle-derived monster state for a guest whose stay is over and who is waiting to be checked
 * out. On entry it shows the check-out callout and pulls the monster back into its hotel room if
 * it is parented elsewhere. It then walks the monster to the door and broadcasts messages about
 * notifications, intensity and readiness. While the state is active, Update keeps the sorting and
 * callout checks going, and a click or a room selection calls monster.CheckOut. On exit the
 * monster's timer info is dropped from the checked-in list and its notification is unscheduled.
 */
using System.Collections.Generic;
using UnityEngine;

namespace HotelMonsterState {
	public class CheckingOut : Idle {
	
		/// <summary>
		/// Fixed at construction and reported through IsHungry; OccupyingAmenity creates this state
		/// with false.
		/// </summary>
		bool isHungry;
	
		public CheckingOut( bool hungry ) {
		
			isHungry = hungry;
		}

		public override bool IsHungry {

			get {
			
				return isHungry;
			}
		}

		public override bool IsCheckingOut {

			get {
			
				return true;
			}
		}

		public override void Enter( HotelMonster monster ) {
			
			base.Enter( monster );

			ShowCallout( monster, "Icon_check_out" );

			monster.ActivateProgressBar( false );

			monster.Waypoint = monster.hotelRoom.waypoints;

			monster.hotelRoom.Save( false );
			monster.hotelRoom.SetAnimation( "occupied_enter" );

			// Kill the event timer
			monster.moveTimer.enabled = false;

			// A monster still parented to another object, such as an amenity room
			// (OccupyingAmenity parents it there), is moved back under its hotel room. It is
			// placed half a unit above the first waypoint, so the room needs at least one
			// waypoint. The room's dim object is also switched off, undoing the dim that
			// OccupyingAmenity switched on.
			if( monster.transform.parent != monster.hotelRoom.transform ) { 
			
				monster.transform.parent = monster.hotelRoom.transform;

				monster.Waypoint = monster.hotelRoom.waypoints;
				monster.transform.localPosition = monster.hotelRoom.waypoints[ 0 ].localPosition + Vector3.up * 0.5f;

				monster.RefreshSortingOrder();

				monster.hotelRoom.dim.SetActive( false );

			}

			monster.MoveToDoor();


			monster.progressBar.gameObject.SetActive( false );

			HotelState state = Messenger.Request<HotelState>( "GetCurrentState" );

			if( !monster.ignoreDuration ) {
			
				// Cancel any previous local notifications
				Messenger.Broadcast<int>( "UnscheduleLocalNotification", monster.timerInfo.notificationKey );
			}

			// Increase intensity so that a burger monster can move in
			Messenger.Broadcast<MonsterData>( "AddCheckOutMonsterIntensity", monster.data );

			// Always reset local notifications if deleted any notifications
			HotelMonster.ScheduleLocalNotifications();

			// DO THIS AS LATE AS POSSIBLE
			Messenger.Broadcast( string.Format( "{0}ReadyToCheckout", monster.data.name ) );
		}

		

		public override void Exit( HotelMonster monster ) {
			
			base.Exit( monster );
			
			// The timer info is null-checked because this state can exit for a monster that has
			// none.
			if( monster.timerInfo != null ) {

				HotelMonster.checkedInMonsters.Remove( monster.timerInfo );
	            Messenger.Broadcast<int>( "UnscheduleLocalNotification", monster.timerInfo.notificationKey );
			}
		}

		public override void Update( HotelMonster monster ) {
		
			if( monster.walking ) {
			
				monster.RefreshSortingOrder();
			}

			CalloutCheck( monster );
		}

		public override void Click( HotelMonster monster ) {
		
			// The RealTimer is stopped before CheckOut.
			monster.GetComponent<RealTimer>().enabled = false;

			monster.CheckOut();
		}

		/// <summary>
		/// Returns true only when the monster has a hotel room; in that case the callout is
		/// dismissed and checkout runs.
		/// </summary>
		public override bool RoomSelect( HotelMonster monster ) {
		
			if( monster.hotelRoom ) {

				monster.BloopCallout( false );
				monster.CheckOut();

				return true;
			}

			return false;
		}
	}
}
