/*
 * TriggerMessage variant that listens for a message carrying a string and runs the base OnEvent
 * only when that string equals param, firing failEvent otherwise if one is set. It overrides
 * Remove so the inherited OnExit unsubscribes this string handler instead.
 */
using Beebyte.Obfuscator;
using HutongGames.PlayMaker;

namespace HutongGames.PlayMaker.Actions
{
	[Obfuscation(Exclude = true, ApplyToMembers = true)]
	[ActionCategory("Tutorial")]
	[Tooltip("Send event upon receiving a message with a string parameter")]
	public class TriggerString : TriggerMessage
	{
		[Tooltip("Parameter to match")]
		[RequiredField]                              
		public FsmString param;
		
		[Tooltip("Event if the parameter does not match")]
		public FsmEvent failEvent;
			
		public override void OnEnter()
		{
			Messenger.AddListener<string>(message.Value, OnStringEvent);		
			// Reset clears hasEntered, and the next line sets it again, so it ends up true after
			// entry.
			Reset();
			hasEntered = true;
		}
		
		private void OnStringEvent(string parm)
		{
			// A mismatch with no failEvent is ignored and the action keeps listening.
			if(param.Value == parm)
			{
				OnEvent();
			}
			else if(failEvent != null)
			{
				Fsm.Event(failEvent);
			}
		}

		protected override void Remove()
		{
			Messenger.RemoveListener<string>(message.Value, OnStringEvent);			
		}
	}
}
