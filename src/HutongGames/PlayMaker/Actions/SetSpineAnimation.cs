/*
 * State action that restarts a Spine animation on track 0 of the target's SkeletonAnimation,
 * resets the skeleton pose and speed, and seeks to startTime.
 */
using UnityEngine;
using Beebyte.Obfuscator;

namespace HutongGames.PlayMaker.Actions
{
	[Obfuscation(Exclude = true, ApplyToMembers = true)]
	[ActionCategory("Tutorial")]
	public class SetSpineAnimation : FsmStateAction
	{
		public SkeletonDataAsset skeletonData;
		public FsmGameObject target;
		public FsmString animationName; 
		public FsmBool loop;
		public FsmFloat startTime;
		private SkeletonAnimation anim;

		public override void OnEnter()
		{
			// The component is cached after the first entry, so later entries keep using it even
			// if target changes.
			if(!anim)
			{
				anim = target.Value.GetComponent<SkeletonAnimation>();
			}
			
			anim.state.SetAnimation(0, animationName.Value, loop.Value);
			anim.skeleton.SetToSetupPose();
			anim.timeScale = 1f;
			// Time is set on the track entry that SetAnimation just created, so playback begins
			// startTime seconds in.
			anim.state.GetCurrent(0).Time = startTime.Value;
			
			Finish();
		}
	}
}
