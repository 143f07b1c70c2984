/*
 * Lists a piece of furniture placed in another room, with its title, rate, theme and rarity
 * colour. Clicking it, when that room has no occupant, moves focus and the camera target to that
 * room and makes the furniture's slot the current one.
 */
using UnityEngine;
using DG.Tweening;

public class OtherFurnitureMenuItem : MonoBehaviour {

	public UILabel					title;
	public UILabel					description;
	public UILabel					rate;
	public UILabel					stock;
	public UILabel					rarity;
	public UISprite					thumbnail;
	public UISprite					themeIcon;
	public UISprite					border;
	public UISprite					fill;
	public UISprite					unavailable;
	public HotelRoom				room;
	public HotelFurniture			furniture;
	public string					furnitureKey;

	void OnClick () {
		// Can't select furniture of occupied room!
		if ( room && !room.Occupant ) {
			// The previous current slot is hidden before the new one is highlighted.
			FurnitureSlot slot = Messenger.Request<FurnitureSlot>("GetCurrentFurnitureSlot");
			
			if ( slot ) {
				slot.Hide();
			}
			
			Vector3 newPosition = room.transform.position;
			// The camera target sits 1.28 units to the right of the room's position.
			newPosition.x += 1.28f;
			
			var currentRoom = Messenger.Request<GridObject>("GetCurrentRoom");
		    currentRoom.SendMessage("HideSlots");
			furniture.currentSlot.Highlight();
			Messenger.Broadcast("SetCurrentState", HotelState.OtherRoom);
			Messenger.Broadcast("SetTargetPosition", newPosition, 0.25f);
			Messenger.Broadcast("SelectedOtherFurniture");
			Messenger.Broadcast("SetCurrentFurnitureSlot", furniture.currentSlot);
		}
	}
	
	public void Refresh () {
		FurnitureData data = DatabaseAsset<FurnitureData>.Get(furnitureKey);
		// The lookups chain: the furniture's theme key gives the theme, whose rarity key gives the
		// border colour and rarity label.
		ThemeData theme = DatabaseAsset<ThemeData>.Get(data.theme);
		RarityData rarityData = DatabaseAsset<RarityData>.Get(theme.rarity);
		
		this.title.text = Localization.Get(data.title);
		this.description.text = Localization.Get(data.description);
		this.rate.text = data.Rate.ToString();
		this.thumbnail.spriteName = data.icon;
		this.thumbnail.MakePixelPerfect();
		
		this.themeIcon.spriteName = "Icon_" + data.theme;
		this.themeIcon.MakePixelPerfect();
		this.themeIcon.transform.localScale = new Vector3(0.75f, 0.75f, 1f);
		
		this.border.color = rarityData.Colour;
		this.rarity.text = Localization.Get(rarityData.title);
		
		// Marks the item unavailable while the room is occupied, the same condition that blocks a
		// click.
		if ( room && room.Occupant ) {
			unavailable.gameObject.SetActive(true);
		}
	}
}
