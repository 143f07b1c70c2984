/*
 * Remembers the last selected amenity room, swapping the icon for gym and aquarium rooms while
 * other keys keep the previous sprite. On click it asks for that room's maintenance window.
 */
using UnityEngine;
using DG.Tweening;

public class MaintenanceButton : MonoBehaviour {
	
	BuildableServiceRoom							serviceRoom;
	public UISprite									icon;
	
	void Awake () {
		Messenger.AddListener<BuildableServiceRoom>("SelectAmenityRoom", Open);
	}
	
	void Open (BuildableServiceRoom room) {
		serviceRoom = room;

		if ( serviceRoom.roomKey == "gym" ) {
			icon.spriteName = "gym_resource";
		}
		else if ( serviceRoom.roomKey == "aquarium" ) {
			icon.spriteName = "Icon_aquarium";
		}
		
		icon.MakePixelPerfect();
	}

	void OnClick () {
		Messenger.Broadcast("SetMaintenanceWindow", serviceRoom);
	}
}
