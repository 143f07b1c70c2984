/*
 * Finishes at once. When the state is left and unlockOnExit is true, it broadcasts "UnlockDrag"
 * with the owner's PlayMakerFSM as argument.
 */
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
	[Tooltip("Prevent the camera from dragging"), ActionCategory("Camera")]
	public class LockDrag : FsmStateAction
	{
		public FsmBool unlockOnExit;

		public override void OnEnter()
		{
			base.Finish();
		}

		public override void OnExit()
		{
			if (this.unlockOnExit.Value)
			{
				Messenger.Broadcast<MonoBehaviour>("UnlockDrag", base.Owner.GetComponent<PlayMakerFSM>());
			}
			base.OnExit();
		}
	}
}
