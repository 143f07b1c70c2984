/*
 * Lets the player name the hotel and pick a flag from the atlas sprites matched by _flag, starting
 * on the saved flag. Close saves both and leaves the screen.
 */
using UnityEngine;

public class NameHotel : MonoBehaviour {
	public UIInput				name;
	public UISprite[]			flagSprites;
	BetterList<string>			flags;
	int							flagIndex;
	
	void Start () {
		Messenger.AddListener("NameHotel",		Open);
		
		string flag = Messenger.Request<string>("Get_Flag");
		flags = flagSprites[0].atlas.GetListOfSprites("_flag");

		if ( !string.IsNullOrEmpty(flag) ) {
			// If no flag is saved or it isn't found, flagIndex stays 0.
			for ( int i = 0; i < flags.size; i++ ) {
				if ( flags[i] == flag ) {
					flagIndex = i;
					break;
				}
			}
		} 
		
		RefreshFlag();
	}
	
	void Open () {
		name.value = Messenger.Request<string, string>("GetString", "HotelName");
	}
	
	public void Close () {
		Messenger.Broadcast("SetString", "Flag", flags[flagIndex]);
		Messenger.Broadcast("Set_HotelName", name.value);
		Messenger.Broadcast("SaveData");
		Messenger.Broadcast("CloseNameHotel");
		Messenger.Broadcast("PopUI");
	}
	
	public void Left () {
		// Left and Right wrap around: with 5 flags, Left from 0 goes to 4 and Right from 4 goes to
		// 0.
		flagIndex--;
		if ( flagIndex < 0 ) {
			flagIndex = flags.size - 1;
		}
		RefreshFlag();
	}
	
	public void Right () {
		flagIndex = (flagIndex + 1) % flags.size;
		RefreshFlag();
	}
	
	void RefreshFlag () {
		foreach ( UISprite spr in flagSprites ) {
			spr.spriteName = flags[flagIndex];
			spr.MakePixelPerfect();
		}
	}
	
}
