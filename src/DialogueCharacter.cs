/*
 * Drives a talking character with a speech bubble, listening on messages built from
 * activateMessage. ForReal loads the skeleton and either plays an appear animation or, if the same
 * character is already shown, opens the bubble at once. OnComplete opens the bubble when appear
 * finishes and hides the root when leave finishes. Update steps through the message enumerator on
 * each release over the highlighted bubble, then leaves, or hands back UI input when stayAfterTalk
 * is set. The static isActive flag spans all instances, and input and camera locks taken for
 * talking are restored in SendExit.
 */
using UnityEngine;
using System.Collections;
using System.Text;
using DG.Tweening;
using System.Collections.Generic;
using Spine;
using SkeletonAnimation = Spine.Unity.SkeletonAnimation;
using SkeletonDataAsset = Spine.Unity.SkeletonDataAsset;

public class DialogueCharacter : MonoBehaviour {
	/// <summary>
	/// Drives all bubble timings. The bubble grows over 0.5s, text appears after 0.1s, the shrink
	/// takes 0.15s and SendExit runs 0.2s after leaving.
	/// </summary>
	private const float BLOOP_TIME = 0.5f;

	public string activateMessage;
	public SkeletonAnimation characterAnim;
	public bool flip = true;
	public ColorizedLabel label;
	public GameObject root;
	public GameObject highlight;
	public DynamicLabelResize labelResize;
	public UILabel nameTag;
	public tk2dSprite calloutIcon;

	public SkeletonDataAsset charactersDataAsset;

	private bool leaving = false;
	private bool stayAfterTalk = false;

	private StringBuilder sb = new StringBuilder();
	private string characterName;
	private string dialogueText;
	private string overrideTalkAnim;
	private string overrideAppearAnim;
	private AnimationSfxTrigger sfxTrigger;

	/// <summary>
	/// Shared by ForReal, which reads the first message, and Update, which reads each following
	/// one. It is null when no messages were given.
	/// </summary>
	private IEnumerator<string> stringIter;

	/// <summary>
	/// Shared by every DialogueCharacter. It is set when a line or a standalone character is shown,
	/// and cleared on level load, on Leave, on leave completion and on HideCharacter.
	/// </summary>
	static private bool isActive = false;
	static public bool IsActive {
		get {
			return isActive;
		}
	}

	/// <summary>
	/// Decides whether the next ForReal for the same character replays the appear animation. It is
	/// reset in SendExit.
	/// </summary>
	private bool appeared = false;
	private string calloutMessage;

	/// <summary>
	/// Each new bubble tween kills the one before it, so grow and shrink never run together.
	/// </summary>
	private Tweener bloopBubble;
	
	private void Awake() {
		characterAnim.Reset();
		characterAnim.state.Complete += OnComplete;

		// Registers the message listeners through the same method that runs after a level load.
		OnLevelWasLoaded(0);
		label.GetComponent<UILabel>().enabled = false;

		labelResize = label.GetComponent<DynamicLabelResize>();
		sfxTrigger = characterAnim.GetComponent<AnimationSfxTrigger>();
	}

	private void OnLevelWasLoaded(int a) {
		Messenger.AddListener<string, string>(activateMessage, OnSingle);
		// The plain message carries only a character and one line, while the "+" message carries a
		// full Options.
		Messenger.AddListener<DialogueCharacter.Options>(activateMessage + "+", Activate);
		Messenger.AddListener("LeaveDialogue", Leave);

		Messenger.AddListener<string>(string.Format("Show{0}", activateMessage), ShowCharacter);
		Messenger.AddListener("HideCharacter", HideCharacter);
		Messenger.AddListener<string, string>(string.Format("{0}Callout", activateMessage), SetCallout);

		isActive = false;
	}	

	/// <summary>
	/// Builds the animation name as character_anim; for example, character "bob" with "talk" gives
	/// "bob_talk". Append queues it on track 0 after the current one, and otherwise it replaces the
	/// current one at once.
	/// </summary>
	private void SetAnimation(string anim, bool append, bool loop) {
		sb.Length = 0;
		sb.AppendFormat("{0}_{1}", characterName, anim);
		if (append) {
			characterAnim.state.AddAnimation(0, sb.ToString(), loop, 0);
		} else {
			characterAnim.state.SetAnimation(0, sb.ToString(), loop);
		}
	}

	private void Activate(Options options) {
		// Service requests are dropped while a character is on screen, but other requests go ahead
		// even mid-talk.
		if (root.activeInHierarchy && options.isService) {
			DisableLogging.Logger.LogWarning(string.Format("{0} tried to speak when {1} is already talking", options.character, this.characterName));
			return;
		}
		StartCoroutine(ForReal(options));
	}

	private void OnSingle(string _character, string text) {
		// A null text gives null messages, so ForReal shows the character without a bubble.
		var text_seq = (text == null) ? null : new string[] { text };
		Options opt = new Options {
			character = _character,
			messages = text_seq,
			allowOverUI = true
		};
		StartCoroutine(ForReal(opt));
	}

