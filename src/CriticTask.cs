/*
 * Shows the critic task bubble with Ella. On the OpenCriticTask event she plays her appear
 * animation; when it completes she loops a talk animation while the speech bubble springs in.
 * Close plays her leave animation and shrinks the bubble, and she is hidden and the UI layer
 * popped once that animation ends. Each Complete handler removes itself, so it runs for one
 * animation only.
 */
using DG.Tweening;
using Spine.Unity;
using UnityEngine;

public class CriticTask : MonoBehaviour {

	public GameObject bubbleRoot;
	public SkeletonAnimation ella;
	public UISprite paintColour;
	public UISprite themeIcon;
	public UISprite foodIcon;
	public UISprite roomIcon;
	public ColorizedLabel dialogue;
	public UILabel timeLeft;
	public UILabel expires;

	RealTimer taskTimer;

	void Awake() {
		Messenger.AddListener ("OpenCriticTask", OnOpen);
		ella.Reset ();
	}

	void OnOpen() {
		bubbleRoot.gameObject.SetActive (false);
		ella.gameObject.SetActive (true);
		ella.state.SetAnimation (0, "ella_appear", false);
		ella.state.Complete += OnFinishAppear;
	}

	void OnFinishAppear(Spine.AnimationState state, int trackIndex, int loopCount) {
		ella.state.Complete -= OnFinishAppear;
		ella.state.SetAnimation (0, "ella_talk", true);
		bubbleRoot.gameObject.SetActive (true);
		// The bubble starts at 60% of its full .0032 scale and springs to full size over half a
		// second.
		bubbleRoot.transform.localScale = Vector3.one * .0032f * .6f;
		DOTween.To (() => bubbleRoot.transform.localScale, s => bubbleRoot.transform.localScale = s, Vector3.one * .0032f, .5f)
			.SetEase (Ease.OutElastic);
	}

	public void Close() {
		ella.state.SetAnimation (0, "ella_leave", false);
		DOTween.To (() => bubbleRoot.transform.localScale, s => bubbleRoot.transform.localScale = s, Vector3.zero, .15f)
			.SetEase(Ease.Linear);
		ella.state.Complete += OnFinishLeave;
	}

	void OnFinishLeave(Spine.AnimationState state, int trackIndex, int loopCount) {
		ella.state.Complete -= OnFinishLeave;
		ella.gameObject.SetActive (false);
		Messenger.Broadcast ("PopUILayer");
	}

	void Update() {
		if (taskTimer != null) {
			timeLeft.text = taskTimer.TimeRemainingString;
			// While a timer is set, the expires label is moved left by half the time text's width
			// every frame, which keeps it beside the text as the text changes length.
			expires.transform.localPosition = new Vector3 (timeLeft.width / -2, 0);
		}
	}
}
