/*
 * Defines serializable hotel data and a menu entry that shows its name and level. A click pops the
 * UI, makes this the current, non-home hotel in HotelManager, and switches to the Hotel scene.
 */
using UnityEngine;

[System.Serializable]
public class HotelData
{
	public string name;
	public int id;
	public int level;
}

public class HotelMenuItem : MonoBehaviour {

	public HotelData data;
	public UILabel title;
	public UILabel level;
	
	public void Initialize (HotelData _data)
	{
		data = _data;
		
		title.text = data.name;
		level.text = "Level "+data.level;
	}
	
	void OnClick ()
	{
		HotelManager.isHome = false;
		HotelManager.hotelData = data;

		Messenger.Broadcast("PopUI");
		Messenger.Broadcast("SwitchScene", "Hotel");
	}
	
}
