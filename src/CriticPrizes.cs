/*
 * Fills the critic prizes screen with one display-only card per gift box and a grid of the prizes
 * the current box can give. OnOpen must build cards before prizes, because InitCards finds the
 * card for the current box and InitPrizes reads its drop table.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class CriticPrizes : MonoBehaviour
{
	public UIGrid possiblePrizes;
	public UIGrid cardGrid;
	public CriticGiftCard cardPrefab;
	
	CriticGiftCard currentCard;

	void Awake()
	{
		Messenger.AddListener("OpenCriticPrizes", OnOpen);
	}

	void OnOpen()
	{
		InitCards();
		InitPrizes();
	}

	void InitCards()
	{
		GiftBoxData currentBox = GiftBoxAsset.GetCurrent();
		// Stays null when no listed box is current; InitPrizes then leaves the prize grid
		// untouched.
		currentCard = null;
		int stars = Messenger.Request<int>("Get_CriticStars");
		var giftboxes = DatabaseAsset<GiftBoxData>.Where(g=>g.key != "Box5").ToList();

		Utils.PopulateGrid(giftboxes, cardGrid, (GiftBoxData g, Transform t)=>
		{
			var card = t.GetComponent<CriticGiftCard>();
			card.transform.localPosition = Vector3.zero;
			card.transform.localScale = Vector3.one;
			// Cleared before SetGiftBox so the card draws its locked or unlocked state, and so its
			// Start neither calls Init nor subscribes to star changes.
			card.updateProgress = false;

			card.SetGiftBox(g);
			if (card.GiftBox == currentBox)
			{
				currentCard = card;
			}
		}, cardPrefab.transform);
	}

	void InitPrizes()
	{
		if (currentCard != null)
		{
			DropTable loottable = currentCard.GiftBox.DropTable;
			if (currentCard.GiftBox.instantReward)
			{
				// Instant boxes list their drop table items directly.
				Utils.PopulateGrid(loottable.items, possiblePrizes, SetPrizeIcon, null);
			}
			else
			{
				var pp = new List<Drop.Item>();
				foreach (Drop.Item box in loottable.items)
				{
					// Each item names a sub-table by its first parameter; all sub-table items are
					// merged and then sorted by reward type.
					var subTable = Resources.Load<DropTable> (string.Format ("DropTables/Critic{0}Box", 
						box.parameters [0]));
					pp.AddRange(subTable.items);
				}
				pp = pp.OrderBy(d=>d.type).ToList();
				Utils.PopulateGrid(pp, possiblePrizes, SetPrizeIcon, null);
			}
			possiblePrizes.repositionNow = true;
		}
	}

	void SetPrizeIcon(Drop.Item d, Transform t)
	{
		t.gameObject.SetActive(true);
		var thumb = t.GetComponent<UISprite>();
		// The prefab must have the amount label as child 0 and the rarity gradient as child 1;
		// furniture shows the gradient instead of the label.
		var amountLabel = t.GetChild(0).GetComponent<UILabel>();
		var rarityGradient = t.GetChild(1).GetComponent<UISprite>();
		rarityGradient.gameObject.SetActive(d.type == RewardType.Furniture);
		amountLabel.gameObject.SetActive(d.type != RewardType.Furniture);
		amountLabel.text = string.Empty;

		if (d.type == RewardType.Meal)
		{
			var cat = DatabaseAsset<MealCategoryData>.Get(d.parameters[1]);
			thumb.spriteName = cat.icon;
		}
		else if (d.type == RewardType.Paint)
		{
			thumb.spriteName = "Icon_paint_bucket";
		}
		else if (d.type == RewardType.Resource)
		{
			var resource = DatabaseAsset<AmenityResourceData>.Get(d.parameters[1]);
			thumb.spriteName = resource.RewardTypeIcon;
		}
		else if (d.type == RewardType.Furniture)
		{
			var rarity = DatabaseAsset<RarityData>.Get(d.parameters[1]);
			thumb.spriteName = "Icon_furniture_set";
			rarityGradient.color = rarity.Colour;
		}
		else if (d.type == RewardType.ThirdCurrency)
		{
			thumb.spriteName = "Icon_third_currency";
		}
		else if (d.type == RewardType.Premium)
		{
			thumb.spriteName = "Icon_hard_currency";
		}
		else if (d.type == RewardType.SoftCurrency)
		{
			thumb.spriteName = "Icon_soft_currency";
		}
		else if (d.type == RewardType.GiftBox)
		{
			thumb.spriteName = string.Format("thumbnail_{0}", d.parameters[0].ToLower());
			// Only gift box prizes show text, their first parameter; types matched by no branch
			// keep the prefab's sprite.
			amountLabel.text = d.parameters[0];
		}
		thumb.MakePixelPerfect();
	}
}
