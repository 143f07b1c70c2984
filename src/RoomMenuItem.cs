/*
 * A draggable build-menu entry for one room. RoomMenu fills its public fields and calls Refresh,
 * which works out the cost, the lock and cap state, and the colours. Starting a drag on a
 * non-template item clears its "new" mark. A boxed room then spawns straight away; any other room
 * sends a purchase request with SpawnRoom as the callback. SpawnRoom creates or reactivates the
 * room, places it under the pointer and hands the ongoing touch to it, so the player keeps
 * dragging the room itself. Clicking a template item opens its fusion template.
 */
using UnityEngine;
using Random = UnityEngine.Random;
using Vectrosity;

[RequireComponent(typeof(ModifyIntProp))]
public class RoomMenuItem : UIDragDropItem {
	
	ModifyIntProp modifyIntProp;
	int levelUnlocked;

	public GameObject room;
	public int baseCost;
	public string roomKey;
	public UISprite thumbnail;
	public UILabel title, desc;
	public UILabel costLabel;
	public UISprite lockIcon;
	public UISprite fill;
	public UIEventTrigger eventTrigger;
	public bool scaleCost;
	public UILabel timeLabel;
	public float scalePercent;
	public GameObject indicator;
	public GameObject createButton;
	public UILabel[] greyOutLabels;
	public UISprite[] greyOutSprites;
	public bool isBoxed;
	public bool isTemplate;

	/// <summary>
	/// Set by Refresh and read when buying and spawning, so Refresh must run before a drag.
	/// </summary>
	int cost;
	Color ogColor, ogEffectColor, ogCostColor;
	/// <summary>
	/// The original label colours are captured once, on the first Refresh, so later states can
	/// restore them after greying out.
	/// </summary>
	bool colorSet;
	bool dragged;

	protected override void OnDragDropStart() {
		if(!isTemplate) {
			indicator.SetActive(false);
			var data = DatabaseAsset<RoomData>.Get(roomKey);
			// Only the first drag of a new room clears the flag and broadcasts, which lowers the
			// menu's badge count through "DragRoomItem".
			if(data.IsNew) {
				data.IsNew = false;
				Messenger.Broadcast("DraggedRoomItem");
				Messenger.Broadcast<RoomData>("DragRoomItem", data);
			}

			fill.color = new Color32(248, 246, 226, 255);
			if(isBoxed) {
				SpawnRoom();
			} else {
				// The purchase is priced at the cost from the last Refresh. SpawnRoom is passed as
				// the callback rather than called here.
				var msg = new ConfirmInfo() {
					soft = cost,
					callback = SpawnRoom
				};

				Messenger.Broadcast("MakePurchase", msg);
			}
			// Clearing the drag state keeps the menu item in place, since the drag is turned into
			// spawning a room.
			mDragging = false;
		}
	}

	void SpawnRoom() {
		var roomData = DatabaseAsset<RoomData>.Get(roomKey);
		var rooms = GameObject.Find("HotelRoot").transform.FindChild("Rooms").gameObject;
		BuildableRoom newRoom;

		if(isBoxed) {//Get from boxed rooms list.
			// A boxed room already exists in the scene and is switched back on. Otherwise room is
			// a prefab that is cloned under Rooms.
			newRoom = room.GetComponent<BuildableRoom>();
			newRoom.gameObject.SetActive(true);
		} else {
			newRoom = NGUITools.AddChild(rooms, room).GetComponent<BuildableRoom>();

			if(roomData.tag == "service") {
				newRoom.name = roomData.saveKey;
			} else {
				newRoom.name = "NewRoom";
			}
		}

		if(newRoom) {
			newRoom.roomData = roomData;
			// Boxed rooms were already built, so only new rooms start in the building state.
			newRoom.buildState = isBoxed ? BuildState.COMPLETE : BuildState.BUILDING;
			newRoom.gameObject.layer = room.layer;
			newRoom.cost = cost;
			newRoom.ShowBorder("red");

			var touchPos = Camera.main.ScreenToWorldPoint(new Vector3(Input.mousePosition.x, Input.mousePosition.y, Input.mousePosition.z));

			// Depth is flattened to 0 so the room sits on the hotel plane at the pointer.
			touchPos.z = 0;
			newRoom.transform.position = touchPos;
			Messenger.Broadcast<GridObject>("SetCurrentRoom", newRoom);
			Messenger.Broadcast<HotelState>("SetCurrentState", HotelState.MovingRoom);
			// Pointing the current touch at the new room and sending OnPress moves the ongoing
			// press onto the room, so continuing the drag moves the room.
			UICamera.currentTouch.current = newRoom.gameObject;
			UICamera.current.ProcessTouch(true, false);
			newRoom.SendMessage("OnPress", true);
			newRoom.SendMessage("Refresh", true);
			
			Messenger.Broadcast("PopUIBase");
			Messenger.Broadcast("SpawnNewRoom");
		}
		// The menu is refreshed even if no BuildableRoom was found, so costs and counts update
		// after a spawn.
		Messenger.Broadcast("RefreshRoomMenu");
	}

	protected override void OnDragDropRelease(GameObject surface) {
	}
	
	void OnDragEnd() {
		dragged = false;
	}

