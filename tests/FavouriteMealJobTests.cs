/*
 * Feeds a hungry VIP from the meal menu and checks what changes when the meal is or isn't its
 * favourite. HungryVip saves level 4 and a guestbook entry whose seventh field names the
 * favourite. It checks the VIP into its room, delivers the luggage, forces a food request and
 * opens the feed screen. Each test then drags pancakes onto the room and compares the floaters,
 * the DiscoveredMeal bitmask and the VIP's text.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class FavouriteMealJobTests
{
	// A VIP checked into its room, its luggage delivered, hungry, with the feed screen open; its
	// guestbook progress names its favourite meal.
	static HotelMonster HungryVip(string fave, out SaveManager save, out HotelRoom room, out MealMenu menu)
	{
		save = GuestJobsTests.Fresh();
		FeedingJobTests.Meals();
		save.Set("Level", 4);
		save.Set("Guestbook", "buddy|0|3|0|N|Room-room1x1|" + fave + "|N");
		Localization.LoadSceneCSV("Hotel");
		VipJobsTests.Guestbook();
		DragDropLuggage luggage = VipJobsTests.Luggage(out HotelMonster vip, out room);
		// What DragDropMonster's accept does with the guest dropped on the room.
		vip.CheckInto(room, true, null);
		Input.mousePosition = Camera.main.WorldToScreenPoint(room.transform.position);
		// Pressing and releasing the luggage at the room's screen point, with frames between,
		// drops it on the room.
		UICamera.Press(luggage.gameObject, true);
		GuestJobsTests.Frames(2);
		UICamera.Press(luggage.gameObject, false);
		GuestJobsTests.Frames(10);
		// The lambdas capture the copy r because C# lambdas can't capture an out parameter.
		HotelRoom r = room;
		Messenger.AddListener<HotelRoom>("GetCurrentHotelRoom", () => r);
		Messenger.AddListener<GridObject>("GetCurrentRoom", () => r);
		menu = FeedingJobTests.Menu(FeedingJobTests.Kitchen());
		GuestJobsTests.Frames(1);
		// ForceRequest must succeed, so the VIP is hungry for food before the feed button is
		// pressed.
		Assert.True(vip.State.ForceRequest(vip, HotelMonsterState.CheckedIn.Request.Food));
		Messenger.Broadcast("SelectOccupiedRoom");
		Messenger.Broadcast("PressedFeed");
		GuestJobsTests.Frames(1);
		return vip;
	}

	[Fact]
	public void AVipFedItsFavouriteMealDiscoversItAndFloatsTheFavMealGift()
	{
		HotelMonster vip = HungryVip("pancakes", out SaveManager save, out HotelRoom room, out MealMenu menu);
		// With pancakes as the favourite, the VIP asks from the breakfast menu.
		Assert.Equal("breakfast", vip.kitchenMenu);
		MealData meal = DatabaseAsset<MealData>.Get("pancakes");
		List<string> floats = new List<string>();
		Messenger.AddListener<FloatToUI.Type, int, string, GameObject>("SpawnFloatToUI", (t, n, icon, origin) => floats.Add(t + " " + n));
		Messenger.AddListener<FloatToUI.Type, int, string, GameObject>("SpawnFloatFlopCollect", (t, n, icon, origin) => floats.Add("Flop " + t + " " + n));
		int favourites = 0;
		Messenger.AddListener("FavouriteMeal", () => { favourites++; });

		FeedingJobTests.DragOnto(menu, meal, room.transform.position);

		Assert.False(vip.IsHungry);
		Assert.Equal(1, favourites);
		// The bit at the VIP's data index in DiscoveredMeal records the favourite as found.
		Assert.True(new BitmaskString(save.Get<string>("DiscoveredMeal")).IsSet(vip.data.index));
		// FavMealGift drops a Premium gift whose favmeal_gift product is 2 gems; then the meal's own xp and coins.
		Assert.Equal(new[] { "Flop HardCurrency 2", "XP " + meal.xp, "SoftCurrency " + meal.softCurrency }, floats);
		TMPro.TextMeshPro text = vip.GetComponentInChildren<TMPro.TextMeshPro>();
		Assert.Equal("Favourite Meal!", text.text);
	}

	[Fact]
	public void AnotherMealOfTheFavouritesCategoryFeedsTheVipWithoutTheGiftOrADiscovery()
	{
		// Omelette is the favourite, so the VIP asks for breakfast and is served the pancakes.
		HotelMonster vip = HungryVip("omelette", out SaveManager save, out HotelRoom room, out MealMenu menu);
		MealData meal = DatabaseAsset<MealData>.Get("pancakes");
		List<string> floats = new List<string>();
		Messenger.AddListener<FloatToUI.Type, int, string, GameObject>("SpawnFloatToUI", (t, n, icon, origin) => floats.Add(t + " " + n));
		Messenger.AddListener<FloatToUI.Type, int, string, GameObject>("SpawnFloatFlopCollect", (t, n, icon, origin) => floats.Add("Flop " + t + " " + n));

		FeedingJobTests.DragOnto(menu, meal, room.transform.position);

		Assert.False(vip.IsHungry);
		// No bits are written, so DiscoveredMeal stays null or empty.
		Assert.True(string.IsNullOrEmpty(save.Get<string>("DiscoveredMeal")));
		Assert.Equal(new[] { "XP " + meal.xp, "SoftCurrency " + meal.softCurrency }, floats);
		Assert.Null(vip.GetComponentInChildren<TMPro.TextMeshPro>());
	}
}
