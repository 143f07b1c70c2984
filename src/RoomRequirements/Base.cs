/*
 * Abstract base for room requirements. It holds the RequirementData record and an integer
 * parameter and exposes display properties with defaults. Subclasses implement Query to filter a
 * set of rooms. The description is generated lazily and cached.
 */
using UnityEngine;
using System.Collections.Generic;

namespace RoomRequirements {
	public abstract class Base {
		public RequirementData data;

		public virtual int Priority { 
			get { 
				return data.priority;
			}
		}

		public virtual string Icon {
			get {
				return icon;
			}
		}

		public virtual string DescriptionKey {
			get {
				return data.descriptionKey;
			}
		}

		public virtual Color Colour {
			get {
				return Color.white;
			}
		}

		private string description;
		public string Description {
			get {
				// Cached after the first non-empty result. An empty localized string causes
				// regeneration on every access.
				if(string.IsNullOrEmpty(description)) {
					description = GenerateDescription;
				}

				return description;
			}
		}

		public virtual string TooltipTitle {
			get {
				return string.Empty;
			}
		}

		public virtual string TooltipDescription {
			get {
				return string.Empty;
			}
		}

		public string icon;
		
		/// <summary>
		/// Stays NO_PARAM until Init(int) is called.
		/// </summary>
		public int parameter = RequirementData.NO_PARAM;

		public virtual string GenerateDescription {
			get {
				return GetRandomDescription(3, DescriptionKey);
			}
		}

		protected string GetRandomDescription(int max, string key) {
			int r = NGUITools.RandomRange(1, max);
			// The key and random number are joined, so key "Pool" with r = 2 looks up
			// "RoomReq_Pool2".
			return Utils.Localize(string.Format("RoomReq_{0}{1}", key, r));
		}

		protected string GetFormattedDescription(int max, string key) {
			// The template is chosen from DescriptionKey, not from key. The key argument only
			// fills the template's {0}.
			string s = GetRandomDescription(max, DescriptionKey);
			return string.Format(s, key);
		}

		public abstract System.Collections.Generic.IEnumerable<OccupiableRoom> Query(System.Collections.Generic.IEnumerable<OccupiableRoom> rooms);

		public virtual void Init(int param) {
			parameter = param;
		}

		public virtual void Init(string param) {}

		public virtual void Generate() {}

		/// <summary>
		/// Skips amenity rooms. Any other room that isn't a HotelRoom is yielded as null by the as
		/// cast.
		/// </summary>
		protected IEnumerable<HotelRoom> GetHotelRooms(IEnumerable<OccupiableRoom> query) {
			foreach(OccupiableRoom room in query) {
				if(!room.roomData.isamenity)
					yield return room as HotelRoom;
			}
		}

		protected IEnumerable<OccupiableRoom> GetOccupiableRooms(IEnumerable<HotelRoom> query) {
			foreach(HotelRoom room in query) {
				yield return room as OccupiableRoom;
			}
		}
	}
}
