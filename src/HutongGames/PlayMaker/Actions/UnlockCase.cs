/*
 * Tutorial action that sets UnlockedFirstLead on the detective case found by key, broadcasts
 * AlertDetective, then finishes.
 */
using Beebyte.Obfuscator;
using HutongGames.PlayMaker;

namespace HutongGames.PlayMaker.Actions
{
	[Obfuscation(Exclude = true, ApplyToMembers = true)]
	[ActionCategory("Tutorial")]
	[Tooltip("Unlock a detective case")]
	public class UnlockCase : FsmStateAction
	{
		[RequiredField]
		public FsmString caseToUnlock;
		
		public override void OnEnter()
		{
			var caseData = DatabaseAsset<CaseData>.Get(caseToUnlock.Value);
			caseData.UnlockedFirstLead = true;
			
			Messenger.Broadcast("AlertDetective");
			Finish();
		}
	}
}
