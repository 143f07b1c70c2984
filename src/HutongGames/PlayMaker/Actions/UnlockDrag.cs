/*
 * Camera action that broadcasts UnlockDrag with the owner's PlayMakerFSM on entry and finishes; on
 * exit it calls the base OnExit only when lockOnExit is true.
 */
using UnityEngine;
using Beebyte.Obfuscator;

namespace HutongGames.PlayMaker.Actions
{
	[Obfuscation(Exclude = true, ApplyToMembers = true)]
	[ActionCategory("Camera")]
	[Tooltip("Prevent the camera from dragging")]
	public class UnlockDrag : FsmStateAction
	{
		public FsmBool lockOnExit;
		
		public override void OnEnter()
		{
			Messenger.Broadcast<MonoBehaviour>("UnlockDrag", Owner.GetComponent<PlayMakerFSM>());
			Finish();
		}

		public override void OnExit()
		{
			if(lockOnExit.Value)
			{
				base.OnExit();
			}
		}
	}
}
