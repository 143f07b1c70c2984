/*
 * Room requirement keeping every hotel room tied for the highest rate. Ordering is descending, so
 * rates 80, 80 and 40 keep both 80 rooms. The Any check keeps the first-rate lookup off an empty
 * sequence.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

namespace RoomRequirements {

	public class MostExpensive : Base {

		public override IEnumerable<OccupiableRoom> Query (IEnumerable<OccupiableRoom> rooms)
		{
			IEnumerable<HotelRoom> hotelRooms = GetHotelRooms(rooms);
			hotelRooms = hotelRooms.OrderByDescending(r => r.Rate);
			if(hotelRooms.Any()){
				var first = hotelRooms.FirstOrDefault();
				hotelRooms = hotelRooms.Where(r => r.Rate == first.Rate);
			}
			return GetOccupiableRooms (hotelRooms);
		}
		
	}
		
}
