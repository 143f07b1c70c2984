/*
 * Models a guest room that holds furniture in slots, turns that furniture into a per-stay currency
 * rate, and pays the rate out while a guest stays. Placing or removing furniture calls Refresh.
 * RefreshHappiness rebuilds the rate from furniture rates, a full-theme match, a VIP bonus and the
 * hotel happiness level, then broadcasts the parts through Messenger. During a stay, currGenerated
 * grows toward the rate and CollectCurrency pays out the part not yet in collected. Listeners are
 * added in Awake and Start and removed in RemoveListeners. SubSave appends the room's state to
 * saveData.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;

using DG.Tweening;
using TMPro;

public class HotelRoom : OccupiableRoom
{
	/// <summary>
	/// Seconds of the occupant's timer that must pass after lastCollect before Generating shows the
	/// collect icon again.
	/// </summary>
	const int COLLECT_INTERVAL = 60;
	/// <summary>
	/// Applied in Start to every matching animation, so the smoke poof plays at half speed.
	/// </summary>
	const float SMOKE_POOF_TIMESCALE = 0.5f;
	
	/// <summary>
	/// One flag per rarity, indexed by RarityData.index. A flag is set the first time this room
	/// matches a theme of that rarity, so the matching XP float appears only once per rarity.
	/// SubSave writes the flags as y/n characters.
	/// </summary>
	public bool[] rarityBonus = new bool[4];

	protected List<HotelFurniture> furniture;
	/// <summary>
	/// Counts placed furniture per theme, indexed by ThemeData.index. It is sized in Awake and
	/// rebuilt from scratch on each RefreshHappiness.
	/// </summary>
	protected int[] themeCount;
	public FurnitureSlot[] furnitureSlots;
	/// <summary>
	/// Slot cycle that SwapSlot walks. OnDecorate builds it, and IncrementSlot wraps
	/// slotOrderIndex. attempts counts consecutive slots found with no stock, and maxAttempts caps
	/// that count at the slot count.
	/// </summary>
	public List<FurnitureSlot> slotOrder;
	private int slotOrderIndex;
	private int attempts;
	private int maxAttempts;

	public UIGrid requirementGrid;
	public InRoomRequirement[] requirementIcons;

	protected int rate;
	protected string currentFurnitureTag;
	private DG.Tweening.Tween sftCrrncyTween;
	private RoomStyle roomStyle;

	private StringBuilder sb = new StringBuilder();

	public bool isReserved = false;
	public bool vipGiftActive = false;

	public tk2dSprite collectIcon;
	public BaseParticleEffect collectParticle;
	public TextMeshPro soapTextMesh;
	public tk2dSprite themeIcon;

	public Transform slots;

	public string paintColour;

	public int nights = 0;

	private bool isBoxed = false;
	private bool isFusing = false;
	/// <summary>
	/// Currency produced for the current stay. The payable amount is always currGenerated minus
	/// collected.
	/// </summary>
	private float currGenerated = 0f;
	private bool generating = false;
	/// <summary>
	/// Timer elapsed seconds at the last collection; 0 means nothing has been collected yet this
	/// stay.
	/// </summary>
	public float lastCollect;
	public int collected = 0;
	/// <summary>
	/// DisableCollection records whether the icon was visible. collectionEnabled gates whether
	/// Generating may show the icon.
	/// </summary>
	private bool collectionWasActive = false;
	private bool collectionEnabled = true;

	public GameObject missionIcon;
	private MissionData mission;
	private MonsterData missionMonster;

	private ThemeData matchingTheme;
	public SkeletonAnimation[] matchingAnimations;
	private bool registeredMatching = false;

	public GameObject paintRate;
	public tk2dBaseSprite paintIconColour;
	public TextMeshPro paintCost;

	/// <summary>
	/// Static, so it is shared by all rooms. It is set by the first EndLoadingRooms message and
	/// gates the match animation and rate float in RefreshHappiness.
	/// </summary>
	private static bool loadingComplete = false;

	public IEnumerable<HotelFurniture> Furniture { get { return furniture; } }
	public bool IsBoxed { get { return isBoxed; } set { isBoxed = value; } }
	public bool IsFusing { get { return isFusing; } set { isFusing = value; } }
	public float CurrGenerated { get { return currGenerated; } }
	public int Area { get { return width * height; } }
	/// <summary>
	/// Six grid rows per floor; for example, gridY 13 gives floor 2.
	/// </summary>
	public int Floor { get { return gridY / 6; } }
	public int Rate { get { return rate; } }
	public int FurnitureCount { get { return furniture.Count; } }
	public int FurnitureWithTheme(int theme) { return themeCount[theme]; }
	/// <summary>
	/// True whenever RefreshHappiness has found a theme match, since it sets matching to 2 and
	/// resets it to 0 otherwise.
	/// </summary>
	public bool AllFurnitureSameTheme { get { return RoomHappiness.matching > 0; } }
	
	public bool HasFilledSlot(string furnitureTag)
	{
		foreach (FurnitureSlot slot in furnitureSlots)
		{
			if (slot.furnitureTag == furnitureTag && slot.furniture != null)
				return true;
		}
		return false;
	}

	/// <summary>
	/// Sums the happiness value of each filled slot's rarity. This figure is separate from
	/// RefreshHappiness, which returns 0.
	/// </summary>
	public int HappinessFromFurniture
	{
		get
		{
			int happiness = 0;
			
			foreach (FurnitureSlot slot in furnitureSlots)
			{
				if (slot.furniture)
				{
					RarityData rarity = DatabaseAsset<RarityData>.Get(slot.furniture.Rarity);
					happiness += rarity.happiness;
				}
			}
			return happiness;
		}
	}

	public override int PerceivedValue { get { return rate; } }

	
	// Sets up sortable renderers.
	//
	protected override void SetSortableRenderers()
	{
		base.SetSortableRenderers();
	
		// Passing true also gathers renderers on inactive slot children, so hidden slots still
		// take part in sorting.
		Renderer[] renderers = slots.GetComponentsInChildren<Renderer>(true);
		foreach (Renderer r in renderers)
		{
			if (r.CompareTag("FurnitureSlot"))
				sortableRenderers.Add(r);
		}
	}
	
	protected override void Awake()
	{
		base.Awake();
		furniture = new List<HotelFurniture>();
		themeCount = new int[DatabaseAsset<ThemeData>.Size];
		roomStyle = GetComponent<RoomStyle>();

		// Registered in Awake rather than Start so a room can see the end-of-loading message even
		// before its own Start runs.
		Messenger.AddListener("EndLoadingRooms", RoomsLoaded);
	}

	protected override void Start()
	{
		base.Start();

		// Every listener added here, plus the one from Awake, is removed again in RemoveListeners.
		Messenger.AddListener("ClosedClean", EndClean);
		Messenger.AddListener("ClosedPaint", HidePaintRate);
		Messenger.AddListener("LevelUpClosed", OnLevelUpClosed);
		Messenger.AddListener<int>("CleanDirtLayers", CleanLayers);
		Messenger.AddListener<float>("SetRoomCurrenCheckinBonus", SetCurrentCheckinBonus);

		HideSlots();
		missionIcon.SetActive(false);
		Messenger.AddListener<IEnumerable<RoomRequirements.Base>>("VipCheckIn", ShowRequirements);
		Messenger.AddListener<string>("SetPaintColour", SetPaintColour);

		foreach (SkeletonAnimation anim in matchingAnimations)
		{
			anim.timeScale = SMOKE_POOF_TIMESCALE;
		}
	}

	public override void EndBuild(RealTimer rt = null)
	{
		base.EndBuild();

		// When building finishes during room fusing with a confirm layer open, that layer is
		// popped.
		if(UIElement.CurrentLayer == "Confirm")
		{
			if (Messenger.Request<HotelState>("GetCurrentState") == HotelState.FusingRooms)
			{
				Messenger.Broadcast("PopUILayer");
			}
		}
	}

	private void RoomsLoaded()
	{
		loadingComplete = true;
	}

	protected override void RemoveListeners()
	{
		base.RemoveListeners();
		Messenger.RemoveListener("EndLoadingRooms", RoomsLoaded);
		Messenger.RemoveListener<IEnumerable<RoomRequirements.Base>>("VipCheckIn", ShowRequirements);
		Messenger.RemoveListener("ClosedClean", EndClean);
		Messenger.RemoveListener("ClosedPaint", HidePaintRate);
		Messenger.RemoveListener<string>("SetPaintColour", SetPaintColour);
		Messenger.RemoveListener("LevelUpClosed", OnLevelUpClosed);
		Messenger.RemoveListener<int>("CleanDirtLayers", CleanLayers);
		Messenger.RemoveListener<float>("SetRoomCurrenCheckinBonus", SetCurrentCheckinBonus);
	}

	public void EnableCollection()
	{
		collectionEnabled = true;
		collectIcon.gameObject.SetActive(true);
	}

	public void DisableCollection()
	{
		// Captures icon visibility before hiding it.
		collectionWasActive = collectIcon.gameObject.activeInHierarchy;
		collectIcon.gameObject.SetActive(false);
		collectionEnabled = false;
	}

	protected override void Pressed(GridObject currentRoom, HotelState currentState)
	{
		string stateString = currentState.ToString();
		// A press reaches the base class only when no collect icon is showing (or rooms are being
		// fused) and the hotel is not painting, cleaning or feeding.
		if (collectIcon.gameObject.activeSelf == false || currentState == HotelState.FusingRooms)
		{
			if (currentState != HotelState.Painting &&
				currentState != HotelState.Cleaning &&
				currentState != HotelState.Feeding)
			{
				base.Pressed(currentRoom, currentState);
			}
		}
	}

	protected override void Released(GridObject currentRoom, HotelState currentState)
	{
		// Release uses the same exclusions as Pressed and also blocks Decorating.
		if (currentState != HotelState.Painting &&
			currentState != HotelState.Cleaning &&
			currentState != HotelState.Feeding &&
			currentState != HotelState.Decorating)
		{
			base.Released(currentRoom, currentState);
		}
	}

	protected override void Clicked()
	{
		// A visible mission icon consumes the click: it is hidden and the mission window opens
		// with the stored mission and monster.
		if (missionIcon.activeSelf)
		{
			missionIcon.SetActive(false);
			Messenger.Broadcast<MissionData, MonsterData>("OpenMissionWindow", mission, missionMonster);
		}
		else
		{
			base.Clicked();
		}
	}

	public void RefreshPaint(string newColour) { RefreshPaint(newColour, false); }
	/// <summary>
	/// Does nothing if the colour is unchanged. The manual path also spends roomData.paintNeeded of
	/// the paint, closes the painting UI, comments 40% of the time and logs analytics. The occupant
	/// is told about the new colour either way.
	/// </summary>
	public void RefreshPaint(string newColour, bool manual)
	{
		if (paintColour != newColour)
		{
			paintColour = newColour;
			PaintColourData paint = DatabaseAsset<PaintColourData>.Get(paintColour);
			Refresh(true);
			if (manual)
			{
				paint.ModifyQuantity(-roomData.paintNeeded);
				Messenger.Broadcast("CancelPainting");
				Messenger.Broadcast("FinishedPainting");
				Messenger.Broadcast("PopUILayer");
				Surprise();

				if (Random.value < 0.4f)
				{
					Comment(GetCommentPainted());
				}

				Dictionary<string, string> parameters = new Dictionary<string, string>
				{
					{"Colour", newColour}
				};
				Messenger.Broadcast<string, Dictionary<string, string>, bool>("LogAnalyticEvent", "ROOM_PAINT", parameters, false);
			}

			if (Occupant != null)
			{
				Occupant.State.RoomPainted(newColour);
			}
		}
	}

	public void OnDecorate()
	{
		// List of valid slots, with no furniture and that aren't beds.
		slotOrder = furnitureSlots.Where(s => !s.isFilled && s.furnitureTag != "bed").ToList();
		// And also include slots with furniture in them, but aren't beds.
		slotOrder.AddRange(furnitureSlots.Where(s => s.isFilled && s.furnitureTag != "bed").ToList());
		// Finally include any remaining bed slots.
		slotOrder.AddRange(furnitureSlots.Where(s => s.furnitureTag == "bed").ToList());
		// Resetting here makes each decorate session start at the first empty non-bed slot.
		slotOrderIndex = attempts = 0;
		maxAttempts = slotOrder.Count;
		RefreshHappiness();
	}

	private void OnLevelUpClosed()
	{
		// Repeats the match messages after a level-up window closes. numMatched counts matched
		// rooms across the whole hotel.
		if (roomHappiness.matching > 0)
		{
			IEnumerable<OccupiableRoom> hotelRooms = Messenger.Request<IEnumerable<OccupiableRoom>>("Rooms");
			int numMatched = hotelRooms.Count(r => r.RoomHappiness.matching > 0);

			Messenger.Broadcast("MatchedRoomWithTheme", roomData.key, matchingTheme.key);
			Messenger.Broadcast("RoomMatched");
			Messenger.Broadcast("RoomsMatched", numMatched);
		}
	}

	public void SwapSlot()
	{
		// Tries slots in order, skipping tags with no stock by recursing. For example, with three
		// slots and no stock anywhere, three misses bring attempts to 3 and the else branch opens
		// the bed tab. An empty slotOrder also lands there.
		if( slotOrder.Any() && attempts < maxAttempts )
		{
			string tag = slotOrder[slotOrderIndex].furnitureTag;

			bool furnitureLeft = DatabaseAsset<FurnitureData>.Where(e => e.tag == tag && e.Quantity > 0).Any();
			if (!furnitureLeft)
			{
				attempts++;
				IncrementSlot();
				SwapSlot();
				return;
			}

			// A hit clears the miss count, so the next call again allows a full cycle of misses.
			attempts = 0;
			Messenger.Broadcast("OpenFurnitureTab", "tag", tag);
			IncrementSlot();
		}
		else
		{
			attempts = 0;
			Messenger.Broadcast("OpenFurnitureTab", "tag", "bed");
		}
	}

	private void IncrementSlot()
	{
		// Wraps around; with three slots, index 2 goes back to 0.
		if (slotOrderIndex < slotOrder.Count-1)
			++slotOrderIndex;
		else
			slotOrderIndex = 0;
	}

	public bool HighlightSlots(string furnitureTag)
	{
		bool slotAvailable = false;
		currentFurnitureTag = furnitureTag;
		
		foreach (FurnitureSlot slot in furnitureSlots)
		{
			// Tags outside these five light every slot. One of the five lights only slots whose
			// GameObject name contains the tag, and the rest are dimmed. Returns whether any slot
			// was lit.
			if (furnitureTag != "bed" &&
				furnitureTag != "chair" &&
				furnitureTag != "lamp" &&
				furnitureTag != "misc" &&
				furnitureTag != "wall")
			{
				slot.Highlight();
				slotAvailable = true;
			}
			else if (slot.name.Contains(furnitureTag))
			{
				slot.Highlight();
				slotAvailable = true;
			}
			else
			{
				slot.Dim();
			}
		}
		
		return slotAvailable;
	}
	
	public void HideSlots()
	{
		foreach (FurnitureSlot slot in furnitureSlots)
		{
			slot.Hide();
		}
	}
	
	
	protected override void Focus()
	{
		ActivateRoomRate(false);
		HideBorder();
		Messenger.Broadcast("ZoomInOnRoom", gameObject, Vector3.zero);
	}

	protected override void Dim()
	{
		DisableCollection();
		ActivateRoomRate(false);
		dim.SetActive(true);
	}

	protected override void Undim()
	{

		// The room rate is shown only for a completed build. The dim overlay stays while the
		// occupant is away in an amenity.
		if(buildState == BuildState.COMPLETE)
		{
			ActivateRoomRate(true);

		}
		if(Occupant == null || (Occupant != null && !Occupant.State.InAmenity))
		{
			dim.SetActive(false);
		}
		HideOverlay();
	}

	protected override bool SelectRoomInterrupt(bool checkingOut)
	{
		// Returns true when the selection is used up here. Checking out, or a visible collect
		// icon, triggers collection. A visible mission icon also blocks normal selection.
		if (!checkingOut && Occupant)
		{
			Messenger.Broadcast("CloseSpeech", Occupant.speechAnchor);
		}
		if (checkingOut || collectIcon.gameObject.activeSelf)
		{
			CollectCurrency();

			collectionWasActive = false;

			return true;
		}
		else if (missionIcon.activeSelf)
		{
			return true;
		}
		
		return false;
	}

	/// <summary>
	/// Rebuilds the rate from scratch. For example, furniture rates summing to 10 with
	/// rateMultiplier 2 give 20. High happiness adds 20 × 0.2 = 4. A matched theme whose rarity
	/// rate is 5 adds 5 × 2 = 10. A VIP adds VIP_BONUS × 20.
	/// </summary>
	public override int RefreshHappiness()
	{
		int happiness = 0;

		for (int i = 0; i < themeCount.Length; ++i)
			themeCount[i] = 0;

		rate = 0;
		foreach (HotelFurniture f in furniture)
		{
			rate += f.Rate;
			++themeCount[f.ThemeData.index];
		}

		// A theme matches when its count reaches the number of slot children. Only the first
		// matching theme in index order is used, because of the break below.
		int numSlots = slots.childCount;
		int prevMatching = roomHappiness.matching;
		roomHappiness.matching = 0;
		matchingTheme = null;
		int furnitureRate = 0;

		for (int i = 0; i < themeCount.Length; ++i)
		{
			if (themeCount[i] >= numSlots)
			{
				matchingTheme = DatabaseAsset<ThemeData>.Get(i);
				roomHappiness.matching = 2;
				RarityData themeRarity = DatabaseAsset<RarityData>.Get(matchingTheme.rarity);
				furnitureRate += themeRarity.rate;

				// The XP float fires only on the first match for this rarity, and the flag
				// persists through SubSave.
				if(!rarityBonus[themeRarity.index])
				{
					rarityBonus[themeRarity.index] = true;
					if(themeRarity.matchingXp > 0)
						Messenger.Broadcast("SpawnFloatToUI", FloatToUI.Type.XP, themeRarity.matchingXp, "level_star", this.gameObject);
				} 
				break;
			}
		}

		float rateWithoutFurnitureBonus = (float)rate * roomData.rateMultiplier;
		float vipBonus = 0f;
		float happinessBonus = 0f;
		float rateWithFurnitureBonus = (float)furnitureRate * roomData.rateMultiplier;

		if (bonusStays > 0)
		{
			vipBonus = VIP_BONUS * rateWithoutFurnitureBonus;
		}

		HappinessTracker.State happinessState = Messenger.Request<HappinessTracker.State>("GetHappinessState");
		if(happinessState == HappinessTracker.State.Medium)
		{
			happinessBonus = rateWithoutFurnitureBonus * 0.05f;
		}
		else if(happinessState == HappinessTracker.State.High)
		{
			happinessBonus = rateWithoutFurnitureBonus * 0.2f;
		}

		// Each part is truncated on its own, so 20.6 plus 4.12 gives 24, not 24.72.
		rate = (int)(rateWithoutFurnitureBonus) + (int)happinessBonus + (int)vipBonus + (int)rateWithFurnitureBonus;

		if (HotelManager.persistentRoomRates && buildState == BuildState.COMPLETE)
		{
			ShowRate();
		}

		bool updateRoomRateDoneAlready = false;

		// Messages and effects fire only when the match state changes outside hotel loading. On a
		// new match, UpdateRoomRate is sent first without the furniture bonus and then with it.
		// Losing a match resets the room to style 0 instead.
		if (roomHappiness.matching != prevMatching && !HotelManager.isLoading)
		{
			if (roomHappiness.matching > 0)
			{
				Messenger.Broadcast("UpdateRoomRate", (int)rateWithoutFurnitureBonus, (int)vipBonus, 0, (int)happinessBonus);
				Messenger.Broadcast("MatchedRoomWithTheme", roomData.key, matchingTheme.key);
				Messenger.Broadcast("UpdateRoomRate", (int)rateWithoutFurnitureBonus, (int)vipBonus, (int)rateWithFurnitureBonus, (int)happinessBonus);
				IEnumerable<OccupiableRoom> hotelRooms = Messenger.Request<IEnumerable<OccupiableRoom>>("Rooms");
				int numMatched = hotelRooms.Count(r => r.RoomHappiness.matching > 0);
				Messenger.Broadcast("RoomMatched");
				Messenger.Broadcast("RoomsMatched", numMatched);

				// Analytics
				Dictionary<string, string> parameters = new Dictionary<string, string>
				{
                    {"Room", roomData.key},
					{"Theme", matchingTheme.key}
				};
				Messenger.Broadcast<string, Dictionary<string, string>, bool>("LogAnalyticEvent", "ROOM_MATCH", parameters, false);

				// The poof, the restyle and the rate float, which starts from the last placed
				// furniture, appear only after all rooms have loaded.
				if (loadingComplete)
				{
					StartCoroutine(MatchRoom(matchingTheme.style));
					Messenger.Broadcast("SpawnFloatToUI", FloatToUI.Type.RoomRate, (int)rateWithFurnitureBonus, matchingTheme.icon, furniture.Last().gameObject);
				}

				registeredMatching = true;
			}
			else
			{
				roomStyle.SelectStyle(0);
				updateRoomRateDoneAlready = true;
			}
		}
		else
		{
			updateRoomRateDoneAlready = true;
		}

		if(updateRoomRateDoneAlready)
			Messenger.Broadcast("UpdateRoomRate", (int)rateWithoutFurnitureBonus, (int)vipBonus, (int)rateWithFurnitureBonus, (int)happinessBonus);

		// Rooms with no stored colour fall back to grey before the paint is applied.
		if (string.IsNullOrEmpty(paintColour))
		{
			paintColour = "grey";
		}

		roomStyle.SelectPaint(paintColour);

		return happiness;
	}

	private IEnumerator MatchRoom(string style)
	{
		// The smoke poof covers the change: the new style is applied 0.1 s in, and the poof
		// objects are hidden 2 s later.
		PlaySmokePoof();

		// We need to wait for the new style to load before we can apply it
		// so we give 0.1f for the original layer to completely fade away.
		yield return new WaitForSeconds(0.1f);
		roomStyle.SelectStyle(style);

		// Hide smokepoof when new layer has faded in
		yield return new WaitForSeconds(2f);
		
		foreach (SkeletonAnimation anim in matchingAnimations)
		{
			anim.gameObject.SetActive(false);
		}
	}

	public void PlaySmokePoof()
	{
		foreach (SkeletonAnimation anim in matchingAnimations)
		{
			anim.gameObject.SetActive(true);
			anim.gameObject.layer = LayerMask.NameToLayer("OverUI");
			anim.Reset();
			anim.AnimationName = "animation";

			// On the first match, StartCoroutine runs PlaySmokePoof before RefreshHappiness sets
			// registeredMatching. The hide-on-complete handler is therefore attached once and is
			// not stacked on later poofs.
			if (!registeredMatching) {
				anim.state.Complete += (state, trackIndex, loopCount) =>
				{
					anim.gameObject.SetActive(false);
				};
			}
		}

		Messenger.Broadcast("PoofSfx");
	}

	public override void UnrollTarp(float d)
	{
		ActivateRoomRate(false);
		base.UnrollTarp(d);
	}

	[ContextMenu("ForceDirty")]
	public void ForceDirty()
	{
		AddMess();
	}

	public override string GetComment()
	{
		// Preferred-room and empty-room comments take priority. Otherwise one of the random
		// categories picks the comment.
		if (Occupant.inPreferredRoom)
		{
			return GetRandomComment("preferred");
		}

		if (FurnitureCount == 0)
		{
			return GetRandomComment("noFurniture");
		}

		int commentCategory = NGUITools.RandomRange(0, 4);
		switch (commentCategory)
		{
			case 0:
				string furnitureTag = Utils.GetRandom(furniture).furnitureTag;
				return GetCommentFormat("furnitureSlot", furnitureTag);
			case 1:
				return GetCommentFormat("paint", Utils.Localize(DatabaseAsset<PaintColourData>.Get(paintColour).title));
			case 2:
				return GetRandomComment("style");
			case 3:
				return GetRandomComment("cleanliness");
			case 4:
				if (roomHappiness.matching > 0)
				{
					return GetCommentMatched();
				}
				else
				{
					return GetCommentFormat("paint", Utils.Localize(DatabaseAsset<PaintColourData>.Get(paintColour).title));
				}
			default:
				return "No comment";
		}
	}

	public void AddFurniture(HotelFurniture f, FurnitureSlot s, bool shouldComment)
	{
		// The furniture is listed before Refresh so the new piece counts toward rate and matching.
		// The 40% comment prefers the matched line when this placement completed or kept a match.
		furniture.Add(f);
		Refresh(true);
		if (shouldComment)
		{
			Surprise();

			//Show a comment relevant to the furniture placed ?
			if (UnityEngine.Random.value < 0.4f)
			{
				if (RoomHappiness.matching > 0)
				{
					Comment(GetCommentMatched());
				}
				else
				{
					Comment(GetCommentFurniturePlaced(f.furnitureTag));
				}
			}
		}
	}

	public void RemoveFurniture(HotelFurniture f)
	{
		furniture.Remove(f);
		FurnitureData data = DatabaseAsset<FurnitureData>.Get(f.key);
		// The match state is read before Refresh so a change from matched to unmatched can be
		// detected afterwards.
		bool wasMatched = (RoomHappiness.matching > 0);
		Refresh(true);
		Surprise();

		if (UnityEngine.Random.value < 0.4f)
		{
			if (wasMatched && RoomHappiness.matching == 0)
			{
				Comment(GetCommentUnmatched(Utils.Localize(data.Title)));
			}
			else
			{
				Comment(GetCommentFurnitureRemoved(Utils.Localize(data.Title)));
			}
		}
	}

	protected override void SubSave()
	{
		// Boxed rooms get an extra comma. The fields then read
		// ",collected,vipGift,paintIndex,style,", followed by the rarity y/n flags and a comma.
		if (isBoxed)
			saveData.Append(",");
		saveData.AppendFormat(",{0},{1},{2},{3},",
			collected, vipGiftActive, DatabaseAsset<PaintColourData>.Get(paintColour).index, roomStyle.currentStyle);

		for (int i=0; i<rarityBonus.Length; ++i)
			saveData.AppendFormat("{0}", rarityBonus[i]?"y":"n");
		
		saveData.Append(",");
		
		// Each slot adds "index|" or an empty "|". For example, two slots with only the first
		// holding index 7 give "7||", which becomes "7|" once the last character is cut.
		foreach (FurnitureSlot slot in furnitureSlots)
		{
			if (slot.furniture)
			{
				// The database lookup uses the furniture GameObject's name as its key.
				FurnitureData furniture = DatabaseAsset<FurnitureData>.Get(slot.furniture.name);
				saveData.AppendFormat("{0}|", furniture.index);
			}
			else
			{
				saveData.Append("|");
			}
		}

		// Remove trailing "|"
		saveData.Length -= 1;
	}

	public void SetReserved()
	{
		isReserved = true;
		overlay.SetActive(true);
		unavailableIcon.SetActive(true);
		var sprite = unavailableIcon.GetComponent<tk2dSprite>();
		sprite.SetSprite("Icon_reserved");
	}

	[ContextMenu("Reset On Grid")]
	public void ResetOnGrid()
	{
		// Re-snaps to the room's current coordinates, which refreshes slot sorting, then saves.
		SnapToGrid(gridX, gridY);
		Save(false);
		Messenger.Broadcast ("SaveData");
	}

	public override bool SnapToGrid(int x, int y)
	{
		// Checks only the origin, with the max bounds exclusive, before delegating. Slot sorting
		// orders are refreshed after every accepted snap.
		if (x < GridObject.hotelGrid.buildLimitMinX || x >= GridObject.hotelGrid.buildLimitMaxX || y < GridObject.hotelGrid.buildLimitMinY || y >= GridObject.hotelGrid.buildLimitMaxY)
		{
			return false;
		}
		else
		{
			bool snapToGridResult = base.SnapToGrid(x,y);

			foreach(FurnitureSlot slot in furnitureSlots)
			{
				slot.RefreshSortingOrder();
			}
			if(buildState == BuildState.INACTIVE)
			{
				HideRate();
			}

			return snapToGridResult;
		}
	}

	public void BeginGeneration()
	{
		// Registers EndGeneration to run when the occupant's timer fires its callbacks.
		RealTimer timer = Occupant.GetComponent<RealTimer>();
		timer.AddCallback (EndGeneration);
	}

	private IEnumerator Generating()
	{
		generating = true;

		RealTimer timer = Occupant.GetComponent<RealTimer>();
		timer.AddCallback (EndGeneration);

		while (generating)
		{
			// Scales the rate by progress; for example, rate 300 at 40% elapsed gives 120. The
			// icon appears once more than 1 is generated and either a minute has passed since
			// lastCollect or nothing has been collected.
			currGenerated = timer.PercentElapsed * rate;

			float elapsed = (float)timer.Elapsed.TotalSeconds;
			if (currGenerated > 1f && (elapsed - lastCollect > COLLECT_INTERVAL || lastCollect == 0f))
			{
				if (collectionEnabled)
				{
					collectIcon.gameObject.SetActive(true);
				}
				RefreshCollectIcon();
			}

			yield return new WaitForSeconds(1f);
		}
	}

	public void EndGeneration(RealTimer rt = null)
	{
		// Sets the full stay amount. If the occupant's requirements are met, it applies the
		// preferred-room bonus and truncates; for example, 200 × 1.5 = 300.
		currGenerated = (float)rate;

		if(RequirementsMet(occupant))
		{
			currGenerated = (int)(currGenerated * PreferredRoomBonus(occupant));
		}

		generating = false;
		collectIcon.gameObject.SetActive(true);
		RefreshCollectIcon();
	}

	public void CollectCurrency()
	{
		// Finishing generation first makes currGenerated the full amount before the difference is
		// taken.
		EndGeneration();
		collectIcon.gameObject.SetActive(false);

		if (vipGiftActive && occupant != null && !occupant.data.custom)
		{
			VipData data = DatabaseAsset<VipData>.Get(occupant.data.vipKey);
			occupant.canGift = false;
			Messenger.Broadcast("SaveData");
		}

		// For example, 300 generated with 120 collected pays 180. A zero amount returns before
		// bonusPercent is cleared, so the bonus waits for a later collection.
		int collectAmount = (int)currGenerated - collected;

		if (collectAmount == 0)
		{
			return;
		}

		collected += collectAmount;
		if (generating && Occupant)
		{
			lastCollect = (float)Occupant.GetComponent<RealTimer>().Elapsed.TotalSeconds;
		}

		// The check-in bonus applies once: 180 at 0.1 adds 18, making 198, and is then reset.
		collectAmount += (int)(collectAmount*bonusPercent);
		bonusPercent = 0f;

		if (Occupant == null)
		{
			return;
		}

		Messenger.Broadcast("SpawnFloatToUI", FloatToUI.Type.SoftCurrency, collectAmount, "Icon_soft_currency", Occupant.gameObject);

		Save(true);
		Messenger.Broadcast("DeselectCurrentRoom");

		Dictionary<string, string> parameters = new Dictionary<string, string>
		{
			{"Room", roomData.key},
			{"Collected", collectAmount.ToString()},
            {"IsVIP", (!Occupant.data.custom).ToString()}
		};
        Messenger.Broadcast<string, Dictionary<string, string>, bool>("LogAnalyticEvent", "MONSTER_CHECKOUT", parameters, false);
	}

	public void AccelerateGeneration()
	{
		// Forces the timer to finish, then fills and shows the collect icon at once.
		realTimer.FinishDontDisable();
		EndGeneration();
		EnableCollection();
	}

	private void RefreshCollectIcon()
	{
		// Picks a coin pile from the uncollected amount; for example, 750 shows coins3.
		int currCollected = (int)currGenerated - collected;
		if (currCollected > 5000)
		{
			collectIcon.SetSprite("coins7");
		}
		else if (currCollected > 5000)
		{
			collectIcon.SetSprite("coins6");
		}
		else if (currCollected > 2500)
		{
			collectIcon.SetSprite("coins5");
		}
		else if (currCollected > 1000)
		{
			collectIcon.SetSprite("coins4");
		}
		else if (currCollected > 500)
		{
			collectIcon.SetSprite("coins3");
		}
		else if (currCollected > 100)
		{
			collectIcon.SetSprite("coins2");
		}
		else
		{
			collectIcon.SetSprite("coins1");
		}
	}

	public void DropMission(MonsterData monster)
	{
		missionMonster = monster;
		// The icon is shown right away. An available mission is marked as requesting and gets a
		// random country if it asks for one.
		missionIcon.SetActive(true);
		mission = MissionsAsset.GetAvailable();

		if (mission != null)
		{
			mission.requesting = true;

			if (mission.randomCountry)
			{
				mission.AssignRandomCountry();
			}
		}
	}

	public void BoxUpAllFurniture(bool save)
	{
		// Return furniture into inventory.
		foreach (HotelFurniture f in furniture)
		{
			// Each piece goes back to inventory as one unit of quantity before its object is
			// destroyed.
			FurnitureData data = DatabaseAsset<FurnitureData>.Get(f.key);
			data.ModifyQuantity(1);
			Destroy(f.gameObject);
		}

		// Clear out the list and reset state in the furniture slots.
		furniture.Clear();
		foreach (FurnitureSlot s in furnitureSlots)
		{
			s.OnEmpty();
		}

		if (save)
		{
			// Save this building now that it's in a fresh state.
			Save(false);
		}
	}

	public void BeginClean()
	{
		// Soap cost scales with dirt; for example, 3 soap per layer at dirtiness 2 costs 6.
		int soapNeeded = roomData.soap * dirtiness;
		soapTextMesh.text = soapNeeded.ToString();
		soapTextMesh.gameObject.SetActive(true);
		soapTextMesh.GetComponent<Renderer>().sortingLayerName = "UI";
		ActivateRoomRate(false);
		ShowBorder("yellow");
	}

	public void EndClean()
	{
		ActivateRoomRate(true);
		soapTextMesh.gameObject.SetActive(false);
	}
	
	protected override void SetSortingLayerName(string layer)
	{
		// Furniture renderers are moved to the new layer along with the room's own renderers.
		foreach (HotelFurniture f in furniture)
		{
			f.GetComponent<Renderer>().sortingLayerName = layer;
		}
		
		base.SetSortingLayerName(layer);
	}

	private void ShowRequirements(IEnumerable<RoomRequirements.Base> reqs)
	{
		// Requirements are paired with icons in order. Spare icons are hidden, and requirements
		// beyond the icon count are not shown.
		var rooms = Enumerable.Repeat<OccupiableRoom>(this, 1);
		var reqEnumerator = reqs.GetEnumerator();

		requirementGrid.gameObject.SetActive(true);
		foreach (var iir in requirementIcons)
		{
			GameObject iirObject = iir.gameObject;
            if (reqEnumerator.MoveNext())
			{
                iirObject.SetActive(true);
                iir.Set(reqEnumerator.Current, rooms);
			}
			else
			{
                iirObject.SetActive(false);
            }
			
		}

		requirementGrid.Reposition();
	}

	public override void HideOverlay()
	{
		base.HideOverlay();
		requirementGrid.gameObject.SetActive(false);
	}

	public void ShowPaintRate()
	{
		paintRate.SetActive(true);
		paintCost.text = roomData.paintNeeded.ToString();
		ShowBorder("yellow");
		ActivateRoomRate(false);

	}

	private void SetPaintColour(string c)
	{
		paintIconColour.color = DatabaseAsset<PaintColourData>.Get(c).colour;
	}

	public void HidePaintRate()
	{
		paintRate.SetActive(false);
		HideBorder();
		ActivateRoomRate(true);
	}

	protected override bool IsValidSnapNode(int x, int y)
	{
		// Checks the whole footprint with inclusive max bounds; for example, width 3 at x 10 needs
		// buildLimitMaxX of at least 12.
		if (y < GridObject.hotelGrid.buildLimitMinY || (y + height) - 1 > GridObject.hotelGrid.buildLimitMaxY || x < GridObject.hotelGrid.buildLimitMinX || (x + width) - 1 > GridObject.hotelGrid.buildLimitMaxX)
		{
			return false;
		}
		else
		{
			return base.IsValidSnapNode(x,y);
		}
	}

	public override void ShowOverlay(bool available, HotelMonster queueMonster, bool preferred, bool hasPreference)
	{
		base.ShowOverlay(available, queueMonster, preferred, hasPreference);
		HotelMonster hotelMonster = this.Occupant;
		// An empty, available, built room shows the matched theme icon. Otherwise it shows the
		// last bed's theme, the first furniture's theme, or Icon_na.
		if (available && hotelMonster == null && buildState != BuildState.INACTIVE)
		{
			if (matchingTheme != null)
			{
				themeIcon.SetSprite(matchingTheme.icon);
			}
			else if (furniture.Count > 0)
			{
				// Getting the icon of the first piece of furniture in the room is wrong when we have a bed.
				// First check if there are any beds, and if so, show that one instead.
				// Otherwise use the first piece of preferred or furniture.
				HotelFurniture bed = null;
				foreach (HotelFurniture f in furniture)
				{
					if (f.furnitureTag == "bed")
						bed = f;
				}

				if (bed != null)
				{
					themeIcon.SetSprite(bed.ThemeData.icon);
				}
				else
				{
					themeIcon.SetSprite(furniture[0].ThemeData.icon);
				}
			}
			else 
			{
				themeIcon.SetSprite("Icon_na");
			}
		}
	}

	private void CleanLayers(int num)
	{
		if (dirtiness == 0)
		{
			return;
		}

		// A pending clean request from the occupant is satisfied and its callout hidden.
		if (Occupant != null && Occupant.State.CurrentRequest == HotelMonsterState.CheckedIn.Request.Clean)
		{
			Occupant.State.Clean(this);
			Occupant.HideCallout();
		}

		int xp = 0;
		int thirdCurrency= 0;

		// Removes up to num layers but stops at zero; with dirtiness 2 and num 5, two layers are
		// cleaned. Each layer adds cleanXp and thirdPerDirt and broadcasts CleanedLayer.
		for (int i = 0; i < num && dirtiness > 0; ++i)
		{
			--dirtiness;
			SetMess(dirtiness);

			xp += roomData.cleanXp;
			thirdCurrency += roomData.thirdPerDirt;

			Messenger.Broadcast("CleanedLayer");
		}

		Messenger.Broadcast("SpawnFloatToUI", FloatToUI.Type.XP, xp, "level_star", this.gameObject);
		Messenger.Broadcast("SpawnFloatToUI", FloatToUI.Type.ThirdCurrency, thirdCurrency, "Icon_third_currency", this.gameObject);

		float cleanTokenChance = Messenger.Request<float, string>("GetFloatProperty", "CleanTokenChance");
		// The guestbook token chance comes from a float property read at clean time.
		if (Random.value < cleanTokenChance)
		{
			Messenger.Broadcast("SpawnRandomGuestbookToken", this.gameObject);
		}

		if (possum)
		{
			Messenger.Broadcast("PossumRemoved");
			Destroy(possum.gameObject);
			possum = null;
		}
        
		StartCoroutine(PowerSparkle());
		Save(false);
	}

	private IEnumerator PowerSparkle()
	{
		// Loops the unwrap particles for three seconds, then stops them.
		unwrapParticles.loop = true;
		unwrapParticles.Play();
		yield return new WaitForSeconds(3f);
		unwrapParticles.loop = false;
		unwrapParticles.Stop();
	}

	public void SetCurrentCheckinBonus(float bonus)
	{
		// Stored only while occupied. CollectCurrency applies bonusPercent once and then clears
		// it.
		if (occupant != null)
		{
			bonusPercent = bonus;
			ShowRate();	
			Save(true);
		}
	}
}
