/*
 * Base class for items dragged onto hotel rooms during check-in. It remembers its resting position
 * and follows the pointer while pressed, using DragAndPan's delayed edge panning. On release it
 * raycasts for a HotelRoom collider, passes the hit to the overridable Drop and snaps back to its
 * resting place. Subclasses respond to the Elevator and ClosedElevator events through OnElevator
 * and Close, and use the animation helpers to check a monster's skeleton.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Spine.Unity;

public class DragAndDropCheckInObject : DragAndPan {

	protected Vector3 originalPos;
	protected Vector3 offset;
	protected OccupiableRoom selectedRoom;
	protected SkeletonAnimation anim;
	
	protected virtual void Start() {
		originalPos = transform.localPosition;
		Messenger.AddListener<HotelMonster, IEnumerable<OccupiableRoom>, int> ("Elevator", OnElevator);
		Messenger.AddListener ("ClosedElevator", Close);
	}
	/// <summary>
	/// Pairs with Start; the listeners stay registered until this is called.
	/// </summary>
	public virtual void RemoveListeners() {
		Messenger.RemoveListener<HotelMonster, IEnumerable<OccupiableRoom>, int> ("Elevator", OnElevator);
		Messenger.RemoveListener ("ClosedElevator", Close);
	}
	protected virtual void OnAccept() {}
	protected virtual void InitSkeletonAnimation(SkeletonDataAsset skeletonData) {
		anim = GetComponent<SkeletonAnimation> ();
		if (anim) {
			anim.gameObject.GetComponent<Collider> ().enabled = true;
			// A null asset keeps the current one, and AnimationName is cleared so the reset starts
			// with no animation set.
			anim.skeletonDataAsset = skeletonData != null ? skeletonData : anim.skeletonDataAsset;
			anim.AnimationName = null;
			anim.Reset ();
		}
	}
	/// <summary>
	/// Each name, prefixed with monsterName, must exist on the skeleton. The first missing one
	/// returns false, and an empty list returns true.
	/// </summary>
	protected bool CheckForAnimations(string monsterName, params string[] animNames) {
		bool hasAnimation = true;
		foreach(string animName in animNames) {
			hasAnimation = HasAnimation (monsterName + animName);
			if (!hasAnimation) {
				return false;
			}
		}
		return true;
	}
	protected bool HasAnimation(string animName) {
		// Needs anim to have been set by InitSkeletonAnimation.
		if (anim.skeleton.data.FindAnimation (animName) != null) {
			return true;
		}
		return false;
	}
	protected virtual void OnElevator(HotelMonster monster, IEnumerable<OccupiableRoom> rooms, int nights) {
		selectedRoom = null;
	}
	protected virtual void OnPress(bool pressed) {
		if (pressed) {
			Vector3 mousePos = UICamera.currentCamera.ScreenToWorldPoint(Input.mousePosition);
			offset = mousePos - transform.position;
			offset.z = 0;
			Messenger.Broadcast ("DisableDrag");
			Messenger.Broadcast ("CheckInObjectPickedUp");
			// DragAndPan doesn't set the position here, because UpdateDrag does. Edge panning
			// waits for the one-second delay.
			StartDrag(false, true);
			CancelInvoke ();
		} else {
			Vector2 position = Camera.main.ScreenToWorldPoint(Input.mousePosition);
			// A zero-direction ray finds only a collider on the HotelRoom layer under the release
			// point.
			RaycastHit2D hit = Physics2D.Raycast(position, Vector3.zero, Mathf.Infinity, Utils.NameToLayerMask ("HotelRoom"));
			StopDrag();
			Drop (position, hit);
			Messenger.Broadcast ("EnableDrag");
			Messenger.Broadcast ("CheckInObjectDropped");
			// The item returns to its resting place after every drop, whatever Drop did.
			transform.localPosition = originalPos;
		}
	}
	protected override void UpdateDrag() {
		Vector3 newPos = UICamera.currentCamera.ScreenToWorldPoint(Input.mousePosition);
		newPos.z = originalPos.z;
		transform.position = newPos;
	}
	protected virtual void Drop(Vector2 world, RaycastHit2D hit) {}
	protected virtual void Close() {
		Messenger.Broadcast ("ZoomOutFromRoom");
		Messenger.Broadcast ("SetCurrentState", HotelState.Idle);
		Messenger.Broadcast ("EnableInput");
	}
}
