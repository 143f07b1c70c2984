/*
 * State action that subscribes to a named Messenger message on entry and, when it arrives, fires
 * sendEvent, or just finishes if no event is set. hasEntered records that a listener was added, so
 * OnExit unsubscribes at most once per entry. Subclasses override Remove to unsubscribe their own
 * handler.
 */
using Beebyte.Obfuscator;
using HutongGames.PlayMaker;

namespace HutongGames.PlayMaker.Actions
{
	[Obfuscation(Exclude = true, ApplyToMembers = true)]
	[ActionCategory("Tutorial")]
	[Tooltip("Send event upon receiving a message")]
	public class TriggerMessage : FsmStateAction
	{
		[RequiredField]
		[Tooltip("Message to listen for")]
		public FsmString message;

		public FsmEvent sendEvent;
		
		protected bool hasEntered;

		public override void Reset()
		{
			hasEntered = false;
		}
			
		public override void OnEnter()
		{
			Messenger.AddListener(message.Value, OnEvent);		
			hasEntered = true;
		}	
		
		protected void OnEvent()
		{
			if(sendEvent == null)
			{
				Finish();
				return;
			}
				
			Fsm.Event(sendEvent);
		}		
		
		protected virtual void Remove()
		{
			Messenger.RemoveListener(message.Value, OnEvent);			
		}

		public override void OnExit()
		{	
			// Removal also requires the message to still have an entry in Messenger.eventTable.
			if(hasEntered && Messenger.eventTable.ContainsKey(message.Value))
			{
				Remove();
				hasEntered = false;	
			}		
		}		
	}
}