	public class Options {
		public string character;
		public IEnumerable<string> messages;
		public bool allowOverUI;
		public bool isService;
		public SkeletonDataAsset skeletonData;
		public string overrideAppear;
		public string overrideTalk;
		public bool resetOnExit = true;
		public string skin = "default";
	}

	private IEnumerator ForReal(Options options) {
		// Unless allowed over UI, waits frame by frame until the base UI layer is on top and no
		// goal or happiness window is open.
		if (!options.allowOverUI) {
			while(!UIElement.OnBaseUILayer || 
				GoalWindow.IsOpen ||
				HappinessWindow.IsOpen)
			{
				yield return null;
			}
		}

		stringIter = (options.messages == null) ? null : options.messages.GetEnumerator();

		root.SetActive(true);
		overrideTalkAnim = options.overrideTalk;
		overrideAppearAnim = options.overrideAppear;
		if (options.skeletonData == null) {
			characterAnim.skeletonDataAsset = charactersDataAsset;
		} else {
			characterAnim.skeletonDataAsset = options.skeletonData;
		}
		characterAnim.AnimationName = null;
		// Reset rebuilds the animation state from the chosen data asset, which is why OnComplete
		// is subscribed again further down.
		characterAnim.Reset();
		characterAnim.skeleton.SetSkin(options.skin);
		sfxTrigger.Start();

		// The appear animation is skipped only when this same character has already appeared. In
		// that case the bubble opens immediately below.
		bool playAppear = options.character != characterName || !appeared;
		if (playAppear) {
			this.characterName = options.character;

			if (string.IsNullOrEmpty(options.overrideAppear)) {
				SetAnimation("appear", false, false);
			} else {
				// An override appear is queued by its raw name, with no character prefix.
				// OnComplete recognises it by comparing against overrideAppearAnim.
				characterAnim.state.AddAnimation(0, options.overrideAppear, false, 0);
			}

			this.stayAfterTalk = false;
		}

		if(characterName == "mystery") {
			nameTag.text = "???";
		}
		else {
			nameTag.text = characterName;
		}

		characterAnim.skeleton.SetToSetupPose();
		characterAnim.skeleton.FlipX = this.flip;

		characterAnim.state.Complete += OnComplete;
		dialogueText = null;
		highlight.SetActive(false);

		// Reads the first message here. The bubble stays hidden until the appear animation
		// completes, or opens now when no appear plays.
		if(label && stringIter != null && stringIter.MoveNext()) {
			dialogueText = stringIter.Current;

			label.Set(dialogueText);
			
			if(labelResize) {
				labelResize.ResizeTextField();
			}

			label.gameObject.SetActive(false);
			
			isActive = true;
			leaving = false;

			Messenger.Broadcast("EnterDialogue");

			// stayAfterTalk was just reset whenever appear plays, so in practice this runs only
			// when appear was skipped.
			if (stayAfterTalk || !playAppear) {
				ShowDialogue();
			}
		}
		
		appeared = true;

		yield return new WaitForEndOfFrame();

		// Characters that stay after talking leave input enabled.
		if (!stayAfterTalk) {
			Game.DisableInput(this, true);
		}

		Messenger.Broadcast("LockCamera", this as MonoBehaviour);
	}

	private void OnComplete(Spine.AnimationState state, int trackIndex, int loops) {
		string name = state.GetCurrent(trackIndex).Animation.Name;

		// Any animation whose name contains "appear", such as "bob_appear", counts as an appear. A
		// completed appear opens the bubble if there is text, and otherwise loops idle.
		if (name.Contains("appear") || name == overrideAppearAnim) {
			// Appeared
			if (label && !string.IsNullOrEmpty(dialogueText)) {
				ShowDialogue();
			} else {
				SetAnimation("idle", false, true);
			}
		} else if (name.Contains("leave")) {
			isActive = false;
			root.SetActive(false);
			calloutIcon.transform.parent.gameObject.SetActive(false);
		}
	}

	private void ShowDialogue() {
		Game.DisableInput(this, true);
		
		BloopInBubble();

		if (string.IsNullOrEmpty(overrideTalkAnim)) {
			SetAnimation("talk", false, true);
		} else {
			characterAnim.state.AddAnimation(0, overrideTalkAnim, true, 0);
		}
		// The label turns on 0.1s into the 0.5s grow.
		Invoke("ShowText", BLOOP_TIME * 0.2f);
	}

	public void BubbleAppeared() {

	}

	/// <summary>
	/// Restores input and unlocks the camera. It then reapplies the current UI element's own input
	/// block and camera lock, so leaving dialogue does not override them.
	/// </summary>
	private void SendExit() {
		appeared = false;
		calloutMessage = null;

		UIElement ui = UIElement.CurrentElement;

		Game.EnableInput(this);
		Messenger.Broadcast("UnlockCamera", this as MonoBehaviour);
		if (!ui.allowHotelInput) {
			Game.DisableInput(ui);
		}

		if (ui.lockCamera) {
			Messenger.Broadcast("LockCamera", this as MonoBehaviour);
		}

		Messenger.Broadcast("LeftDialogue");
	}

