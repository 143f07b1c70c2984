/*
 * A draggable fusion template that the player drops over existing guest rooms to merge them into
 * one larger room described by a FusionTemplateData. Set sizes the template and its collider, then
 * OnPress drives dragging, and UpdateDrag tests nearby grid nodes through HighlightColour, which
 * also gathers the covered HotelRooms into the shared rooms list. A valid drop opens a confirm
 * prompt. The ConfirmedFuse message makes Confirm spawn the new room hidden and request a
 * purchase, and the purchase callback StartFuse runs DoFuse, which fades the furniture, deletes
 * the old rooms and shows the new one. DenyRoomSnap and CancelConfirm tear the template down
 * instead.
 */
using System.Collections.Generic;
using System.Linq;
 using UnityEngine;
 using System.Collections;

public class RoomTemplate : GridObject {
	public const float FURNITURE_TWEEN_TIME = .5f;
	const float FURNITURE_DELAY = 1f;
	const float TARP_ROLL_TIME = 0.5f;

	public Vector3 focusOffset = Vector3.zero;

	public tk2dSprite layout;
	public Transform buttonAnchor;
	FusionTemplateData template;

	/// <summary>
	/// Rebuilt by each HighlightColour call, so it holds the rooms under the last position tested;
	/// Confirm, DoFuse and DeleteOldRooms all act on whatever it holds when the fuse is confirmed.
	/// </summary>
	List<HotelRoom> rooms = new List<HotelRoom>();
	/// <summary>
	/// Set by UpdateDrag from the last colour tested; OnPress reads it on release to choose between
	/// denying the snap and opening the confirm prompt.
	/// </summary>
	bool valid = false;
	/// <summary>
	/// Set for the whole DoFuse coroutine; Deny returns early while it is true, so a DenyRoomSnap
	/// broadcast cannot destroy the template mid-fuse.
	/// </summary>
	bool fusing = false;
	public bool IsFusing { get {return fusing;} }

	bool fuseComplete = false;

	RoomData rData;
	
	/// <summary>
	/// Created inactive in Confirm before payment, so CancelFuse can destroy it if the purchase is
	/// abandoned and DoFuse only has to activate and place it.
	/// </summary>
	BuildableRoom spawnedRoom = null;
	
	protected override void Start () {
		Messenger.AddListener("ConfirmedFuse", Confirm);
		Messenger.AddListener("DenyRoomSnap", Deny);
		Messenger.AddListener("CancelConfirm", CancelFuse);
		// The collider spans one node less than the footprint on each axis, e.g. a 4x2 template
		// with node size 1 gets a 3x1 box.
		GetComponent<BoxCollider2D>().size = new Vector2((width - 1) * hotelGrid.nodeSize, (height - 1) * hotelGrid.nodeSize);
	}

	void OnDestroy () {
		Messenger.RemoveListener("ConfirmedFuse", Confirm);
		Messenger.RemoveListener("DenyRoomSnap", Deny);
		Messenger.RemoveListener("CancelConfirm", CancelFuse);
	}

	void Confirm () {
		// These messages reach every listening template, so the handler acts only while the hotel
		// is in the fusing state.
		if (Messenger.Request<HotelState>("GetCurrentState") == HotelState.FusingRooms) {
			rData = DatabaseAsset<RoomData>.Get(template.room);
			List<HotelMonster> occupants = new List<HotelMonster>();
			foreach (OccupiableRoom r in rooms) {
				if (r.Occupant) occupants.Add(r.Occupant);
			}
			spawnedRoom = SpawnNewRoom();
			spawnedRoom.gameObject.SetActive(false);

			rData = DatabaseAsset<RoomData>.Get(template.room);
			// StartFuse runs only through this purchase callback; if the prompt is cancelled
			// instead, the hidden spawned room stays until CancelFuse destroys it.
			Messenger.Broadcast("MakePurchase", new ConfirmInfo{
				showFree = true, 
				soft = rData.SoftCost, 
				third = rData.ThirdCost, 
				checkConstruction = true, 
				occupants = occupants.ToArray(), 
				callback = new EventDelegate.Callback(StartFuse)
			});
		}
	}

