/*
 * FSM action that points the camera at a target object, shows the cinematic bars unless noBars is
 * set, and finishes in the same frame. The camera broadcast passes fixed values 1.5 and false.
 */
using UnityEngine;
using HutongGames.PlayMaker;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory("Monsters/Cinematic")]
	public class FocusTarget : FsmStateAction
	{
		public FsmGameObject targetObject;

		public FsmBool noBars;
		
		public override void Reset()
		{
			base.Reset();
		}

		public override void OnEnter()
		{
			Messenger.Broadcast<GameObject, Vector3, float, bool>("SetCameraTarget", targetObject.Value, Vector3.zero, 1.5f, false);

			if(!noBars.Value)
				Messenger.Broadcast("ActivateCinematicCamera");
			
			Finish();
		}

	}
}
