/*
 * Keeps a confirm/deny button group pinned over a world-space anchor. "OpenRoomConfirm" calls
 * Activate, which broadcasts confirmDenyMsg and stores the anchor and an offset. LateUpdate then
 * tracks the anchor each frame while the buttons are visible. A camera drag hides the sprites,
 * which pauses tracking until the drag ends. Fusing, placing or refusing a room deactivates the
 * group by popping the UI stack to its base.
 */
using DarkTonic.MasterAudio;
using DG.Tweening;
using UnityEngine;
using Random = UnityEngine.Random;

public class RoomConfirmDeny : MonoBehaviour {

	public UISprite[] buttonSprites;

	Camera mainCam;
	Camera uiCam;
	Transform target;
	Vector3 targetOffset;

	protected string confirmDenyMsg;

	void Awake() {
		mainCam = Camera.main;
		// The UI camera is the one used to turn screen positions back into world space for these
		// buttons.
		uiCam = UICamera.FindCameraForLayer(LayerMask.NameToLayer("UI")).cachedCamera;
	}

	protected virtual void Start () {
		Messenger.AddListener<Transform>("OpenRoomConfirm", Activate);
		Messenger.AddListener<GridObject>("CloseRoomConfirm", CloseRoomConfirm);

		Messenger.AddListener("StartFuse", Deactivate);
		Messenger.AddListener("PlacedRoom", Deactivate);
		Messenger.AddListener("DenyRoomSnap", Deactivate);
		Messenger.AddListener("StartCameraDrag", StartCameraDrag);
		Messenger.AddListener("EndCameraDrag", EndCameraDrag);

		// Activate broadcasts this message, so it must be set before any "OpenRoomConfirm"
		// arrives.
		confirmDenyMsg = "OpenRoomConfirmDeny";
	}

	void EnableSprites(bool enable) {
		foreach(var sprite in buttonSprites) {
			sprite.enabled = enable;
		}
	}

	void EndCameraDrag() {
		EnableSprites(true);

		// After a drag the position is refreshed at once, but only when the object is active.
		if(gameObject.activeInHierarchy) {
			Reposition();
		}
	}

	void StartCameraDrag() {
		EnableSprites(false);
	}

	protected void Deactivate() {
		UIElement.PopToBase();
	}

	void CloseRoomConfirm(GridObject go) {
		// A null object closes the buttons unconditionally. Otherwise they close only when the
		// object's parent is the current anchor.
		if(go == null || target == go.transform.parent) {
			Deactivate();
		}
	}

	protected void Activate(Transform anchor) {
		Messenger.Broadcast(confirmDenyMsg);
		targetOffset = Vector3.zero;
		target = anchor;
		EnableSprites(true);
	}
	
	protected void Activate(Transform anchor, Vector3 offset) {
		Activate(anchor);
		// The offset is set after the call because Activate resets it to zero.
		targetOffset = offset;
	}

	void Reposition() {//Move to position on.

		if(target) {
			// The anchor is projected to screen space through the main camera and then back into
			// world space through the UI camera, so the buttons sit over it.
			var targetPos = mainCam.WorldToScreenPoint(target.position);
			targetPos = uiCam.ScreenToWorldPoint(targetPos);

			transform.position = targetPos + targetOffset;

		}
	}

	void LateUpdate() {
		// The first sprite's enabled flag marks whether the buttons are shown. While it is off
		// during a camera drag, tracking stops.
		if(buttonSprites[0].enabled && target != null) {
			Reposition();
		}
	}
}
