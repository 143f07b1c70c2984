/*
 * Room requirement tied to one facade. It is met by all given rooms when the player owns that
 * facade and by none otherwise. Init loads the facade by index or key and sets its thumbnail as
 * icon. Generate picks a random facade unlocked at or below the player's level.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

namespace RoomRequirements {

	public class Facade : Base {

	    private FacadeData facade;

	    /// <summary>
	    /// Only the key form below sets parameter; the index form leaves it as it was.
	    /// </summary>
	    public override void Init(int param)
	    {
	         facade = DatabaseAsset<FacadeData>.Get(param);
	         icon = facade.thumbnail;
	    }

	    public override void Init (string param)
	    {
	        facade = DatabaseAsset<FacadeData>.Get(param);
	        icon = facade.thumbnail;
			parameter = facade.index;
	    }
		
		public override void Generate ()
		{
			var level = Messenger.Request<int>("Get_Level");

			List<FacadeData> facades = DatabaseAsset<FacadeData>.Where(f => level>= f.levelUnlocked).ToList();;
            
            //use random facades if possible
            if (facades.Any())
            {
                facade = facades.GetRandom();
            }
            //otherwise use early unlocks
            else
            {
                // When no facade is unlocked yet, falls back to the one with the lowest unlock
                // level.
                facade = DatabaseAsset<FacadeData>.All.OrderBy(f => f.levelUnlocked).FirstOrDefault();
            }
            

            parameter = facade.index;
		}

      public override string GenerateDescription {
          get { return GetFormattedDescription(3, Utils.Localize(facade.title)); }
        }
        
        public override IEnumerable<OccupiableRoom> Query (IEnumerable<OccupiableRoom> rooms)
		{
			//return all rooms if the player has the facade, else return empty result
			if(Messenger.Request<bool, string>("HasFacade", facade.key))
			{
				return rooms;
			} 
			else
			{
				return Enumerable.Empty<OccupiableRoom>();
			}
		}
		
	}
		
}
