/*
 * Opens a character dialogue by broadcasting one options bundle, then keeps the state active until
 * a "LeftDialogue" message arrives. The side picks which of two message names is sent. The strings
 * go either through Utils.Localize or unchanged, and the animation overrides are blanked unless
 * overrideAnimations is set. The listener added on entry is removed on exit, and Exit either
 * finishes or fires altEvent.
 */
using System.Collections.Generic;
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory("Tutorial")]
	[Tooltip("A character appears and says something")]
	public class Dialogue : FsmStateAction
	{
		public enum Side
		{
			Left,
			Right
		}

		[RequiredField]
		public SkeletonDataAsset skeletonData;

		public string skin = "default";

		public string character;

		public Dialogue.Side side;

		public FsmString[] strings = new FsmString[]
		{
			string.Empty
		};

		public bool allowOverUI;

		public bool unlocalizedStrings;

		public bool overrideAnimations;

		public string overrideAppear;

		public string overrideTalk;

		[Tooltip("Check if you don't want input to be re-enabled when dialogue finishes")]
		public bool ignoreCamReset;

		[Tooltip("If you don't want to use FINISHED")]
		public FsmEvent altEvent;

		/// <summary>
		/// An iterator, so Utils.Localize runs only when the receiver enumerates messages, and it
		/// reads the string values at that moment rather than at broadcast time.
		/// </summary>
		private IEnumerable<string> Localized
		{
			get
			{
				foreach (FsmString s in this.strings)
				{
					yield return Utils.Localize(s.Value);
				}
			}
		}

		private IEnumerable<string> Unlocalized
		{
			get
			{
				foreach (FsmString s in this.strings)
				{
					yield return s.Value;
				}
			}
		}

		public override void Reset()
		{
			this.altEvent = null;
		}

		public override void OnEnter()
		{
			// Left sends "DialogueLeft+"; Right sends "Dialogue+".
			string type = (this.side != Dialogue.Side.Left) ? "Dialogue+" : "DialogueLeft+";
			// resetOnExit is the inverse of ignoreCamReset, so the default false asks for input to
			// be re-enabled when the dialogue ends.
			Messenger.Broadcast<DialogueCharacter.Options>(type, new DialogueCharacter.Options
			{
				character = this.character,
				messages = ((!this.unlocalizedStrings) ? this.Localized : this.Unlocalized),
				allowOverUI = this.allowOverUI,
				resetOnExit = !this.ignoreCamReset,
				skeletonData = this.skeletonData,
				skin = this.skin,
				overrideAppear = ((!this.overrideAnimations) ? string.Empty : this.overrideAppear),
				overrideTalk = ((!this.overrideAnimations) ? string.Empty : this.overrideTalk)
			});
			Messenger.AddListener("LeftDialogue", new Callback(this.Exit));
		}

		public override void OnExit()
		{
			// Removal is skipped once SceneManager.ClearedMessenger is set.
			if (!SceneManager.ClearedMessenger)
			{
				Messenger.RemoveListener("LeftDialogue", new Callback(this.Exit));
			}
		}

		private void Exit()
		{
			if (this.altEvent == null)
			{
				base.Finish();
			}
			else
			{
				// When altEvent is set, this action sends it instead of finishing.
				base.Fsm.Event(this.altEvent);
			}
		}

		public override string ErrorCheck()
		{
			if (this.skeletonData == null)
			{
				return "Skeleton data is required";
			}
			return null;
		}
	}
}
