/*
 * FSM action that sets the camera on a target with the follow flag true, zooms to the given value
 * over 1, always enables the cinematic camera, and finishes at once. The focusObjectTransform
 * field is not read here.
 */
using UnityEngine;
using HutongGames.PlayMaker;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory("Monsters/Cinematic")]
	public class FollowTarget : FsmStateAction
	{
		public FsmGameObject targetObject;

		public FsmFloat zoom;

		private Transform focusObjectTransform;

		
		public override void Reset()
		{
			base.Reset();
		}

		public override void OnEnter()
		{
			Messenger.Broadcast<GameObject, Vector3, float, bool>("SetCameraTarget", targetObject.Value, Vector3.zero, 1f, true);
			Messenger.Broadcast<float, float>("SetCameraZoom", zoom.Value, 1f);
			Messenger.Broadcast("ActivateCinematicCamera");
			
			Finish();
		}
	}
}
