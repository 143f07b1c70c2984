/*
 * A decorative room walker that starts random walks 0 to 4 whole seconds after Start (integer
 * Random.Range excludes 5). It maps "walking" to its "walk" animation and flips the skeleton to
 * face the x position of each walk target.
 */
using UnityEngine;

using Spine.Unity;

public class HotelPossum : RoomWalker {

	public SkeletonAnimation spine;

	void Update () {
	
		if( walking ) {
		
			RefreshSortingOrder();
		}
	}

	void Start() {
	
		moveTimer.Initialize( System.TimeSpan.FromSeconds( Random.Range( 0, 5 ) ), WalkToRandom );
	}

	public override void SetAnimation( string animName, bool loop ) {
	
		if( animName == "walking" ) {
		
			animName = "walk";
		}

		anim.loop = loop;
		anim.AnimationName = animName;
	}

	public override void WalkTo( Vector3 pos, float time, RoomWalkerSpace space = RoomWalkerSpace.Local, EventDelegate.Callback cb = null ) {
	
		base.WalkTo( pos, time, space, cb );

		anim.skeleton.FlipX = pos.x < transform.localPosition.x;
	}
}
