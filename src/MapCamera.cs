/*
 * Moves the map camera to a target with an eased tween, choosing the wrapped copy of the target
 * when that copy is nearer, and can follow the target afterwards.
 */
using DG;
using DG.Tweening;

using UnityEngine;

public class MapCamera : CameraDrag
{
	public override void SetTarget(GameObject target, Vector3 offset, float time, bool follow)
	{
		// A null target only stops following and kills any running tween.
		followTransform = target != null ? target.transform : null;
		followOffset = offset;
		
		StopCoroutine("FollowTarget");
		
		// Killing without completing skips the old tween's OnComplete, so the input and camera
		// lock it held is released here.
		if (DOTween.Kill("CameraTarget", false) > 0)
		{
			Game.EnableInput(this);
			UnlockCamera(this);
		}
		
		if (target != null)
		{
			// Camera and input stay locked until the tween completes, or until a later call kills
			// it and unlocks them above.
			LockCamera(this);
			Game.DisableInput(this, true);
			
			//WrapAroundTargetOffset
			//If we go in for it when its wrapped, match with that wrap
			UnityEngine.Transform CameraTransform = mainCamera.transform;
			UnityEngine.Transform TargetTransform = target.transform;
			Vector3 WrapTargetPosition = Vector3.zero;
			Vector3 TargetPosition = target.transform.position;
			float NormalDistance = (CameraTransform.position - TargetTransform.position).magnitude;
			float WrapDistance = NormalDistance;
			
			// A camera right of x = 0 tries the target shifted by +Offset, otherwise by -Offset;
			// whichever of that copy and the real position is closer becomes the destination.
			if (mainCamera.transform.position.x > 0.0f)
			{
				WrapTargetPosition = TargetTransform.position + WrapAroundCam.Offset;
				WrapDistance = (CameraTransform.position - WrapTargetPosition).magnitude;
			}
			else if (CameraTransform.position.x <= 0.0f)
			{
				WrapTargetPosition = TargetTransform.position - WrapAroundCam.Offset;
				WrapDistance = (CameraTransform.position - WrapTargetPosition).magnitude;
			}
			if(WrapDistance < NormalDistance)
			{
				TargetPosition = WrapTargetPosition;
			}
			
			// The id lets a later SetTarget call find and kill this tween.
			followTween = DOTween.To(() => transform.position, x => transform.position = x, TargetPosition + offset, time).SetId("CameraTarget").SetEase(Ease.OutQuad).OnComplete(delegate()
			                        {
				if (follow)
				{
					StartCoroutine("FollowTarget");
				}
				
				Game.EnableInput(this);
				UnlockCamera(this);
			});
			
			if (follow)
			{
				StartCoroutine("TweenToTarget");
			}
		}
	}
}
