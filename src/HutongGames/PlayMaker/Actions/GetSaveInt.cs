/*
 * Reads the int stored under key from the SaveManager singleton into storeValue and finishes on
 * entry. What a missing key yields depends on SaveManager.Get.
 */
namespace HutongGames.PlayMaker.Actions
{
	[Tooltip("Get int value from Save Manager"), ActionCategory("Tutorial")]
	public class GetSaveInt : FsmStateAction
	{
		[RequiredField]
		public FsmString key;

		[UIHint(UIHint.Variable)]
		[RequiredField]
		public FsmInt storeValue;

		public override void OnEnter()
		{
			this.storeValue.Value = MonoSingleton<SaveManager>.Instance.Get<int>(this.key.Value);
			base.Finish();
		}
	}
}
