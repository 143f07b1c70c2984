/*
 * Logs message prefixed with the FSM's active state name and finishes; for example, state Intro
 * with text hi logs "PLAYMAKER state Intro: hi".
 */
using Beebyte.Obfuscator;
using DisableLogging;
using HutongGames.PlayMaker;

namespace HutongGames.PlayMaker.Actions
{
	[Obfuscation(Exclude = true, ApplyToMembers = true)]
	[ActionCategory("Debug")]
	[Tooltip("Output to Unity debug console")]
	public class UnityDebug : FsmStateAction
	{		
		public FsmString message;		
		
		public override void OnEnter()
		{
			string output = string.Format("PLAYMAKER state {0}: {1}", this.Fsm.ActiveStateName, message.Value);
			DisableLogging.Logger.Log(output);
			Finish();
		}		
	}
}
