/*
 * Shows one clue in a case's list as locked, open or solved, based on its ClueStatus. A click
 * either opens the clue or, once its next clue is found, plays a line about it.
 */
using UnityEngine;

public class ClueButton : MonoBehaviour
{
	public UISprite thumbnail;

	public UISprite headerBG;

	public UILabel headerLabel;

	public GameObject completedStamp;

	public GameObject lockedOverlay;

	public Color32 colour;

	private ClueData data;

	private ClueStatus status;

	private BoxCollider collider;

	public ClueData Data
	{
		get
		{
			return this.data;
		}
	}

	/// <summary>
	/// Set uses this cached collider, so Start has to run before the first Set.
	/// </summary>
	private void Start()
	{
		this.collider = base.GetComponent<BoxCollider>();
	}

	public void Set(ClueStatus _status, ClueStatus nextStatus)
	{
		this.data = _status.clue;
		this.status = _status;
		if (!this.status.unlocked)
		{
			this.headerLabel.color = ColourPalette.lightBiege;
			this.headerBG.color = ColourPalette.darkBiege;
			this.lockedOverlay.SetActive(true);
			this.completedStamp.gameObject.SetActive(false);
			this.thumbnail.gameObject.SetActive(false);
			this.headerLabel.text = Utils.Localize("Unknown");
			// Turning off the collider keeps a locked clue from receiving clicks.
			this.collider.enabled = false;
		}
		else
		{
			this.collider.enabled = true;
			this.lockedOverlay.SetActive(false);
			this.thumbnail.gameObject.SetActive(true);
			this.headerLabel.text = Utils.Localize(this.data.Title);
			this.thumbnail.spriteName = this.data.Thumbnail;
			this.thumbnail.MakePixelPerfect();
			// A clue counts as solved once its next clue is found, which gives it the green header
			// and the completed stamp.
			if (this.status.foundNextClue)
			{
				this.headerLabel.color = ColourPalette.lightBlueTitleFill;
				this.headerBG.color = ColourPalette.greenHeader;
				this.completedStamp.gameObject.SetActive(true);
			}
			else
			{
				this.headerLabel.color = ColourPalette.lightBiege;
				this.headerBG.color = ColourPalette.darkBiege;
				this.completedStamp.gameObject.SetActive(false);
			}
		}
	}

	private void OnClick()
	{
		if (this.status.foundNextClue)
		{
			// The localization key is this prefix followed by the clue's key, so each solved clue
			// needs its own entry.
			string text = string.Format("CaseSelectSolved{0}", this.status.clue.key);
			Messenger.Broadcast<string, string>("Dialogue", "douglas", Utils.Localize(text));
		}
		else
		{
			// Opens the clue and stores its key under CurrentClue.
			Messenger.Broadcast<ClueStatus>("OpenClue", this.status);
			Messenger.Broadcast<string, string>("SetString", "CurrentClue", this.data.key);
		}
	}
}
