/*
 * Overwrites the Quantity of each FurnitureData found by key with the value at the same index,
 * then finishes.
 */
namespace HutongGames.PlayMaker.Actions
{
    [ActionCategory("Tutorial")]
    [Tooltip("Set furniture quantity in inventory")]
    public class SetFurnitureQuantity : FsmStateAction
    {
        [CompoundArray("Count", "Key", "Value")]
        [Tooltip("Case sensitive key.")]
        public FsmString[] keys;
        public FsmInt[] values;
        
        public override void Reset()
        {
            keys = new FsmString[1];
            values = new FsmInt[1];
        }

        public override void OnEnter()
        {
            // Unset or empty keys are skipped; values needs at least as many entries as keys, and
            // Reset starts with one blank pair.
            for (int i = 0; i < keys.Length; i++)
            {
                if (!keys[i].IsNone && !keys[i].Value.Equals(string.Empty))
                {
                    FurnitureData data = DatabaseAsset<FurnitureData>.Get(keys[i].Value);
                    data.Quantity = values[i].Value;
                }
            }
            
            Finish();
        }
    }
}