	void CancelFuse () {
		// Only a template that reached the purchase step has a spawned room, so the other
		// templates ignore CancelConfirm.
		if (spawnedRoom) {
			Deny();
			Destroy(spawnedRoom.gameObject);
		}
	}

	void StartFuse () {
		Messenger.Broadcast("PopUIBase");
		StartCoroutine(DoFuse());
	}

	IEnumerator DoFuse () {
		Vector3[] positions = new Vector3[rooms.Count];
		Messenger.Broadcast("PopUI");
		Messenger.Broadcast("StartFuse");		
		Messenger.Broadcast("HideTemplateHighlights");
		fusing = true;		
		layout.GetComponent<Renderer>().enabled = false;
		GetComponent<Collider2D>().enabled = false;
		HideBorder();
		// make old furniture float and disappear
		bool hasFurniture = false;
		// The IsFusing flags make these rooms test red in any other template's HighlightColour.
		foreach ( HotelRoom r in rooms) {
			if (r.FurnitureCount > 0) {
				hasFurniture = true;
				r.IsFusing = true;
			}
		}
		yield return new WaitForEndOfFrame();
		GetComponent<Collider2D>().enabled = false;
		// The one-second wait happens only when some furniture is fading, which gives the
		// half-second fade time to finish before the rooms are deleted.
		if (hasFurniture) {
			FurnitureBoxUp();
			yield return new WaitForSeconds(FURNITURE_DELAY);
		}

		foreach ( HotelRoom r in rooms ) r.GetComponent<Collider2D>().enabled = false;
		DeleteOldRooms();

		// The new room is placed at the template's snap node, whose footprint HighlightColour
		// checked to contain all the old rooms.
		spawnedRoom.gameObject.SetActive(true);
		spawnedRoom.transform.SetParent(GameObject.Find("HotelRoot/Rooms").transform);
		spawnedRoom.snapX = snapX;
		spawnedRoom.snapY = snapY;
		spawnedRoom.PositionOnGrid(snapX, snapY);
		spawnedRoom.dave.gameObject.SetActive(false);
		spawnedRoom.kevin.gameObject.SetActive(false);

		(spawnedRoom as HotelRoom).UnrollTarp(0.5f);

		spawnedRoom.dave.gameObject.SetActive(true);
		spawnedRoom.kevin.gameObject.SetActive(true);

		// State, current room, room list and construction are updated before SaveData so the save
		// includes the new room; Destroy takes effect after this frame's update, so the lines
		// after it still run.
		Messenger.Broadcast("SetCurrentState", HotelState.Idle);
		Messenger.Broadcast("SetCurrentRoom", spawnedRoom as GridObject);
        if (spawnedRoom as OccupiableRoom) {
            Messenger.Broadcast("AddRoom", spawnedRoom as OccupiableRoom);
        }
		Messenger.Broadcast("ConfirmNewRoom");
		spawnedRoom.SnapToGrid(snapX, snapY);
		spawnedRoom.Save(false);
		Messenger.Broadcast ("SetConstructingRoom", spawnedRoom);
		
		Messenger.Broadcast("SaveData");
		Messenger.Broadcast("FuseFinished");
		Utils.SetLayer("HotelRoom", spawnedRoom.transform);
		Destroy (this.gameObject);
		spawnedRoom = null;

		fusing = false;
	}

	void ZoomOut() {
		Messenger.Broadcast("ZoomOutFromRoom");
		Destroy(gameObject);
	}

	void FurnitureBoxUp () {
		foreach (HotelRoom r in rooms) {
			foreach(HotelFurniture f in r.Furniture) {
				f.FadeOut(FURNITURE_TWEEN_TIME);
			}
		}
	}

	void DeleteOldRooms () {
		foreach (BuildableRoom room in rooms) {
			Messenger.Broadcast("DeleteRoom", room as HotelRoom);
		}
	}

