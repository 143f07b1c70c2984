/*
 * Draws one case tile from its CaseData in one of three looks: locked, open with a progress count,
 * or completed with the monster's idle animation. Set is the only place that picks the look.
 * Unlock marks the first clue unlocked, saves, then reruns Set. OnClick branches on the unlocked
 * flag that Set caches, so Set must run before the tile can be clicked.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class CaseButton : MonoBehaviour
{
	public UISprite monsterSilhouette;

	public UISprite headerBG;

	public UILabel headerLabel;

	public UILabel solvedLabel;

	public GameObject completedStamp;

	public GameObject lockedOverlay;

	public GameObject newIndicator;

	public Color32 colour;

	public SkeletonAnimation monsterAnimation;

	private CaseData data;

	/// <summary>
	/// Taken from the first clue status in Set; false when the case has no clues.
	/// </summary>
	private bool unlocked;

	private bool isNew;

	public int CaseProgress
	{
		get
		{
			return this.data.Progress;
		}
	}

	public CaseData Data
	{
		get
		{
			return this.data;
		}
	}

	public void Set(CaseData _data)
	{
		this.data = _data;
		List<ClueStatus> status = this.data.GetStatus();
		// An empty status list counts as locked, which also guards the status[0] access.
		this.unlocked = (status.Count > 0 && status[0].unlocked);
		this.monsterSilhouette.spriteName = string.Format("{0}_silhouette", this.data.monsterKey);
		this.monsterSilhouette.MakePixelPerfect();
		this.solvedLabel.transform.parent.gameObject.SetActive(true);
		this.completedStamp.SetActive(false);
		this.newIndicator.gameObject.SetActive(status.Where((ClueStatus c) => c.isNew).Any<ClueStatus>());
		// UnlockedFirstLead opens the tile visually as well, but OnClick still branches only on
		// the unlocked field.
		if (this.unlocked || this.data.UnlockedFirstLead)
		{
			this.lockedOverlay.SetActive(false);
			if (this.data.IsSet)
			{
				this.solvedLabel.transform.parent.gameObject.SetActive(false);
				this.completedStamp.SetActive(true);
				this.monsterSilhouette.gameObject.SetActive(false);
				MonsterData monsterData = DatabaseAsset<MonsterData>.Get(this.data.monsterKey);
				this.monsterAnimation.gameObject.SetActive(true);
				// The current animation is cleared before the skeleton asset is swapped and the
				// renderer reset for the new monster.
				this.monsterAnimation.AnimationName = null;
				this.monsterAnimation.skeletonDataAsset = monsterData.skeleton;
				this.monsterAnimation.Reset();
				// A zero time scale stops the idle animation from advancing, so the completed tile
				// shows a still pose.
				this.monsterAnimation.timeScale = 0f;
				Utils.SetAnimationBySuffix(this.monsterAnimation, "idle", true);
				this.headerLabel.text = Utils.Localize(this.data.title);
			}
			else
			{
				this.monsterAnimation.gameObject.SetActive(false);
				this.monsterSilhouette.gameObject.SetActive(true);
				this.monsterSilhouette.color = ColourPalette.navyBlue;
				// Shows progress over the number of clues; for example, Progress 2 with 5 statuses
				// gives "2/5".
				this.solvedLabel.text = string.Format("{0}/{1}", this.data.Progress, status.Count);
				this.headerLabel.text = "???";
			}
			this.headerBG.color = this.colour;
		}
		else
		{
			this.monsterAnimation.gameObject.SetActive(false);
			this.monsterSilhouette.gameObject.SetActive(true);
			this.lockedOverlay.SetActive(true);
			this.headerBG.color = ColourPalette.darkBiege;
			this.monsterSilhouette.color = ColourPalette.darkBiege;
			this.solvedLabel.text = string.Format("{0}/{1}", this.data.Progress, status.Count);
			// The keys "Dragon" and "Pegasus" get the unavailable text; every other locked case
			// gets the locked text.
			this.headerLabel.text = ((!(this.data.key == "Dragon") && !(this.data.key == "Pegasus")) ? Utils.Localize("CaseButtonLocked") : Utils.Localize("CaseButtonUnavailable"));
		}
	}

	private void OnClick()
	{
		if (this.unlocked)
		{
			// An unlocked case opens the clue list and stores its key as the current case before
			// the case itself opens; a locked case only opens the case.
			Messenger.Broadcast("OpenClues");
			Messenger.Broadcast<string, string>("SetString", "CurrentCase", this.data.key);
			Messenger.Broadcast<CaseData>("OpenDetectiveCase", this.data);
		}
		else
		{
			Messenger.Broadcast<CaseData>("OpenDetectiveCase", this.data);
		}
	}

	private void Unlock()
	{
		// Needs at least one status, because the first clue is the one that gets unlocked and
		// flagged as new.
		List<ClueStatus> status = this.data.GetStatus();
		status[0].clue.Set(true);
		status[0].isNew = true;
		status[0].unlocked = true;
		this.data.SaveStatus();
		Messenger.Broadcast("SaveData");
		this.Set(this.data);
	}
}
