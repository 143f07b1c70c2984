using UnityEngine;
using System;
using System.Collections.Generic;
using Vectrosity;

/// <summary>
/// Moves each background layer by the camera's frame movement scaled per layer, giving depth.
/// </summary>
public class ParallaxManager : MonoBehaviour {

	public Transform cameraTransform;
	public float globalYSpeedFactor = 0.1f;
	
	public List<ParallaxLevel> parallaxLevels = new List<ParallaxLevel>();
	
	private bool parallaxEnabled;
	private Vector3 previousCameraPos = Vector3.zero;
	
	[Serializable]
	public class ParallaxLevel{
		public Transform parallaxBackground;
		
		public int depth;
		public float XspeedFactor;
		
	    public bool useParallax = true;
		
	}
	
	
	void Awake () {
		parallaxEnabled = true;
		Messenger.AddListener ("DisableParallax", DisableParallax);
		Messenger.AddListener ("EnableParallax", EnableParallax);
	}
		
	void Update () {
		// Resetting the reference on touch down keeps a camera jump between presses from shifting
		// the layers.
		if (Input.GetMouseButtonDown (0)) {
			previousCameraPos = cameraTransform.position;
		}
	}
	
	void LateUpdate () {
		
		
		////////////////// COMPUTE PARALLAX EFFECT ///////////////
		
		// if parallaxEnabled,
		// compute new parallax positions for each layer
		if (parallaxEnabled) {
			Vector3 currentCameraPos = cameraTransform.position;
			
			Vector3 distanceMoved = currentCameraPos - previousCameraPos;
			
			float currentMagnitude = distanceMoved.sqrMagnitude;
			if (!Mathf.Approximately (distanceMoved.sqrMagnitude, 0)) {
			
			// The frame distance is used directly;
			// camFrameMoved equals distanceMoved's x and y.
			float totalDistX = Mathf.Sqrt (currentMagnitude);
			
			Vector3 normalized = distanceMoved.normalized;

			Vector2 camFrameMoved = normalized * totalDistX;
			
			// Vertical movement uses one global factor for all layers; only horizontal speed
			// differs per level.
			float ySpeedFactor = camFrameMoved.y * globalYSpeedFactor;
			


			//now apply this movement to each layer of the parallax with factoring in the speed for that level
			
			foreach (ParallaxLevel level in parallaxLevels) {
				if (!level.useParallax) continue;
				Vector3 prevPos = level.parallaxBackground.position;
				
				Vector3 newPos = prevPos + new Vector3 (camFrameMoved.x * level.XspeedFactor, ySpeedFactor);
				
				level.parallaxBackground.position = newPos;
			}
			}
			//set current camera pos to be previous now that its all done
			previousCameraPos = currentCameraPos;
		}
	}

	void DisableParallax ()
	{
		parallaxEnabled = false;
	}
	

	void EnableParallax ()
	{
		previousCameraPos = cameraTransform.position;
		parallaxEnabled = true;		
	}
}
