/*
 * Terminal-queue state that flags the guest with an exclamation callout and moves it up on entry,
 * opens the travel window on tap, and leaves the queue and recycles the guest when the mission is
 * accepted or declined.
 */
using UnityEngine;
using System.Text;

namespace HotelMonsterState
{
	public class InTerminal : InQueue
	{
		public InTerminal()
 		{
		}

		public override void Enter(HotelMonster monster)
		{
			base.Enter(monster);
			
			ShowCallout(monster, "Icon_exclamation");
			MoveUp(monster);
		}

		public override void Click(HotelMonster monster)
		{
			Messenger.Broadcast<HotelMonster>("OpenTravelWindow", monster);
		}

		public override void DeclineMission(HotelMonster monster)
		{
			monster.mission.requesting = false;
			monster.mission = null;
			Exit(monster);
			monster.Recycle();
		}

		public override void AcceptMission(HotelMonster monster)
		{
			if (monster.mission != null)
			{
				string curMissions = Messenger.Request<string, string>("GetString", "Missions");
				StringBuilder sb = new StringBuilder();

				// Appends key then country to the saved list, e.g. "a,b" with key k and country c
				// becomes "a,b,k,c"; an empty list gives "k,c".
				if (string.IsNullOrEmpty(curMissions)) sb.AppendFormat("{0},", monster.mission.key);
				else sb.AppendFormat("{0},{1},", curMissions, monster.mission.key);
				sb.Append(monster.mission.country);

				monster.mission.requesting = false;
				monster.mission = null; // reset mission

				Messenger.Broadcast<string, string>("SetString", "Missions",sb.ToString());
				Messenger.Broadcast("SaveData");
			}

			Exit(monster);
			monster.Recycle();
		}

		public override void Exit(HotelMonster monster)
		{
			Messenger.Broadcast<HotelMonster>("LeftTerminalQueue",monster);

			// move other monsters up
			MoveUpOthers();
			base.Exit(monster);
		}
	}
}