	/// <summary>
	/// Instantiates the template's room prefab under HotelRoot/Rooms in the BUILDING state at a
	/// zeroed local position, leaving placement to DoFuse. Until the TutorialPaint tutorial is
	/// complete, the random paint colour excludes the blue key.
	/// </summary>
	BuildableRoom SpawnNewRoom () {
		RoomData roomData = DatabaseAsset<RoomData>.Get(template.room);
		GameObject roomsHolder = GameObject.Find("HotelRoot/Rooms");
		BuildableRoom newRoom = NGUITools.AddChild(roomsHolder, roomData.Prefab).GetComponent<BuildableRoom>();
		newRoom.roomData = roomData;
		newRoom.buildState = BuildState.BUILDING;
		newRoom.cost = roomData.SoftCost;

		newRoom.transform.localPosition = Vector3.zero;
	
		if (newRoom.GetComponent<HotelRoom>()) {
			HotelRoom r = newRoom.GetComponent<HotelRoom>();
			if (!Messenger.Request<bool, string> ("IsTutorialNameComplete", "TutorialPaint")) {
				r.RefreshPaint(Utils.GetRandom(DatabaseAsset<PaintColourData>.Where(p => p.key != "blue").ToList()).key, false);
			} else {
				r.RefreshPaint(DatabaseAsset<PaintColourData>.GetRandom().key, false);
			}
		}

		// DISABLE BORDER ON ROOM //
		newRoom.HideBorder();

		return newRoom;
	}

	/// <summary>
	/// Resets the build UI and camera, returns the hotel to Idle and destroys this template.
	/// </summary>
	void Deny () {
		if (fusing) return;
		Messenger.Broadcast("HideTemplateHighlights");
		Messenger.Broadcast("RefreshBuildMenu");
		Messenger.Broadcast("Unfocus");
		UIElement.PopToBase();
		Messenger.Broadcast("OpenBuild");

		Messenger.Broadcast("HideRoomHandles");

		Messenger.Broadcast("ZoomOutFromRoom");
		Messenger.Broadcast("SetCurrentState", HotelState.Idle);

		Destroy(gameObject);
	}

	public void Set (FusionTemplateData data) {
		template = data;
		// Width and height come from the template dimensions truncated to int, so the template
		// must be Set before any grid or drag code uses them.
		width = (int)template.dimensions.x;
		height = (int)template.dimensions.y;
		// Border size scales from a 12x6 reference, e.g. a 6x3 template gives (6/12*580, 3/6*320)
		// = (290, 160); templates taller than wide use 720 instead of 580 per 12 columns.
		if (width >= height) border.dimensions = new Vector2((width / 12f) * 580f, (height / 6f) * 320f);
		else border.dimensions = new Vector2((width / 12f) * 720f, (height / 6f) * 320f);
		layout.scale = template.dimensions;
		GetComponent<BoxCollider2D>().size = new Vector2((width - 1) * hotelGrid.nodeSize, (height - 1) * hotelGrid.nodeSize);
		buttonAnchor.localPosition = new Vector3(width / 2f * hotelGrid.nodeSize, 0f, 0f);
		
		Messenger.Broadcast("HighlightValidRooms", template);
	}
	
	/// <summary>
	/// Always false, so the inherited snapping never places a template; a valid drop is positioned
	/// through PositionOnGrid instead.
	/// </summary>
	public override bool SnapToGrid (int x, int y) {
		return false;
	}

	/// <summary>
	/// Removal here only resets the collider size to the footprint minus one node per axis.
	/// </summary>
	protected override void RemoveFromGrid () {
		GetComponent<BoxCollider2D>().size = new Vector2((width - 1) * hotelGrid.nodeSize, (height - 1) * hotelGrid.nodeSize);
	}
	
	protected void PositionOnGrid (int x, int y) {
		float nodeSize = hotelGrid.nodeSize;
		Vector3 worldPos = hotelGrid.GetNodePosition(x, y);
		// CENTER X AND Y POS //
		worldPos.x += nodeSize * (width / 2f) - 0.5f * nodeSize;
		worldPos.y += nodeSize * (height / 2f) - 0.5f * nodeSize;
		transform.position = worldPos;
		
		// CORRECT Z POS //
		transform.position = new Vector3(transform.position.x, transform.position.y, -1f);
		
		// ZOOM CAMERA IN //
		Messenger.Broadcast("ZoomInOnRoom", gameObject, Vector3.zero);
	}
	