	/// <summary>
	/// Idles only if a message was actually shown.
	/// </summary>
	public void FinishedTalking() {
		if (dialogueText != null) {
			SetAnimation("idle", false, true);
		}
	}

	/// <summary>
	/// Ignored unless the character has appeared. The leave animation starts now and SendExit
	/// follows 0.2s later.
	/// </summary>
	private void Leave() {
		if (root && appeared) {
			isActive = false;
			leaving = true;

			SetAnimation("leave", false, false);
			calloutIcon.transform.parent.gameObject.SetActive(false);

			if(label) {
				BloopOutBubble();
				highlight.SetActive(false);
				label.GetComponent<UILabel>().enabled = false;
			}

			Invoke("SendExit", BLOOP_TIME * 0.4f);
		}
	}

	private void Update() {
		// A press only highlights while the bubble is visible. The release then acts only on a
		// highlighted bubble, and the leaving flag stops a second leave.
		if (Input.GetMouseButtonDown(0) && label && label.gameObject.activeInHierarchy) {
			highlight.SetActive(true);
		}

		if (Input.GetMouseButtonUp(0) && highlight && highlight.activeInHierarchy && !leaving) {
			Messenger.Broadcast("DialogTapped");

			if (stringIter != null && stringIter.MoveNext()) {
				dialogueText = stringIter.Current;

                label.Set(dialogueText);

				if (labelResize) {
					labelResize.ResizeTextField();
                }

				// Hides the text while the bubble shrinks, then BloopOutBubble(true) grows it
				// again and BloopInBubble turns the label back on.
				label.GetComponent<UILabel>().enabled = false;
				highlight.SetActive(false);
                SetAnimation("talk", false, true);

				BloopOutBubble(true);
			} else if (!stayAfterTalk) {
				Leave();
            } else {
				// When staying after the talk, the character remains on screen idling with only UI
				// input enabled.
				Game.EnableUIInputOnly(this);
				label.gameObject.SetActive(false);
				FinishedTalking();
				Messenger.Broadcast("TalkEnded");
			}
        }
	}
	
	private void ShowText() {
		label.GetComponent<UILabel>().enabled = true;
	}

	// -- Character appear/leave functionality by itself
	private void ShowCharacter(string name) {
		// Plays the appear animation without any dialogue. Because appeared and stayAfterTalk are
		// set, a later ForReal for the same name skips appear and opens the bubble at once.
		root.SetActive(true);

		characterAnim.skeletonDataAsset = charactersDataAsset;
		characterAnim.AnimationName = null;
		characterAnim.Reset();
		dialogueText = null;

		this.characterName = name;
		SetAnimation("appear", false, false);
		characterAnim.state.Complete += OnComplete;
		
		appeared = true;
		isActive = true;
		stayAfterTalk = true;

		characterAnim.skeleton.SetToSetupPose();
		characterAnim.skeleton.FlipX = flip;

		label.gameObject.SetActive(false);
	}

	/// <summary>
	/// Hides at once with no leave animation, still restoring input and camera through SendExit.
	/// </summary>
	private void HideCharacter() {
		isActive = false;
		SendExit();
		root.SetActive(false);
	}

	// -- Callout clicked
	public void CalloutClick() {
		// Fires only while the bubble is closed and a callout message is set; SendExit clears the
		// message.
		if (!string.IsNullOrEmpty(calloutMessage) && !label.gameObject.activeSelf) {
			Messenger.Broadcast(calloutMessage);
		}
	}

	private void SetCallout(string msg, string icon) {
		calloutMessage = msg;

		calloutIcon.SetSprite(icon);
		calloutIcon.transform.parent.gameObject.SetActive(true);
	}

	// -- Label bloop effects!
	private void BloopInBubble() {
		label.GetComponent<UILabel>().enabled = true;
		// Grows from 0.6 to full scale with an elastic ease over 0.5s, activating the label object
		// when the tween starts.
		label.transform.localScale = new Vector3(0.6f, 0.6f, 0.6f);
		bloopBubble.Kill(false);
		bloopBubble = DOTween.To(() => label.transform.localScale, s => label.transform.localScale = s, Vector3.one, BLOOP_TIME).SetEase(Ease.OutElastic).OnStart(()=> {
			label.gameObject.SetActive(true);
		});
	}

	private void BloopOutBubble(bool inAgain = false) {
		// Shrinks from 1 to 0 linearly over 0.15s, then deactivates the label, optionally chaining
		// straight into BloopInBubble.
		label.transform.localScale = Vector3.one;
		bloopBubble.Kill(false);
		bloopBubble = DOTween.To(() => label.transform.localScale, s => label.transform.localScale = s, Vector3.zero, BLOOP_TIME * 0.3f).OnComplete(delegate {
			label.gameObject.SetActive(false);
			if(inAgain) {
				BloopInBubble();
			}
		}).SetEase(Ease.Linear);
	}
}
