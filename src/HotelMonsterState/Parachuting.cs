/*
 * A state in which a monster drops in by parachute. Enter starts the monster high above the
 * LandingPad object's x position and tweens it down onto the pad. When the tween starts, a
 * parachute prefab is spawned under the skeleton's parachute bone. On arrival the land animation
 * plays and the parachute fades out and is destroyed. When that animation completes, the monster
 * switches to Walking toward its parent's position.
 */
using UnityEngine;

using DG.Tweening;

using Spine.Unity;

namespace HotelMonsterState {
	public class Parachuting : HotelMonsterState.Base {
	
		HotelMonster _monster;
	    GameObject para;
		public Parachuting() {
		}

		public override void Enter( HotelMonster monster ) {

			HideCallout( monster );

	
	        // Sorting order 1001 for the monster; SpawnParachute places the chute one order below
	        // it.
	        monster.anim.GetComponent<Renderer>().sortingOrder = 1001;
			monster.anim.timeScale = 1;
			monster.SetAnimation( "parachute_idle", true );

	        Messenger.Broadcast("VipParachuteEntrance");
	        
	        Transform landingpad = GameObject.Find("LandingPad").transform;
	        // Starts at height 35 with z of 0, straight above the pad.
	        Vector3 initPos = new Vector3(landingpad.position.x, 35);
	
			monster.KillTween();
	
			monster.transform.position = initPos;
			// Speed-based at 3 units per second with a 0.1 second delay. A pad at y 0 gives a
			// 35-unit drop of about 11.7 seconds, eased by OutQuad.
			monster.walkTween = DOTween.To( () => { return monster.transform.position; }, p => monster.transform.position = p, landingpad.transform.position, 3 ).SetDelay( 0.1f ).SetSpeedBased().SetEase( Ease.OutQuad ).OnStart( () => {
	          SpawnParachute();
	        }
	          ).OnComplete( () => {
	        
				monster.SetAnimation( "parachute_land", false );
				monster.anim.state.Complete += OnLand;
	
	            tk2dSprite paraSprite = para.GetComponent<tk2dSprite>();
	            DOTween.ToAlpha( () => { return paraSprite.color; }, c => paraSprite.color = c, 0f, 0.67f ).SetEase(Ease.Linear).OnComplete( () => {
	                  Object.Destroy(para);
	                });
	        } );

			// Assigned before the delayed tween starts, so SpawnParachute can use _monster in
			// OnStart.
			_monster = monster;

			SkeletonUtility skeletonUtility = monster.anim.GetComponent<SkeletonUtility>();
			// Builds bone-following transforms so that the
			// SkeletonUtility-Root/root/body/parachute path exists when SpawnParachute searches
			// for it.
			skeletonUtility.SpawnHierarchy(SkeletonUtilityBone.Mode.Follow, true, true, true);
		}

	    private void SpawnParachute()
	    {
	        Transform chute = _monster.anim.transform.Find("SkeletonUtility-Root/root/body/parachute");
	        // If the bone transform is not found, no parachute object is created.
	        if(chute != null)
	        {
	            GameObject prefab = Resources.Load<GameObject>("Parachute");
	            para = Object.Instantiate(prefab);
	            para.transform.SetParent(chute);
	            para.transform.localPosition = Vector3.zero;
	            para.GetComponent<Renderer>().sortingOrder = _monster.anim.GetComponent<Renderer>().sortingOrder - 1;
	        }
	    }

		void OnLand( Spine.AnimationState state, int track, int loop ) {
		
			_monster.SetState( new HotelMonsterState.Walking( _monster.transform.parent.position ) );

			// Unsubscribes so the state change happens once.
			_monster.anim.state.Complete -= OnLand;
		}
	}
}
