/*
 * Looks up key through Utils.Localize, writes the text into storeResult and finishes in the same
 * frame.
 */
using System;

namespace HutongGames.PlayMaker.Actions
{
	[Tooltip("Localize a string"), ActionCategory("String")]
	public class Localize : FsmStateAction
	{
		[RequiredField]
		public FsmString key;

		[RequiredField]
		public FsmString storeResult;

		public override void OnEnter()
		{
			this.storeResult.Value = Utils.Localize(this.key.Value);
			base.Finish();
		}
	}
}
