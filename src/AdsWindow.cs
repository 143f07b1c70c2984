/*
 * Runs a rewarded-ad panel that offers three currency rewards and limits plays to a maximum count,
 * refilling one use per cooldown period. Awake reads the cooldown length and maximum uses. Start
 * loads the saved cooldown start and remaining uses. SetRemainingUses turns elapsed time into
 * refills, saves the result and refreshes the buttons and footer. A Play method records the chosen
 * reward and asks for an ad; when the reward message arrives, GiveReward grants that reward, uses
 * one play and recomputes. StartCoolDownTimer polls every frame and recomputes once a period has
 * passed.
 */
using UnityEngine;
using System.Collections;
using System;

public class AdsWindow : MonoBehaviour 
{
	enum RewardType
	{
		SoftCurrency,
		HardCurrency,
		ThirdCurrency
	}

	/// <summary>
	/// Set by SetRemainingUses: true when uses are full or no cooldown is saved, false while uses
	/// are below the maximum. Start only calls attention to the room when this is true.
	/// </summary>
	private bool shouldShowCallout;

	public GameObject overlaySoft;
	public GameObject overlayThird;
	public GameObject overlayHard;

	public GameObject buttonSoft;
	public GameObject buttonThird;
	public GameObject buttonHard;
	public GameObject buttonClose;

	public GameObject iconSoftOrigin;
	public GameObject iconThirdOrigin;
	public GameObject iconHardOrigin;

	public GameObject rewardCardThird;
	public UIGrid grid;

	private RewardType rewardType;

	//Rewards
	public UILabel titleSoft;
	public UILabel titleThird;
	public UILabel titleHard;
	public UILabel descSoft;
	public UILabel descThird;
	public UILabel descHard;
	private int rewardValueSoft;
	private int rewardValueThird;
	private int rewardValueHard;

	//Ads
	public ServiceRoom room;
	public UILabel coolDownTimerLabel;
	public UILabel remainingUsesCountLabel;
	public UILabel remainingUsesLabelRight;
	public GameObject coolDownLabel;
	public GameObject remainingUsesLabel;
	private string coolDownStart;
	private int remainingUses;
	private int adCoolDown;
	private int adMaxUses;

	void Awake()
	{
		// Read in Awake so both values exist before Start calls SetRemainingUses. adCoolDown
		// divides the elapsed seconds, so it must be nonzero.
		adCoolDown = Messenger.Request<int, string>("GetIntProperty", "AdCoolDown");
		adMaxUses = Messenger.Request<int, string>("GetIntProperty", "AdMaxUses");
	}

	// Use this for initialization
	void Start ()
	{
		Messenger.AddListener<int>("LevelUp", UpdateRewards);

		Messenger.AddListener("OpenAdsWindow", OnOpen);
		Messenger.AddListener("ClosedAdsWindow", OnClose);
		Messenger.AddListener<bool>("AdsWindowSetCloseButton", SetCloseButton);
		Messenger.AddListener("AdsWindowGiveReward", GiveReward);

		// A null or empty start means no cooldown has ever run, and SetRemainingUses then resets
		// to full uses.
		coolDownStart = SaveManager.Instance.Get<string>("AdsCoolDownStart");
		remainingUses = SaveManager.Instance.Get<int>("AdsRemainingUses");
		SetRemainingUses();

		if (shouldShowCallout && room.Opened)
		{
			room.CallAttention();
		}
	}

	void UpdateRewards(int level)
	{ 
		rewardValueSoft = GeneralUtils.CalculateReward("AdsSoft");
		rewardValueThird = GeneralUtils.CalculateReward("AdsThird");
		rewardValueHard = GeneralUtils.CalculateReward("AdsHard");

		titleSoft.text = rewardValueSoft.ToString();
		titleThird.text = rewardValueThird.ToString();
		titleHard.text = rewardValueHard.ToString();

		descSoft.text = string.Format(Utils.Localize("AdsSoftDesc"), rewardValueSoft);
		descThird.text = string.Format(Utils.Localize("AdsThirdDesc"), rewardValueThird);
		descHard.text = string.Format(Utils.Localize("AdsHardDesc"), rewardValueHard);
	}

