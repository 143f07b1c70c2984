/*
 * Runs the reward screen shown after a critic visit. The OpenCriticRewards event calls OnOpen,
 * which sets the star bar and header and starts ShowPrizes. ShowPrizes shows a card for each
 * non-instant gift box and shrinks away the ones the critic's star total doesn't reach. It then
 * plays a dialogue line, fills the gift box slots with rolled rewards and spins them. A tap on a
 * box calls SelectGift, which opens every visible box; the CriticRewardCardAppeared event then
 * marks the gift as chosen and allows closing.
 */
using Spine.Unity;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using DG.Tweening;
public class CriticRewards : MonoBehaviour {

	/// <summary>
	/// Stagger between roulette starts, in seconds; SpinRoulettes multiplies it by the gift slot
	/// index.
	/// </summary>
	private const float ROULETTE_DELAY = 0.5f;

	public RewardCard rewardCardPrefab;
	public CriticGiftCard giftCardPrefab;
	public UISprite stars;
	/// <summary>
	/// Slots are matched by index to the non-instant GiftBoxData entries in database order, so
	/// SetGifts needs at least as many slots as there are such entries.
	/// </summary>
	public CriticGiftBox[] gifts;
	public UIGrid boxGrid;
	public UIGrid cardGrid;
	public UILabel header;
	public UILabel subheader;
	public SkeletonDataAsset ellaSkeleton;
	public BoxCollider closeCollider;

	GiftBoxData giftBox;
	GiftBoxData lastBox;

	/// <summary>
	/// Becomes true only when a reward card has appeared; it gates both SelectGift and Close, and
	/// OnOpen resets it.
	/// </summary>
	bool giftSelected;

	List<CriticGiftBox> activeBoxes;
	/// <summary>
	/// Star total read on open; ShowPrizes removes each card whose box needs more star pieces than
	/// this.
	/// </summary>
	int totalStars;

	void Awake() {
		Messenger.AddListener ("OpenCriticRewards", OnOpen);
		Messenger.AddListener<CriticGiftBox> ("SelectCriticGift", SelectGift);
		Messenger.AddListener ("CriticRewardCardAppeared", OnCardAppear);

		activeBoxes = new List<CriticGiftBox> ();
	}

	void OnOpen() {
		Messenger.Broadcast ("sfx_CriticEventEndSplash");
		totalStars = Messenger.Request<int> ("Get_CriticStars");
		lastBox = GiftBoxAsset.Last;
		giftSelected = false;
		// The star bar grows 102 units per star, so a rating of 5 gives 510, the one case that
		// broadcasts BestRating.
		stars.width = 102 * HotelCritic.StarRating;
		if (stars.width == 510) {
			Messenger.Broadcast("BestRating");
		}
		subheader.alpha = 1;
		header.text = Messenger.Request<string> ("Get_HotelName");
		// Closing stays disabled until OnCardAppear, so the screen can't be left before a gift is
		// picked.
		closeCollider.enabled = false;
		gameObject.SetActive (true);
		Messenger.Broadcast<int>("Set_StarRating", HotelCritic.StarRating);
		Messenger.Broadcast ("SaveData");

		StartCoroutine (ShowPrizes ());
	}

	IEnumerator ShowPrizes() {

		SetCards ();

		Tweener cardScale = null;
		Tweener cardFade = null;
		boxGrid.gameObject.SetActive (false);
		yield return new WaitForSeconds (1f);
		// Every card shrinks over the same one second, so waiting on the first tween started is
		// enough to wait for all of them.
		foreach (CriticGiftCard card in cardGrid.GetComponentsInChildren<CriticGiftCard>()) {
			CriticGiftCard c = card;
			c.transform.localScale = Vector3.one;
			if (totalStars < c.GiftBox.MaxStarPieces) {
				var t = c.transform.DOScale (0f, 1f);
				if (cardScale == null) {
					cardScale = t;
				}
			}
		}
		if (cardScale != null) {
			yield return cardScale.WaitForCompletion ();
		}
		// Cards are hidden only after the shrink finishes, so the grid reposition doesn't jump in
		// the middle of the animation.
		foreach (CriticGiftCard card in cardGrid.GetComponentsInChildren<CriticGiftCard>()) {
			if (totalStars < card.GiftBox.MaxStarPieces) {
				card.gameObject.SetActive (false);
			}
		}
		cardGrid.repositionNow = true;
		yield return new WaitForSeconds (.5f);
		Messenger.Broadcast<DialogueCharacter.Options> ("Dialogue+", new DialogueCharacter.Options () { 
			character = "ella",
			messages = new string[1]{string.Format(Utils.Localize ("Dialogue_CriticRewardGift"), HotelCritic.StarRating)},
			skeletonData = ellaSkeleton,
			skin = "default",
			allowOverUI = true
		});
		// Holds back the gift boxes until the player has dismissed the dialogue.
		while (DialogueCharacter.IsActive) {
			yield return null;
		}
		SetGifts ();
		boxGrid.gameObject.SetActive (true);
		// All cards fade out while the boxes appear; the roulette spin waits for the first fade to
		// finish.
		foreach (CriticGiftCard card in cardGrid.GetComponentsInChildren<CriticGiftCard>()) {
			var t = card.FadeOut ();
			if (cardFade == null) {
				cardFade = t;
			}
		}
		if (cardFade != null) {
			yield return cardFade.WaitForCompletion ();
		}
		SpinRoulettes ();
	}

