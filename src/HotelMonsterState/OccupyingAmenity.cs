/*
 * An Idle-derived state for a monster spending time inside an amenity room. Enter hooks TimeUp
 * into the monster's RealTimer, starts the fade-out and move-in tween, picks a random stay length
 * and listens for upgrades of this room. Two exits compete. Update counts idle time and, once it
 * passes the duration, walks the monster to the door and sets it back to CheckedIn. TimeUp walks
 * it out into CheckingOut(false) instead. The checkingOut flag lets only the first of these run.
 * Exit kills the sequence, unhooks both listeners and broadcasts MonsterExit plus the room's save
 * key.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;

using Spine.Unity;
using DisableLogging;


/// <summary>
/// Monster is hanging out in this amenity. Will return to non-occupying state after
/// max duration is met.
/// </summary>
namespace HotelMonsterState {

	public class OccupyingAmenity : Idle {

		/// <summary>
		/// Seconds accumulated from Time.deltaTime since Enter.
		/// </summary>
		float idleTime;
		float duration; // Max duration
		
		AmenityResourceData resourceData;

		Vector3 oldPosition;
		/// <summary>
		/// Kept from Enter (and PlayEmotion) for the callbacks that receive no monster argument.
		/// </summary>
		HotelMonster me;
		AmenityRoom room;
		
		bool walking = true;
		bool checkingOut;
		

		RealTimer timer;


		/// <summary>
		/// The animation time scale saved by PlayEmotion and restored by ResumeWalk.
		/// </summary>
		float prevTimeScale;

		public OccupyingAmenity( AmenityRoom _room ) {
		
			room = _room;
			// Looks up the amenity's resource data by the room's amenityResourceKey.
			resourceData = DatabaseAsset<AmenityResourceData>.Get( room.roomData.amenityResourceKey );
		}

		public override void Enter( HotelMonster monster ) {
		
			base.Enter( monster );

			me = monster;

			oldPosition = monster.transform.localPosition;
			monster.ResetReachedDoor();
			monster.moveTimer.IsActive = true;
			monster.alwaysMove = true;

			timer = monster.gameObject.GetComponent<RealTimer>();

			timer.AddCallback( TimeUp );

			DoEnter( monster );

			// Get a random duration
			duration = Random.Range( room.minOccupyTime, room.maxOccupyTime );

			// Listen
			Messenger.AddListener<string>( "BeginAmenityUpgrade", LeaveOnUpgrade );
		}

		public override bool InAmenity {
		
			get {
			
				return true;
			}
		}

		void DoEnter( HotelMonster monster ) {
		
			// When the room is already upgrading, no tween is queued and the monster stays where
			// it is.
			if( room.Upgrading ) {
			
				return;
			}

			monster.sequence.Append( DOTween.To( () => { return monster.anim.skeleton.A; }, x => monster.anim.skeleton.A = x, 0, 2 ).OnComplete( () => {
			
				// The tween can finish after the room or monster has been destroyed, so the
				// callback checks both first.
				if( room == null || monster == null ) {
				
					return;
				}

				if( room.Upgrading ) {
				
					// Leave amenity to be rerolled
					monster.SetState( new HotelMonsterState.CheckedIn() );
					return;
				}

				monster.KillTween();
				
				monster.sequence.Append( DOTween.To( () => { return monster.anim.skeleton.A; }, x => monster.anim.skeleton.A = x, 1f, 2 ) );
				
				// Runs only once the monster is fully faded. It is reparented and placed inside
				// the room, sorted and registered with EnterRoom while alpha tweens back to 1.
				monster.transform.parent = room.transform;
				// Places the monster slightly below the room's world position.
				monster.transform.position = room.transform.position + Vector3.down * 0.2f;
				
				SetSortingOrderBasedOnState();
				
				monster.EnterRoom( true, room );

				monster.hotelRoom.dim.SetActive( true );
			} ));

	

			// Unit per second
			monster.sequence.SetSpeedBased( true );
			monster.sequence.SetEase( Ease.Linear );
		}

		public override void SetSortingOrderBasedOnState() {
		
			if( me != null ) {
			
				// Offsets 10000 above the room's base order. Nothing happens until Enter sets me.
				me.SetSortingOrder( room.BaseSortingOrder + 10000 );
			}
		}

		void TimeUp( RealTimer timer ) {

			// Once a departure has begun, a later timer tick is ignored.
			if( checkingOut ) {

				return;
			}

			checkingOut = true;

			me.ResetReachedDoor();
			me.WalkToDoor();

			me.StartCoroutine( MoveToDoorToCheckOut( me ) );



			me.moveTimer.IsActive = false;

			// The callback removes itself, so the timer triggers departure only once.
			timer.RemoveCallback( TimeUp );
		}

		public override void Update( HotelMonster monster ) {
		
			// Called every frame, so the callout stays hidden for the whole stay.
			HideCallout( me );

			idleTime += Time.deltaTime;

			if( idleTime > duration && !checkingOut ) {
			
				checkingOut = true;

				// Walk
				walking = true;

				monster.ResetReachedDoor();
				monster.WalkToDoor();
				// ResetReachedDoor above clears any earlier arrival, so this wait cannot end at
				// once.
				monster.StartCoroutine( MoveToDoor( monster ) );

				monster.moveTimer.IsActive = false;
			}
			
			monster.RefreshSortingOrder();
		}

		IEnumerator MoveToDoor( HotelMonster monster ) {
		
			// The coroutine polls once per frame until the door is reached, then hands the monster
			// back to CheckedIn.
			while( !monster.ReachedDoor ) {
			
				yield return null;
			}

			// Leave amenity to be rerolled
			monster.SetState( new HotelMonsterState.CheckedIn() );
		}

		IEnumerator MoveToDoorToCheckOut( HotelMonster monster ) {
		
			while( !monster.ReachedDoor ) {
			
				yield return null;
			}

			monster.SetState( new HotelMonsterState.CheckingOut( false ) );
		}

		void LeaveOnUpgrade( string roomKey ) {
		
			// The broadcast key is compared with this room's key, so upgrades of other rooms are
			// ignored.
			if( room.roomData.key == roomKey ) {
			
				me.SetState( new HotelMonsterState.CheckedIn() );
			}
		}


		public override void Exit( HotelMonster monster ) {

			DoExit( monster );

			Messenger.RemoveListener<string>( "BeginAmenityUpgrade", LeaveOnUpgrade );

			timer.RemoveCallback( TimeUp );

			// Broadcast for room object to respond
			Messenger.Broadcast<HotelMonster>( string.Format( "MonsterExit{0}", room.saveKey ), monster );
		}

		void DoExit( HotelMonster monster ) {
		
			monster.sequence.Kill();
		}



		/// <summary>
		/// Overriding for re-rolling event emotes.
		/// </summary>
		/// <param name="monster">Monster.</param>
		/// <param name="anim">Animation name.</param>
		public override void PlayEmotion( HotelMonster monster, string anim ) {
		
			me = monster;

			string ogName = me.anim.AnimationName;
			// Strips the monster name and one more character from the current animation name. For
			// a monster named "bob" playing "bob_walk", the result is "walk", which is chained to
			// play after the emote.
			ogName = ogName.Remove( 0, me.monsterName.Length + 1 );
			me.walkTween.Pause();
			me.SetAnimationChain( anim, ogName );

			// The handler is added per emote and removed inside ResumeWalk, so each emote resumes
			// the walk tween once and restores the saved time scale.
			me.anim.state.Complete += ResumeWalk;

			prevTimeScale = me.anim.timeScale;			
			me.anim.timeScale = 1;
		}

		void ResumeWalk( Spine.AnimationState state, int trackIndex, int loopCount ) {
		
			me.anim.state.Complete -= ResumeWalk;

			me.walkTween.Play();

			me.anim.timeScale = prevTimeScale;
		}
	}
}
