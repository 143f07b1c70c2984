/*
 * Broadcasts the fixed "CompleteTutorial" message carrying the FsmTemplate asset itself, then
 * finishes immediately.
 */
namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory("Tutorial")]
	[Tooltip("Mark this tutorial as complete")]
	public class CompleteTutorial : FsmStateAction
	{
		[RequiredField]
		public FsmTemplate template;

		public override void OnEnter()
		{
			Messenger.Broadcast<FsmTemplate>("CompleteTutorial", this.template);
			base.Finish();
		}
	}
}
