/*
 * Displays one amenity entry: icon, localized title and description, stock quantity and happiness
 * value. Init shows the entry greyed out and locked when its resource quantity is zero or less. A
 * drag pulled out to the left of an unlocked entry broadcasts "DragAmenity" with its room data.
 */
using UnityEngine;
using HutongGames.PlayMaker;

public class AmenityMenuItem : MonoBehaviour {

	public RoomData roomData;
	public UISprite icon;
	public UILabel title, description, quantity, happiness;
	public UISprite background; 
	public UIWidget[] greyoutItems;
	/// <summary>
	/// Background and quantity colours are captured on the first Init only, so a later Init can
	/// restore them after a locked state has tinted them.
	/// </summary>
	private Color ogColor;
	private bool colorSet;
	private bool qunatitiyColorSet;
	private Color ogQuantityColor;
	private bool locked;

	private AmenityResourceData ard;

	public void Init(RoomData rData){
		roomData = rData;
		ard = DatabaseAsset<AmenityResourceData>.Get(roomData.amenityResourceKey);
		icon.spriteName = ard.icon;
		icon.MakePixelPerfect();
		title.text = Utils.Localize(rData.title);
		if(!colorSet){
			ogColor = background.color;
			colorSet = true;
		}
		if(!qunatitiyColorSet){
			ogQuantityColor = quantity.color;
			qunatitiyColorSet = true;
		}

		// Quantity above zero unlocks the entry; zero or less locks it, tints the background,
		// turns the quantity red and halves the alpha of the grey-out widgets.
		if(ard.Quantity > 0){

			description.text = Utils.Localize(rData.description);
			background.color = ogColor;
			SetLocked(false);
			quantity.text = ard.Quantity.ToString();
			happiness.text = ard.happiness.ToString();
			quantity.color = ogQuantityColor;
		}else{

			description.text = "Build more resources";
			quantity.text = ard.Quantity.ToString();
			happiness.text = ard.happiness.ToString();
			background.color = new Color32 (227, 206, 173, 255);
			quantity.color = Color.red;
			SetLocked(true);

		}
	}

	public void CheckIfUnlocked(){

	}

	/// <summary>
	/// Locked widgets get alpha 0.5, unlocked ones 1; the locked flag also blocks OnDragOut.
	/// </summary>
	public void SetLocked(bool _lock){
		float val = _lock ? 0.5f : 1;
		locked = _lock;
		for(int i = 0; i < greyoutItems.Length; i++){
			greyoutItems[i].alpha = val;
		}
	}

	void OnDragOut(){ 
		if(locked){
			return;
		}
		
		// Only a drag whose pointer, in UI world space, ends up left of this entry starts an
		// amenity drag.
		if(UICamera.current.GetComponent<Camera>().ScreenToWorldPoint(Input.mousePosition).x < transform.position.x)
		{
			Messenger.Broadcast ("DragAmenity", roomData);
			
		}
	}
}
