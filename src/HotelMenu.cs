/*
 * On wake, subscribes OnOpen to OpenHotels, marks that message as permanent with the Messenger,
 * and creates an empty BestList for hotel data.
 */
using UnityEngine;
using System.Collections;

public class HotelMenu : MonoBehaviour {

	public UIGrid hotelGrid;
	
	private BestList<HotelData> hotelList;
	private ArrayList hotels;

	void Awake()
	{
		Messenger.MarkAsPermanent("OpenHotels");
		Messenger.AddListener("OpenHotels", OnOpen);
		
		hotelList = new BestList<HotelData>();
	}
	
	void OnOpen()
	{
		
	}

}
