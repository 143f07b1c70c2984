/*
 * FSM action that broadcasts a camera zoom to zoom.Value over time.Value and finishes in the same
 * frame.
 */
using UnityEngine;
using HutongGames.PlayMaker;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory("Monsters/Cinematic")]
	public class SetZoom : FsmStateAction
	{
		
		public FsmFloat zoom;

		public FsmFloat time;
		
		public override void Reset()
		{
			base.Reset();
		}

		public override void OnEnter()
		{
			Messenger.Broadcast<float, float>("SetCameraZoom", zoom.Value, time.Value);

			Finish();
		}		
	}
}
