/*
 * Fills a room preview with the localized title, the rate multiplier and one icon per furniture
 * slot. It enlarges the slot type that the room key marks as new and pins the new label to it.
 * Finally it raises the title according to the room's height.
 */
using UnityEngine;
using System.Collections.Generic;
using DG.Tweening;
using TMPro;

public class NewRoomInfo : MonoBehaviour {
	public TextMeshPro						title;
	public TextMeshPro						multiplier;
	public UITable							slots;
	public Transform						newLabel;
	
	protected HotelRoom 					room;
	Dictionary<string, string>				newSlots;

	// Use this for initialization
	void Start () {
		Messenger.AddListener<HotelRoom>("SetNewRoomInfo", Set);
		// Maps room keys to the furniture tag of the slot highlighted as new.
		newSlots = new Dictionary<string, string>() {
			{ "room2x1", "chair" }, 
			{ "room3x1", "misc" }, 
			{ "room1x2", "wall" }, 
		};
	}
	
	void Set(HotelRoom room) {
		title.text = Utils.Localize(room.roomData.Title);
		multiplier.text = string.Format("<size=36>x</size>{0}", (int)room.roomData.rateMultiplier);
		
		Transform last = null;
		Utils.PopulateTable<FurnitureSlot>(room.furnitureSlots,  "", slots, (slot, t) => {
			UISprite sprite = t.GetComponent<UISprite>();
			// The lamp, wall and misc tags use named icons; any other tag maps to Icon_ plus the
			// tag.
			if ( slot.furnitureTag == "lamp" ) {
				sprite.spriteName = "Icon_decoration";
			}
			else if ( slot.furnitureTag == "wall" ) {
				sprite.spriteName = "Icon_wall_decor";
			}
			else if ( slot.furnitureTag == "misc" ) {
				sprite.spriteName = "Icon_misc_decor";
			}
			else {
				sprite.spriteName = string.Format("Icon_{0}", slot.furnitureTag);
			}
			sprite.MakePixelPerfect();
			
			string point = string.Empty;
			if ( newSlots.ContainsKey(room.roomData.key) ) {
				point = newSlots[room.roomData.key];
			}
				
			// If several slots share the new tag, last ends on the final one.
			if ( slot.furnitureTag == point ) {
				last = t;
				t.localScale = new Vector3(1.5f, 1.5f, 1.5f);
			}
			else {
				t.localScale = Vector3.one;
			}
			
			t.gameObject.SetActive(true);
		});
		
		if ( last ) {
			newLabel.gameObject.SetActive(true);
			newLabel.parent = last;
			newLabel.localPosition = new Vector3(12, 20, 0);
			last.SetAsLastSibling();
		}
		else {
			newLabel.gameObject.SetActive(false);
		}		
		
		slots.Reposition();
		
		float offset = 0;
		// The offset is half the height times 42.66: height 4 gives 85.32, and height 6 gives
		// 127.98 plus 40, or 167.98.
		offset = (room.height / 2f) * 42.66f;
		if ( room.height == 6 ) {
			offset += 40;
		}
		title.transform.localPosition = new Vector3(0 , offset, 0);
	}
	
}
