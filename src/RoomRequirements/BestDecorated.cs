/*
 * Room requirement met only by hotel rooms whose furniture all shares one theme; other rooms,
 * including non-hotel ones, are dropped.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

namespace RoomRequirements {

	public class BestDecorated : Base {

		public override IEnumerable<OccupiableRoom> Query (IEnumerable<OccupiableRoom> rooms)
		{
			IEnumerable<HotelRoom> hotelRooms = GetHotelRooms(rooms);
			hotelRooms = hotelRooms.Where(r => r.AllFurnitureSameTheme);
			return GetOccupiableRooms (hotelRooms);
		}
		
	}
		
}
