/*
 * Room requirement met by hotel rooms painted in one colour. Init loads the paint by index or key
 * and always uses the paint bucket icon. Generate picks a random paint. Descriptions and tooltips
 * show the paint name tinted in its own colour.
 */
using System.Collections.Generic;
using System.Linq;

namespace RoomRequirements {
	public class Paint : Base {
		
		private PaintColourData paint;
		
		public override UnityEngine.Color Colour {
			get { 
				return paint.colour;
			}
		}
		
		public override string GenerateDescription {
			get {
				// Wraps the localized name in NGUI colour markup, the colour tag before it and [-]
				// closing it.
				string colString = string.Format("[{0}]{1}[-]", NGUIText.EncodeColor(paint.colour), Utils.Localize(paint.title));
				return GetFormattedDescription(3, colString); 
			}
		}

		public override void Init (int param)
		{
			base.Init (param);
			paint = DatabaseAsset<PaintColourData>.Get(param);
			icon = "Icon_paint_bucket";
		}

		public override void Init (string param)
		{
			paint = DatabaseAsset<PaintColourData>.Get(param);
			// The key form copies the paint's index into parameter, as the index form gets it
			// through the base Init.
			parameter = paint.index;
			icon = "Icon_paint_bucket";
		}
		
		public override void Generate ()
		{
			paint = DatabaseAsset<PaintColourData>.GetRandom ();
			parameter = paint.index;
		}

		public override IEnumerable<OccupiableRoom> Query (IEnumerable<OccupiableRoom> rooms)
		{
			IEnumerable<HotelRoom> hotelRooms = GetHotelRooms(rooms);
			// Rooms match on the paint key, not the index stored in parameter.
			hotelRooms = hotelRooms.Where(r => r.paintColour == paint.key);
			return GetOccupiableRooms (hotelRooms);
		}

		public override string TooltipTitle
		{
			get { return string.Format(Utils.Localize("Tooltip_Paint"), NGUIText.EncodeColor(paint.colour), Utils.Localize(paint.title)); }
		}
		
	}
		
}
