/*
 * Shows one monster's guestbook progress as a card: its token slots, its portrait, a rarity
 * background and, once every token is collected, a check-in level bar. Set fills the card from a
 * Progress and picks the layout whose token count matches. Refresh computes the level label and
 * bar fraction, storing low, high and checkins for Increment and GetValue to reuse, so Refresh
 * must run before Increment. GlowSpot marks a token, plays its glow and pays duplicate rewards. A
 * completed set swaps the portrait for a looping skeleton animation, and a looping highlight marks
 * cards that can level up.
 */
using UnityEngine;
using System.Collections;
using DG.Tweening;

public class GuestbookCard : MonoBehaviour
{
	public UILabel titleLabel;
	public UILabel tabLabel;
	public UILabel checkinsLabel;
	public UIProgressBar progressBar;
	public SkeletonAnimation monsterAnim;
	public Transform[] layouts;
	public UITexture monsterSprite;
	public CardColorizer colorizer;

	public bool ignoreUnload;

	public ParticleSystem barSparkles;
	public UISprite barIcon;
	public UISprite barFill;
	public UISprite barGlow;
	public UISprite highlightStar;

	public UISprite glow;
	public UISprite whiteFill;
	public UISprite iconGlow;
	public UISprite arrowGlow;

	public float tweenTime = 1f;
	public Ease tweenEase = Ease.OutQuad;

	/// <summary>
	/// low and high are the check-in thresholds of the current and next level, filled by Refresh;
	/// checkins is the count shown on the bar, which Increment advances.
	/// </summary>
	Guestbook.Progress progress;
	VipLevel vipLevel;
	int low, high, checkins;

	const float GLOW_TIME = 1.2f;
	const Ease GLOW_EASE = Ease.InCubic;

	/// <summary>
	/// progress is null until Set runs, so reading this earlier throws.
	/// </summary>
	public string ProgressKey
	{
		get { return progress.monster.key; }
	}

	/// <summary>
	/// Each subscription is removed in OnDestroy, so the handlers are not called after the card is
	/// gone.
	/// </summary>
	void Start()
	{
		Messenger.AddListener("OpenVIPInfo", StopCanLevelAnimation);
		Messenger.AddListener("ClosedVIPInfo", StartCanLevelAnimation);
	}

	void OnDestroy()
	{
		Messenger.RemoveListener("OpenVIPInfo", StopCanLevelAnimation);
		Messenger.RemoveListener("ClosedVIPInfo", StartCanLevelAnimation);
	}

	public void Set(Guestbook.Progress _progress)
	{
		// The previous monster's name is captured before progress is replaced, so the portrait is
		// not reloaded when the same monster is shown again.
		var lastMonsterName = (progress == null ? null : progress.monster.name);
		// The portrait is shown and the skeleton hidden; GlowSpot swaps them back when the set
		// completes.
		monsterAnim.gameObject.SetActive(false);
		monsterSprite.gameObject.SetActive(true);

		progress = _progress;
		titleLabel.text = _progress.monster.name;

		var total = progress.TotalTokens;
		tabLabel.text = string.Format("{0}/{1} Tokens", progress.TokensCollected, total);
		// GetLayout returns null if no layout has exactly TotalTokens tokens, and the loop below
		// would then throw.
		var layout = GetLayout();

		bool hasTokens = false;
		for (int i = 0; i < layout.childCount; i++)
		{
			var isSet = progress.IsSet(i);

			var child = layout.GetChild(i).gameObject;
			// The first child of each slot stays visible only while that token has not been
			// collected.
			child.transform.GetChild(0).gameObject.SetActive(!isSet);

			if (!hasTokens && isSet)
				hasTokens = true;
		}

		//determine if user is viewing last monster
		var sameMonster = lastMonsterName == progress.monster.name;

		//don't unload this card's monster's art if the user is simply swiping between different rarities
		if (monsterSprite.mainTexture != null && !sameMonster)
			Unload();

		//load in the monster's art
		if (monsterSprite.mainTexture == null || !sameMonster)
		{
			// The path is built from the monster name, so a monster named Bob loads
			// Portraits/portraitBob.
			monsterSprite.mainTexture = Resources.Load<Texture>(string.Format("Portraits/portrait{0}", progress.monster.name));
		}

		monsterSprite.MakePixelPerfect();

		//color background based on monster's rarity
		colorizer.Set(progress.monster.rarity);

		if (progress.IsComplete)
		{
			vipLevel = Messenger.Request<VipLevel, string>("GetVipLevel", progress.monster.key);
			Messenger.Request<int>("Get_Level");

			progressBar.gameObject.SetActive(true);
			Refresh();

			// The can-level tweens use these objects as their ids, so this stops a highlight left
			// over from the previous monster before deciding whether to start it again.
			DOTween.Kill(barGlow, false);
			DOTween.Kill(barSparkles, false);
			DOTween.Kill(highlightStar, false);
			barSparkles.Stop();
			barGlow.alpha = 0;
			highlightStar.alpha = 0;

			if (Messenger.Request<bool, string>("CanVipLevelUp", progress.monster.key))
			{
				barIcon.spriteName = "Icon_upgrade_arrow";
				barFill.spriteName = "card_progressbar_blue";
				StartCanLevelAnimation();
			}
			else
			{
				barIcon.spriteName = "Checkin_bell";
				barFill.spriteName = "card_progressbar";
			}

			barIcon.MakePixelPerfect();
		}
		else
		{
			progressBar.gameObject.SetActive(false);
		}
	}

