/*
 * Gives a dragged object a coroutine that runs each frame until StopDrag, acting only while
 * exactly one touch is down. It can place the object at the touch point and calls UpdateDrag for
 * subclasses. After an optional delay it pans the camera when the touch nears a screen edge.
 * Panning turns on when the touch leaves the middle half of the screen on either axis and off when
 * it returns.
 */
using UnityEngine;
using System.Collections;
using System;

public abstract class DragAndPan : MonoBehaviour {

	private const float DRAG_DELAY = 1f;

	protected bool draggable;
	private float dragDelay;
	protected float maxSpeed = 1.5f;
	private bool setPosition = true;
	protected bool panEnabled = true;

	protected void StartDrag(bool _setPosition = true, bool shouldDelay = false) {
		setPosition = _setPosition;
		draggable = true;
		// The delay counts only frames with a single touch down.
		dragDelay = shouldDelay ? DRAG_DELAY : 0;
		StartCoroutine (Dragging());
	}
	protected void StopDrag() {
		draggable = false;
	}
	protected virtual void UpdateDrag() {}

	IEnumerator Dragging() {
		bool panning = false;
		Camera cam = Camera.main;
		CameraDrag camDrag = cam.GetComponent<CameraDrag> ();
		Transform camTransform = cam.transform;
		float camZ = camTransform.position.z;
		Transform cachedTransform = transform;
		float t = 0f;
		while (draggable) {
			if (UICamera.touchCount == 1) {
				if (setPosition) {
					Vector3 pos = cam.ScreenToWorldPoint(UICamera.lastTouchPosition);
					pos.z = -5f;
					cachedTransform.position = pos;
				}
				if (t < dragDelay) {
					t += Time.deltaTime;
				} else {
					float screenX = UICamera.lastTouchPosition.x / Screen.width;
					float screenY = UICamera.lastTouchPosition.y / Screen.height;
					// Maps the touch to -1..1 from the screen centre; past 0.5 on an axis is the
					// edge zone.
					float tX = screenX * 2f - 1f;
					float tY = screenY * 2f - 1f;
					bool outX = Mathf.Abs(tX) > 0.5f;
					bool outY = Mathf.Abs(tY) > 0.5f;
					bool outsideThreshold = outX || outY;
					if (panning) {
						if (outsideThreshold) {
							if (outX) {
								// Rescales the edge zone to 0..1: a touch at 90% of the screen
								// width gives tX 0.8, then 0.6, for a target step of 0.9 world
								// units at maxSpeed 1.5.
								tX = (tX - Math.Sign(tX) * 0.5f) / 0.5f;
							} else {
								tX = 0;
							}
							if (outY) {
								tY = (tY - Math.Sign(tY) * 0.5f) / 0.5f;
							} else {
								tY = 0;
							}
							float xSpeed = tX * maxSpeed;
							float ySpeed = tY * maxSpeed;
							Vector3 current = cam.transform.position;
							Vector3 dest = current + new Vector3 (xSpeed, ySpeed);
							// The camera moves 5 × deltaTime of the way to the target each frame,
							// then is clamped to its bounds.
							camTransform.position = Vector3.Lerp (current, dest, 5f * Time.deltaTime);
							camDrag.KeepWithinBounds ();
						}
						else {
							panning = false;
						}
					} else if (panEnabled && outsideThreshold) {
						panning = true;
					}
				}
				UpdateDrag ();
			}
			yield return null;
		}
	}
}
