/*
 * Shows a guest's VIP status panel and runs its paid level-up. Set fills the card, labels, cost,
 * tip and grids from a guestbook progress record. LevelUp asks for a purchase whose acceptance
 * opens a splash and broadcasts StartVIPLevelUp; a DoVIPLevelUp message then runs DoLevelUp, which
 * marks the progress paid, rolls new requirements, redraws every card and saves. The static
 * helpers build those requirements and a favourite meal. While a tip increase is shown, a looping
 * highlight runs until the panel is disabled.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;

public class VipInfo : MonoBehaviour
{
	public UILabel titleLabel;
	public GameObject cardAnchor;
	public UISprite badge;
	public ColorizedLabel description;
	public UILabel tipLabel;
	public UILabel nextLevelTipLabel;
	public UIGrid rewardsGrid;
	public UIGrid favoriteThings;
	public UILabel draneLinLabel;

	public GameObject cardPrefab;
	public UIButton levelUpButton;

	public DropTable basicDrops;
	public DropTable deluxeDrops;
	public DropTable rareDrops;

	public UISprite currencyIcon;
	public UILabel costLabel;


	public UISprite nextTipBG;
	public Transform greenLeft;
	public Transform greenRight;
	public UISprite highlightStar;

	private Guestbook.Progress progress;
	private Guestbook guestbook;
	private GuestbookCard card;
	private GuestbookCard otherCard;
	private GuestbookItem guestbookItem;

	private MonsterData monsterData;
	private VipLevel vipLevel;

	private Color32 highlightGreen = new Color32(0xAC, 0xEE, 0x3F, 0xFF);
	private Color32 standardGreen = new Color32(0x82, 0xBB, 0x24, 0xFF);


    void Start()
    {
        // Subscribed in Start and removed in OnDestroy, so only a live panel handles the level-up
        // message.
        Messenger.AddListener("DoVIPLevelUp", DoLevelUp);
    }

    void OnDestroy()
    {
        Messenger.RemoveListener("DoVIPLevelUp", DoLevelUp);
    }

	public static void ShowFavoriteThings(UIGrid grid, Guestbook.Progress progress)
	{

		// One grid cell per requirement; an empty parameter, as Clean requirements get, is created
		// with NO_PARAM.
		Utils.PopulateGrid(progress.Requirements, grid, delegate (RequirementsData req, Transform t) {
			UISprite sprite = t.GetComponent<UISprite>();
			RequirementData data = DatabaseAsset<RequirementData>.Get(req.type);
			RoomRequirements.Base helper = null;
			if (string.IsNullOrEmpty(req.parameter))
			{
				helper = data.Create(RequirementData.NO_PARAM);
			}
			else
			{
				helper = data.Create(req.parameter);
			}
			sprite.spriteName = helper.icon;
			sprite.MakePixelPerfect();
		});
	}

	void ShowRewards(Guestbook.Progress _progress, VipLevel _vipLevel)
	{
		DropTable table = basicDrops;
		List<Drop.Item> items = table.items;
		// A null level or a tier other than deluxe or rare falls back to the basic drops.
		if (_vipLevel != null)
		{
			if (_vipLevel.tier == "deluxe")
			{
				items = deluxeDrops.items;
			}
			else if (_vipLevel.tier == "rare")
			{
				items = rareDrops.items;
			}
		}
		
		Utils.PopulateGrid(items, rewardsGrid, delegate (Drop.Item item, Transform t)
		{
			UISprite sprite = t.GetComponent<UISprite>();
			sprite.spriteName = Reward.GetIcon(item.type);
			// XP icons are forced to 50 by 50; others take their sprite's native size.
			if (item.type == RewardType.Xp)
			{
				sprite.SetDimensions(50, 50);
			}
			else
			{
				sprite.MakePixelPerfect();
			}
			RewardIcon nIcon = t.GetComponent<RewardIcon>();
			switch (item.type) {
				case RewardType.Premium:
					nIcon.Description = "HardCurrency";
					break;
				case RewardType.ThirdCurrency:
					nIcon.Description = "ThirdDrop1";
					break;
				case RewardType.Vip:
					nIcon.Description = "RewardVipToken";
					break;
				case RewardType.Xp:
					nIcon.Description = "RewardXp";
					break;
				case RewardType.Checkin:
					nIcon.Description = "RewardCheckinMonster";
					break;
			}
		});
	}

	public void Set(Guestbook _guestbook, Guestbook.Progress _progress, GuestbookCard _otherCard, GuestbookItem _guestbookItem, bool refresh = false)
	{
		guestbook = _guestbook;
		progress = _progress;
		otherCard = _otherCard;
		guestbookItem = _guestbookItem;

		if (card == null)
		{
			GameObject child = NGUITools.AddChild(cardAnchor, cardPrefab);

			card = child.GetComponent<GuestbookCard>();
			card.ignoreUnload = true;
		}

		MonsterData _monster = progress.monster;
		monsterData = _monster;

		card.Set(_monster.name, progress);
		
		badge.spriteName = string.Format("Badge_{0}", _monster.series);
		badge.MakePixelPerfect();
		titleLabel.text = _monster.name;
		description.Set(Utils.Localize(_monster.bio));


		draneLinLabel.text = string.Format(Utils.Localize("VipSee"), _monster.name);

		vipLevel = guestbook.vipLevels.GetLevelForCheckins(progress.checkIns);
		levelUpButton.gameObject.SetActive(true);
		// Enabled only while unpaid and the check-in count sits exactly on this level's threshold:
		// a level at 5 check-ins with 5 recorded and not paid enables it, and paying turns it off.
		levelUpButton.isEnabled = !progress.paidToLevelUp && vipLevel != null && vipLevel.checkins == progress.checkIns;

		VipLevel infoLevel = vipLevel;
		// With the button off, the next level's cost is shown when there is one; otherwise the
		// current level's.
		if (vipLevel != null && vipLevel.nextLevel != null && !levelUpButton.isEnabled)
		{
			infoLevel = vipLevel.nextLevel;
		}


		if (infoLevel != null)
		{
			currencyIcon.spriteName = infoLevel.levelUpCostType == CurrencyType.THIRD ? "Icon_third_currency" : "Icon_soft_currency";
			currencyIcon.MakePixelPerfect();

			costLabel.text = infoLevel.levelUpCost.ToString();
		}
		
		VipLevel tipLevel = vipLevel;
		int playerLevel = Messenger.Request<int>("Get_Level");
		// When a level-up is waiting, tipLevel drops to the previous entry, so the tip and rewards
		// stay at the old level and the label shows the gain; tips of 12 and 9 give "+ 3".
		if (levelUpButton.isEnabled && vipLevel.index > 0)
		{

			tipLevel = guestbook.vipLevels.levels[vipLevel.index - 1];
			int diff = vipLevel.GetTipForPlayerLevel(playerLevel) - tipLevel.GetTipForPlayerLevel(playerLevel);
			nextLevelTipLabel.text = string.Format("+ {0}", diff);
			nextLevelTipLabel.gameObject.SetActive(true);


			DOVirtual.DelayedCall(0.5f, StartGreenHighlight);
		}
		else
		{
			nextLevelTipLabel.gameObject.SetActive(false);
			// The button is hidden when no further level exists or this rarity's maximum is
			// reached.
			if (vipLevel != null && (vipLevel.nextLevel == null || vipLevel.IsMaxLevel(monsterData.rarity)))
			{
				levelUpButton.gameObject.SetActive(false);
			}
		}
		
		if (vipLevel != null)
		{
			tipLabel.text = tipLevel.GetTipForPlayerLevel(playerLevel).ToString();
		}
		else
		{
			// With no level yet, the tip previewed is the one for a single check-in.
			tipLabel.text = guestbook.vipLevels.GetLevelForCheckins(1).GetTipForPlayerLevel(playerLevel).ToString();
		}


		ShowFavoriteThings(favoriteThings, progress);


		ShowRewards(progress, tipLevel);

		Messenger.Broadcast("VipInfoOpened");
	}

	public void LevelUp()
	{
		ConfirmInfo confirmInfo = new ConfirmInfo()
		{
			icon = "Icon_vip",
			title = Utils.Localize("ConfirmVipLevelUp"),
			desc = string.Format(Utils.Localize("ConfirmVipLevelUpDesc"), monsterData.name),
			callback = AcceptLevelUp,
		};

		if (vipLevel.levelUpCostType == CurrencyType.THIRD)
		{
			confirmInfo.third = vipLevel.levelUpCost;
		}
		else
		{
			confirmInfo.soft = vipLevel.levelUpCost;
		}
		Messenger.Broadcast<ConfirmInfo>("MakePurchase", confirmInfo);
	}

	void AcceptLevelUp()
	{
		// Nothing is applied here; the change itself happens when DoVIPLevelUp arrives.
		Messenger.Broadcast<Guestbook.Progress>("SetGuestbookSplash", progress);
		Messenger.Broadcast("OpenGuestbookSplash");
		Messenger.Broadcast("StartVIPLevelUp");
	}

	void DoLevelUp()
	{
		// Marked paid before Set runs below, so the redraw sees the paid state and keeps the
		// button off.
		progress.paidToLevelUp = true;
		progress.seenLevelUp = false;
		// New requirements are rolled only below this rarity's maximum level; at the maximum the
		// old ones remain.
		if (!vipLevel.IsMaxLevel(progress.monster.rarity))
		{
			progress.Requirements = GetRequirementsForVip(progress, vipLevel);
		}

		int xpReward = vipLevel.GetRarityInfo(progress.monster.rarity).xp;
		Messenger.Broadcast<FloatToUI.Type, int, string, GameObject>("SpawnFloatToUI", FloatToUI.Type.XP, xpReward, "level_star", card.gameObject);

		// Every view of this progress is redrawn (this panel, its card, the other card, the splash
		// card and the guestbook item) before saving.
		Set(guestbook, progress, otherCard, guestbookItem, true);
		card.Refresh();

		otherCard.Set(progress);
		otherCard.Refresh();

		GuestbookCard splashCard = Messenger.Request<GuestbookCard>("GetGuestbookSplashCard");
		splashCard.Set(progress);
		splashCard.Refresh();

		levelUpButton.isEnabled = false;

		guestbookItem.Set(null, progress, guestbook);
		guestbook.Save();

		Messenger.Broadcast("VipLevelledUp");
		Messenger.Broadcast("SaveData");
	}

	/// <summary>
	/// Picks a random category: Paint takes a random colour key, FurnitureSlot a random slot name
	/// of the room or, without a room, a random furniture key, Clean keeps an empty parameter, and
	/// any other category adds nothing.
	/// </summary>
	static void AddExtraRequirement(List<RequirementsData> requirements, List<string> list, HotelRoom r = null)
	{
		string category = Utils.GetRandom(list);
		string _req = string.Empty;
		switch (category)
		{
			case "Paint":
				_req = DatabaseAsset<PaintColourData>.GetRandom().key;
				break;
			case "FurnitureSlot":
				if (r != null)
				{
					_req = Utils.GetRandom(r.furnitureSlots).name;
				}
				else
				{
					_req = DatabaseAsset<FurnitureData>.GetRandom().key;
				}
				break;
			case "Clean":
				break;
			default:
				return;
		}
		RequirementsData data = new RequirementsData()
		{
			type = category,
			parameter = _req
		};
		requirements.Add(data);
	}

	public static List<RequirementsData> GetRequirementsForVip(Guestbook.Progress _progress, VipLevel _vipLevel)
	{
		List<RequirementsData> requirements = new List<RequirementsData>();
		string _tier = "basic";
		int playerLevel = Messenger.Request<int>("Get_Level");
		VipRarityInfo rarityInfo = _vipLevel.GetRarityInfo(_progress.monster.rarity);
		int min = playerLevel + rarityInfo.low;
		int max = playerLevel + rarityInfo.high;
		int monsterRarity = DatabaseAsset<RarityData>.Get(_progress.monster.rarity).rank;


		if (_vipLevel != null)
		{
			_tier = _vipLevel.tier;
		}
		// Theme depth by rarity rank: rank 1 or 3 gives 4, rank 2 gives 8, others 9.
		int themeIndex = 9;
		if (monsterRarity == 1)
		{
			themeIndex = 4;
		}
		else if (monsterRarity == 2)
		{
			themeIndex = 8;
		}
		else if (monsterRarity == 3)
		{
			themeIndex = 4;
		}
		int leftInTheme = themeIndex - _vipLevel.index;

		// Themes of the monster's rarity, not temporary, unlocked by the player's level, newest
		// unlock first; if none, the unlock filter is dropped, and if still none, themes of recent
		// furniture are used.
		var themes = DatabaseAsset<ThemeData>.Where(t => t.rarity == _progress.monster.rarity && t.UnlockLevel <= playerLevel && !t.temp
													  && DatabaseAsset<RarityData>.Get(t.rarity).rank <= monsterRarity).OrderByDescending(t => t.UnlockLevel);
		List<string> themeKeys = themes.Select(f => f.key).ToList();
		if (themeKeys.Count == 0)
		{
			var allThemes = DatabaseAsset<ThemeData>.Where(t => t.rarity == _progress.monster.rarity && !t.temp
														  && DatabaseAsset<RarityData>.Get(t.rarity).rank <= monsterRarity).OrderByDescending(t => t.UnlockLevel);
			themeKeys = allThemes.Select(f => f.key).ToList();
			if (themeKeys.Count == 0)
			{
				themeKeys = Utils.GetRecentFurniture().Select(f => f.theme).ToList();
			}
		}
		
		leftInTheme = themeIndex - _vipLevel.index;
		// Higher VIP levels step toward the newest theme: rank 2 at level index 3 gives 8 - 3 = 5,
		// clamped to 3 when only four themes exist, the earliest-unlocking one.
		leftInTheme = Mathf.Clamp(leftInTheme, 0, themeKeys.Count - 1);
		string _theme = themeKeys[leftInTheme];

		requirements.Add(new RequirementsData()
		{
			type = "Theme",
			parameter = _theme,
		});

		string _room = Utils.GetRandom(rarityInfo.roomRequirements);
		requirements.Add(new RequirementsData()
		{
			type = "Room",
			parameter = _room,
		});

		// The chosen room's HotelRoom goes to the fourth requirement so a FurnitureSlot pick comes
		// from that room's slots; the third gets no room.
		RoomData rd = DatabaseAsset<RoomData>.Get(_room);
		HotelRoom hotelRoom = rd.Prefab.GetComponent<HotelRoom>();

		// The favourite meal is stored on the progress as a side effect.
		_progress.faveMeal = GenerateFaveMeal(_vipLevel);

		if (rarityInfo.thirdRequirements.Count > 0)
		{
			AddExtraRequirement(requirements, rarityInfo.thirdRequirements);
		}

		if (rarityInfo.fourthRequirements.Count > 0)
		{
			AddExtraRequirement(requirements, rarityInfo.fourthRequirements, hotelRoom);
		}

		return requirements;
	}

	public static string GenerateFaveMeal(VipLevel _vipLevel)
	{
		IEnumerable<MealData> mealFaves = null;
		// Meals come one rarity above the tier: deluxe gives rare, rare gives legendary, and basic
		// gives basic for level indices 0 and 1, deluxe from index 2.
		switch (_vipLevel.tier)
		{
			case "basic":
				if (_vipLevel.index < 2)
				{
					mealFaves = DatabaseAsset<MealData>.Where(m => m.rarity == _vipLevel.tier);
				}
				else
				{
					mealFaves = DatabaseAsset<MealData>.Where(m => m.rarity == "deluxe");
				}
				break;
			case "deluxe":
				mealFaves = DatabaseAsset<MealData>.Where(m => m.rarity == "rare");
				break;
			case "rare":
				mealFaves = DatabaseAsset<MealData>.Where(m => m.rarity == "legendary");
				break;
		}

		List<string> mealKeys = mealFaves.Select(m => m.key).ToList();
		return mealKeys[Random.Range(0, mealKeys.Count)];
	}

	public void GoToDraneLin()
	{
		Application.OpenURL(monsterData.url);
	}

	void StartGreenHighlight()
	{
		// Four looping yoyo tweens, all tagged with this panel as id, pulse the tip background
		// toward highlightGreen and sweep the star from greenLeft to greenRight while it grows
		// from 0.6 to 2.5 scale and brightens from 0.5 alpha.
		float duration = 1.2f;
		Ease ease = Ease.InCubic;

		highlightStar.transform.position = greenLeft.transform.position;
		highlightStar.alpha = 0.5f;
		highlightStar.transform.localScale = Vector3.one * 0.6f;


		DOTween.To(()=> nextTipBG.color, x=> nextTipBG.color = x, highlightGreen, duration)
			.SetId(this).SetEase(ease).SetLoops(-1, LoopType.Yoyo);

		Tweener starAlphaTween = DOTween.ToAlpha(()=> highlightStar.color, x=> highlightStar.color = x, 1f, duration);
		starAlphaTween.SetId(this).SetEase(ease).SetLoops(-1, LoopType.Yoyo)
			.OnStepComplete(()=> {
				// After each half-loop the star shows only when completed loops are even: visible
				// on the outward sweep, hidden on the way back.
				highlightStar.gameObject.SetActive(starAlphaTween.CompletedLoops() % 2 == 0);
			});

		highlightStar.transform.DOScale(2.5f, duration).SetId(this).SetEase(ease).SetLoops(-1, LoopType.Yoyo);

		highlightStar.transform.DOMove(greenRight.transform.position, duration).SetId(this).SetEase(ease).SetLoops(-1, LoopType.Yoyo);


    }

	void OnDisable()
	{
		// Kills all highlight tweens by their shared id, leaving values where they stopped.
		DOTween.Kill(this, false); // Don't do it complete!
	}

	public void ShowTipTooltip()
	{
		ToolTipInfo info = new ToolTipInfo()
		{
			side = ToolTipInfo.Side.Top,
			desc = string.Format(Utils.Localize("Tooltip_VIPTipDesc"), tipLabel.text),
			title = Utils.Localize("Tooltip_VIPTip"),
			target = tipLabel.transform,
		};
		Messenger.Broadcast<ToolTipInfo>("SetToolTip", info);
	}
}
