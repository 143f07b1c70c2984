/*
 * PlayMaker state action that loads a scene by build index when its state is entered. It either
 * replaces the current scene or adds to it, then sends an event and finishes. It can first keep
 * the owner's whole hierarchy alive across the load.
 */
using System;
using HutongGames.PlayMaker;
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory(ActionCategory.Scene)]
	[Tooltip("Loads a Level by Index number. Before you can load a level, you have to add it to the list of levels defined in File->Build Settings...")]
	public class LoadLevelNum : FsmStateAction
	{
		[RequiredField]
		[Tooltip("The level index in File->Build Settings")]
		public FsmInt levelIndex;

		[Tooltip("Load the level additively, keeping the current scene.")]
		public bool additive;

		[Tooltip("Event to send after the level is loaded.")]
		public FsmEvent loadedEvent;

        [Tooltip("Keep this GameObject in the new level. NOTE: The GameObject and components is disabled then enabled on load; uncheck Reset On Disable to keep the active state.")]
        public FsmBool dontDestroyOnLoad;

		public override void Reset()
		{
			levelIndex = null;
			additive = false;
			loadedEvent = null;
            // Built as a real FsmBool rather than null because OnEnter reads its Value without a
            // null check.
            dontDestroyOnLoad = new FsmBool(false);
		}

		public override void OnEnter()
		{
            if (dontDestroyOnLoad.Value) 
            {
                // The root is used so the whole hierarchy containing the owner survives, not just
                // the owner object.
                Transform xform = Owner.transform.root;
                UnityEngine.Object.DontDestroyOnLoad(xform.gameObject);
            }
            
			if (additive)
			{
				Application.LoadLevelAdditive(levelIndex.Value);
			}
			else
			{
				Application.LoadLevel(levelIndex.Value);
			}

	        // Sent straight after the load call, within the same OnEnter.
	        Fsm.Event(loadedEvent);

			Finish();
		}
	}
}
