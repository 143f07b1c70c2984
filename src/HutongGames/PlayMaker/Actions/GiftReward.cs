/*
 * Broadcasts "TutorialGift" with key and type as two string arguments, in that order, and finishes
 * immediately.
 */
namespace HutongGames.PlayMaker.Actions
{
	[Tooltip("Broadcast a message with a string parameter"), ActionCategory("Tutorial")]
	public class GiftReward : FsmStateAction
	{
		[RequiredField]
		public FsmString key;

		[RequiredField]
		public FsmString type;

		public override void OnEnter()
		{
			Messenger.Broadcast<string, string>("TutorialGift", this.key.Value, this.type.Value);
			base.Finish();
		}
	}
}