	void OnOpen()
	{ 	
		// Rewards are recalculated each time the window opens, as well as on LevelUp.
		UpdateRewards(Messenger.Request<int>("Get_Level"));

		Messenger.Broadcast<string>("ShowDialogueLeft", "creeps");


		room.DestroyCallout();


		// Moving the third-currency card under the grid makes Reposition lay it out. Moving it
		// back under this window takes it out of the grid's layout.
		if (Messenger.Request<bool, string>("IsTutorialNameComplete","TutorialThirdCurrency"))
		{ 
			rewardCardThird.transform.parent = grid.transform;
			rewardCardThird.SetActive(true);
			grid.Reposition();
		}
		else
		{ 
			rewardCardThird.transform.parent = transform;
			rewardCardThird.SetActive(false);
			grid.Reposition();
		}

		Messenger.Broadcast<bool>("SetFailedToPlayAdAlert", true);
		Messenger.Broadcast<AdsManager.AdType>("SetAdType", AdsManager.AdType.AdsWindow);


		SetRemainingUses();
	}

	void OnClose()
	{ 
		Messenger.Broadcast<bool>("SetFailedToPlayAdAlert", false);
		Messenger.Broadcast("HideCharacter");
	}

	void SetRemainingUses()
	{ 
		shouldShowCallout = true;

		// With no cooldown start saved, uses are reset to the maximum and saved straight away.
		if (string.IsNullOrEmpty(coolDownStart))
		{ 
			remainingUses = adMaxUses;

			SaveManager.Instance.Set<int>("AdsRemainingUses", remainingUses);
			SaveManager.Instance.Save();
		}
		else
		{ 
			// At full uses nothing can refill, so the time math is skipped and the saved start is
			// left as it is.
			if (remainingUses == adMaxUses)
			{ 
				UpdateFooterLabels();
				return;
			}

			// Example: adCoolDown 600, 1500 s elapsed, 1 use left, maximum 3. Then winds is 2 and
			// remainder is 300, uses become min(3, 3) = 3, and the start moves to 300 s ago.
			var timeSpan = (DateTimeOffset.Now - Utils.ParseDate(coolDownStart));
			int winds = (int)timeSpan.TotalSeconds / adCoolDown;
			int remainder = (int)timeSpan.TotalSeconds % adCoolDown;

			remainingUses = Mathf.Min(adMaxUses, remainingUses + winds);
			// Moving the start back by the remainder carries a partly elapsed period into the next
			// refill instead of dropping it.
			coolDownStart = DateTimeOffset.Now.AddSeconds(-remainder).ToString();

			// Keeps the count at zero or above, for example when the clock reads earlier than the
			// saved start and winds comes out negative.
			remainingUses = Mathf.Max(remainingUses, 0);

			SaveManager.Instance.Set<int>("AdsRemainingUses", remainingUses);
			SaveManager.Instance.Set<string>("AdsCoolDownStart", coolDownStart);
			SaveManager.Instance.Save();

			if (remainingUses < adMaxUses)
			{ 
				shouldShowCallout = false;
			}
		}

		UpdateFooterLabels();
	}

	void EnableAds()
	{ 
		overlaySoft.SetActive(false);
		// The chained assignment enables both the UIButton and its collider, so the button looks
		// active and also receives taps.
		buttonSoft.GetComponent<UIButton>().isEnabled = buttonSoft.GetComponent<BoxCollider>().enabled = true;

		overlayThird.SetActive(false);
		buttonThird.GetComponent<UIButton>().isEnabled = buttonThird.GetComponent<BoxCollider>().enabled = true;

		overlayHard.SetActive(false);
		buttonHard.GetComponent<UIButton>().isEnabled = buttonHard.GetComponent<BoxCollider>().enabled = true;
	}

	void DisableAds()
	{ 
		overlaySoft.SetActive(true);
		buttonSoft.GetComponent<UIButton>().isEnabled = buttonSoft.GetComponent<BoxCollider>().enabled = false;

		overlayThird.SetActive(true);
		buttonThird.GetComponent<UIButton>().isEnabled = buttonThird.GetComponent<BoxCollider>().enabled = false;

		overlayHard.SetActive(true);
		buttonHard.GetComponent<UIButton>().isEnabled = buttonHard.GetComponent<BoxCollider>().enabled = false;
	}

