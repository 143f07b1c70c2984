/*
 * Displays one goal row, plus GoalProgress, which pairs a goal's data with its current count.
 * UpdateProgress fills the labels and icon and switches between the progress bar and the claim
 * button, returning true once the goal is complete. Claim locks the button, broadcasts the claim,
 * spawns the reward floaters and slides the row off to the right. When the slide ends, the row
 * hides, broadcasts ClaimGoal with its progress and moves to the end of its siblings.
 */
using System.Collections;
using DG.Tweening;
using UnityEngine;

public class GoalUIItem : MonoBehaviour {
	private const float SLIDE_OUT_TIME = 0.25f;
	private const Ease SLIDE_OUT_EASE = Ease.InCubic;

	public ColorizedLabel title;
	public UILabel description;
	public UISlider progressBar;
	public UILabel progressLabel;
	public UILabel xpLabel;
	public UILabel softLabel;
	public UIPlayTween tween;
	public UISprite background;
	public UISprite softIcon;
	
	public GameObject claimButton;
	public GameObject barRoot;

    public GoalData data;
    GoalProgress progress;
	Camera topUICamera;

    public GoalProgress Progress { get { return progress; } }

	void Awake()
	{
		title.GetComponent<UILabel>().color = ColourPalette.lightBlueTitleFill;
	}

	private void Start()
	{
		topUICamera = UICamera.FindCameraForLayer(LayerMask.NameToLayer("TopUI")).cachedCamera;
	}

    public bool UpdateProgress(GoalProgress _progress) {
        progress = _progress;
        data = progress.goal;
        title.text = data.Title;
        description.text = data.Description;
		xpLabel.text = data.xp.ToString();

		// The reward type picks the icon. Queue rewards show a leading plus, and an unlisted type
		// keeps the previous icon and label.
		switch(data.rewardType) {
			case GoalReward.Queue:
				softIcon.spriteName = "Checkin_bell";
				softLabel.text = string.Format("+{0}", data.rewardAmount);
				break;
            case GoalReward.Soft:
                softIcon.spriteName = "Icon_coins";
                softLabel.text = data.rewardAmount.ToString();
                break;
            case GoalReward.Doonie:
                softIcon.spriteName = "Icon_third_currency";
                softLabel.text = data.rewardAmount.ToString();
                break;
			case GoalReward.Soap: 
                softIcon.spriteName = "Icon_soap";
                softLabel.text = data.rewardAmount.ToString();
                break;
			case GoalReward.Hard:
                softIcon.spriteName = "Icon_hard_currency";
                softLabel.text = data.rewardAmount.ToString();
                break;
		}
		softIcon.MakePixelPerfect();

        if(progress.value == 0) {
			progressBar.foregroundWidget.gameObject.SetActive(false);
		}
		else {
			progressBar.foregroundWidget.gameObject.SetActive(true);
        	// The float casts avoid integer division; for example, 3 of 10 gives 0.3 instead of 0.
        	progressBar.value = (float)progress.value / (float)data.target;
		}
        progressLabel.text = string.Format("{0}/{1}", progress.value, progress.goal.target);

		// Using >= means overshooting still counts as complete; for example, 12/10 shows the claim
		// button. The collider is re-enabled because Claim disables it.
		if (progress.value >= progress.goal.target) {
			barRoot.SetActive(false);
			claimButton.SetActive(true);
			claimButton.GetComponent<Collider>().enabled = true;
			return true;
		}

		barRoot.SetActive(true);
		claimButton.SetActive(false);
		return false;
	}

	public void MakeGreenNow()
	{
		// The background jumps straight to the TweenColor's start colour.
		background.color = background.GetComponent<TweenColor>().from;
	}

	public void Highlight() {
		tween.Play(true);
		// This marks the progress as seen after starting the highlight tween.
		progress.isNew = false;
    }

	public void Claim() {
		// The collider is disabled first so repeated taps during the 0.25-second slide cannot
		// claim twice.
		claimButton.GetComponent<Collider>().enabled = false;
		Messenger.Broadcast("GoalClaimed", data.key);

		// The row slides 900 units right with an InCubic ease. ClaimGoal is sent only once the
		// slide finishes.
		DOTween.To(() => transform.localPosition, p => transform.localPosition = p, transform.localPosition + Vector3.right * 900f, SLIDE_OUT_TIME).SetEase(SLIDE_OUT_EASE).OnComplete(() => {
			gameObject.SetActive(false);
			Messenger.Broadcast("ClaimGoal", progress);
			transform.SetAsLastSibling();
		});

		Messenger.Broadcast("ClaimGoalSfx");
        // The XP floater is always spawned. Queue and Soap rewards are also granted here, through
        // AddQueueMonster or the inventory; the other types only spawn a floater.
        Messenger.Broadcast("SpawnFloatToUI", FloatToUI.Type.XP, data.xp, "level_star", xpLabel.gameObject);
		switch(data.rewardType) {
			case GoalReward.Queue:
				Messenger.Broadcast("SpawnFloatFadeAway", FloatToUI.Type.Other, data.rewardAmount, "Checkin_bell", softLabel.gameObject);
				Messenger.Broadcast("AddQueueMonster", data.rewardAmount);
				break;
            case GoalReward.Soft:
                Messenger.Broadcast("SpawnFloatToUI", FloatToUI.Type.SoftCurrency, data.rewardAmount, "Icon_soft_currency", softLabel.gameObject);
				break;
            case GoalReward.Doonie:
                Messenger.Broadcast("SpawnFloatToUI", FloatToUI.Type.ThirdCurrency, data.rewardAmount, "Icon_third_currency", softLabel.gameObject);
                break;
			case GoalReward.Soap:
				Messenger.Broadcast("SpawnFloatFadeAway", FloatToUI.Type.Other, data.rewardAmount, "Icon_soap", softLabel.gameObject);
				Reward.AddToInventory("soap", data.rewardAmount.ToString());
                break;
			case GoalReward.Hard:
                Messenger.Broadcast("SpawnFloatToUI", FloatToUI.Type.HardCurrency, data.rewardAmount, "Icon_hard_currency", softLabel.gameObject);
                break;
        }

	}
}

/// <summary>
/// value is counted against goal.target. UpdateProgress reads this record, and Highlight clears
/// isNew.
/// </summary>
public class GoalProgress {
	public GoalData goal;
	public int value;
	public GoalUIItem ui;
	public bool isNew;

    public GoalProgress(GoalData _goal, int _value){
        this.goal = _goal;
        this.value = _value;
    }
}
