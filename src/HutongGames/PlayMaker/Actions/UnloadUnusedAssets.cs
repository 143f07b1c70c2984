/*
 * State action that asks Unity to unload unreferenced assets and finishes at once, without waiting
 * for that to complete.
 */
using UnityEngine;
using Beebyte.Obfuscator;

namespace HutongGames.PlayMaker.Actions
{
	[Obfuscation(Exclude = true, ApplyToMembers = true)]
	[ActionCategory("GameObject")]
	public class UnloadUnusedAssets : FsmStateAction
	{
		public override void OnEnter()
		{
			Resources.UnloadUnusedAssets();
			Finish();
		}
	}
}