	/******************************** EVENT HANDLING *******************************/
	protected virtual void OnPress (bool isDown) {
		// Both press and release put the hotel in the fusing state that Confirm checks.
		Messenger.Broadcast("SetCurrentState", HotelState.FusingRooms);
		if (isDown) {
			Messenger.Broadcast("DisableDrag");
			Messenger.Broadcast("HighlightValidRooms", template);
			StartDrag(true, true);
		} else {
			StopDrag();
			if (!valid) {
				// Only for the room1x2 template, and only when the hotel has no room of that type
				// yet, a localized dialogue explains the invalid spot before the snap is denied.
				if (template.room == "room1x2") {
					rData = DatabaseAsset<RoomData>.Get(template.room);
					IEnumerable<HotelRoom> templates = Messenger.Request<IEnumerable<HotelRoom>>("HotelRooms").Where(r => r.roomData.key == rData.key);
					if (!templates.Any()) {
						DialogueCharacter.Options options = new DialogueCharacter.Options{
							character = "doyle",
							messages = new string[]{Utils.Localize("Dialogue_InvalidTemplateSpace" + rData.key)},
							skeletonData = null,
							allowOverUI = true
						};
						Messenger.Broadcast("Dialogue+", options);
					}
				}
				Messenger.Broadcast("DenyRoomSnap");
			} else {
				Messenger.Broadcast("ValidGridNode");
				Messenger.Broadcast("HideTemplateHighlights");
				Messenger.Broadcast("OpenRoomConfirm", buttonAnchor);
				PositionOnGrid(snapX, snapY);
			}
			Messenger.Broadcast("EnableDrag");
		}
	}

	
	protected override void UpdateDrag () {
		Vector2 pos = FindNearestNode();
		string colour = "red";
		snapX = (int)pos.x;
		snapY = (int)pos.y;

		// Scans the 9x9 block of nodes around the nearest one, column by column from the lower
		// left, and snaps to the first spot that is not red; if none qualifies, red is shown and
		// valid stays false.
		for (int i = snapX - 4; i <= snapX + 4; i++) {
			for (int j = snapY - 4; j <= snapY + 4; j++) {
				colour = HighlightColour(i, j);
				valid = colour != "red";
				if (valid) {
					snapX = i;
					snapY = j;
					break;
				}
			}
			if (valid) break;
		}
		ShowBorder(colour);
	}

	/// <summary>
	/// Returns red unless the footprint at (x, y) is occupied, every buildable room under it is a
	/// non-fusing guest room lying wholly inside it, and at least two HotelRooms are covered; then
	/// yellow if any has an occupant or is not COMPLETE, otherwise green.
	/// </summary>
	string HighlightColour(int x, int y) {
		if (hotelGrid.IsRangeOccupied(x, y, width, height)) {
			int bottom = y;
			int top = y + height - 1;
			int left = x;
			int right = x + width - 1;
			rooms = new List<HotelRoom>();
			for (int i = left; i <= right; i++) {
				if (i >= hotelGrid.width || i < 0) break;
				for (int j = bottom; j <= top; j++) {
					if (j >= hotelGrid.height || j < 0) break;
					BuildableRoom room = hotelGrid.GetGridOccupant(i, j).GetComponent<BuildableRoom>();
					if (room != null) {
						if (room.roomData.tag != "guest") return "red";
						HotelRoom hotelRoom = room.GetComponent<HotelRoom>();
						if (hotelRoom != null && !rooms.Contains(hotelRoom)) rooms.Add(hotelRoom);
					}
				}
			}
			
			// if room templates are getting snapped to don't make this valid
			foreach (HotelRoom r in rooms) {
				if (r.IsFusing) return "red";
			}
			
			foreach (HotelRoom r in rooms) {
				// Each room's own cells must fall within left..right and bottom..top, e.g. a
				// 2-wide room at x = 5 under a template spanning columns 2 to 5 fails at column 6
				// and the spot is red.
				for (int i = r.gridX; i < r.gridX + r.width; i++) {
					if (i <= right && i >= left) {
						for (int j = r.gridY; j < r.gridY + r.height; j++) {
							if (j < bottom || j > top) return "red";
						}
					} else return "red";
				}
			}

			if (rooms.Count > 1) {
				foreach (OccupiableRoom room in rooms) {
					if (room.Occupant != null || room.buildState != BuildState.COMPLETE) return "yellow";
				}
				return "green";
			}
		}
		return "red";
	}
}
