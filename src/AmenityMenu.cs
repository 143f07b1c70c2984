/*
 * Builds the amenity menu when its slide panel opens and starts a drag when an item is pulled out.
 * Refresh fills the grid with one item per distinct amenity room type. Each item raises
 * "DragAmenity", and OnStartDrag then shows the shared drag sprite with that amenity's icon and
 * room index.
 */
using UnityEngine;
using System.Linq;
using System.Collections;

public class AmenityMenu : MonoBehaviour{
	public UIGrid amenityGrid;
	public DragDropMenuItem dragDrop;
	public SlideUI slide;

	void Awake () {
		// Each opening of the slide panel rebuilds the grid, so quantities shown are current at
		// open time.
		Messenger.AddListener(slide.openMessage, Refresh);
		Messenger.AddListener<RoomData>("DragAmenity", OnStartDrag);
		Messenger.AddListener("PopUIBase", OnPopped);
	}
	private void OnPopped()
	{
		Messenger.Broadcast("EnableInput");
	}

	void Refresh () {
		var rooms = Messenger.Request<System.Collections.Generic.IEnumerable<BuildableRoom>>("GetServiceRooms");

		// Distinct collapses several built rooms of the same type into one grid entry; e.g. two
		// gym rooms sharing one RoomData give one item.
		var amenities = rooms.Where(r => r.roomData.isamenity);
		var amenityRoomData = amenities.Select(r => r.roomData).Distinct();

		amenityRoomData.PopulateGrid(amenityGrid, (room, t) =>{
			AmenityMenuItem item =  t.GetComponent<AmenityMenuItem>();
			item.Init(room);
		});
	}

	void OnStartDrag(RoomData rData){
		AmenityResourceData ard = DatabaseAsset<AmenityResourceData>.Get(rData.amenityResourceKey);
		dragDrop.SetSprite(ard.icon);
		// The drag item carries only the room index; the drop target receives it through
		// DragDropMenuItem's drop message.
		dragDrop.DbIndex = rData.index;
		dragDrop.gameObject.SetActive(true);
	}
}
