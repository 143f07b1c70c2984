/*
 * Fills a fixed pool of RoomMenuItem objects for the build menu according to filterValue. Awake
 * caches the guest and service room lists, subscribes to menu messages and populates once.
 * PopulateMenu walks one enumerator over menuItems through three stages: boxed rooms, then guest
 * rooms, then service rooms. Each stage uses items only when its tab matches the filter, and any
 * leftover items are hidden. Tab badges show counts of boxed or new rooms. displayedRooms records
 * which rooms are listed, so dragging one out lowers its tab's count. ShowFusedRoom replaces the
 * list with a single room.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using DarkTonic.MasterAudio;
using UnityEngine;

public class RoomMenu : MonoBehaviour {

	public UIGrid itemGrid;
	public RoomMenuItem menuItem;
	public UIScrollView scrollView;
	public string filterValue;
	public List<RoomMenuItem> menuItems;
	public BuildTabFilter roomTab, amenitiesTab, boxedTab;
	public UILabel capacityLabel;
	public UILabel blueprintLabel;

	BestList<RoomData> displayedRooms;
	List<RoomData> guestRooms;
	List<RoomData> otherRooms;
	StringBuilder boxedDescription = new StringBuilder();

	void Awake() {
		displayedRooms = new BestList<RoomData>();
		// Only rooms with a prefab can be listed. Guest and service rooms are split by tag and
		// ordered by unlock level, so earlier rooms appear first.
		guestRooms = DatabaseAsset<RoomData>.Where(r => !string.IsNullOrEmpty(r.prefabName) && r.tag == "guest").OrderBy(r => r.LevelUnlocked).ToList();
		otherRooms = DatabaseAsset<RoomData>.Where(r => !string.IsNullOrEmpty(r.prefabName) && r.tag == "service").OrderBy(r => r.levelUnlocked).ToList();

		Messenger.AddListener("RefreshRoomMenu", RefreshMenu);
		Messenger.AddListener("LevelledUp", RefreshMenu);
		Messenger.AddListener<int>("RoomAdded", OnRoomCount);
		Messenger.AddListener("OpenBuild", OnOpen);
		Messenger.AddListener("CloseBuild", OnClose);
		Messenger.AddListener<RoomData>("DragRoomItem", DraggedRoomItem);
		Messenger.AddListener<string>("ShowFusedRoom", ShowFusedRoom);

		// ResetScroll also activates this object, so the grid can lay out before the first fill.
		ResetScroll();
		RefreshMenu();
	}

	void OnOpen() {
		Messenger.Broadcast<HotelState>("SetCurrentState", HotelState.BuildingRooms);
		RefreshMenu();
	}

	void OnClose() {
		Messenger.Broadcast<HotelState>("SetCurrentState", HotelState.Idle);
	}
	
	void OnRoomCount(int count) {
	}

	void ResetScroll() {
		gameObject.SetActive(true);
		itemGrid.Reposition();
		scrollView.ResetPosition();
	}

	public void PopulateMenu(int level) {
		// One enumerator is shared by every stage, so each stage continues where the previous one
		// stopped. Once the pool is used up, MoveNext is false and further rooms are not shown.
		IEnumerator<RoomMenuItem> menuRoom = menuItems.GetEnumerator();
		displayedRooms.Clear();
		int countBoxed = 0;

		//Populate boxed rooms
		var availableBoxes = Messenger.Request<IEnumerable<HotelRoom>>("GetBoxedRooms");
		if(filterValue == "boxed") {
			foreach(var room in availableBoxes) {
				// Boxed rooms that do not fit in the pool are neither shown nor counted.
				if(menuRoom.MoveNext()) {
					var newRoom = menuRoom.Current;
					newRoom.gameObject.SetActive(true);
					newRoom.isBoxed = true;
					// For boxed items, room holds the existing boxed room object, not a prefab.
					newRoom.room = room.gameObject;
					newRoom.roomKey = room.roomData.key;
					newRoom.baseCost = room.roomData.cost;
					newRoom.scalePercent = room.roomData.scalePercent;
					newRoom.scaleCost = true;
					newRoom.indicator.SetActive(false);
					newRoom.Refresh();

					if(room.Furniture.Any()) {
						// The builder is reused by resetting its length, which clears the previous
						// room's list.
						boxedDescription.Length = 0;
						foreach(var item in room.Furniture) {
							var itemData = DatabaseAsset<FurnitureData>.Get(item.key);
							boxedDescription.AppendFormat("{0}, ", Utils.Localize(itemData.title));
						}
						// Removes the trailing ", " added after the last title. For example, "Bed,
						// Lamp, " becomes "Bed, Lamp".
						boxedDescription.Length -= 2;
						newRoom.desc.text = boxedDescription.ToString();
					} else {
						newRoom.desc.text = Utils.Localize("CommentNoFurniture");
					}
					countBoxed++;
				}
			}
		} else if(availableBoxes != null) {
			// Outside the boxed filter, boxes are only counted for the badge.
			countBoxed = availableBoxes.Count();
		}


		if(countBoxed > 0) {
			boxedTab.stockLabel.text = countBoxed.ToString();
			boxedTab.indicator.SetActive(true);
		} else {
			boxedTab.indicator.SetActive(false);
		}



		// Guest rooms are always listed. Service rooms are listed only while none is owned.
		PopulateTab(roomTab, guestRooms, menuRoom, false);
		PopulateTab(amenitiesTab, otherRooms, menuRoom, true);

		//Disable remaining items
		while(menuRoom.MoveNext()) {
			menuRoom.Current.gameObject.SetActive(false);
		}
		
		ResetScroll();
	}

	void PopulateTab(BuildTabFilter tabFilter, IEnumerable<RoomData> rooms, IEnumerator<RoomMenuItem> iter, bool checkOwned) {
		int countNew = 0;
		// Items are taken only for the tab matching the filter, but new rooms are counted for the
		// badge on every tab.
		bool match = tabFilter.value == filterValue;
		foreach(var room in rooms) {
			if(room.IsNew) {
				countNew++;
			}

			var canSpawn = match && (!checkOwned || room.owned == 0);
			if(canSpawn && iter.MoveNext()) {
				var newRoom = iter.Current;
				newRoom.gameObject.SetActive(true);
				newRoom.name = room.key;
				newRoom.isBoxed = false;
				// A room whose template is not "NONE" becomes a template item, which opens its
				// fusion template instead of being bought.
				SpawnRoom(room, newRoom, room.template != "NONE");

				displayedRooms.Add(room);
			}
		}

		if(countNew > 0) {
			tabFilter.stockLabel.text = countNew.ToString();
			tabFilter.indicator.SetActive(true);
		} else {
			tabFilter.indicator.SetActive(false);
		}
	}

	void DraggedRoomItem(RoomData data) {
		if(displayedRooms.Contains(data)) {
			// Any filter other than "room" decrements the amenities tab. The count is parsed back
			// from the badge text. For example, "3" becomes "2". At "1" the count reaches 0, so
			// the indicator is hidden and the label text is left unchanged.
			var tab = filterValue == "room" ? roomTab : amenitiesTab;
			var count = int.Parse(tab.stockLabel.text) - 1;
			if(count > 0) {
				tab.stockLabel.text = count.ToString();
			} else {
				tab.indicator.SetActive(false);
			}
		}
	}

	public void ShowFusedRoom (string key)
	{
		displayedRooms.Clear();
		var data = DatabaseAsset<RoomData>.Get(key);
		var menuRoom = menuItems.GetEnumerator();
		// The first pool item shows the fused room. This relies on menuItems holding at least one
		// item.
		menuRoom.MoveNext();
		menuRoom.Current.isBoxed = false;
		SpawnRoom(data, menuRoom.Current, false);
		menuRoom.Current.name = key;
		menuRoom.Current.gameObject.SetActive(true);
		
		while(menuRoom.MoveNext()) {
			// Hidden items get a neutral name again, because PopulateTab renamed them to room
			// keys.
			menuRoom.Current.name = "roomMenuItem";
			menuRoom.Current.gameObject.SetActive(false);
		}
		scrollView.ResetPosition();
	}

	public void RefreshMenu() {
		var count = Messenger.Request<int>("RoomCount"); 
		OnRoomCount(count);
		PopulateMenu(Messenger.Request<int, string>("GetInt", "Level"));
	}

	void SpawnRoom(RoomData r, RoomMenuItem spawnedItem, bool template = true) {
		spawnedItem.room = r.Prefab;
		spawnedItem.roomKey = r.key;
		spawnedItem.baseCost = r.cost;
		spawnedItem.scalePercent = r.scalePercent;
		// Only guest room costs grow with the number of rooms.
		spawnedItem.scaleCost = r.tag == "guest";
		spawnedItem.indicator.SetActive(r.IsNew);
		spawnedItem.isTemplate = template;

		spawnedItem.Refresh();
	}
}