	float GetValue(int current)
	{
		// Fraction of the way from low to high; with low 10 and high 20, a current of 15 gives
		// 0.5. It only makes sense when high is greater than low.
		return (current - low) / (float)(high - low);
	}

	public void Refresh()
	{
		// No level is known yet, so the card shows Level 1 with an empty bar.
		if (vipLevel == null)
		{
			progressBar.gameObject.SetActive(true);
			tabLabel.text = "Level 1";
			progressBar.value = 0;
			return;
		}

		checkins = progress.checkIns;

		// The top level has been paid for, so there is nothing left to fill and the bar is hidden.
		if (progress.paidToLevelUp && (vipLevel.nextLevel == null || vipLevel.IsMaxLevel(progress.monster.rarity)))
		{
			progressBar.gameObject.SetActive(false);
			tabLabel.text = string.Format("Level {0}", vipLevel.index + 1);
			return;
		}

		low = vipLevel.checkins;
		high = vipLevel.nextLevel.checkins;

		// The count sits exactly on an unpaid threshold, so the bar is full. With index 2 and 10
		// check-ins equal to the threshold, the card shows Level 2 and 10/10.
		if (vipLevel.checkins == checkins && !progress.paidToLevelUp)
		{
			tabLabel.text = string.Format("Level {0}", vipLevel.index);
			progressBar.value = 1;
			checkinsLabel.text = string.Format("{0}/{1}", checkins, checkins);
			return;
		}

		// Otherwise the bar runs toward the next level. With low 10, high 20 and 14 check-ins, it
		// shows 0.4 and 14/20.
		tabLabel.text = string.Format("Level {0}", vipLevel.index + 1);
		progressBar.value = GetValue(checkins);
		checkinsLabel.text = string.Format("{0}/{1}", checkins, high);
	}

	/// <summary>
	/// The label jumps to the new count at once, then the bar tweens to it. The returned
	/// instruction lets a coroutine wait until the tween and its level check have finished.
	/// </summary>
	public YieldInstruction Increment()
	{
		checkinsLabel.text = string.Format("{0}/{1}", checkins + 1, high);
		// This removes the 0.7 second start delay that StartCanLevelAnimation sets on the same
		// particles.
		barSparkles.startDelay = 0;
		barSparkles.Play();
		return DOTween.To(() => progressBar.value, v => progressBar.value = v, GetValue(checkins + 1), tweenTime)
			.SetEase(tweenEase)
			.OnComplete(() =>
				{
					//fetch new vip level
					if (vipLevel == null)
						vipLevel = Messenger.Request<VipLevel, string>("GetVipLevel", progress.monster.key);
					else if (checkins + 1 == vipLevel.nextLevel.checkins)
					{
						// Reaching the next threshold advances vipLevel. The label below still
						// uses the high value taken by the last Refresh.
						vipLevel = vipLevel.nextLevel;
						if (!vipLevel.IsMaxLevel(progress.monster.rarity))
							progress.Requirements = null;
					}

					barSparkles.Stop();
					// Counts the new check-in after the level check above has used the old value.
					checkins++;
					checkinsLabel.text = string.Format("{0}/{1}", checkins, high);
					Messenger.Broadcast("sfx_criticRewardUpgraded");
				})
			.WaitForCompletion();
	}

