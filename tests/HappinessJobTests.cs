/*
 * Drives happiness, reviews and gift delivery through Messenger messages and the save. Build saves
 * level 3, makes the happiness panel and a HUD bar with no level key, and starts a
 * HappinessManager. Tests add happiness by type, then read per-type and total values from the save
 * or a GetHappinessStat request. Tapping the gift while the hotel is home sends the delivery
 * truck; clicking its box hands the queued gifts to the window made by BuildDelivery. The review
 * test checks that reviews are appended in order and that the latest is shown.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class HappinessJobTests
{
	// The Hotel scene's happiness panel (ProgressJobsTests.BuildHappiness), the HUD's
	// happiness bar (no level key: a 70-point bar) and the happiness manager HotelManager makes at scene start.
	static HappinessWindow Build(out HappinessBar bar)
	{
		SaveManager save = ProgressJobsTests.Fresh();
		save.Set("Level", 3);
		HappinessWindow window = ProgressJobsTests.BuildHappiness();
		GameObject go = new GameObject("HappinessBar");
		// The bar is configured while inactive, so its start-up code already has its save, level
		// and overflow keys.
		go.SetActive(false);
		go.AddComponent<UISlider>();
		bar = go.AddComponent<HappinessBar>();
		bar.saveKey = "Happiness";
		bar.levelKey = "";
		bar.overflowKey = "HappinessOverflow";
		go.SetActive(true);
		// No reference is kept, so the tests reach the manager only through messages.
		new HappinessManager();
		GameSession.Step(0.3f);
		return window;
	}

	static int Saved(string key)
	{
		return SaveManager.Instance.Get<int>(key);
	}

	[Fact]
	public void Happiness_GuestHappinessFillsTheBarAndQueuesAGift()
	{
		HappinessBar bar;
		HappinessWindow window = Build(out bar);

		Messenger.Broadcast("AddHappiness", HappinessType.RoomService, 50);
		Messenger.Broadcast("AddHappiness", HappinessType.Clean, 20);
		GameSession.Step(3f);
		Messenger.Broadcast("ActivateHappiness");

		// 50 + 20 = 70 fills the 70-point bar exactly, so one gift is queued and the overflow
		// value is 1. Room service is stored under Happiness_Food.
		Assert.Equal(1, Saved("QueuedGifts"));
		Assert.Equal(1, Saved("HappinessOverflow"));
		Assert.Equal(50, Saved("Happiness_Food"));
		Assert.Equal(20, Saved("Happiness_Clean"));
		Assert.Equal(70, Messenger.Request<int, HappinessType>("GetHappinessStat", HappinessType.Total));
		Assert.Equal("thumb_gift", window.face.spriteName);
	}

	[Fact]
	public void Happiness_WhatTheFullBarCannotTakeIsHeldUntilTheGiftIsTapped()
	{
		HappinessBar bar;
		HappinessWindow window = Build(out bar);

		// 60 + 25 against 70: 15 is held over; while the full bar waits, all of the next 5 is too.
		Messenger.Broadcast("AddHappiness", HappinessType.Amenity, 60);
		Messenger.Broadcast("AddHappiness", HappinessType.Clean, 25);
		GameSession.Step(3f);
		Messenger.Broadcast("AddHappiness", HappinessType.RoomService, 5);
		// Clean keeps only the 10 that fit (60 + 10 = 70), and the later 5 of room service is held
		// too, so Food stays 0.
		Assert.Equal(10, Saved("Happiness_Clean"));
		Assert.Equal(0, Saved("Happiness_Food"));

		HotelManager.isHome = true;
		window.TapGift();
		GameSession.Step(1f);

		Assert.Equal(0, Saved("QueuedGifts"));
		// After the tap the bar starts again from the held amount, 15 + 5 = 20, and Amenity is
		// cleared.
		Assert.Equal(20, Saved("Happiness"));
		Assert.Equal(20, Saved("Happiness_Clean"));
		Assert.Equal(0, Saved("Happiness_Amenity"));
		Assert.NotEqual("thumb_gift", window.face.spriteName);
	}

	[Fact]
	public void Reviews_AGuestReviewIsSavedAfterTheEarlierOnesAndShown()
	{
		ProgressJobsTests.Fresh();
		ProgressJobsTests.Databases("Monsters", "Locations");
		ReviewsUI reviews = StoreJobsTests.StoreScene.Add<ReviewsUI>("Reviews");
		Engine.Step(0.02f);
		MonsterData gob = DatabaseAsset<MonsterData>.Get("gob");
		ReviewGenerator generator = new GameObject("Generator").AddComponent<ReviewGenerator>();
		ReviewData good = new ReviewData { stars = 4, monster = gob, text = generator.Generate(4) };
		ReviewData bad = new ReviewData { stars = 1, monster = gob, text = generator.Generate(1) };

		Messenger.Broadcast("AddReview", good);
		Messenger.Broadcast("AddReview", bad);

		// Each review is stored as monster index, stars and text joined by commas, with reviews
		// joined by "|" in the order added.
		Assert.Equal(string.Format("{0},4,{1}|{0},1,{2}", gob.index, good.text, bad.text), Messenger.Request<string>("Get_Reviews"));
		// The shown review is the latest one added, with its monster's name and a flag sprite.
		Assert.Equal(bad.text, reviews.reviewLabel.text);
		Assert.Equal("Gob", reviews.nameLabel.text);
		Assert.Equal("flag_canada", reviews.flag.spriteName);
	}

	// The delivery truck with its box, and the delivery window with a reward card template.
	static DeliveryWindow BuildDelivery(bool fadedIn = true)
	{
		GameObject go = new GameObject("DeliveryTruck");
		// The truck is set up while inactive; it runs from start at x = -10 to end at x = 10 at
		// speed 20, using the three truck messages.
		go.SetActive(false);
		DeliveryTruck truck = go.AddComponent<DeliveryTruck>();
		truck.vehicle = ProgressJobsTests.Add<Spine.Unity.SkeletonAnimation>("Truck", go.transform);
		truck.box = ProgressJobsTests.Add<Spine.Unity.SkeletonAnimation>("Box", go.transform);
		truck.start = new GameObject("Start").transform;
		truck.start.position = new Vector3(-10f, 0f, 0f);
		truck.hotel = new GameObject("Hotel").transform;
		truck.end = new GameObject("End").transform;
		truck.end.position = new Vector3(10f, 0f, 0f);
		truck.speed = 20f;
		truck.skin = "truck";
		truck.toHotelMessage = "SendTruckToHotel";
		truck.atHotelMessage = "TruckAtHotel";
		truck.leaveHotelMessage = "TruckLeaveHotel";
		go.SetActive(true);

		GameObject prefabs = new GameObject("Prefabs");
		// The inactive parent keeps the card template hidden.
		prefabs.SetActive(false);
		RewardCard card = StoreJobsTests.StoreScene.Add<RewardCard>("Card Prefab");
		card.transform.SetParent(prefabs.transform, false);
		StoreJobsTests.StoreScene.Fill(card.gameObject.AddComponent<CardColorizer>());
		card.currencyTable.AddComponent<UITable>();
		DeliveryWindow window = StoreJobsTests.StoreScene.Add<DeliveryWindow>("Delivery");
		window.rewardCard = card;
		// Passing false leaves the SceneFadedIn broadcast to the test, so a truck can be sent
		// before the scene has faded in.
		if (fadedIn)
			Messenger.Broadcast("SceneFadedIn");
		return window;
	}

	[Fact]
	public void Delivery_TheTruckBringsTheGiftsAndItsBoxGivesThemOnce()
	{
		HappinessBar bar;
		HappinessWindow happiness = Build(out bar);
		DeliveryWindow window = BuildDelivery();
		int hard = Saved("HardCurrency");
		// Two queued gifts; the box click below must raise hard currency by 6 in total and leave
		// the Delivery save empty.
		SaveManager.Instance.Set("QueuedGifts", 2);

		HotelManager.isHome = true;
		happiness.TapGift();
		GameSession.Step(5f);
		Assert.True(DeliveryTruck.boxVisible);
		Messenger.Broadcast("BoxClick");
		GameSession.Step(1f);

		Assert.Equal(hard + 6, Saved("HardCurrency"));
		Assert.Equal("", SaveManager.Instance.Get<string>("Delivery"));
		Assert.False(DeliveryTruck.boxVisible);
		// Two of one reward make one card.
		Assert.Equal(1, window.cardGrid.transform.childCount);

		// With nothing delivered (a detective box), the box opens no delivery window.
		Messenger.Broadcast("BoxClick");
		// A second click changes neither the currency nor the card count.
		Assert.Equal(hard + 6, Saved("HardCurrency"));
		Assert.Equal(1, window.cardGrid.transform.childCount);
	}

	[Fact]
	public void Delivery_ATruckSentBeforeTheSceneFadedInComesAndTheNextTruckComesToo()
	{
		HappinessBar bar;
		HappinessWindow happiness = Build(out bar);
		BuildDelivery(false);
		HotelManager.isHome = true;

		SaveManager.Instance.Set("QueuedGifts", 1);
		// TapGift runs before SceneFadedIn, and the truck must still arrive once the fade-in
		// message comes.
		happiness.TapGift();
		Messenger.Broadcast("SceneFadedIn");
		GameSession.Step(5f);
		Assert.True(DeliveryTruck.boxVisible);
		Messenger.Broadcast("BoxClick");
		GameSession.Step(5f);
		Assert.False(DeliveryTruck.boxVisible);

		// A second gift after the first box is taken checks that a later truck comes too.
		SaveManager.Instance.Set("QueuedGifts", 1);
		happiness.TapGift();
		GameSession.Step(5f);
		Assert.True(DeliveryTruck.boxVisible);
		// The box is taken, so no later test finds one waiting.
		Messenger.Broadcast("BoxClick");
		GameSession.Step(5f);
		Assert.False(DeliveryTruck.boxVisible);
	}
}
