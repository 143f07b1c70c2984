/*
 * Runs a letterbox cinematic mode on request through the Messenger. "ActivateCinematicCamera"
 * disables the UICamera components captured in Start, broadcasts "DisableDrag", enables this
 * Camera and grows the upper and lower bars to full height. "DeactivateCinematicCamera" shrinks
 * the bars, and once the lower bar's tween finishes it reverses all of that and deactivates the
 * GameObject. Other objects can get this instance by sending a callback on
 * "GetCinematicCameraReference".
 */
using UnityEngine;
using DG.Tweening;

public class CinematicCamera : MonoBehaviour
{
	public Transform upperScreen;
	public Transform lowerScreen;
	public float animationsTime = 0.5f;
	public bool cinematicsInProgress = false;
	public GameObject followTarget;
	Transform cachedTransform;
	/// <summary>
	/// Flips at the start of each transition, while cinematicsInProgress stays true until the
	/// closing tween has finished.
	/// </summary>
	public static bool IsCinematic = false;
	bool cinematicToggle = false;
	UICamera[] uiCams;
	CameraDrag cameraDrag;
	
	public delegate void CinematicsCompleteEvent();

	void Awake ()
	{
		cachedTransform = gameObject.transform;
		// Bars start collapsed to zero height and the camera starts disabled, so nothing shows
		// until activation.
		upperScreen.localScale = new Vector3 (1f, 0f, 1f);
		lowerScreen.localScale = new Vector3 (1f, 0f, 1f);
		Messenger.AddListener("ActivateCinematicCamera", ActivateCinematicCamera);
		Messenger.AddListener("DeactivateCinematicCamera", DeactivateCinematicCamera);
		Messenger.AddListener<Callback<CinematicCamera>> ("GetCinematicCameraReference", PassCinematicCameraReference);
		gameObject.GetComponent<Camera>().enabled = false;
	}
	
	// Use this for initialization
	void Start ()
	{
		// Captured once, so UICamera components created after Start are not toggled by activation
		// or deactivation.
		uiCams = FindObjectsOfType<UICamera> ();
	}
		
	void ActivateLetterBox ()
	{
		gameObject.SetActive (true);
		upperScreen.DOScaleY (1f, animationsTime);
		lowerScreen.DOScaleY (1f, animationsTime);
		IsCinematic = true;
	}

	void DeactivateLetterBox ()
	{
		upperScreen.DOScaleY (0f, animationsTime);
		// Only the lower bar's tween carries the completion callback; both bars use the same
		// duration, so they finish together.
		lowerScreen.DOScaleY (0f, animationsTime).OnComplete (OnDeactivateFinish);
		IsCinematic = false;
	}

	void ActivateCinematicCamera ()
	{
		foreach (UICamera cam in uiCams) {
			cam.enabled = false;
		}
		Messenger.Broadcast("DisableDrag");

		// A repeated activation while one is in progress leaves the bars and camera alone, though
		// UI cameras are still disabled again.
		if (!cinematicsInProgress) {
			GetComponent<Camera>().enabled = true;
			Messenger.Broadcast("DisableDrag");
			ActivateLetterBox ();
			cinematicsInProgress = true;
		}

	}

	void OnDeactivateFinish ()
	{
		GetComponent<Camera>().enabled = false;
		cinematicsInProgress = false;
		foreach (UICamera cam in uiCams) {
			cam.enabled = true;
		}
		Messenger.Broadcast("EnableDrag");
		Messenger.Broadcast("EnableDrag");
		gameObject.SetActive (false);
	}

	void DeactivateCinematicCamera ()
	{
		DeactivateLetterBox ();
	}

	void PassCinematicCameraReference (Callback<CinematicCamera> callBack)
	{
		callBack.Invoke (this);
	}

}
