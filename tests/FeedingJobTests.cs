using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class FeedingJobTests : IDisposable
{
	public void Dispose()
	{
		HotelMonster.lureNext = false;
	}

	static GameObject Obj(string name, Transform parent)
	{
		GameObject go = new GameObject(name);
		go.transform.SetParent(parent);
		return go;
	}

	static T Add<T>(string name, Transform parent, params Type[] more) where T : Component
	{
		GameObject go = Obj(name, parent);
		foreach (Type t in more)
			go.AddComponent(t);
		return go.AddComponent<T>();
	}

	// The kept meal data object, made anew and loaded with the level, as the boot scene holds it.
	internal static void Meals()
	{
		GameObject asset = Resources.Load<GameObject>("Databases/Meals");
		typeof(DatabaseAsset<MealData>).GetField("instance", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, null);
		UnityEngine.Object.DontDestroyOnLoad(UnityEngine.Object.Instantiate(asset));
		Application.LoadLevel("Hotel");
		Engine.Step(0.02f);
	}

	// The Hotel scene's built kitchen at "Rooms/Kitchen", with its callout and construction parts.
	internal static BuildableServiceRoom Kitchen()
	{
		return RoomServiceJobsTests.Hotel.Service<BuildableServiceRoom>("kitchen", "Kitchen", r => r.transform.SetParent(Obj("Rooms", null).transform));
	}

	// The feed screen: the meal menu with one meal row to copy and the dragged meal that is dropped
	// on the room, on the shipped happiness data as the boot scene's GameInitialization parses it.
	internal static MealMenu Menu(BuildableServiceRoom kitchen)
	{
		Add<Camera>("UI Camera", null).gameObject.layer = LayerMask.NameToLayer("UI");
		HappinessEvent happiness = Resources.Load<HappinessEvent>("Data/HappinessEvent");
		happiness.ParseGroups(happiness.groupCsv.text);
		happiness.ParseEvents(happiness.eventCsv.text);
		GameObject go = new GameObject("MealMenu");
		go.SetActive(false);
		MealMenu menu = go.AddComponent<MealMenu>();
		menu.eventData = happiness;
		menu.kitchen = kitchen;
		menu.tabs = new MealMenu.Tab[0];
		menu.headerIcon = Add<UISprite>("HeaderIcon", go.transform);
		menu.headerLabel = Add<UILabel>("Header", go.transform);
		menu.scrollView = Add<UIScrollView>("Scroll", go.transform);
		menu.mealGrid = Add<UIGrid>("Meals", menu.scrollView.transform);
		MealItem row = Add<MealItem>("Meal", menu.mealGrid.transform, typeof(BoxCollider));
		Transform t = row.transform;
		row.thumbnail = Add<UISprite>("Thumbnail", t);
		row.nameLabel = Add<UILabel>("Name", t);
		row.descriptionLabel = Add<UILabel>("Description", t);
		row.icon = Add<UISprite>("Icon", t);
		row.ingredientsLabel = Add<UILabel>("Ingredients", t);
		row.rewardIcon = Add<UISprite>("RewardIcon", t);
		row.stockLabel = Add<UILabel>("Stock", t);
		row.happinessIcon = Add<UISprite>("Happiness", t);
		row.border = Add<UISprite>("Border", t);
		row.rarity = Add<UILabel>("Rarity", t);
		row.unlocksAt = Add<UILabel>("UnlocksAt", t);
		row.stockBG = Add<UISprite>("StockBG", t);
		row.criticIcon = Obj("Critic", t);
		menu.dragDropMeal = Add<DragDropMenuItem>("DragMeal", go.transform);
		menu.dragDropMeal.sprite = Add<UISprite>("Sprite", menu.dragDropMeal.transform);
		menu.dragDropMeal.dropMessage = "Serve";
		menu.dragDropMeal.releaseMessage = "MealReleased";
		menu.dragDropMeal.gameObject.SetActive(false);
		Add<OccupiedUI>("OccupiedUI", null);
		go.SetActive(true);
		return menu;
	}

	// A guest of the street queue checked into the new game's room, as the check-in job does it.
	static HotelMonster CheckedInGuest(out HotelRoom room)
	{
		GuestJobsTests.Hotel.Street();
		GuestJobsTests.Frames(5);
		HotelRoom r = room = HotelManager.hotelRooms.Single();
		HotelMonster guest = GameObject.Find("Lobby/Queue").GetComponentsInChildren<HotelMonster>()[0];
		DragDropMonster card = GuestJobsTests.Hotel.Card();
		GuestJobsTests.Frames(1);
		UICamera.Click(guest.gameObject);
		GuestJobsTests.Frames(2);
		Input.mousePosition = Camera.main.WorldToScreenPoint(r.transform.position);
		UICamera.Press(card.gameObject, true);
		GuestJobsTests.Frames(2);
		UICamera.Press(card.gameObject, false);
		GuestJobsTests.Frames(10);
		// HotelManager's answers about the selected room.
		Messenger.AddListener<HotelRoom>("GetCurrentHotelRoom", () => r);
		Messenger.AddListener<GridObject>("GetCurrentRoom", () => r);
		return guest;
	}

	// A checked-in guest of the new game's room made hungry, the kitchen open at its unlock level and
	// the feed screen opened from the occupied room's feed button.
	static HotelMonster HungryGuest(out SaveManager save, out HotelRoom room, out MealMenu menu)
	{
		save = GuestJobsTests.Fresh();
		Meals();
		HotelMonster guest = CheckedInGuest(out room);
		save.Set("Level", 4);
		menu = Menu(Kitchen());
		GuestJobsTests.Frames(1);
		GuestJobsTests.Hotel.Floaters();
		Assert.True(guest.State.ForceRequest(guest, HotelMonsterState.CheckedIn.Request.Food));
		// A custom guest asks for the meal time's category: the player owns one of its meals.
		MealData meal = DatabaseAsset<MealData>.Where(m => m.category == guest.kitchenMenu).First();
		if (meal.Quantity == 0)
			meal.ModifyQuantity(1);
		Messenger.Broadcast("SelectOccupiedRoom");
		Messenger.Broadcast("PressedFeed");
		GuestJobsTests.Frames(1);
		return guest;
	}

	// Drags the meal's row left out of the menu and lets go at a point of the hotel.
	internal static void DragOnto(MealMenu menu, MealData meal, Vector3 point)
	{
		MealItem item = menu.mealGrid.GetComponentsInChildren<MealItem>().First(i => i.meal == meal);
		UICamera.Press(item.gameObject, true);
		UICamera.Drag(item.gameObject, new Vector2(-150, 0));
		Input.mousePosition = Camera.main.WorldToScreenPoint(point);
		Input.SetMouseButton(0, true);
		GuestJobsTests.Frames(1);
		Input.SetMouseButton(0, false);
		GuestJobsTests.Frames(1);
	}

	[Fact]
	public void AHungryGuestFedAMealDraggedFromTheMenuEatsItForXpAndCoins()
	{
		SaveManager save;
		HotelRoom room;
		MealMenu menu;
		HotelMonster guest = HungryGuest(out save, out room, out menu);
		Assert.True(guest.IsHungry);
		MealData meal = DatabaseAsset<MealData>.Where(m => m.category == guest.kitchenMenu && m.Quantity > 0).First();
		int stock = meal.Quantity;
		int xp = save.Get<int>("XP");
		int soft = save.Get<int>("SoftCurrency");

		DragOnto(menu, meal, room.transform.position);
		Assert.False(guest.IsHungry);
		GuestJobsTests.Frames(50);

		Assert.Equal(stock - 1, meal.Quantity);
		Assert.Equal(xp + meal.xp, save.Get<int>("XP"));
		Assert.Equal(soft + meal.softCurrency, save.Get<int>("SoftCurrency"));
	}

	[Fact]
	public void AMealLetGoOutsideTheRoomIsAnErrorAndFeedsNobody()
	{
		SaveManager save;
		HotelRoom room;
		MealMenu menu;
		HotelMonster guest = HungryGuest(out save, out room, out menu);
		MealData meal = DatabaseAsset<MealData>.Where(m => m.category == guest.kitchenMenu && m.Quantity > 0).First();
		int stock = meal.Quantity;
		List<string> sent = new List<string>();
		Messenger.AddListener("Error", () => sent.Add("Error"));

		DragOnto(menu, meal, room.transform.position + new Vector3(0f, 30f, 0f));

		Assert.Equal(new[] { "Error" }, sent);
		Assert.False(menu.dragDropMeal.gameObject.activeSelf);
		Assert.True(guest.IsHungry);
		Assert.Equal(stock, meal.Quantity);
	}
}