	/// <summary>
	/// The texture is released from Resources and cleared, so the next Set loads it again. With
	/// ignoreUnload set, the card keeps its art.
	/// </summary>
	public void Unload()
	{
		if (!ignoreUnload)
		{
			Resources.UnloadAsset(monsterSprite.mainTexture);
			monsterSprite.mainTexture = null;
		}
	}

	/// <summary>
	/// monsterName is ignored.
	/// </summary>
	public void Set(string monsterName, Guestbook.Progress _progress)
	{
		Set(_progress);
	}

	/// <summary>
	/// Every layout is activated and its tokens are counted, inactive ones included. Layouts that
	/// don't match are turned off; if several match, the last one is kept active and returned.
	/// </summary>
	public Transform GetLayout()
	{
		gameObject.SetActive(true);

		var total = progress.TotalTokens;
		Transform layout = null;

		foreach (var layout_ in layouts)
		{
			layout_.gameObject.SetActive(true);

			var tokens = layout_.GetComponentsInChildren<GuestbookToken>(true);
			if (tokens.Length == total)
				layout = layout_;
			else
				layout_.gameObject.SetActive(false);
		}
		return layout;
	}

	public IEnumerator GlowSpot(int index)
	{
		// This is read before Set marks the token, so it tells whether the token was already
		// owned.
		bool isDuplicate = progress.IsSet(index);
		progress.Set(index);

		var total = progress.TotalTokens;
		tabLabel.text = string.Format("{0}/{1} Tokens", progress.TokensCollected, total);
		var layout = GetLayout();
		var token = layout.GetChild(index).GetComponent<GuestbookToken>();

		var glow1 = DOTween.Sequence();
		glow1.OnStart(() =>
			{
				token.glow1.gameObject.SetActive(true);
				token.glow1.alpha = 0;
			});

		// The flash reaches full alpha in 0.05 seconds, and the burst message is sent as it
		// starts.
		glow1.Append(DOTween.To(() => token.glow1.alpha, a => token.glow1.alpha = a, 1, 0.05f)
			.OnStart(() =>
				{
					Messenger.Broadcast("CollectPuzzleBurst");
				}));
		if (!isDuplicate)
			glow1.Insert(0, transform.DOScale(GLOW_TIME, 0.2f).SetEase(Ease.OutCirc).SetLoops(2, LoopType.Yoyo));

		// Inserted at 0.5 seconds, the fade takes 1.3 seconds, so the first glow is gone after
		// about 1.8 seconds.
		glow1.Insert(0.5f, DOTween.To(() => token.glow1.alpha, a => token.glow1.alpha = a, 0, 1.3f));

		glow1.OnComplete(() => { token.glow1.gameObject.SetActive(false); });

		//glow 2

		var glow2 = DOTween.Sequence();
		glow2.OnStart(() =>
			{
				token.glow2.gameObject.SetActive(true);
				token.glow2.alpha = 0;

				if (isDuplicate)
				{
			        // For a duplicate, a floating Duplicate label is attached to the token. It
			        // pops in, rises after 0.5 seconds and fades after 1 second.
			        var floatingText = Instantiate(Resources.Load("FloatingText")) as GameObject;
			        floatingText.name = "DuplicateText";
			        Utils.SetLayer("TopUI", floatingText.transform);
			        floatingText.transform.parent = token.transform;
			        floatingText.transform.localScale = Vector3.one * 18;
			        // The label is placed half the glow's height above the token's centre.
			        floatingText.transform.localPosition = Vector3.up * (token.glow1.height / 2);

			        TMPro.TextMeshPro textMesh = floatingText.GetComponent<TMPro.TextMeshPro>();
			        textMesh.text = Utils.Localize("Duplicate");
			        textMesh.color = ColourPalette.lightBlueTitleFill;			// Duplicate is lightBlueTitleFill now.
			        textMesh.sortingLayerID = SortingLayer.NameToID("UI");

			        float delay = 0.5f;
			        textMesh.transform.DOScale(30f, 1.0f).SetEase(Ease.OutElastic);
			        textMesh.transform.DOMoveY (textMesh.transform.position.y + 0.1f, 1.5f).SetRelative ().SetEase(Ease.InCirc).SetDelay(delay);
			        Color fadedColor = ColourPalette.lightBlueTitleFill;
			        fadedColor.a = 0;
			        DOTween.To(() => textMesh.color, c => textMesh.color = c, fadedColor, 1f).SetDelay(1f);

					Messenger.Broadcast("DuplicateTokenCollected");
				}
			});

		// The second glow brightens, tints warm, returns to white and fades, taking 1.8 seconds in
		// all.
		glow2.Append(DOTween.To(() => token.glow2.alpha, a => token.glow2.alpha = a, 1, 0.1f));

		glow2.Append(DOTween.To(() => token.glow2.color, c => token.glow2.color = c, new Color32(255, 255, 180, 255), 0.5f));
		glow2.Append(DOTween.To(() => token.glow2.color, c => token.glow2.color = c, Color.white, 0.3f));

		glow2.Append(DOTween.To(() => token.glow2.alpha, a => token.glow2.alpha = a, 0, 0.9f)
			.SetEase(Ease.InQuad));

		glow2.OnComplete(() =>
			{
				token.glow2.gameObject.SetActive(false);

				//gain rewards if duplicate token
				if (isDuplicate)
				{
					var level = Messenger.Request<int>("Get_Level");
					var minLevelForThirdCurrency = Messenger.Request<int, string>("GetIntProperty", "VipThirdRewardLevel");

					// Below the level read from VipThirdRewardLevel, a duplicate pays soft
					// currency. From that level on it pays third currency by rarity; an unlisted
					// rarity starts from a base of 0.
					if (level < minLevelForThirdCurrency)
					{
						var softCurrencyReward = Messenger.Request<int, string>("GetIntProperty", "DuplicateCoinReward");
						softCurrencyReward = GeneralUtils.CalculateReward("DuplicateTokenSoft", softCurrencyReward);
						Messenger.Broadcast("SpawnFloatToUI", FloatToUI.Type.SoftCurrency, softCurrencyReward, "Icon_soft_currency", token.gameObject);
					}
					else
					{
						int thirdCurrencyReward = 0;
						if (progress.monster.rarity == "basic")
							thirdCurrencyReward = Messenger.Request<int, string>("GetIntProperty", "DuplicateThirdRewardBasic");
						else if (progress.monster.rarity == "deluxe")
							thirdCurrencyReward = Messenger.Request<int, string>("GetIntProperty", "DuplicateThirdRewardDeluxe");
						else if (progress.monster.rarity == "rare")
							thirdCurrencyReward = Messenger.Request<int, string>("GetIntProperty", "DuplicateThirdRewardRare");							

						thirdCurrencyReward = GeneralUtils.CalculateReward("DuplicateTokenThird", thirdCurrencyReward);

						Messenger.Broadcast("SpawnFloatToUI", FloatToUI.Type.ThirdCurrency, thirdCurrencyReward, "Icon_third_currency", token.gameObject);
					}
				}
			});

		glow1.Play();
		glow2.Play();

		// The token's normal look is hidden 0.2 seconds in, while the glows cover it.
		yield return new WaitForSeconds(0.2f);
		token.normal.SetActive(false);
		yield return new WaitForSeconds(1.0f);

		// A set completed with no check-ins yet is marked paidToLevelUp.
		if (progress.IsComplete)
		{
			//new vip level!
			if (progress.checkIns == 0)
				progress.paidToLevelUp = true;
			
			ShowAnimation();
			
			// The portrait is hidden one frame after the skeleton is started.
			yield return null;
			monsterSprite.gameObject.SetActive(false);
		}
		// The coroutine runs for about 2 seconds before it broadcasts that collection is complete.
		yield return new WaitForSeconds(0.8f);

		Messenger.Broadcast("TokenCollectComplete");
	}

