/*
 * Tutorial state action that builds a SpawnData for a named monster, chooses its arrival method
 * and requirements, and broadcasts SpawnMonster with a start offset. Without a VIP key the
 * requirements are an empty list. With one, special monsters and "buddy" take the VIP entry's
 * requirements, and other monsters take them from guestbook progress requested through the
 * Messenger. The action finishes right after the broadcast.
 */
using System.Collections.Generic;
using Beebyte.Obfuscator;
using HutongGames.PlayMaker;
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
	[Obfuscation(Exclude = true, ApplyToMembers = true)]
	[ActionCategory("Tutorial")]
	[Tooltip("Spawn a check-in monster")]	
	public class SpawnMonster : FsmStateAction
	{
		public SpawnData data;
		public FsmString monster;
		public FsmVector3 startOffset;
		public string vipKey;
		public SpawnData.ArrivalType arrival = SpawnData.ArrivalType.Random;
		public stupid test;
		
		public override void OnEnter()
		{
			var info = new SpawnData();
			info.monster = monster.Value;
			// Each case copies arrival unchanged; a value outside these four leaves transportation
			// at its SpawnData default.
			switch(arrival)
			{
				case SpawnData.ArrivalType.Limo:
					info.transportation = SpawnData.ArrivalType.Limo;
					break;
									
				case SpawnData.ArrivalType.Parachute:
					info.transportation = SpawnData.ArrivalType.Parachute;
					break;
					
				case SpawnData.ArrivalType.Walk:
					info.transportation = SpawnData.ArrivalType.Walk;
					break;
				
				case SpawnData.ArrivalType.Random:
					info.transportation = SpawnData.ArrivalType.Random;
					break;
			}
			
			// The literal "NONE" is treated the same as an empty or null key.
			if(string.IsNullOrEmpty(vipKey) || vipKey == "NONE")
			{
				info.requirements = new List<RequirementsData>();
			}
			else
			{
				var monsterData = DatabaseAsset<MonsterData>.Get(info.monster);
				if(monsterData.special || monster.Value == "buddy")
				{
					var vipData = DatabaseAsset<VipData>.Get(vipKey);
					info.requirements = vipData.requirements;
				}
				else
				{
					global::Guestbook.Progress progress = Messenger.Request<global::Guestbook.Progress, string>("GetGuestbookProgress", info.monster);
					info.requirements = progress.Requirements;
				}
			}

			Messenger.Broadcast<SpawnData, Vector3, bool>("SpawnMonster", info, startOffset.Value, false);
			Finish();
		}
		
		public enum stupid { NO, YES }
	}
}
