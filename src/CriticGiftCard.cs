/*
 * Shows a critic gift box card whose progress bar fills with critic stars and, when full, plays an
 * upgrade sequence that grants the box's reward and moves on to the next box. With updateProgress
 * set, Start seeds the card from the star total, and AddProgress animates each change through
 * TweenBarToValue. That sequence calls UpgradeBox midway, and UpgradeBox calls SetGiftBox, which
 * swaps the shown box and resets currentProg. With updateProgress cleared, the card is a static
 * display whose locked or unlocked look SetGiftBox derives from the star total.
 */
using DG.Tweening;
using UnityEngine;

public class CriticGiftCard : MonoBehaviour
{
	public UITexture thumbnail;
	public UILabel progressLabel;
	public UILabel title, desc;
	public UIProgressBar progressBar;
	public UISprite glow;
	public CardColorizer colorizer;

	public ParticleSystem barSparkles, upgradeSparkles;
	public FloatFadeAway floatFade;
	public GameObject greyedOut, activeGlow;
	public GameObject lockedRoot, unlockedRoot;
	public UISprite[] stars;

	private GiftBoxData giftBox;
	/// <summary>
	/// Compared by reference to detect the final box, which never advances and whose progress
	/// wraps.
	/// </summary>
	private GiftBoxData lastBox;
	private int maxStars;
	/// <summary>
	/// Stars earned within the current box, from 0 up to its starPieces before an upgrade.
	/// </summary>
	private int currentProg;

	public bool updateProgress = true;

	public GiftBoxData GiftBox { get { return giftBox; } }

	void Start()
	{
		if (updateProgress)
		{
			Init(Messenger.Request<int>("Get_CriticStars"));
			Messenger.AddListener<int>("Mod_CriticStars", AddProgress);
		}
	}

	public void Init(int totalStars)
	{
		lastBox = GiftBoxAsset.Last;
		// SetGiftBox zeroes currentProg, so the real progress must be set after it.
		SetGiftBox(GiftBoxAsset.GetCurrent());
		currentProg = totalStars - giftBox.BaseStarPieces;
		// On the final box progress wraps: with BaseStarPieces 50, starPieces 10 and 73 stars, 23
		// becomes 3, shown as 3/10.
		if (giftBox == lastBox)
			currentProg %= lastBox.starPieces;

		progressBar.value = (float)currentProg / (float)giftBox.starPieces;
		progressLabel.text = string.Format("{0}/{1}", currentProg, giftBox.starPieces);
		glow.alpha = 0f;
	}

	private void AddProgress(int stars)
	{
		// Finishes any running bar sequence first, firing its callbacks, so a pending upgrade is
		// applied before new stars are added.
		DOTween.Complete(this, true);
		currentProg += stars;
		if (currentProg >= giftBox.starPieces) //Box level up
		{
			Messenger.Broadcast("sfx_CriticCardProgressFull");
			// Overflow is shown as a fraction of the next box: 8 of 10 plus 5 stars gives 13, and
			// a 20-piece next box gets (13-10)/20 = 0.15.
			GiftBoxData nextBox = (giftBox == lastBox) ? lastBox : DatabaseAsset<GiftBoxData>.Get(giftBox.index + 1);
			float secondTarget = (float)(currentProg - giftBox.starPieces) / (float)nextBox.starPieces;
			TweenBarToValue(1f, secondTarget);
		}
		else
		{
			float target = (float)currentProg/(float)giftBox.starPieces;
			TweenBarToValue(target);
		}
	}

