/*
 * Room requirement met by hotel rooms holding at least one piece of furniture in a given theme.
 * Init loads the theme by index or key and uses its icon. The theme key doubles as the description
 * key.
 */
using System.Collections.Generic;
using System.Linq;

namespace RoomRequirements {
	public class Theme : Base {
		
		ThemeData theme;
		
		public override string DescriptionKey {
			get { 
				return theme.key;
			}
		}
		
		public override string GenerateDescription {
			get { 
				return GetFormattedDescription(3, Utils.Localize(theme.title)); 
			}
		}
		
		
		public override void Init (int param)
		{
			base.Init (param);
			theme = DatabaseAsset<ThemeData>.Get(param);
			icon = theme.icon;
		}

		public override void Init (string param)
		{
			theme = DatabaseAsset<ThemeData>.Get(param);
			parameter = theme.index;
			icon = theme.icon;
		}

		public override void Generate ()
		{
			// With no available themes, parameter keeps its previous value.
			if (FurnitureAsset.AvailableThemes.Any()) {
				// Only parameter changes here; the theme field and icon are set by Init.
				parameter = (FurnitureAsset.AvailableThemes.GetRandom ()).index;
			}
		}

		public override IEnumerable<OccupiableRoom> Query (IEnumerable<OccupiableRoom> rooms)
		{
			IEnumerable<HotelRoom> hotelRooms = GetHotelRooms(rooms);
			// One themed piece is enough to satisfy the requirement.
			hotelRooms = hotelRooms.Where(r => r.FurnitureWithTheme(theme.index) > 0);
			return GetOccupiableRooms (hotelRooms);
		}

		public override string TooltipTitle
		{
			get { return string.Format(Utils.Localize("Tooltip_Theme"), Utils.Localize(theme.title)); }
		}

	}
		
}
