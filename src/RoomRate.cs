/*
 * Shows a room's rate with an expandable breakdown of its bonuses. "UpdateRoomRate" delivers base,
 * VIP, matching and happiness values to RefreshRoom. RefreshRoom stores them, sums the total,
 * applies a 1.5× multiplier when the current room's requirements are met, and then re-expands or
 * hides the breakdown. ExpandInfo shows a label for each positive bonus and widens the background.
 * HideInfo slides everything back, and DeactivateInfo switches it off when the tween ends. Start
 * zeroes the background width and toggles once.
 */
using DarkTonic.MasterAudio;
using DG.Tweening;
using UnityEngine;
using Random = UnityEngine.Random;

public class RoomRate : MonoBehaviour {

	/// <summary>
	/// These are indexes into bonusLabels.
	/// </summary>
	const int BASE = 3;
	const int MATCHING = 2;
	const int VIP = 1;
	const int HAPPINESS = 0;

	public UILabel label;
	public UILabel[] bonusLabels;
	public UISprite comboBackground;
	public UIGrid grid;
	public UISprite rateBg;

	int mBaseRate, mVip, mMatching, mHappiness;

	void Start() {
		Messenger.AddListener<int, int, int, int>("UpdateRoomRate", RefreshRoom);
		Messenger.AddListener("Unfocus", HideInfo);

		comboBackground.width = 0;
		ToggleExpand();
	}

	/// <summary>
	/// Returns 1 when the label is shown, so callers can count the visible bonuses.
	/// </summary>
	int ActivateLabel(int index, int value) {
		var go = bonusLabels[index].transform.parent.gameObject;
		if(value > 0) {
			bonusLabels[index].text = value.ToString();
			go.SetActive(true);
			return 1;
		} else {
			go.SetActive(false);
			return 0;
		}
	}

	void RefreshRoom (int baseRate, int vip, int matching, int happiness)
	{
		mBaseRate = baseRate;
		mVip = vip;
		mMatching = matching;
		// Happiness is zeroed before it is stored, so it never adds to the total or shows a label.
		happiness = 0;
		mHappiness = happiness;

		int totalValue = baseRate;
		int bonusCount = 0;

		bonusLabels[BASE].text = baseRate.ToString();
		totalValue += vip + happiness + matching;

		var monster = Messenger.Request<HotelRoom>("GetCurrentHotelRoom");
		if(monster && monster.RequirementsMet(monster.Occupant)) {
			// For example, base 10, VIP 4 and matching 6 total 20, which becomes 30. The cast
			// truncates, so a total of 15 becomes 22.
			totalValue = (int)(totalValue * 1.5f);
		}

		// A total of zero or below switches to the red background.
		rateBg.spriteName = totalValue > 0 ? "room_rate" : "room_rate_red";
		label.text = totalValue.ToString();

		if(comboBackground.gameObject.activeInHierarchy) {
			ExpandInfo();
		} else {
			HideInfo();
		}
	}

	void DeactivateInfo() {
		for(int i = 0; i < bonusLabels.Length; i++) {
			bonusLabels[i].transform.parent.gameObject.SetActive(false);
		}
		comboBackground.gameObject.SetActive(false);
		grid.repositionNow = true;
	}

	void HideInfo() {
		for(int i = 0; i < bonusLabels.Length; i++) {
			bonusLabels[i].transform.parent.transform.DOLocalMoveX(0f, 0.25f).SetEase(Ease.InOutCubic);
		}
		rateBg.transform.DOLocalMoveX(0f, 0.3f).SetEase(Ease.InOutQuad);
		// Deactivation waits until the width tween completes, so the collapse stays visible.
		DOTween.To(() => comboBackground.width, (int w) => comboBackground.width = w, 0, 0.3f)
					.OnComplete(DeactivateInfo).SetEase(Ease.InOutQuad);
	}

	void ExpandInfo() {
		int activeCount = 0;

		//Deactivate normalBonus labels this is the '+' after combo.
		var normalGo = bonusLabels[BASE].transform.parent.gameObject;

		activeCount = ActivateLabel(MATCHING, mMatching);
		activeCount += ActivateLabel(VIP, mVip);
		activeCount += ActivateLabel(HAPPINESS, mHappiness);

		var active = activeCount > 0;
		// The base label and the background appear only alongside at least one bonus.
		normalGo.SetActive(active);
		comboBackground.gameObject.SetActive(active);

		if(active) {
			// The extra slot is for the base label. For example, cellWidth 80 with two bonuses
			// gives (80 + 50) × 3 = 390.
			DOTween.To(() => comboBackground.width, (int w) => comboBackground.width = w, ((int)grid.cellWidth + 50) * (activeCount + 1), 0.25f)
						 .SetEase(Ease.InOutQuad);
		}

		grid.repositionNow = true;
	}

	public void ToggleExpand () {
		if(comboBackground.gameObject.activeInHierarchy) {
			HideInfo();
		} else {
			ExpandInfo();
		}
	}
}