	/// <summary>
	/// A negative secondTarget means a single fill; otherwise the bar fills to firstTarget, the box
	/// upgrades, and the bar refills from empty to secondTarget.
	/// </summary>
	private void TweenBarToValue(float firstTarget, float secondTarget = -1f)
	{
		var seq = DOTween.Sequence();
		barSparkles.Play();
		DOTween.Complete(this, true);
		glow.alpha = 0f;
		// The id is set after Complete, so Complete finishes only earlier sequences of this card
		// and not this new one.
		seq.SetId(this);

		seq.Append(DOTween.To(()=>progressBar.value, (float v)=>{progressBar.value = v;}, firstTarget, 1f).SetEase(Ease.Linear));
		if (secondTarget >= 0)
		{
			seq.AppendCallback(()=>{Messenger.Broadcast("sfx_criticRewardUpgraded"); barSparkles.Stop(); });
			seq.Append(DOTween.To(()=>glow.alpha, (float a)=>{glow.alpha = a;}, 1f, 0.5f).SetEase(Ease.InQuad).SetDelay(0.1f));
			// Inserted at absolute times: the grow starts at 1.1s and the shrink at 1.6s,
			// overlapping the glow fades.
			seq.Insert(1.1f, transform.DOScale(1.2f, 0.5f).SetEase(Ease.InElastic));
			// UpgradeBox runs SetGiftBox, which resets the bar to 0, so the following tween starts
			// from empty.
			seq.AppendCallback(UpgradeBox);
			seq.Append(DOTween.To(()=>glow.alpha, (float a)=>{glow.alpha = a;}, 0f, 0.5f));
			seq.AppendCallback(()=>{
				if(secondTarget > 0f)
				{
					barSparkles.Play();
				}
				// giftBox is already the next box here, so 0.15 of 20 pieces gives currentProg 3.
				currentProg = Mathf.RoundToInt(secondTarget * giftBox.starPieces);
			});
			seq.Insert(1.6f, transform.DOScale(1f, 0.5f).SetEase(Ease.InQuad));
			seq.Append(DOTween.To(()=>progressBar.value, (float v)=>{progressBar.value = v;}, secondTarget, 1f).SetEase(Ease.Linear));
		}
		seq.OnComplete(RefreshAnimationComplete);

		// The label follows the bar each frame against whichever box is current, so it switches to
		// the new box's total after the upgrade.
		seq.OnUpdate(()=>{ progressLabel.text = string.Format("{0}/{1}", Mathf.RoundToInt(progressBar.value * giftBox.starPieces), giftBox.starPieces); });
		seq.Play();
	}

	private void RefreshAnimationComplete()
	{
		if (gameObject.activeInHierarchy)
		{
			Messenger.Broadcast("CriticCardRefreshFinished");
		}
		barSparkles.Stop();
	}

	/// <summary>
	/// Only an active card spawns rewards and effects; the box still advances either way so
	/// progress stays in step.
	/// </summary>
	private void UpgradeBox()
	{
		if (gameObject.activeInHierarchy)
		{
			if (!giftBox.instantReward)
			{
				// A copy of the floatFade template, placed at its position under this card's
				// parent, shows the box's skin thumbnail.
				FloatFadeAway fade = (FloatFadeAway)Instantiate(floatFade);
				fade.icon.SetSprite(string.Format("thumbnail_{0}", giftBox.skin));

				fade.gameObject.SetActive(true);
				fade.transform.parent = transform.parent;
				fade.transform.localScale = floatFade.transform.localScale;
				fade.transform.position = floatFade.transform.position;
				fade.BeginAnimationRight();
			}
			else
			{	//Give instant rewards
				DropTable loottable = giftBox.DropTable;
				// Instant boxes roll their drop table once; only the three currency types spawn a
				// floating amount, scaled by CalculateReward from the first parameter.
				Drop.Item reward = loottable.Drop();
				int amount = 0;
				switch(reward.type)
				{
					case RewardType.SoftCurrency:
						amount = GeneralUtils.CalculateReward("CriticInstantSoft", int.Parse(reward.parameters[0]));
						Messenger.Broadcast<FloatToUI.Type, int, string, GameObject>("SpawnFloatToUI", FloatToUI.Type.SoftCurrency,
							amount, "Icon_soft_currency", thumbnail.gameObject);
						break;
					case RewardType.ThirdCurrency:
						amount = GeneralUtils.CalculateReward("CriticInstantThird", int.Parse(reward.parameters[0]));
						Messenger.Broadcast<FloatToUI.Type, int, string, GameObject>("SpawnFloatToUI", FloatToUI.Type.ThirdCurrency,
							amount, "Icon_third_currency", thumbnail.gameObject);
						break;
					case RewardType.Premium:
						amount = GeneralUtils.CalculateReward("CriticInstantHard", int.Parse(reward.parameters[0]));
						Messenger.Broadcast<FloatToUI.Type, int, string, GameObject>("SpawnFloatToUI", FloatToUI.Type.HardCurrency,
							amount, "Icon_hard_currency", thumbnail.gameObject);
						break;
				}
			}
			if (giftBox.baseXP > 0)
			{
				int amount = GeneralUtils.CalculateReward("CriticInstantXP", giftBox.baseXP);
				Messenger.Broadcast<FloatToUI.Type, int, string, GameObject>("SpawnFloatToUI", FloatToUI.Type.XP,
							amount, "level_star", thumbnail.gameObject);
			}
			barSparkles.Stop();
			upgradeSparkles.Play();
		}
		// The final box replaces itself, so it stays current after every upgrade.
		SetGiftBox ((giftBox == lastBox) ? lastBox : DatabaseAsset<GiftBoxData>.Get(giftBox.index+1));
		Messenger.Broadcast("CriticGiftUpgraded");
	}
	