	void SetCards() {
		List<GiftBoxData> allData = DatabaseAsset<GiftBoxData>.Where (g=> !g.instantReward).ToList ();
		Utils.PopulateGrid (allData, cardGrid, (g,t)=>{
			CriticGiftCard card = t.GetComponent<CriticGiftCard> ();
			card.transform.localPosition = Vector3.zero;
			card.transform.localScale = Vector3.one;
			card.updateProgress = false;
			card.SetGiftBox (g);
		}, giftCardPrefab.transform);
		cardGrid.repositionNow = true;
	}

	void SetGifts() {
		int totalStars = Messenger.Request<int> ("Get_CriticStars");
		int i = 0;
		activeBoxes.Clear ();
		// This uses the same filter and order as SetCards, so index i pairs each box entry with
		// gifts[i]. A box the stars don't reach leaves its slot hidden.
		List<GiftBoxData> boxes = DatabaseAsset<GiftBoxData>.Where (g=>!g.instantReward).ToList ();
		foreach(GiftBoxData b in boxes) {
			if (totalStars >= b.MaxStarPieces) {
				activeBoxes.Add (gifts [i]);
				gifts [i].gameObject.SetActive (true);
				DropTable d = b.DropTable;
				// Rewards roll in two stages. The box's own table yields an item whose first
				// parameter names a Critic{0}Box drop table under Resources, and that table's drop
				// is the reward. The same parameter, lowercased, is also passed to Set.
				Drop.Item item = d.Drop ();

				DropTable t = Resources.Load<DropTable> (string.Format ("DropTables/Critic{0}Box", item.parameters[0]));
				Drop.Item drop = t.Drop ();
				// A slot keeps its reward card after it is first filled; only slots without one
				// get a new instance of rewardCardPrefab.
				if (gifts [i].HasRewardCard) {
					gifts [i].Set (item.parameters[0].ToLower(), drop);
				} else {
					gifts [i].Set (Instantiate (rewardCardPrefab), item.parameters[0].ToLower (), drop);
				}
				gifts[i].transform.localScale = Vector3.one * 100f;
				gifts [i].FadeIn ();
			} else {
				gifts [i].gameObject.SetActive (false);
			}
			i++;
		}
		boxGrid.repositionNow = true;
	}

	void SpinRoulettes() {
		Messenger.Broadcast("sfx_CriticBoxRoll");
		// The delay uses the slot index, not the count of active slots: with slots 0 and 2 active,
		// slot 2 starts after 1 second.
		for(int i = 0;i<gifts.Length;i++) {
			if (gifts [i].gameObject.activeSelf) {
				gifts [i].AnimateRoulette (i * ROULETTE_DELAY);
			}
		}
	}

	public void SelectGift(CriticGiftBox chosenGift) {
		Messenger.Broadcast("sfx_CriticBoxTap");
		// Each visible box is told whether it is the chosen one, and the subheader fades out over
		// half a second.
		if (!giftSelected) {
			for (int i = 0; i < gifts.Length; i++) {
				CriticGiftBox g = gifts [i];
				if (g.gameObject.activeInHierarchy) {
					g.OpenBox (g == chosenGift);
				}
			}
			DOTween.To (() => subheader.alpha, a => subheader.alpha = a, 0f, .5f)
				.SetEase (Ease.Linear);
		}
	}

	void OnCardAppear() {
		giftSelected = true;
		closeCollider.enabled = true;
	}

	public void Close() {
		// Does nothing until a reward card has appeared.
		if (giftSelected) {
			Messenger.Broadcast ("PopUILayer");
			Messenger.Broadcast("ShowHotelRatingLobby");
		}
	}
}