	void UpdateFooterLabels()
	{ 
		remainingUsesLabel.SetActive(false);
		coolDownLabel.SetActive(false);

		// At zero or fewer uses, all three buttons are disabled and the countdown label is shown.
		if (remainingUses <= 0)
		{ 
			DisableAds();

			coolDownLabel.SetActive(true);
			StartCoroutine(StartCoolDownTimer());
		}
		else
		{ 
			EnableAds();

			remainingUsesLabel.SetActive(true);

			remainingUsesCountLabel.text = string.Empty + remainingUses;

			if (remainingUses == 1)
			{ 
				remainingUsesLabelRight.text = Utils.Localize("AdsRemainingUsesLabelRightSingle");
			}
			else
			{ 
				remainingUsesLabelRight.text = Utils.Localize("AdsRemainingUsesLabelRightMultiple");
			}

			// The timer also runs while some uses remain below the maximum, so a refill shows up
			// while the window stays open.
			if (remainingUses < adMaxUses)
			{ 
				StartCoroutine(StartCoolDownTimer());
			}
		}
	}

	IEnumerator StartCoolDownTimer()
	{ 
		// The start is read once, so this loop keeps counting from the cooldown start as it was
		// when the coroutine began.
		DateTimeOffset cdStart = Utils.ParseDate(coolDownStart);		

		// The loop ends when the window goes inactive. The refill is then worked out from elapsed
		// time the next time it opens.
		while(gameObject.activeInHierarchy)
		{
			var timeSpan = (DateTimeOffset.Now - cdStart);
			int timeLeft = adCoolDown - (int)timeSpan.TotalSeconds;

			// The countdown text is only updated when no uses remain, since that is the only case
			// in which its label is shown.
			if (remainingUses == 0)
			{ 
				coolDownTimerLabel.text = Utils.SecondsToFormattedTime(timeLeft, false);
			}

			if (timeLeft <= 0)
			{
				// SetRemainingUses adds the refill and may start a fresh timer through
				// UpdateFooterLabels. The break ends this one.
				SetRemainingUses();
				break;
			}

			yield return null;
		}
	}

	public void PlayAdSoft()
	{ 
		// The choice is stored before the ad is requested, because GiveReward reads it later when
		// the reward message arrives.
		rewardType = RewardType.SoftCurrency;
		Messenger.Broadcast("PlayInterstitialAd");
	}

	public void PlayAdThird()
	{ 
		rewardType = RewardType.ThirdCurrency;
		Messenger.Broadcast("PlayInterstitialAd");
	}

	public void PlayAdHard()
	{ 
		rewardType = RewardType.HardCurrency;
		Messenger.Broadcast("PlayInterstitialAd");
	}

	void GiveReward()
	{
		switch (rewardType)
		{
			case RewardType.SoftCurrency:
				Messenger.Broadcast<FloatToUI.Type, int, string, GameObject>("SpawnFloatToUI", FloatToUI.Type.SoftCurrency, rewardValueSoft, "Icon_soft_currency", iconSoftOrigin);
				break;
			case RewardType.ThirdCurrency:
				Messenger.Broadcast<FloatToUI.Type, int, string, GameObject>("SpawnFloatToUI", FloatToUI.Type.ThirdCurrency, rewardValueThird, "Icon_third_currency", iconThirdOrigin);
				break;
			case RewardType.HardCurrency:
				Messenger.Broadcast<FloatToUI.Type, int, string, GameObject>("SpawnFloatToUI", FloatToUI.Type.HardCurrency, rewardValueHard, "Icon_hard_currency", iconHardOrigin);
				break;
		}
		// The cooldown clock starts only when a use is spent from full. Later uses keep the
		// running start so refills stay on schedule.
		if (remainingUses == adMaxUses)
		{
			coolDownStart = DateTimeOffset.Now.ToString();
			SaveManager.Instance.Set<string>("AdsCoolDownStart", coolDownStart);
		}

		// The decremented count is saved before SetRemainingUses, which reads it to set the
		// buttons and footer.
		remainingUses--;
		SaveManager.Instance.Set<int>("AdsRemainingUses", remainingUses);
		SaveManager.Instance.Save();

		SetRemainingUses();
	}

	void SetCloseButton(bool allowClose)
	{
		// The close button's collider and UIButton are switched together, so disabling it both
		// blocks taps and stops the button's own handling.
		buttonClose.GetComponent<BoxCollider>().enabled = buttonClose.GetComponent<UIButton>().enabled = allowClose;
	}
}
