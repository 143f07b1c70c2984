/*
 * Tutorial action that looks up a clue by key in the ClueData database, calls Set(true) on it, and
 * finishes at once.
 */
using Beebyte.Obfuscator;
using HutongGames.PlayMaker.Actions;
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
	[Obfuscation(Exclude = true, ApplyToMembers = true)]
	[ActionCategory("Tutorial")]
	public class UnlockClue : FsmStateAction
	{
		public FsmString clue;
		
		public override void OnEnter()
		{
			var clueData = DatabaseAsset<ClueData>.Get(clue.Value);
			clueData.Set(true);	
			Finish();
		}
	}
}
