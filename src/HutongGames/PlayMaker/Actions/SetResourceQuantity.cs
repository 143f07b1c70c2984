/*
 * Tutorial state action that changes the quantity of the amenity resource found by key, then
 * finishes on entry.
 */
using Beebyte.Obfuscator;
using HutongGames.PlayMaker;

namespace HutongGames.PlayMaker.Actions
{
	[Obfuscation(Exclude = true, ApplyToMembers = true)]
	[ActionCategory("Tutorial")]
	[Tooltip("Set amenity resource quantity")]
	public class SetResourceQuantity : FsmStateAction
	{
		public string key;
		public FsmInt value;
		public FsmBool delta;

		public override void OnEnter()
		{
			// When delta is set, value is passed to ModifyQuantity; otherwise it replaces Quantity
			// outright.
			if(delta.Value)
			{
				DatabaseAsset<AmenityResourceData>.Get(key).ModifyQuantity(value.Value);
			}
			else
			{
				DatabaseAsset<AmenityResourceData>.Get(key).Quantity = value.Value;
			}
			Finish();
		}
	}
}
