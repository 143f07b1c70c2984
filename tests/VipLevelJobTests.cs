using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class VipLevelJobTests
{
	static T Add<T>(string name, Transform parent) where T : Component
	{
		return GuestJobsTests.Hotel.Add<T>(name, parent);
	}

	// The guestbook window's VIP info layer as the Hotel scene holds it: labels, card anchor, grids with their row, cost and level-up button.
	static VipInfo Panel(Transform root)
	{
		GameObject go = GuestbookJobTests.Window("VIPInfo", root);
		Transform t = go.transform;
		VipInfo info = go.AddComponent<VipInfo>();
		info.titleLabel = Add<UILabel>("Title", t);
		info.cardAnchor = GuestJobsTests.Hotel.Obj("CardAnchor", t);
		info.cardPrefab = GuestbookJobTests.Card(null).gameObject;
		info.badge = Add<UISprite>("Badge", t);
		info.description = Add<UILabel>("Bio", t).gameObject.AddComponent<ColorizedLabel>();
		info.tipLabel = Add<UILabel>("Tip", t);
		info.nextLevelTipLabel = Add<UILabel>("NextTip", t);
		info.draneLinLabel = Add<UILabel>("DraneLin", t);
		info.costLabel = Add<UILabel>("Cost", t);
		info.currencyIcon = Add<UISprite>("Currency", t);
		info.rewardsGrid = Add<UIGrid>("Rewards", t);
		Add<UISprite>("Reward", info.rewardsGrid.transform).gameObject.AddComponent<RewardIcon>();
		info.favoriteThings = Add<UIGrid>("Favourites", t);
		Add<UISprite>("Thing", info.favoriteThings.transform);
		info.basicDrops = Resources.Load<DropTable>("DropTables/VipTipBasic");
		info.deluxeDrops = Resources.Load<DropTable>("DropTables/VipTipDeluxe");
		info.rareDrops = Resources.Load<DropTable>("DropTables/VipTipRare");
		info.nextTipBG = Add<UISprite>("NextTipBG", t);
		info.greenLeft = GuestJobsTests.Hotel.Obj("GreenLeft", t).transform;
		info.greenRight = GuestJobsTests.Hotel.Obj("GreenRight", t).transform;
		info.highlightStar = Add<UISprite>("Star", t);
		info.levelUpButton = Add<UIButton>("LevelUp", t);
		info.levelUpButton.gameObject.AddComponent<BoxCollider>();
		info.levelUpButton.onClick.Add(new EventDelegate(info.LevelUp));
		go.SetActive(true);
		return info;
	}

	// The Hotel scene's guestbook, its window listing the guests, the VIP info layer and the purchase confirm.
	static GuestbookWindow Hotel(out Guestbook book, out VipInfo info)
	{
		Transform root = GuestbookJobTests.Scene();
		// The HUD's level badge that the xp floater flies to.
		GuestJobsTests.Hotel.Obj("Badge", GuestJobsTests.Hotel.Obj("LevelBar", root).transform);
		book = GuestbookJobTests.Book(root);
		book.splash.sparkleBurst = Add<ParticleSystem>("Burst", book.splash.transform);
		book.splash.sparkleCover = Add<ParticleSystem>("Cover", book.splash.transform);
		GuestbookWindow window = GuestbookJobTests.BookWindow(root);
		window.itemGrid.gameObject.AddComponent<UICenterOnChild>();
		UnityEngine.Object.DestroyImmediate(window.vipInfo.gameObject);
		window.vipInfo = info = Panel(root);
		GuestJobsTests.Hotel.Confirm();
		GameSession.Step(1.5f);
		return window;
	}

	// Buddy's card in the guestbook list on the deluxe tab (where the book opens when a deluxe guest can level up);
	// a touch on it shows the VIP info.
	static GuestbookItem OpenItem(GuestbookWindow window)
	{
		Messenger.Broadcast("OpenGuestbook");
		GameSession.Step(1f);
		Messenger.Broadcast("OpenGuestbookTab", "deluxe");
		GameSession.Step(0.5f);
		GuestbookItem item = window.itemGrid.GetComponentsInChildren<GuestbookItem>().Single(i => i.GetComponentInChildren<GuestbookCard>().titleLabel.text == "Buddy");
		UICamera.Click(item.gameObject);
		GameSession.Step(0.5f);
		return item;
	}

	[Fact]
	public void VipAtItsLevelThresholdLevelsUpForSoftCurrencyAndSavesTheGuestbook()
	{
		SaveManager save = GuestJobsTests.Fresh();
		save.Set("Level", 3);
		save.Set("SoftCurrency", 80);
		// Three check-ins reach level 2's threshold, not yet paid for.
		save.Set("Guestbook", "buddy|1|3|0|N|Room-room1x1||N");
		GuestbookWindow window = Hotel(out Guestbook book, out VipInfo info);
		List<string> floats = new List<string>();
		Messenger.AddListener<FloatToUI.Type, int, string, GameObject>("SpawnFloatToUI", (t, n, icon, origin) => floats.Add(t + " " + n));
		int levelled = 0;
		Messenger.AddListener("VipLevelledUp", () => { levelled++; });

		GuestbookItem item = OpenItem(window);
		Assert.Equal("VIPInfo", UIElement.CurrentLayer);
		Assert.True(info.levelUpButton.isEnabled);
		Assert.Equal("50", info.costLabel.text);
		// Level 2's tip of 35 at player level 3 against level 1's 25.
		Assert.Equal("+ 10", info.nextLevelTipLabel.text);
		Assert.True(UICamera.Click(info.levelUpButton.gameObject));
		GameSession.Step(1f);
		Assert.Equal("GuestbookSplash", UIElement.CurrentLayer);
		GameSession.Step(12f);

		Guestbook.Progress progress = book.GetProgress("buddy");
		Assert.Equal(1, levelled);
		Assert.Equal(80 - 50, save.Get<int>("SoftCurrency"));
		Assert.StartsWith("buddy|1|3|0|Y|Theme-spooky&Room-room1x1|" + progress.faveMeal + "|N,", save.Get<string>("Guestbook"));
		Assert.Contains(progress.faveMeal, new[] { "pancakes", "burger", "jelly" });
		// The level's xp for a deluxe guest, and the cards now at level 2 with the next level's third-currency cost shown.
		Assert.Contains("XP 20", floats);
		Assert.Equal("Level 2", book.splash.header.text);
		Assert.False(info.levelUpButton.isEnabled);
		Assert.Equal("100", info.costLabel.text);
		Assert.Equal("Icon_third_currency", info.currencyIcon.spriteName);
		Assert.False(item.levelUpButton.activeSelf);
		Assert.True(window.gameObject.activeInHierarchy);
	}

	// The last level costs third currency: the shortfall is bought with gems at the confirm, refused while gems are short
	// too; at the rarity's top level the favourites are kept and the level-up button goes.
	[Fact]
	public void LastLevelBuysMissingThirdCurrencyWithGemsAndKeepsTheFavourites()
	{
		SaveManager save = GuestJobsTests.Fresh();
		save.Set("Level", 3);
		save.Set("ThirdCurrency", 30);
		save.Set("HardCurrency", 5);
		save.Set("Guestbook", "buddy|1|6|0|N|Room-room1x1||N");
		GuestbookWindow window = Hotel(out Guestbook book, out VipInfo info);
		ConfirmWindow confirm = UnityEngine.Object.FindObjectOfType<ConfirmWindow>();
		int refused = 0;
		Messenger.AddListener("OpenNotEnoughHardCurrency", () => { refused++; });

		OpenItem(window);
		Assert.Equal("Icon_third_currency", info.currencyIcon.spriteName);
		UICamera.Click(info.levelUpButton.gameObject);
		// 70 third currency missing cost 11 gems.
		confirm.Confirm();
		GameSession.Step(1f);
		Assert.Equal(1, refused);
		Assert.Equal("VIPInfo", UIElement.CurrentLayer);
		save.Set("HardCurrency", 20);
		confirm.Confirm();
		GameSession.Step(12f);

		Assert.Equal(20 - 11, save.Get<int>("HardCurrency"));
		Assert.Equal(0, save.Get<int>("ThirdCurrency"));
		Assert.StartsWith("buddy|1|6|0|Y|Room-room1x1||N,", save.Get<string>("Guestbook"));
		Assert.Equal("Level 3", book.splash.header.text);
		Assert.False(info.levelUpButton.gameObject.activeSelf);
	}

	// Past a paid threshold the panel offers no level-up and shows the next level's cost; the list card shows its info button.
	[Fact]
	public void VipBetweenThresholdsCannotLevelUpAndSeesTheNextCost()
	{
		SaveManager save = GuestJobsTests.Fresh();
		save.Set("Level", 3);
		save.Set("SoftCurrency", 80);
		save.Set("Guestbook", "buddy|1|4|0|Y|Room-room1x1||N");
		GuestbookWindow window = Hotel(out Guestbook book, out VipInfo info);

		GuestbookItem item = OpenItem(window);
		UICamera.Click(info.levelUpButton.gameObject);
		GameSession.Step(1f);

		Assert.True(item.infoButton.activeSelf);
		Assert.False(info.levelUpButton.isEnabled);
		Assert.Equal("100", info.costLabel.text);
		Assert.Equal("VIPInfo", UIElement.CurrentLayer);
		Assert.Equal(80, save.Get<int>("SoftCurrency"));
		Assert.Equal("buddy|1|4|0|Y|Room-room1x1||N", save.Get<string>("Guestbook"));
	}
}
