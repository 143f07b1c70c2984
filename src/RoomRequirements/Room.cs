using UnityEngine;
using System.Collections.Generic;
using System.Linq;

namespace RoomRequirements {

	/// <summary>
	/// Asks for a specific room type, matched by RoomData index.
	/// </summary>
	public class Room : Base {
		
		/// <summary>
		/// Chance that an unoccupied room type is chosen when one exists, so the request can
		/// usually be met straight away.
		/// </summary>
		private const float SATISFY_CHANCE = 0.8f;
		
		private RoomData roomData;

		public override IEnumerable<OccupiableRoom> Query(IEnumerable<OccupiableRoom> rooms) {
			return from r in rooms
					where r.roomData.index == parameter 
					select r;
		}
		
		public override void Init (int param)
		{
			base.Init (param);
			roomData = DatabaseAsset<RoomData>.Get(param);
			icon = roomData.icon;
		}
		
		public override void Init (string param)
		{
			roomData = DatabaseAsset<RoomData>.Get(param);
			parameter = roomData.index;
			icon = roomData.icon;
		}
		
		public override void Generate ()
		{
			int lobbyLevel = Messenger.Request<int>("Get_LobbyLevel");
			// if lobby is 2 or greater, can have more than 1x1 requirements
			if (lobbyLevel > 1) {
				var rooms = Messenger.Request<IEnumerable<OccupiableRoom>>("Rooms");

				// Amenities are excluded, since guests cannot be booked into them.
				var unoccupiedRooms = rooms.Where(r => r.Occupant == null && !r.roomData.isamenity);
				
				//if we have unoccupied rooms to satisfy this requirement, check to see if we want to use them alot
				if(unoccupiedRooms.Any() && Random.value < SATISFY_CHANCE){

					var unoccupiedList = unoccupiedRooms.Select(r => r.roomData).ToList();
					roomData = unoccupiedList.GetRandom();
					
				}
				//otherwise, if the queued monster has a preference,
				//then assign requirement to a random existing room
				else if (rooms.Any(r => !r.roomData.isamenity) && Messenger.Request<bool>("QueuedMonsterHasPreference"))
				{
					var roomList = rooms.Where(r => !r.roomData.isamenity).Select(r => r.roomData).ToList();
					roomData = roomList.GetRandom();

				}else{
					// Fallback draws from room types whose key starts with "room" and that are
					// unlocked at the current lobby level.
					List<RoomData> availableRooms = DatabaseAsset<RoomData>.Where(r => r.key.StartsWith("room") && lobbyLevel >= r.levelUnlocked).ToList();

					roomData = availableRooms.GetRandom();

				}
				parameter = roomData.index;
			}
			//otherwise use 1x1 room requirement
			else {
				roomData = DatabaseAsset<RoomData>.Get("room1x1");
				parameter = roomData.index;
			}
		}
		
		public override string GenerateDescription {
			get { return GetFormattedDescription(3, Utils.Localize(roomData.title)); }
		}

		public override string TooltipTitle
		{
			get { return Utils.Localize(roomData.title); }
		}
		
	}
		
}