	void OnPress (bool isDown)
	{
		// The press highlight appears only for rooms the current level has unlocked.
		bool levelCheck = levelUnlocked <= Messenger.Request<int, string>("GetInt", "Level");

		if(levelCheck && isDown) {
			fill.color = new Color32(130, 188, 0, 255);
		} else {
			fill.color = new Color32(248, 246, 226, 255);
		}
	}

	void OnClick() {
		if(isTemplate && !dragged) {
			var roomData = DatabaseAsset<RoomData>.Get(roomKey);
			Messenger.Broadcast("TemplateOpened");
			Messenger.Broadcast<string>("OpenFusionTemplate", roomData.template);
		}
	}

	public void Refresh() {

		var orange = new Color32(249, 246, 226, 255);
		var orangeEffect = new Color32(223, 208, 166, 255);

		var roomCount = Messenger.Request<int>("RoomCount");
		var roomData = DatabaseAsset<RoomData>.Get(roomKey);

		// Boxed and template items are prepaid, so the cost, time and description are hidden.
		if(isBoxed || isTemplate) {//Prepaid.
			costLabel.gameObject.SetActive(false);
			timeLabel.gameObject.SetActive(false);
			desc.gameObject.SetActive(false);

			if(isTemplate) {
				createButton.SetActive(true);
			}
		} else {
			createButton.SetActive(false);
			costLabel.gameObject.SetActive(true);
			timeLabel.gameObject.SetActive(true);
			desc.gameObject.SetActive(true);

			if(scaleCost) {
				// For example, baseCost 1000, scalePercent 0.1 and roomCount 3 give 1000 × (1 +
				// 0.1 × 2) = 1200. With a single room, the cost equals baseCost.
				cost = (int)(baseCost * (1 + (scalePercent * (roomCount-1))));
			} else {
				cost = baseCost;
			}
			
			costLabel.text = cost.ToString("n0");
			var roomPrefab = roomData.Prefab.GetComponent<BuildableRoom>();

			if(roomPrefab) {
				// The build time is truncated, so 2.7 shows as "2 min".
				timeLabel.text = string.Format("{0} min", (int)roomData.buildTime);
			} else {
				timeLabel.text = "0 min";
			}
		}

		title.text = Localization.Get(roomData.title);
		thumbnail.spriteName = roomData.thumbnail;
		thumbnail.MakePixelPerfect();
		levelUnlocked = roomData.levelUnlocked;

		if(!colorSet) {
			ogColor = title.color;
			ogEffectColor = title.effectColor;
			ogCostColor = costLabel.color;
			colorSet = true;
		}

		bool greyOut = true;
		// The permit cap greys out items, except while rooms are being fused.
		bool maxed = roomCount >= Messenger.Request<int>("GetRoomCap");
		if(Messenger.Request<HotelState>("GetCurrentState") == HotelState.FusingRooms) {//Fusion
			maxed = false;
		}

		// States are checked in order: locked first, then normal when the item is a template or
		// below the cap, then maxed.
		if(levelUnlocked > Messenger.Request<int, string>("GetInt", "Level")) {//Locked
			indicator.SetActive(false);
			lockIcon.gameObject.SetActive(true);
			title.color = orange;
			title.effectColor = orangeEffect;
			desc.color = new Color32(21, 58, 115, 255);
			desc.text = string.Format(Utils.Localize("UnlocksAtText"), levelUnlocked);
			GetComponent<Collider>().enabled = false;
		} else if(isTemplate || !maxed) {//Normal operation
			greyOut = false;
			lockIcon.gameObject.SetActive(false);
			GetComponent<Collider>().enabled = true;
			title.color = ogColor;
			title.effectColor = ogEffectColor;
			desc.color = new Color32(21, 58, 115, 255);
			desc.text = Localization.Get(roomData.description);
		} else if(maxed) {//Maxed out
			lockIcon.gameObject.SetActive(false);
			title.color = orange;
			title.effectColor = orangeEffect;
			desc.color = Color.white;
			desc.text = Utils.Localize("NeedMorePermits");
			GetComponent<Collider>().enabled = false;
		} else {//Some other case
			greyOut = false;
			lockIcon.gameObject.SetActive(false);
			GetComponent<Collider>().enabled = true;
			title.color = ogColor;
			title.effectColor = ogEffectColor;
			desc.color = new Color32(21, 58, 115, 255);
			desc.text = Localization.Get(roomData.description);
		}

		// Greyed items take the faded colours. Other items copy the description's colours.
		foreach(var label in greyOutLabels) {
			label.color = greyOut ? orange : desc.color;
			label.effectColor = greyOut ? orangeEffect : desc.effectColor;
		}

		foreach(var sprite in greyOutSprites) {
			sprite.color = greyOut ? new Color(1f, 1f, 1f, 0.5f) : Color.white;
		}

		// When the item is not greyed, the cost turns red whenever it exceeds the player's soft
		// currency.
		if(!greyOut) {
			int soft = Messenger.Request<int>("Get_SoftCurrency");
			if(cost > soft) {
				costLabel.color = Color.red;
			} else {
				costLabel.color = ogCostColor;
			}
		}

	}
}
