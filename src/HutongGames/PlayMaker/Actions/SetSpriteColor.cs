/*
 * State action that sets a tk2dSprite's color once on entry, or reapplies it every frame while the
 * state is active when everyFrame is set.
 */
using UnityEngine;
using Beebyte.Obfuscator;

namespace HutongGames.PlayMaker.Actions
{
	[Obfuscation(Exclude = true, ApplyToMembers = true)]
	[ActionCategory("Animation")]
	[Tooltip("Sets the color of a tk2dSprite")]
	public class SetSpriteColor : FsmStateAction
	{
		[RequiredField]
		public FsmOwnerDefault gameObject;		
		
		[RequiredField]
		public FsmColor color;
		
		public bool everyFrame;
		
		private tk2dSprite sprite;
		
		public override void OnEnter()
		{
			// The sprite is looked up only once and then cached, so a different owner target is
			// not picked up on later entries.
			if(sprite == null)
			{
				var go = Fsm.GetOwnerDefaultTarget(gameObject);
				sprite = go.GetComponent<tk2dSprite>();
			}
				
			sprite.color = color.Value;
			
			// Not finishing when everyFrame is set keeps OnUpdate running, so changes to an
			// FsmColor variable are followed.
			if(!everyFrame)
			{
				Finish();
			}
		}

		public override void OnUpdate()
		{
			if(everyFrame)
			{
				sprite.color = color.Value;
			}
		}
	}
}