	public void SetGiftBox(GiftBoxData data)
	{
		giftBox = data;
		currentProg = 0;

		title.text = Utils.Localize(data.title);
		desc.text = Utils.Localize(data.desc);

		colorizer.Set(data.rarity);
		Texture tex = Resources.Load(string.Format("CardGifts/{0}", data.thumbnail), typeof(Texture)) as Texture;
		thumbnail.mainTexture = tex;
		thumbnail.MakePixelPerfect();


		for(int i=0; i < stars.Length; i++)
		{
			// Fills index + 1 stars, so index 2 shows three full stars.
			stars[i].spriteName = (i < data.index + 1) ? "card_star_full" : "card_star_empty";
			stars[i].MakePixelPerfect();
		}

		// Display-only cards derive their state from the star total, with progress clamped between
		// 0 and MaxStarPieces.
		if (!updateProgress)
		{
			int totalStars = Messenger.Request<int>("Get_CriticStars");		//Get ultimate total stars
			currentProg = Mathf.Max(totalStars - giftBox.BaseStarPieces, 0);				//Get stars earned for this tier
			currentProg = Mathf.Min(giftBox.MaxStarPieces, currentProg);					//cap
			bool active = data == GiftBoxAsset.GetCurrent();

			progressBar.value = (float)currentProg / (float)giftBox.starPieces;			
			// A filled or current card is not greyed; the current one keeps lockedRoot, a finished
			// earlier one shows unlockedRoot.
			if (progressBar.value >= 1f || active)
			{
				greyedOut.SetActive(false);
				activeGlow.SetActive(active);
				progressLabel.text = string.Format("{0}/{1}",  currentProg, giftBox.starPieces);
				lockedRoot.SetActive(active);
				unlockedRoot.SetActive(!active);
			}
			else //Locked
			{
				greyedOut.SetActive(true);
				progressLabel.text = string.Empty;
				activeGlow.SetActive(false);
				lockedRoot.SetActive(true);
				unlockedRoot.SetActive(false);
			}
		}
		else
		{
			// Live cards start empty here; Init or the upgrade sequence then sets the real value.
			progressBar.value = 0f;
			progressLabel.text = string.Format("0/{0}", data.starPieces);
			greyedOut.SetActive(false);
			activeGlow.SetActive(false);
			lockedRoot.SetActive(true);
			unlockedRoot.SetActive(false);
		}
	}

	void OnDestroy()
	{
		// Matches Start, which only subscribes when updateProgress is set.
		if (updateProgress)
		{
			Messenger.RemoveListener<int>("Mod_CriticStars", AddProgress);
		}
	}

	/// <summary>
	/// Restarts the widget at full alpha and returns a one-second fade; the tween has no id, so
	/// Complete(this) calls do not finish it.
	/// </summary>
	public DG.Tweening.Tweener FadeOut()
	{
		var widget = GetComponent<UIWidget>();
		widget.alpha = 1f;
		return DOTween.To(()=>widget.alpha, (float a)=>{widget.alpha = a;}, 0f, 1f);
	}
}
