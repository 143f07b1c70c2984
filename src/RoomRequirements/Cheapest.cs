/*
 * Room requirement keeping every hotel room that ties for the lowest rate. Rooms are ordered by
 * rate and all rooms equal to the first are kept, so rates 50, 30 and 30 leave both 30 rooms.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

namespace RoomRequirements {

	public class Cheapest : Base {

		public override IEnumerable<OccupiableRoom> Query (IEnumerable<OccupiableRoom> rooms)
		{
			IEnumerable<HotelRoom> hotelRooms = GetHotelRooms(rooms);
			hotelRooms = hotelRooms.OrderBy(r => r.Rate);
			// The Any check avoids reading a rate from an empty sequence.
			if(hotelRooms.Any()){
				var first = hotelRooms.FirstOrDefault();
				hotelRooms = hotelRooms.Where(r => r.Rate == first.Rate);
			}
			return GetOccupiableRooms (hotelRooms);
		}
		
	}
		
}
