/*
 * Tutorial state action that stores the value string under the key in the SaveManager singleton on
 * entry and finishes in the same frame.
 */
using Beebyte.Obfuscator;
using HutongGames.PlayMaker;

namespace HutongGames.PlayMaker.Actions
{
	[Obfuscation(Exclude = true, ApplyToMembers = true)]
	[ActionCategory("Tutorial")]
	[Tooltip("Set string value in Save Manager")]
	public class SetSaveString : FsmStateAction
	{
		[RequiredField]
		public FsmString key;

		[RequiredField]
		public FsmString value;		
	
		public override void OnEnter()
		{
			SaveManager.Instance.Set<string>(key.Value, value.Value);
			Finish();
		}
	}
}
