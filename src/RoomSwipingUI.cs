/*
 * Shared swipe-to-use tool. activateMessage opens it on a room, and dragging the tool over that
 * room turns movement into strokes. Reaching requiredStrokes runs CompleteCondition and, if it
 * succeeds, OnComplete. Subclasses supply the start and complete checks plus the FirstStroke and
 * resource hooks. startMessage and cancelMessage are broadcast as the drag moves on and off the
 * room.
 */
using UnityEngine;
using UnityEngine.Serialization;

public abstract class RoomSwipingUI : MonoBehaviour {
	[FormerlySerializedAs("dragDropMop")]
	public UIDragDropIgnoreRoot dragDropTool;

	public string activateMessage;
	public string startMessage;
	public string cancelMessage;

	public int requiredStrokes = 5;
	
	protected AmenityResourceData resource;

	private bool isSwiping;
	private int strokes;
	private float scrubMovement;

	protected OccupiableRoom currentRoom;

	protected virtual void Start() {
		Messenger.AddListener<OccupiableRoom>(activateMessage, BeginTool);
		dragDropTool.dragDelegate += OnDrag;
	}

	protected virtual void BeginTool(OccupiableRoom room) {
		currentRoom = room;
		dragDropTool.PositonToOGPos();
		Messenger.Broadcast("ZoomInOnRoom", room.gameObject, new Vector3(1.3f, 0));
	}

	protected virtual void OnClose() {
		Messenger.Broadcast("ZoomOutFromRoom");
	}

	public void OnDragStart() {
		if(StartCondition()) {
			isSwiping = true;
			strokes = 0;
			// -1 marks that the tool hasn't yet been seen over the room.
			scrubMovement = -1;
			Messenger.Broadcast("StartedToolDrag");
			Messenger.Broadcast("DisableDone");
		} else {
			Release();
			ConditionFail();
		}
	}

	protected abstract bool StartCondition();
	protected abstract void ConditionFail();

	protected virtual bool SufficientResources(int required) {
		return true;
	}

	protected void Release() {
		// DontRequireReceiver keeps this from erroring when nothing handles the message.
		dragDropTool.SendMessage("OnDragDropRelease", currentRoom.gameObject, SendMessageOptions.DontRequireReceiver);
		dragDropTool.ignoreStart = true;
		OnDragEnd();
	}

	protected virtual void FirstStroke() {}

	public void OnDrag(Vector2 delta) {
		if(!isSwiping) {
			return;
		}

		// Maps the tool's position through the second camera's viewport into main-camera world
		// space before the room hit test.
		if(currentRoom.CheckOnRoom(Camera.main.ViewportToWorldPoint(Camera.allCameras[1].WorldToViewportPoint(dragDropTool.transform.position)))) {
			// The first sample over the room only arms the counter, so the drag that brought the
			// tool there isn't counted.
			if(scrubMovement < 0) {
				scrubMovement = 0;
				return;
			}

			Messenger.Broadcast(startMessage);
			scrubMovement += delta.magnitude;
			
			// Each stroke takes more than 200 units of drag, so the default 5 strokes needs over
			// 1000 units in total.
			if(scrubMovement > 200) {
				scrubMovement = 0;
				strokes++;
				
				if(strokes == requiredStrokes) {
					// The counter resets before the check, so a failed completion simply starts a
					// new round of strokes.
					strokes = 0;
					
					if(CompleteCondition()) {
						OnComplete();
					}
				} else if(strokes == 1) {
					FirstStroke();
				}
			}
		} else {
			// Leaving the room keeps the partial movement, which resumes counting on return.
			Messenger.Broadcast(cancelMessage);
		}
	}

	protected abstract bool CompleteCondition();

	protected virtual void OnComplete(){}

	public void OnDragEnd() {
		isSwiping = false;
		Messenger.Broadcast(cancelMessage);
		Messenger.Broadcast("EnableDone");
		Messenger.Broadcast("ToolReleased");
	}
}
