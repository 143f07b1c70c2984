/*
 * A HotelVehicle that carries one monster, supplied through the SetLimoMonster message. The
 * monster is hidden, and its key picks the skin, which is the prefix of the animation names. After
 * the unload the monster reappears at the door and walks off. The limo leaves at once unless the
 * key is one of three.
 */
using UnityEngine;
using DG.Tweening;
using Spine.Unity;

public class Limo : HotelVehicle {

	public Transform door;

	HotelMonster monster;

	protected override void Awake() {
		
		base.Awake();

		Messenger.AddListener<HotelMonster>( "SetLimoMonster", SetMonster );
	}

	void SetMonster( HotelMonster m ) {
		
		monster = m;

		// Deactivate now, reveal after the unload.
		monster.gameObject.SetActive( false );

		if (monster.data.key == "mrcreeps") {
			skin = "limo_black";
		} else {
			skin = "limo";
		}
		// Resets the skeleton after the skin has changed, so later animation lookups use the new
		// name prefix.
		vehicle.Reset();
	}

	protected override void FinishedUnload( Spine.AnimationState state, int x, int y ) {
		
		base.FinishedUnload( state, x, y );

		if( monster != null ) {
		
			monster.gameObject.SetActive( true );
			monster.transform.position = door.position;

			monster.SetState(new HotelMonsterState.Walking(monster.transform.parent.position));

			// For these three keys the limo stays until the leave message arrives.
			if (monster.data.key != "mystery" && monster.data.key != "mrcreeps" && monster.data.key != "buddy")
			{
				ToEnd();
			}

			// Cleared so a later unload does not reveal the same monster again.
			monster = null;
		}


	}
}