  /// <summary>
  /// Tracks and the animation name are cleared before the skeleton data is swapped and Reset. The
  /// looping animation name is the skeleton asset's name followed by _wave.
  /// </summary>
  public void ShowAnimation()
  {
    monsterAnim.gameObject.SetActive(true);
    monsterAnim.state.ClearTracks();
    monsterAnim.AnimationName = null;
    monsterAnim.skeletonDataAsset = progress.monster.skeleton;
    monsterAnim.Reset();
    monsterAnim.state.SetAnimation(0, string.Format("{0}_wave",progress.monster.skeleton.name), true);
  }

	/// <summary>
	/// Nothing is done while the card is inactive in the hierarchy. The kills pass false, so the
	/// tweens stop where they are, and the visuals are then reset by hand.
	/// </summary>
	public void StopCanLevelAnimation()
	{
		if (gameObject.activeInHierarchy)
		{
			DOTween.Kill(barGlow, false);
			DOTween.Kill(barSparkles, false);
			DOTween.Kill(highlightStar, false);
			barSparkles.Stop();
			barGlow.alpha = 0;
			highlightStar.alpha = 0;
		}
	}

	/// <summary>
	/// Only complete cards that the level-up request approves get the looping highlight. Each leg
	/// lasts 1.2 seconds after a 0.5 second delay.
	/// </summary>
	void StartCanLevelAnimation()
	{
		if (progress == null || !progress.IsComplete)
		{
			return;
		}

		if (!Messenger.Request<bool, string>("CanVipLevelUp", progress.monster.key))
		{
			return;
		}

		// The sparkles restart at the left end and sweep to x 15 and back.
		barSparkles.transform.localPosition = new Vector3(-225, 0);
		DOTween.ToAlpha(() => barGlow.color, c => barGlow.color = c, 1f, GLOW_TIME).SetDelay(0.5f).SetEase(GLOW_EASE)
			.SetId(barGlow)
			.SetLoops(-1, LoopType.Yoyo);
		var sparkles = barSparkles.transform.DOLocalMoveX(15f, GLOW_TIME);
		sparkles.SetDelay(0.5f).SetEase(GLOW_EASE)
			.SetId(barSparkles)
			.OnStart(() =>
			{
				barSparkles.startDelay = 0.7f;
				barSparkles.Play();
			})
			.OnStepComplete(() =>
			{
				// An even count of completed loops means a forward sweep is starting, so particles
				// play on forward sweeps and stop on return sweeps.
				if (sparkles.CompletedLoops() % 2 == 0)
				{
					barSparkles.startDelay = 0.7f;
					barSparkles.Play();
				}
				else
					barSparkles.Stop();
			})
			.SetLoops(-1, LoopType.Yoyo);

		DOTween.ToAlpha(() => highlightStar.color, c => highlightStar.color = c, 1f, GLOW_TIME).SetDelay(0.5f).SetEase(GLOW_EASE)
			.SetId(highlightStar).OnStart(() => highlightStar.alpha = 0.5f)
			.SetLoops(-1, LoopType.Yoyo)
			.OnStepComplete(() =>
				{
					if (highlightStar != null)
						highlightStar.gameObject.SetActive(sparkles.CompletedLoops()%2==0);
				});

		highlightStar.transform.DOScale(2f, GLOW_TIME).OnStart(() =>
			{
				highlightStar.transform.localScale = Vector3.one * 0.1f;
			}).SetDelay(0.5f).SetEase(GLOW_EASE).SetId(highlightStar).SetLoops(-1, LoopType.Yoyo);
	}

	/// <summary>
	/// Scene loads stop the looping highlight.
	/// </summary>
	void OnLevelWasLoaded()
	{
		StopCanLevelAnimation();
	}

	/// <summary>
	/// Returns a one-based level and needs vipLevel to be set.
	/// </summary>
	public int GetLevel()
	{
		return vipLevel.index + 1;
	}
}
