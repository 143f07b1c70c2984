/*
 * Shows the end-of-board results and the prize. Set stores the score, stars and hard earned, then
 * starts RevealResults at once, or leaves it for OnEnable. RevealResults runs stages in order:
 * fill stars, count up soft currency, count up hard currency, then offer a gift box. Between
 * stages it waits on fillInProgress, which the stage or a Tap clears. TapGift draws from a drop
 * table chosen by star count, and Spine events from the box reveal the card and re-enable the
 * buttons. The free and ad replay buttons depend on saved timestamps compared by calendar day.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DarkTonic.MasterAudio;
using DG.Tweening;
using Spine;
using UnityEngine;

namespace Plinko
{
	public class RewardsWindow : MonoBehaviour
	{
		public UIGrid cardGrid;

		public UIScrollView scrollView;

		public GameObject rewardCardPrefab;

		public GameObject vipCardPrefab;

		public RewardCard rewardCard;

		public BoxCollider tapCollider;

		public GameObject prizes;

		public SkeletonAnimation giftAnimation;

		public UILabel scoreLabel;

		public UILabel bestScoreLabel;

		public UILabel costLabel;

		public UITexture[] stars;

		public tk2dClippedSprite[] boardStars;

		public Transform highScoreTween;

		public GameObject playAgainPaid;

		public GameObject playAgainFree;

		public GameObject closeButton;

		public UIButton playAd;

		public UIButton playAgain;

		public UILabel playAdRemaining;

		public SkeletonUtilityBone[] bones;

		/// <summary>
		/// Starts with 0, gets each positive scoreTier of the board's rewards, and is padded to at
		/// least three entries.
		/// </summary>
		private List<int> scoreLevels = new List<int>();

		/// <summary>
		/// The number of stars to reveal, 0 to 3. Tutorial boards force it to 3.
		/// </summary>
		private int starLevel = 0;

		public float pointsRollTime = 4f;

		/// <summary>
		/// The star at index i ramps its sound pitch from the previous entry, or 1 for the first
		/// star, to this one. For example, the second star goes from 1.2 to 1.4.
		/// </summary>
		public float[] pitchIncrements = new float[3] { 1.2f, 1.4f, 1.6f };

		public float sfxRate = 0.1f;

		private bool hasHighScore = false;

		private int hardEarned = 0;

		/// <summary>
		/// True when Set could not start the reveal, so that OnEnable starts it.
		/// </summary>
		private bool fillOnEnable = false;

		private int finalScore = 0;

		private string lastPlayedAd;

		/// <summary>
		/// A handshake flag. RevealResults sets it and polls it, and the running stage or Tap
		/// clears it to move on.
		/// </summary>
		private bool fillInProgress = false;

		/// <summary>
		/// Each reveal recreates both lists, and StopRunningFills stops and empties them between
		/// stages.
		/// </summary>
		private List<Coroutine> runningRoutines;

		private List<Tween> runningTweens;

		private bool inTutorial = false;

		private FloatToUI.Type floaterType;

		private string floaterIcon;

		private int rewardValue;

		/// <summary>
		/// While non-null, neither Set nor OnEnable starts another reveal.
		/// </summary>
		public Coroutine fillRoutine;

		private void Start()
		{
			// Lets other code query free-play availability through the Messenger request
			// "HasFreeDailyPlay".
			Messenger.AddListener<bool>("HasFreeDailyPlay", new RequestCallback<bool>(HasFreeDailyPlay));
		}

		private void OnEnable()
		{
			int playCost = Messenger.Request<int, string>("GetIntProperty", "ArcadePlayCost");
			costLabel.text = playCost.ToString();
			rewardCard.gameObject.SetActive(false);
			EnableAdPlay();
			EnableFreePlay();
			if (giftAnimation.state != null)
			{
				giftAnimation.state.SetAnimation(0, "gift_idle", true);
			}
			if (fillOnEnable && fillRoutine == null)
			{
				fillRoutine = StartCoroutine(RevealResults());
			}
			Messenger.Broadcast("SetFailedToPlayAdAlert", true);
		}

		/// <summary>
		/// Shows exactly one of the free or paid play-again buttons.
		/// </summary>
		private void EnableFreePlay()
		{
			if (!HasFreeDailyPlay())
			{
				playAgainFree.SetActive(false);
				playAgainPaid.SetActive(true);
			}
			else
			{
				playAgainFree.SetActive(true);
				playAgainPaid.SetActive(false);
			}
		}

		/// <summary>
		/// Allows one ad play per calendar day. With no saved timestamp it shows x1 and is enabled;
		/// a timestamp from today shows x0 and is disabled; any earlier day shows x1.
		/// </summary>
		private void EnableAdPlay()
		{
			lastPlayedAd = MonoSingleton<SaveManager>.Instance.Get<string>("PlinkoLastPlayedAd");
			Messenger.Broadcast("SetAdType", AdsManager.AdType.PlinkoRewardsWindow);
			if (string.IsNullOrEmpty(lastPlayedAd))
			{
				BoxCollider component = playAd.GetComponent<BoxCollider>();
				bool adAvailable = true;
				playAd.GetComponent<UIButton>().isEnabled = adAvailable;
				component.enabled = adAvailable;
				playAdRemaining.text = $"x{1}";
			}
			else
			{
				// DateTimeOffset.Parse throws FormatException if the saved text is not a date.
				DateTimeOffset lastAdDate = DateTimeOffset.Parse(lastPlayedAd);
				// Day of year and year must both match, so the same date a year earlier still
				// counts as a new day.
				if (DateTimeOffset.Now.DayOfYear == lastAdDate.DayOfYear && DateTimeOffset.Now.Year == lastAdDate.Year)
				{
					BoxCollider usedCollider = playAd.GetComponent<BoxCollider>();
					bool adAvailable = false;
					playAd.GetComponent<UIButton>().isEnabled = adAvailable;
					usedCollider.enabled = adAvailable;
					playAdRemaining.text = $"x{0}";
				}
				else
				{
					BoxCollider freshCollider = playAd.GetComponent<BoxCollider>();
					bool adAvailable = true;
					playAd.GetComponent<UIButton>().isEnabled = adAvailable;
					freshCollider.enabled = adAvailable;
					playAdRemaining.text = $"x{1}";
				}
			}
		}

		private void OnDisable()
		{
			fillOnEnable = false;
			Messenger.Broadcast("SetFailedToPlayAdAlert", false);
		}

		private RewardCard CreateCard(string type, string key)
		{
			GameObject obj = NGUITools.AddChild(cardGrid.gameObject, rewardCardPrefab);
			RewardCard component = obj.GetComponent<RewardCard>();
			global::Reward reward = new global::Reward(type, key);
			component.Set(reward, 1);
			return component;
		}

		public void Set(BoardData board, int numStars, int coins, bool highScore, int hard, bool skip)
		{
			// With skip set, nothing is stored, no reveal starts and no timestamps are saved.
			if (skip)
			{
				return;
			}
			hasHighScore = highScore;
			finalScore = coins;
			hardEarned = hard;
			bestScoreLabel.text = hardEarned.ToString();
			bestScoreLabel.gameObject.SetActive(false);
			// The all-stars bonus goes into finalScore, which feeds the soft reward, but the label
			// still shows the raw coins. For example, 500 coins and a bonus of 100 give 600.
			if (numStars == 3)
			{
				int allStarsBonus = Messenger.Request<int, string>("GetIntProperty", "AllStarsBonus");
				finalScore += allStarsBonus;
			}
			scoreLabel.text = coins.ToString();
			scoreLevels.Clear();
			scoreLevels.Add(0);
			foreach (Reward reward in board.rewards)
			{
				if (reward != null && reward.scoreTier > 0)
				{
					scoreLevels.Add(reward.scoreTier);
				}
			}
			inTutorial = false;
			// Fewer than two positive tiers marks a tutorial board. For example, one tier t gives
			// [0, t, 0], so starLevel becomes 3 and the bonus is dropped.
			while (scoreLevels.Count < 3)
			{
				scoreLevels.Add(0);
				inTutorial = true;
			}
			if (inTutorial)
			{
				starLevel = 3;
				finalScore = coins;
			}
			else
			{
				starLevel = numStars;
			}
			// Starts the reveal now only when active and none is running; otherwise OnEnable
			// starts it.
			if (this.gameObject.activeInHierarchy && fillRoutine == null)
			{
				fillOnEnable = false;
				fillRoutine = StartCoroutine(RevealResults());
			}
			else
			{
				fillOnEnable = true;
			}
			Messenger.Broadcast<float, float, Action>("DGFadeVolume", 0.1f, 1f, null);
			giftAnimation.transform.parent.gameObject.SetActive(false);
			if (numStars > 0)
			{
				Messenger.Broadcast("WonGame");
			}
			else
			{
				Messenger.Broadcast("LostGame");
			}
			// An ad play uses up today's ad. Otherwise, once the tutorial is done, the play uses
			// up today's free play read by HasFreeDailyPlay.
			if (Manager.PlayedFromAd)
			{
				MonoSingleton<SaveManager>.Instance.Set("PlinkoLastPlayedAd", DateTimeOffset.Now.ToString());
				MonoSingleton<SaveManager>.Instance.Save();
			}
			else if (Messenger.Request<bool, string>("IsTutorialNameComplete", "TutorialPeggle"))
			{
				MonoSingleton<SaveManager>.Instance.Set("PlinkoLastPlayed", DateTimeOffset.Now.ToString());
				MonoSingleton<SaveManager>.Instance.Save();
			}
			Messenger.Broadcast("SaveData");
		}

		/// <summary>
		/// Ends the current reveal stage early. RevealResults then stops its routines and tweens
		/// and sets the final values.
		/// </summary>
		public void Tap()
		{
			fillInProgress = false;
		}

		/// <summary>
		/// Reached through the gift collider, which is enabled only when starLevel is 1 to 3, so
		/// starLevel-1 picks one of the three drop tables.
		/// </summary>
		public void TapGift()
		{
			giftAnimation.state.SetAnimation(0, "tap", false);
			giftAnimation.state.AddAnimation(0, "card_idle", true, 0f);
			SkeletonUtilityBone[] utilityBones = bones;
			foreach (SkeletonUtilityBone skeletonUtilityBone in utilityBones)
			{
				skeletonUtilityBone.valid = false;
				skeletonUtilityBone.DoUpdate();
			}
			giftAnimation.state.Event += BoxEvent;
			// Disables the box collider so the gift cannot be tapped twice.
			giftAnimation.transform.parent.GetComponent<Collider>().enabled = false;
			giftAnimation.transform.parent.gameObject.SetActive(true);
			string[] dropTableNames = new string[3] { "ArcadeBasic", "ArcadeRare", "ArcadeLegendary" };
			DropTable dropTable = Resources.Load<DropTable>($"DropTables/{dropTableNames[starLevel - 1]}");
			Drop.Item item = dropTable.Drop();
			// The first parameter is the amount for currency drops and is passed to the furniture
			// award for furniture.
			string text = item.parameters[0];
			// Other means no floating icon, which is the case for furniture drops.
			floaterType = FloatToUI.Type.Other;
			switch (item.type)
			{
			case RewardType.SoftCurrency:
			{
				global::Reward softReward = new global::Reward("softCurrency", text);
				rewardCard.Set(softReward, 1);
				floaterType = FloatToUI.Type.SoftCurrency;
				floaterIcon = "Icon_soft_currency";
				rewardValue = int.Parse(text);
				break;
			}
			case RewardType.Furniture:
			{
				List<FurnitureData> recentFurniture = Utils.GetRecentFurniture();
				FurnitureData furnitureData = Utils.AwardFurnitureFromList(recentFurniture, text);
				global::Reward reward = new global::Reward("furniture", furnitureData.key);
				rewardCard.Set(reward, 1);
				break;
			}
			case RewardType.Premium:
			{
				global::Reward hardReward = new global::Reward("hardCurrency", text);
				rewardCard.Set(hardReward, 1);
				floaterType = FloatToUI.Type.HardCurrency;
				floaterIcon = "Icon_hard_currency";
				rewardValue = int.Parse(text);
				break;
			}
			case RewardType.ThirdCurrency:
			{
				global::Reward thirdReward = new global::Reward("thirdCurrency", text);
				rewardCard.Set(thirdReward, 1);
				floaterType = FloatToUI.Type.ThirdCurrency;
				floaterIcon = "Icon_third_currency";
				rewardValue = int.Parse(text);
				break;
			}
			}
		}

		/// <summary>
		/// "appear" shows the card. "particle" also floats the currency icon and restores the close
		/// and replay buttons, which RevealResults left off when stars were earned.
		/// </summary>
		private void BoxEvent(Spine.AnimationState state, int trackIndex, Spine.Event e)
		{
			if (e.Data.Name == "appear")
			{
				rewardCard.gameObject.SetActive(true);
			}
			else if (e.Data.Name == "particle")
			{
				Messenger.Broadcast("UnwrapRoom");
				rewardCard.gameObject.SetActive(true);
				if (floaterType != FloatToUI.Type.Other)
				{
					Messenger.Broadcast("SpawnFloatToUI", floaterType, rewardValue, floaterIcon, giftAnimation.gameObject);
				}
				closeButton.SetActive(true);
				playAgain.GetComponent<BoxCollider>().enabled = playAgain.isEnabled = true;
				EnableFreePlay();
				EnableAdPlay();
			}
		}

		/// <summary>
		/// Fills star i linearly from 0 toward percent while its pitch routine plays. For example,
		/// with fillTime 1 and percent 0.5, it shows 0.25 at t 0.5. Callers set the exact final
		/// value afterward.
		/// </summary>
		private IEnumerator FillStar(int i, float fillTime, float percent)
		{
			Coroutine cr = StartCoroutine(RollPitch(i, fillTime));
			runningRoutines.Add(cr);
			float t = 0f;
			while (t < fillTime)
			{
				stars[i].fillAmount = t / fillTime * percent;
				yield return null;
				t += Time.deltaTime;
			}
			StopCoroutine(cr);
		}

		private IEnumerator StarRoutine()
		{
			// The total time is split over the earned stars and halved when under three. For
			// example, 4 s with 2 stars gives 2 s, then 1 s per star. With 0 stars the division is
			// skipped, giving 2 s.
			float fillTime = pointsRollTime;
			if (starLevel > 0)
			{
				fillTime /= (float)starLevel;
			}
			int j = 0;
			while (j < stars.Length)
			{
				stars[j].fillAmount = 0f;
				j++;
			}
			if (starLevel < 3)
			{
				fillTime *= 0.5f;
			}
			int idx = 0;
			while (idx < starLevel)
			{
				Coroutine cr = StartCoroutine(FillStar(idx, fillTime, 1f));
				runningRoutines.Add(cr);
				yield return cr;
				stars[idx].fillAmount = 1f;
				runningTweens.Add(stars[idx].transform.DOPunchScale(Vector3.one * 1.2f, 0.15f, 10));
				Messenger.Broadcast($"StarsFilled{idx + 1}");
				idx++;
			}
			if (starLevel < 3)
			{
				// idx equals starLevel here, and the partial fill fraction comes from the matching
				// board star's clip width.
				float percent = boardStars[idx].ClipRect.width;
				Coroutine cr = StartCoroutine(FillStar(starLevel, fillTime, percent));
				runningRoutines.Add(cr);
				yield return cr;
			}
			fillInProgress = false;
		}

		/// <summary>
		/// Counts the label from 0 up to target over 3 s with OutExpo. A sound plays only when the
		/// shown number changes, 0.1 higher in pitch each time.
		/// </summary>
		private IEnumerator PointsRoutine(UILabel label, int target)
		{
			label.gameObject.SetActive(true);
			label.transform.localScale = Vector3.zero;
			label.transform.DOScale(1f, 0.25f).SetEase(Ease.OutBounce);
			int startScore = 0;
			float pitch = 1f;
			float pitchStep = 0.1f;
			Tweener tween = DOTween.To(() => startScore, delegate(int x)
			{
				startScore = x;
				if (startScore.ToString() != label.text)
				{
					label.text = startScore.ToString();
					MasterAudio.PlaySound("sfx_VipLevelUpTipRoll", 0.8f, pitch);
					pitch += pitchStep;
				}
			}, target, 3f).SetEase(Ease.OutExpo);
			runningTweens.Add(tween);
			yield return tween.WaitForCompletion();
			fillInProgress = false;
		}

		private void StopRunningFills()
		{
			foreach (Coroutine runningRoutine in runningRoutines)
			{
				StopCoroutine(runningRoutine);
			}
			runningRoutines.Clear();
			foreach (Tween runningTween in runningTweens)
			{
				runningTween.Kill();
			}
			runningTweens.Clear();
		}

		private IEnumerator RevealResults()
		{
			closeButton.SetActive(false);
			// Replay and close stay off until the results finish. They return after the soft stage
			// when there are no stars, or on the gift's "particle" event.
			playAgain.GetComponent<BoxCollider>().enabled = playAgain.isEnabled = false;
			playAd.GetComponent<BoxCollider>().enabled = playAd.isEnabled = false;
			tapCollider.enabled = true;
			scoreLabel.gameObject.SetActive(false);
			bestScoreLabel.gameObject.SetActive(false);
			prizes.SetActive(false);
			highScoreTween.transform.localScale = Vector3.zero;
			runningRoutines = new List<Coroutine>();
			runningTweens = new List<Tween>();
			fillInProgress = true;
			Coroutine cr = StartCoroutine(StarRoutine());
			while (fillInProgress)
			{
				yield return null;
			}
			// Whether the stage finished or was tapped, everything is stopped and the stars are
			// set to their final fill.
			StopRunningFills();
			int j = 0;
			while (j < starLevel)
			{
				stars[j].fillAmount = 1f;
				stars[j].transform.localScale = Vector3.one;
				j++;
			}
			// j equals starLevel after the loop, so this sets the partially filled star.
			if (starLevel < 3)
			{
				stars[j].fillAmount = boardStars[j].ClipRect.width;
			}
			if (hasHighScore)
			{
				highScoreTween.DOScale(1f, 0.25f).SetEase(Ease.OutBounce);
				Messenger.Broadcast("NewHighscore");
			}
			fillInProgress = true;
			// The label counts up to the converted reward, not the raw score. The final text is
			// set again in case a tap cut the count short.
			int amountSoft = GeneralUtils.CalculateReward("ArcadeSoft", finalScore);
			cr = StartCoroutine(PointsRoutine(scoreLabel, amountSoft));
			while (fillInProgress)
			{
				yield return null;
			}
			scoreLabel.text = amountSoft.ToString();
			StopRunningFills();
			Messenger.Broadcast("SpawnFloatToUI", FloatToUI.Type.SoftCurrency, amountSoft, "Icon_soft_currency", scoreLabel.gameObject);
			if (starLevel < 1)
			{
				closeButton.SetActive(true);
				playAgain.GetComponent<BoxCollider>().enabled = playAgain.isEnabled = true;
				EnableAdPlay();
			}
			bestScoreLabel.gameObject.SetActive(true);
			int amountHard = GeneralUtils.CalculateReward("ArcadeHard", hardEarned);
			// The hard count-up and its floater run only when some was earned, but the label
			// always gets the converted amount.
			if (hardEarned > 0)
			{
				fillInProgress = true;
				cr = StartCoroutine(PointsRoutine(bestScoreLabel, amountHard));
				while (fillInProgress)
				{
					yield return null;
				}
				Messenger.Broadcast("SpawnFloatToUI", FloatToUI.Type.HardCurrency, amountHard, "Icon_hard_currency", bestScoreLabel.gameObject);
			}
			bestScoreLabel.text = amountHard.ToString();
			StopRunningFills();
			tapCollider.enabled = false;
			// Offers a gift only for earned stars outside the tutorial, with the skin chosen by
			// starLevel: 1 common, 2 rare, 3 legendary.
			if (starLevel > 0 && !inTutorial)
			{
				string[] skins = new string[3] { "common", "rare", "legendary" };
				prizes.SetActive(true);
				prizes.transform.localScale = Vector3.zero;
				prizes.transform.DOScale(1f, 0.25f).SetEase(Ease.OutBounce);
				Messenger.Broadcast("NewHighscore");
				giftAnimation.transform.parent.gameObject.SetActive(true);
				giftAnimation.Reset();
				giftAnimation.initialSkinName = skins[starLevel - 1];
				giftAnimation.skeleton.SetSkin(skins[starLevel - 1]);
				giftAnimation.state.SetAnimation(0, "gift_idle", true);
				giftAnimation.transform.parent.GetComponent<Collider>().enabled = true;
			}
		}

		private IEnumerator RollPitch(int i, float fillTime)
		{
			// Ramps the pitch over the star's fill time and plays the roll sound every sfxRate
			// seconds at the current pitch. FillStar stops this when the star is full.
			float pitch = ((i > 0) ? pitchIncrements[i - 1] : 1f);
			float endPitch = pitchIncrements[i];
			DG.Tweening.Core.TweenerCore<float, float, DG.Tweening.Plugins.Options.FloatOptions> tween = DOTween.To(() => pitch, delegate(float p)
			{
				pitch = p;
			}, endPitch, fillTime);
			runningTweens.Add(tween);
			while (!tween.IsComplete())
			{
				MasterAudio.PlaySound("points_roll", 1f, pitch);
				yield return new WaitForSeconds(sfxRate);
			}
		}

		public void PlayAd()
		{
			// The flag is read by Set to record the ad play.
			Manager.PlayedFromAd = true;
			Messenger.Broadcast("PlayInterstitialAd");
		}

		/// <summary>
		/// Returns false when PlinkoLastPlayed falls on today's day and year, and true otherwise.
		/// </summary>
		private bool HasFreeDailyPlay()
		{
			string text = MonoSingleton<SaveManager>.Instance.Get<string>("PlinkoLastPlayed");
			DateTimeOffset lastPlayedDate = Utils.ParseDate(text);
			if (DateTimeOffset.Now.DayOfYear == lastPlayedDate.DayOfYear && DateTimeOffset.Now.Year == lastPlayedDate.Year)
			{
				return false;
			}
			return true;
		}
	}
}
