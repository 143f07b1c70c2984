/*
 * Room requirement met by hotel rooms with a filled furniture slot of one type. The table maps
 * each slot type to an icon; Init picks an entry by index or by type name. Generate chooses a
 * random available slot type and stores its table index as the parameter.
 */
using System.Collections.Generic;
using System.Linq;

namespace RoomRequirements {
	public class FurnitureSlot : Base {

		struct Tag {
			public string type;
			public string icon;
		}

		Tag[] tags = {
			new Tag() { type = "bed", icon = "Icon_bed"},
			new Tag() { type = "chair", icon = "Icon_chair"},
			new Tag() { type = "lamp", icon = "Icon_decoration"},
			new Tag() { type = "misc", icon = "Icon_misc_decor"},
			new Tag() { type = "wall", icon = "Icon_wall_decor"},
		};

		string tag;

		public override string GenerateDescription {
			get { return GetFormattedDescription(3, Utils.Localize("Filter_" + tag)); }
		}

		public override void Init (int param)
		{
			// An unknown type name gives -1 from GetIndex, which this clamp raises to index 0, the
			// bed entry.
			param = UnityEngine.Mathf.Clamp(param, 0, tags.Length);
			base.Init(param);
			tag = tags[param].type;
			icon = tags[param].icon;
		}

		int GetIndex(string _tag){
			for(int i = 0; i < tags.Length; i++){
				if(tags[i].type == _tag){
					return i;
				}
			}
			return -1;
		}

		public override void Init (string _tag)
		{
			Init(GetIndex(_tag));
		}

		public override void Generate ()
		{
			string t = FurnitureAsset.AvailableSlots.GetRandom();
			// Only parameter is set here; tag and icon come from Init.
			parameter = GetIndex(t);
		}

		public override IEnumerable<OccupiableRoom> Query (IEnumerable<OccupiableRoom> rooms)
		{
			IEnumerable<HotelRoom> hotelRooms = GetHotelRooms(rooms);
			hotelRooms = hotelRooms.Where(r => r.HasFilledSlot(tag));
			return GetOccupiableRooms (hotelRooms);
		}
		
	}
		
}
