/*
 * Room requirement asking for at least a given number of furniture pieces and, among the rooms
 * that meet it, keeping only those with the most. Generate sets that number randomly from 1 up to
 * the largest slot count among room prefabs unlocked at the player's level. Init reads it from a
 * string.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;

namespace RoomRequirements {

	public class FurnitureCount : Base {
		
		public override void Init (string param)
		{
			parameter = Int32.Parse(param);
		}
		
		public override string GenerateDescription {
			get { return GetFormattedDescription(3, parameter.ToString()); }
		}
		
		public override void Generate ()
		{
			// Starts at 1 so the random range stays valid when no unlocked prefab has slots.
			int furnitureCount = 1;
			var level = Messenger.Request<int>("Get_Level");
			IEnumerable<RoomData> rooms = DatabaseAsset<RoomData>.Where(r => {
				// Rooms without a prefab, locked above the current level, or whose prefab has no
				// HotelRoom or no slot children are skipped.
				if(r.Prefab == null || level < r.levelUnlocked){
					return false;
				}
				
				HotelRoom h = r.Prefab.GetComponent<HotelRoom>();
				
				if(h){
					return h.slots && h.slots.childCount > 0;
				}
				
				return false;
			});

			foreach(RoomData r in rooms){
				furnitureCount = Mathf.Max(furnitureCount, r.Prefab.GetComponent<HotelRoom>().slots.childCount);
			}

			parameter = NGUITools.RandomRange(1, furnitureCount);
		}
		
		public override IEnumerable<OccupiableRoom> Query (IEnumerable<OccupiableRoom> rooms)
		{
			IEnumerable<HotelRoom> hotelRooms = GetHotelRooms(rooms);
			// E.g. with parameter 2 and counts 1, 3, 3, 2, the filter keeps 3, 3, 2 and the
			// maximum step keeps both rooms with 3.
			hotelRooms = hotelRooms.Where(r => r.FurnitureCount >= parameter);

			if(hotelRooms.Any()){
				var max = hotelRooms.OrderByDescending(r => r.FurnitureCount).FirstOrDefault().FurnitureCount;
				hotelRooms = hotelRooms.Where(r => r.FurnitureCount == max);

			}

			return GetOccupiableRooms (hotelRooms);
		}	
		
	}
		
}
