/*
 * Drives a single hotel guest monster, as both a street walker and a room occupant. Behaviour that
 * differs by situation goes through the current HotelMonsterState object: public entry points such
 * as OnClick, Feed, Lure and MoveUp forward to it, LateUpdate ticks it, and SetState swaps it.
 * Other systems talk to the monster mostly through Messenger: Start subscribes to hotel-wide
 * events, and check-in and check-out broadcast many events and queries. The usual path is
 * SetSkeleton (reset and pick a skin), then walking or queueing, then CheckInto, EnterRoom and
 * Wander, then TryCheckOut or AcceptCheckOut, then CheckOut and ExitHotel back to the street.
 * Static fields such as luringEnabled and checkedInMonsters are shared by every monster.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;
using System.Linq;
using Spine;
using DisableLogging;
using DG.Tweening;

public class HotelMonster : RoomWalker
{
	public const int HAPPINESS_FURNISH = 4;
	public const int HAPPINESS_MATCHING = 2;
	public const int HAPPINESS_FED = 3;
	public const int HAPPINESS_AMENITY = 3;
	public const int HAPPINESS_PREFERRED_ROOM = 3;
	public const int HAPPINESS_TIP_FEEDING = 4;
	public const int HAPPINESS_TIP_CLEANING = 2;

	public const float COMMENT_CHANCE = .40f;
	public const float COMMENT_TIME = 3.0f;
	public const float HUNGRY_COMMENT_CHANCE = .2f;
	public const float MISSION_CHANCE = .2f;
	public const float AMENITY_OCCUPY_TIME = 15.0f;
	public const float CRITICAL_HIT_CHANCE = .1f;

	public const float MESS_CHANCE = 0.5f;

	const int BASE_HAPPINESS = 50;
	const int MAX_HAPPINESS = 100;

	/// <summary>
	/// Kept in insertion order until SortRequirements runs. CheckInto reads only the first entry,
	/// so the order decides which preference is tested.
	/// </summary>
	protected List<RoomRequirements.Base>	requirements = new List<RoomRequirements.Base>();
	public IEnumerable<RoomRequirements.Base> Requirements
	{
		get
		{
			return requirements;
		}
	}

	public float WalkSpeed
	{
		get
		{
			return walkSpeed;
		}
		// The animation rate tracks walk speed at a ratio of 1 to 0.8, so 0.2 gives a timeScale of
		// 0.25 and 1.0 gives 1.25. The Start handler added in SetSkeleton puts timeScale back to 1
		// whenever a non-walking animation starts.
		set
		{
			walkSpeed = value;
			anim.timeScale = value / 0.8f;
		}
	}

	public string monsterName = "buddy";
	public float minEventTime = 5.0f;
	public float maxEventTime = 120.0f;
	public GameObject callout;
	public tk2dSprite calloutBackground;
	public tk2dSprite calloutIcon;
	public tk2dSprite paintCalllout;
	public GameObject calloutStars;
	public TMPro.TextMeshPro calloutText;
	public Transform speechAnchor;
	public MonsterData data;
	public tk2dUIProgressBar progressBar;
	public Renderer[] progressRenderers;
	public tk2dSprite emoticon;
	public Sequence sequence;
	public BloopOnPress calloutBloop;
	public BloopOnPress monsterBloop;
	public StreetType streetType = StreetType.RANDOM;

	private bool inQueue;
	public bool IsInQueue
	{
		get
		{
			return inQueue;
		}
		set
		{
			inQueue = value;
		}
	}

	private float walkSpeed = 0.2f;

	private bool tappable = true;
	private int happiness = BASE_HAPPINESS;
	public int Happiness
	{
		get
		{
			return happiness;
		}
		// Clamped to 0..MAX_HAPPINESS, so assigning 120 stores 100 and assigning -5 stores 0.
		set
		{
			happiness = Mathf.Clamp(value, 0, MAX_HAPPINESS);
		}
	}

	public TimeSpan duration;
	public string timeStamp;
	public TimerInfo timerInfo;

	private string speechBubbleText;
	public string Text
	{
		get
		{
			return speechBubbleText;
		}
		set
		{
			speechBubbleText = value;
		}
	}

	private bool isReservation;
	public bool IsReservation
	{
		get
		{
			return isReservation;
		}
		set
		{
			isReservation = value;
		}
	}

	internal bool ignoreDuration;
	/// <summary>
	/// Starts as Idle and is replaced only through SetState, or by SetSkeleton when the monster is
	/// reused.
	/// </summary>
	private HotelMonsterState.Base state = new HotelMonsterState.Idle();
	public HotelMonsterState.Base State
	{
		get
		{
			return state;
		}
	}

	private int currentLobbyCount = 0;

	/// <summary>
	/// These statics are shared by all monsters. luringEnabled is flipped by the EnableLuring and
	/// DisableLuring messages, which every instance subscribes to.
	/// </summary>
	public static GameObject lureButton;
	public static bool luringEnabled;
	public static bool lureNext = false;
	private static GameObject isolated;

	public bool frontOfQueue;

	public static ProductAsset products;
	public static DropTable favMealDT;

	public string kitchenMenu;
	public bool wantsRareMeal;
	public int requestsMade;
	public bool inPreferredRoom;
	public bool canGift;
	public bool feedingFrenzy;

	[ContextMenu("Request food")]
	public void ForceHungryNoParam()
	{
		ForceHungry();
	}

	public void ForceHungry(string icon = "")
	{
		State.ForceRequest(this, HotelMonsterState.CheckedIn.Request.Food, icon);
	}

	public override void SetAnimation(string animName, bool loop)
	{
		// The animation name is built as "<monsterName>_<animName>", so "buddy" with "idle" plays
		// "buddy_idle". Clearing track 0 first stops any queued follow-up animation.
		sb.Length = 0;
		sb.AppendFormat("{0}_{1}", monsterName, animName);
		anim.state.ClearTrack(0);
		anim.state.SetAnimation(0, sb.ToString(), loop);
	}

	/// <summary>
	/// Re-initialises a monster for a new skeleton. The flags, the request count, the requirements,
	/// the collider and the state are all reset, so a recycled instance keeps nothing from its last
	/// guest.
	/// </summary>
	public void SetSkeleton(SkeletonDataAsset asset)
	{
		anim.enabled = true;
		anim.skeletonDataAsset = asset;
		sequence = DOTween.Sequence();
		monsterName = asset.name;
		if(anim.state != null)
		{
			anim.AnimationName = null;
		}
		timeStamp = null;
		anim.initialSkinName = "default";
		anim.skeleton.SetSkin("default");
		anim.Reset();
		// When any animation other than walking starts on track 0, the animation speed goes back
		// to normal. A raised WalkSpeed therefore only speeds up walking clips.
		anim.state.Start += delegate(Spine.AnimationState animState, int trackIndex) 
		{
			if(!animState.GetCurrent(0).Animation.Name.EndsWith("walking"))
			{
				anim.timeScale = 1.0f;
			}
		};
		
		// A custom monster takes one random non-default skin the first time. It is written back to
		// data.skin, so later calls reuse the same skin.
		if(data.custom)
		{
			if(string.IsNullOrEmpty(data.skin))
			{
				data.skin = asset.GetSkeletonData(true).Skins.Where(s => s.Name != "default").ToList().GetRandom().Name;
			}
			anim.initialSkinName = data.skin;
			anim.skeleton.SetSkin(data.skin);
		}

		calloutText.GetComponent<Renderer>().sortingLayerName = "UI";
		selectedOccupiedRoom = false;
		showingHappyFace = false;
		happyFaceQueued = false;
		inPreferredRoom = false;
		feedingFrenzy = false;
		requestsMade = 0;
		GetComponent<Collider2D>().enabled = true;

		state = new HotelMonsterState.Idle();
		ShowCheckinRequest();

		requirements.Clear();
		// The collider is resized half a second later and takes the renderer bounds at that
		// moment.
		Invoke("ResizeCollider", 0.5f);
	}

	public void ShowCheckinRequest()
	{
		// Custom monsters and the "doyle" key get a plain white bubble with no stars. Every other
		// monster gets a bottom bubble tinted by its rarity colour, with stars.
		if(data.custom || data.key == "doyle")
		{
			calloutBackground.SetSprite("request_bubble");
			calloutBackground.color = Color.white;
			calloutStars.gameObject.SetActive(false);
		}
		else
		{
			calloutBackground.SetSprite("request_bubble_bottom");
			calloutBackground.color = DatabaseAsset<RarityData>.Get(data.rarity).Colour;
			calloutStars.gameObject.SetActive(true);
		}
	}

	void ResizeCollider()
	{
		BoxCollider2D collider = GetComponent<BoxCollider2D>();
		if(collider != null && anim != null)
		{
			collider.size = anim.GetComponent<Renderer>().bounds.size;
		}
	}

	public void SetRandomDuration(int min, int max)
	{
		// Picks one of the two endpoints, min or max, and no value in between.
		int min_max = (NGUITools.RandomRange(0, 1) == 0 ? min : max);
		duration = TimeSpan.FromMinutes(min_max);
	}

	public void AddRequirement(RoomRequirements.Base req)
	{
		requirements.Add(req);
	}

	public void SortRequirements()
	{
		// Sorts by descending priority, so the highest-priority requirement comes first in the
		// list.
		requirements = requirements.OrderByDescending(r => r.Priority).ToList();
	}

	public void SetQuoteFromRequirements()
	{
		// Expects at least one requirement. The quote comes from the highest-priority one,
		// whatever the list order is.
		var priorityDesc = Requirements.OrderByDescending(r => r.Priority);
		Text = priorityDesc.FirstOrDefault().Description;
	}

	PersonalityData personality;
	List<string> quotePool;
	int quoteIndex;
	public MissionData mission;
	/// <summary>
	/// Loads the shared static list and assets only on the first instance's Awake. Later instances
	/// reuse them.
	/// </summary>
	void Awake()
	{
		if(checkedInMonsters == null)
		{
			checkedInMonsters = new List<TimerInfo>();
		}

		if(products == null)
		{
			products = Resources.Load("Databases/Products") as ProductAsset;
		}

		if(favMealDT == null)
		{
			favMealDT = Resources.Load("DropTables/FavMealGift") as DropTable;
		}
	}

	public void SetPersonality()
	{
		int level = Messenger.Request<int>("Get_Level");
		// A personality qualifies when the player level is inside its levelLow..levelHigh range,
		// or when both bounds are 0. At level 5, a 3–7 personality and a 0–0 personality qualify,
		// but a 6–10 one does not.
		IEnumerable<PersonalityData> personalities = DatabaseAsset<PersonalityData>.Where(p => 
		(level >= p.levelLow && level <= p.levelHigh) || (p.levelLow == 0 && p.levelHigh == 0));
		List<PersonalityData> personalities_ = personalities.ToList();
		personality = personalities_.GetRandom();
	}

	public void SetRandomQuote()
	{
		if(personality == null)
		{
			SetPersonality();
		}

		// Sunrise and midday use the day strings. Sunset and night use the night strings, or fall
		// back to the day strings when there are none.
		if(DayCycle.State == DayCycle.TimeOfDay.MIDDAY || DayCycle.State == DayCycle.TimeOfDay.SUNRISE)
		{
			quotePool = personality.dayStrings;
		}
		else if(DayCycle.State == DayCycle.TimeOfDay.NIGHT || DayCycle.State == DayCycle.TimeOfDay.SUNSET)
		{
			if(personality.nightStrings.Count > 0)
			{
				quotePool = personality.nightStrings;
			}
			else
			{
				quotePool = personality.dayStrings;
			}
		}

		// Sets the starting index that OpenSpeechBubble later steps through.
		quoteIndex = UnityEngine.Random.Range(0, quotePool.Count);
		Text = quotePool[quoteIndex].Localize();
	}

	void Start()
	{
		Messenger.AddListener("SelectRoom", new Callback(OnSelectedRoom));
		Messenger.AddListener("SelectedServiceRoom", new Callback(OnSelectedRoom));
		Messenger.AddListener("OpenMaintenanceSelect", new Callback(OnSelectedRoom));
		Messenger.AddListener("DeselectCurrentRoom", new Callback(OnDeselectedRoom));
		Messenger.AddListener<GameObject>("IsolateCollider", new Callback<GameObject>(OnIsolateStart));
		Messenger.AddListener<GameObject>("UnisolateCollider", new Callback<GameObject>(OnIsolateEnd));
		Messenger.AddListener("OnFocus", new Callback(OnFocusRoom));
		Messenger.AddListener("OnUnfocus", new Callback(OnUnfocus));
		Messenger.AddListener("EnableLuring", new Callback(EnableLuring));
		Messenger.AddListener("DisableLuring", new Callback(DisableLuring));
		Messenger.AddListener("ShowMonsterArrows", new Callback(ShowArrow));
		Messenger.AddListener("HideMonsterArrows", new Callback(HideArrow));
		Messenger.AddListener("StartUnwrapAnimation", new Callback(SpeechClick));
		Messenger.AddListener("OpenStore", new Callback(OnStoreOpen));
		Messenger.AddListener("ClosedStore", new Callback(OnStoreClose));
		Messenger.AddListener("OpenPhoto", new Callback(OnStoreOpen));
		Messenger.AddListener("ClosedPhoto", new Callback(OnStoreClose));
		// Every handler is registered per instance, so each live monster reacts to these
		// hotel-wide messages on its own.
		Messenger.AddListener<int>("GetLobbyQueueCount", new Callback<int>(GetLobbyQueueCount));
	}

	void OnStoreOpen()
	{
		// The skeleton animation stays frozen while the store or photo screen is open.
		if(anim != null)
		{
			anim.enabled = false;
		}
	}

	void OnStoreClose()
	{
		if(anim != null)
		{
			anim.enabled = true;
		}
	}

	void LateUpdate()
	{
		// State logic runs in LateUpdate, after the other per-frame updates.
		state.Update(this);
	}

	void OnIsolateStart(GameObject iso)
	{
		isolated = iso;
	}

	void OnIsolateEnd(GameObject iso)
	{
		isolated = null;
	}

	bool selectedOccupiedRoom = false;
	void OnSelectedRoom()
	{
		selectedOccupiedRoom = true;
	}

	void OnDeselectedRoom()
	{
		selectedOccupiedRoom = false;
	}

	void OnFocusRoom()
	{
		foreach(Renderer r in progressRenderers)
		{
			if(r)
			{
				r.enabled = false;
			}
		}
	}

	void OnUnfocus()
	{
		foreach(Renderer r in progressRenderers)
		{
			if(r)
			{
				r.enabled = true;
			}
		}
	}

	void OnEnable()
	{
		Invoke("ResizeCollider", CRITICAL_HIT_CHANCE);
	}

	public void SetState(HotelMonsterState.Base newState)
	{
		// The old state's Exit runs before the new state's Enter, so cleanup from one state comes
		// before setup of the next.
		state.Exit(this);
		state = newState;
		state.Enter(this);
	}

	public void SetAnimationChain(string animName1, string animName2)
	{
		sb.Length = 0;
		sb.AppendFormat("{0}_{1}", monsterName, animName1);
		anim.state.SetAnimation(0, sb.ToString(), false);
		sb.Length = 0;
		sb.AppendFormat("{0}_{1}", monsterName, animName2);
		anim.state.AddAnimation(0, sb.ToString(), true, 0.0f);
	}

	public void Tap()
	{
		// Taps are only acted on when the base UI layer is active.
		if(UIElement.OnBaseUILayer)
		{
			if(data.special)
			{
				Messenger.Broadcast("TapSpecial");
			}
			else
			{
				// Capitalises the first letter of data.name for a per-monster event. "buddy"
				// broadcasts "TappedBuddyMonster" and then the generic "TappedMonster".
				string capName = char.ToUpper(data.name[0]) + data.name.Substring(1);
				Messenger.Broadcast(string.Format("Tapped{0}Monster", capName));
				Messenger.Broadcast("TappedMonster");
			}

			state.Click(this);
		}
	}

	/// <summary>
	/// Routes a click. With a room selected, a monster inside a room just forwards the click, and
	/// an outside monster deselects the room first when the hotel is in RoomSelected. Without a
	/// selection, a checking-out monster is handled by RoomSelect. Every other case falls through
	/// to hiding the callout and Tap.
	/// </summary>
	public void OnClick()
	{
		if(selectedOccupiedRoom)
		{
			if(hotelRoom)
			{
				state.Click(this);
				return;
			}

			if(Messenger.Request<HotelState>("GetCurrentState") == HotelState.RoomSelected)
			{
				Messenger.Broadcast("DeselectCurrentRoom");
				Messenger.Broadcast("TappedMonster");
				state.Click(this);
				return;
			}
		}
		else if(state.IsCheckingOut)
		{
			state.RoomSelect(this);
			return;
		}

		state.HideCallout(this);
		Tap();
	}

	public virtual void OpenSpeechBubble(int lureCost)
	{
		float time = 5.0f;

		// A monster flagged for luring turns into a lure target. It gets a "Room" requirement with
		// no parameter, and its bubble stays up for 60 seconds instead of 5.
		if(lureNext)
		{
			streetType = StreetType.LURE;
			RequirementData reqData = DatabaseAsset<RequirementData>.Get("Room");
			RoomRequirements.Base roomReq = reqData.Create(RequirementData.NO_PARAM);
			AddRequirement(roomReq);
			time = 60f;
		}

		if(streetType == StreetType.RANDOM)
		{
			// monster tapped
			++quoteIndex;
			// Steps through the quote pool and wraps around. With 4 quotes, index 3 becomes 4 % 4
			// = 0.
			quoteIndex = quoteIndex % quotePool.Count;
			speechBubbleText = quotePool[quoteIndex].Localize();
		}

		if(streetType == StreetType.LURE)
		{
			Messenger.Broadcast("LureableMonsterTapped");
			// The lure bubble text depends on the lobby. An unfinished lobby asks for an upgrade,
			// and disabled luring or a full queue reports a full lobby. Only otherwise does the
			// text come from the requirements.
			if(Messenger.Request<BuildState>("Get_LobbyBuildState") != BuildState.COMPLETE)
			{
				Text = string.Format("LureLobbyUpgrade".Localize(), Messenger.Request<string, string>("GetString", "HotelName"));
			}
			else if(!luringEnabled || Messenger.Request<bool>("IsQueueFull"))
			{
				Text = string.Format("LureLobbyFull".Localize(), Messenger.Request<string, string>("GetString", "HotelName"));
			}
			else
			{
				SetQuoteFromRequirements();
			}
		}

		Messenger.Broadcast("SpeechBubble", new SpeechBubble.Info()
		{
			transform = speechAnchor,
	 		text = speechBubbleText,
			time = time,
	 		lure = streetType == StreetType.LURE && luringEnabled,
			tapMessage = "SpeechClick",
			lureMessage = "Lure",
	 		canDismiss = true,
			cost = lureCost,
		});
	}

	public virtual void Comment(string comment)
	{
		Messenger.Broadcast("SpeechBubble", new SpeechBubble.Info()
		{
			transform = speechAnchor,
			text = comment,
			time = COMMENT_TIME,
			lure = false,
			tapMessage = "SpeechClick",
			lureMessage = "Lure",
			canDismiss = true,
		});
		ActivateProgressBar(false);
	}

	public void SpeechClick()
	{
		state.SpeechClose(this);
	}

	/// <summary>
	/// This only turns the bar on, and only when a RealTimer is present and enabled and the
	/// duration is not ignored.
	/// </summary>
	public void ActivateProgressBar(bool on)
	{
		if(on && gameObject != null)
		{
			RealTimer timer = gameObject.GetComponent<RealTimer>();
			if(timer && timer.enabled && !ignoreDuration)
			{
				progressBar.gameObject.SetActive(on);
			}
		}
	}

	public virtual void ReachedDestination()
	{
		// What happens on arrival depends on the street role. Check-in walkers join the queue,
		// terminal walkers stay put, and every other walker leaves its state and is recycled.
		if(streetType == StreetType.CHECK_IN)
		{
			SetState(new HotelMonsterState.InQueue());
		}
		else if(streetType == StreetType.TERMINAL)
		{
			// Stop at lure terminal and wait endlessly for customer arrival
		}
		else
		{
			state.Exit(this);
			this.Recycle();
		}
	}

	public void Lure()
	{
		state.Lure(this);
	}

	public void MoveUp()
	{
		state.MoveUp(this);
	}

	public void OnQueueFilled()
	{
		// When the queue fills, a lure target goes back to being an ordinary street walker with a
		// random quote.
		if(streetType == StreetType.LURE)
		{
			streetType = StreetType.RANDOM;
			SetRandomQuote();
		}
	}

	public void GetLobbyQueueCount(int lobbyCount)
	{
		currentLobbyCount = lobbyCount;
	}

	public override void SetSortingOrder(int order)
	{
		base.SetSortingOrder(order);

		// Because RefreshSortingOrder() is overriden to noop
		if(hotelRoom == null)
		{
			foreach(Renderer renderer in callout.GetComponentsInChildren<Renderer>())
			{
				renderer.sortingOrder = order;
			}
			calloutText.sortingOrder = order + 1;
		}
	}

	public override void AutoSetSortingOrder()
	{
		state.SetSortingOrderBasedOnState();
	}

	public bool IsHungry
	{
		get
		{
			return state.IsHungry;
		}
	}

	public int RemainingMinutesAfterService
	{
		get
		{
			return state.RemainingMinutesAfterService;
		}
	}

	public virtual void CheckInto(OccupiableRoom room, bool shouldReward = true, HungerState hungerState = null)
	{
		List<string> possibleVoiceLines = new List<string>();

		buildableRoom = room;
		HotelRoom hr = room as HotelRoom;
		room.Occupant = this;
		duration = TimeSpan.FromSeconds(room.roomData.stayTime);
		// The collider is off while the monster is in a room, and ExitHotel turns it back on.
		GetComponent<Collider2D>().enabled = false;
		mission = null;
		if(Messenger.Request<bool>("IsHome"))
		{
			ActivateProgressBar(true);
		}

		SetSortingOrder(room.BaseSortingOrder + MAX_HAPPINESS);

		if(shouldReward)
		{
			if(hr)
			{
				// Check for Room Furnishing artifacts
				int durationPercentage = 0;
				// Duration artifact percentages from all furniture in the room are added together.
				// A 3600-second stay is 60 minutes, so with artifacts totalling 25 the stay drops
				// by 15 minutes to 45.
				foreach(HotelFurniture furn in hr.Furniture)
				{
					FurnitureData furnData = DatabaseAsset<FurnitureData>.Get(furn.key);
					if(furnData.artifact == ArtifactType.Duration)
					{
						durationPercentage += Int32.Parse(furnData.artifactParameter);
					}
				}

				if(durationPercentage > 0)
				{
					float minsBefore = (float)duration.TotalMinutes;
					float percentage = durationPercentage/100.0f;
					float durationReduced = minsBefore * percentage;
					duration = duration.Subtract(TimeSpan.FromMinutes(durationReduced));
					DisableLogging.Logger.Log(string.Format("Minutes before: {0}, discount: {1}, after: {2}", (int)minsBefore, durationPercentage, (int)duration.TotalMinutes));
				}
			}
			if(data.custom)
			{
				if(Requirements.Any())
				{
					RoomRequirements.Base req = Requirements.FirstOrDefault();
					inPreferredRoom = false;
					// Only the first requirement is checked. A room index, the paint colour's
					// index, or any furniture theme index equal to the requirement parameter
					// counts as the preferred room.
					switch (req.data.key)
					{
					case "Room":
						if(req.parameter == room.roomData.index)
						{
							inPreferredRoom = true;
						}
						break;
					case "Paint":
						// The "Paint" case only applies when the room is a HotelRoom.
						if (hr)
						{
							int paint = DatabaseAsset<PaintColourData>.Get(hr.paintColour).index;
							if (req.parameter == paint)
							{
								inPreferredRoom = true;
							}
						}
						break;
					case "Theme":
						foreach (HotelFurniture furniture in room.GetComponentsInChildren<HotelFurniture>())
						{
							if (furniture.ThemeData.index == req.parameter)
							{
								inPreferredRoom = true;
								break;
							}
						}
						break;
					}

					if(inPreferredRoom)
					{
						possibleVoiceLines.Add("Favored");
					}
					else
					{
						possibleVoiceLines.Add("Unfavored");
					}
				}
			}
		}

		// The CheckedIn state has to be in place before EnterRoom so that later state calls see a
		// checked-in monster. The hunger state passed in is carried over.
		SetState(new HotelMonsterState.CheckedIn(hungerState));

		EnterRoom(shouldReward);

		emoticon.transform.parent = room.transform;
		emoticon.transform.localScale = Vector3.zero;
		emoticon.transform.localPosition = new Vector2(room.width / 6, room.height / 6);

		progressBar.transform.parent = room.transform;
		progressBar.transform.localPosition = new Vector2(-room.width / 6, -room.height / 6);
		ActivateProgressBar(true);

		room.Refresh(!shouldReward);

		if(shouldReward)
		{
			// Dirtiness picks the voice line: 0 is Clean, 1–2 is DirtLow, from 3 up to below
			// MAX_DIRTINESS is DirtMedium, and anything higher is DirtHigh.
			if(room.dirtiness == 0)
			{
				possibleVoiceLines.Add("Clean");
			}
			else if(room.dirtiness < 3)
			{
				possibleVoiceLines.Add("DirtLow");
			}
			else if(room.dirtiness < OccupiableRoom.MAX_DIRTINESS)
			{
				possibleVoiceLines.Add("DirtMedium");
			}
			else
			{
				possibleVoiceLines.Add("DirtHigh");
			}

			if(hr)
			{
				// Room currency generation restarts from zero for the new stay.
				hr.collected = 0;
				hr.lastCollect = 0.0f;
				hr.BeginGeneration();
			}

			Messenger.Broadcast<HotelMonster>("LeftLobbyQueue", this);

			var analyticsParams = new Dictionary<string, string>
			{
				{"Key", data.key}
			};
			if(data.custom == false)
			{
				Messenger.Broadcast("CheckedInVIP");
				Messenger.Broadcast<HotelMonster>("VipCheckedIn", this);
				VipData vipData = DatabaseAsset<VipData>.Get(data.vipKey);
				// Non-custom VIPs make a luggage comment, except for the "ella" key.
				if(data.key != "ella")
				{
					RoomCommentData luggageComment = DatabaseAsset<RoomCommentData>.Get(vipData.luggageComment);
					Comment(luggageComment.GetRandom());
				}

				if(vipData.checkinType == VipCheckInType.Timed)
				{
					Messenger.Broadcast("CheckedInTimedVIP");
				}
				else
				{
					Messenger.Broadcast("CheckedInRegularVIP");
				}

				Messenger.Broadcast<string, Dictionary<string, string>, bool>("LogAnalyticEvent", "VIP_CHECKIN", analyticsParams, false);
			}
			else
			{
				Messenger.Broadcast<string, Dictionary<string, string>, bool>("LogAnalyticEvent", "MONSTER_CHECKIN", analyticsParams, false);
			}
			Messenger.Broadcast("CheckIn");
			room.Save(true);
			// The monster fades in from transparent to opaque over half a second on its shared
			// sequence.
			anim.skeleton.A = 0.0f;
			sequence.Append(DOTween.To(() => anim.skeleton.A, x => anim.skeleton.A = x, 1.0f, 0.5f));
			sequence.Play();
		}
		else
		{
			anim.skeleton.A = 1.0f;
		}

		Messenger.Broadcast<HotelMonster>("CheckedIn", this);
		RefreshSortingOrder();
	}

	bool showingHappyFace = false;
	bool happyFaceQueued = false;
	public void ShowHappyFace()
	{
	}

	/// <summary>
	/// Pops the emoticon in with a bounce, holds it for 3 seconds and shrinks it away. A request
	/// queued while it was showing replays the cycle before showingHappyFace is cleared.
	/// </summary>
	IEnumerator HappyFace()
	{
		emoticon.transform.localScale = Vector3.zero;
		Tweener t = DOTween.To(() => emoticon.transform.localScale, x => emoticon.transform.localScale = x, Vector3.one, 0.5f);
		t.SetEase(Ease.OutBounce);
		yield return new WaitForSeconds(3.0f);
		var u = DOTween.To(() => emoticon.transform.localScale, x => emoticon.transform.localScale = x, Vector3.zero, 0.5f);
		u.SetEase(Ease.InBounce);
		yield return u.WaitForCompletion();

		if(happyFaceQueued)
		{
			happyFaceQueued = false;
			yield return StartCoroutine(HappyFace());
		}

		showingHappyFace = false;
	}

	public void ReserveRoom(HotelRoom room)
	{
		// Links the room and the monster and marks the room reserved, without entering the
		// CheckedIn state.
		buildableRoom = room;
		room.Occupant = this;
		room.SetReserved();
	}

	public void Feed(MealData meal)
	{
		state.Feed(this, meal);
	}

	public void AcceptMission()
	{
		state.AcceptMission(this);
	}

	public void DeclineMission()
	{
		state.DeclineMission(this);
	}

	public bool RoomSelect()
	{
		return state.RoomSelect(this);
	}

	public void HideCallout()
	{
		state.HideCallout(this);
	}

	public void ShowCallout()
	{
		state.ShowCallout(this);
	}

	public void TryDance()
	{
		if(gameObject.activeInHierarchy)
		{
			StartCoroutine(DoDance());
		}
	}

	IEnumerator DoDance()
	{
		// Random.Range with int bounds excludes the maximum, so there are 2 to 4 dances. With 3,
		// "happy" plays twice on its own, then once more chained into walking or idle.
		int dances = UnityEngine.Random.Range(2, 5);
		float time = 0.0f;
		int loops=0;
		Pause(true);

		while(loops < (dances - 1))
		{
			SetAnimation("happy", false);
			time = anim.state.GetCurrent(0).animation.duration;
			++loops;
			yield return new WaitForSeconds(time);
		}
		SetAnimationChain("happy", walking ? "walking" : "idle");
		// Waits the duration of the last happy clip measured in the loop before the monster is
		// unpaused.
		yield return new WaitForSeconds(time);
		Pause(false);
	}

	public void Happy()
	{
		string animName = string.Format("{0}_happy", monsterName);
		// Checks the clip exists for this skeleton before chaining, so a monster without it only
		// logs a warning. Angry and Surprise follow the same pattern.
		if(anim.skeleton.Data.FindAnimation(animName) != null)
		{
			SetAnimationChain("happy", walking ? "walking" : "idle");
		}
		else
		{
			DisableLogging.Logger.LogWarning(name + " does not have a Happy animation");
		}
	}

	public void Angry()
	{
		string animName = string.Format("{0}_mad", monsterName);
		if(anim.skeleton.Data.FindAnimation(animName) != null)
		{
			SetAnimationChain("mad", walking ? "walking" : "idle");
		}
		else
		{
			DisableLogging.Logger.LogWarning(name + " does not have an Angry animation");
		}
	}

	public void Surprise()
	{
		string animName = string.Format("{0}_surprise", monsterName);
		if(anim.skeleton.Data.FindAnimation(animName) != null)
		{
			SetAnimationChain("surprise", walking ? "walking" : "idle");
		}
		else
		{
			DisableLogging.Logger.LogWarning(name + " does not have a Surprise animation");
		}
	}

	public void TryCheckOut()
	{
		// A monster already checking out leaves at once. Otherwise the player is asked to confirm
		// a speed-up at the timer's hard-currency cost, and AcceptCheckOut is the callback.
		if(state.IsCheckingOut)
		{
			CheckOut();
		}
		else
		{
			Messenger.Broadcast("ConfirmPopup", 
			    new ConfirmInfo()
				{
					showFree = true,
					hard = GetComponent<RealTimer>().SpeedUpCost,
					title = "ConfirmSpeedUp".Localize(), 
					desc = "ConfirmSpeedUpDesc".Localize(),
					icon = "Hourglass_icon",
					callback = new EventDelegate.Callback(AcceptCheckOut),
				});
		}
	}
		
	public virtual void AcceptCheckOut()
	{
		if(state.IsCheckingOut)
		{
			CheckOut();
		}
		else
		{
			// Skipping the stay zeroes the timer and duration, speeds up room generation and saves
			// the room before the CheckingOut state begins. The hunger flag is carried into that
			// state.
			Messenger.Broadcast("DeselectCurrentRoom");
			RealTimer timer = GetComponent<RealTimer>();
			timer.enabled = false;
			timer.startTime = DateTimeOffset.MinValue;
			duration = TimeSpan.FromSeconds(0.0);
			hotelRoom.SendMessage("AccelerateGeneration", SendMessageOptions.DontRequireReceiver);
			hotelRoom.Save(false);

			SetState(new HotelMonsterState.CheckingOut(IsHungry));
			HotelState ms = Messenger.Request<HotelState>("GetCurrentState");
			// While rooms are being fused, the check-out finishes right away instead of waiting.
			if(ms == HotelState.FusingRooms)
			{
				CheckOut();
			}
		}
	}

	public virtual void CheckOut()
	{
		HotelState ms = Messenger.Request<HotelState>("GetCurrentState");
		// Check-out only happens in these hotel states. The critic-room check at the end runs in
		// all states.
		if(ms == HotelState.Normal || ms == HotelState.RoomSelected || ms == HotelState.FusingRooms || ms == HotelState.BuildingFacades)
		{
			Messenger.Broadcast("CheckedOutIntensity", hotelRoom.Occupant.data);
			if(data.custom == false)
			{
				Messenger.Broadcast("CheckOutVIP");
			}
			Messenger.Broadcast("CheckOut");
			if(HotelCritic.InProgress)
			{
				Messenger.Broadcast("CriticCheckOut", hotelRoom as HotelRoom);
			}

			// Custom monsters use the fixed 50% mess chance, and VIPs use their own. Mess is added
			// only when a housekeeping room exists.
			float messChance = data.custom ? MESS_CHANCE : data.messChance;
			if(UnityEngine.Random.value < messChance && Messenger.Request<bool, string>("HasRoom", "houseKeeping"))
			{
				hotelRoom.AddMess();
			}

			Messenger.Broadcast("SpawnFloatToUI", FloatToUI.Type.XP, hotelRoom.roomData.checkoutXp, "level_star", gameObject);
			int level = Messenger.Request<int>("Get_Level");
			// From level 3, any check-out can drop a "buddy" guestbook token until that guestbook
			// is complete. A checking-out "buddy" can also drop a "jack" token.
			if(level >= 3)
			{
				Guestbook.Progress progress = Messenger.Request<Guestbook.Progress, string>("GetGuestbookProgress", "buddy");
				if(progress.IsComplete == false)
				{
					Messenger.Broadcast("SpawnGuestbookTokenForMonster", "buddy", gameObject);
				}
			}

			if(data.key == "buddy")
			{
				Guestbook.Progress progress = Messenger.Request<Guestbook.Progress, string>("GetGuestbookProgress", "jack");
				if(progress.IsComplete == false)
				{
					Messenger.Broadcast("SpawnGuestbookTokenForMonster", "jack", gameObject);
				}
			}

			if(data.custom == false)
			{
				// Clears only the bit with value 2 in the visit flags and keeps the rest. 7
				// becomes 5.
				int visits = data.Visits & ~(1 << 1);
				data.Visits = visits;
			}
			// Currency is collected before the occupant is cleared, and the room is refreshed and
			// saved afterwards. The emoticon and progress bar are re-parented to the monster and
			// hidden, because CheckInto parented them to the room.
			hotelRoom.SendMessage("CollectCurrency", SendMessageOptions.DontRequireReceiver);
			hotelRoom.Occupant = null;
			Messenger.Broadcast("CheckedOut", this);
			Messenger.Broadcast("DyGM_CheckOut");
			hotelRoom.Refresh(true);
			hotelRoom.Save(true);
			hotelRoom.SetAnimation("idle_idle");
			buildableRoom = null;
			emoticon.transform.parent = transform;
			emoticon.gameObject.SetActive(false);
			progressBar.transform.parent = transform;
			progressBar.gameObject.SetActive(false);
			kitchenMenu = null;
			wantsRareMeal = false;

			float fadeTime = 2.0f;
			KillTween();
			walkTween = DOTween.To(() => anim.skeleton.A, x => anim.skeleton.A = x, 0.0f, fadeTime);
			walkTween.SetEase(Ease.Linear);
			// Speed-based tweening makes fadeTime a rate of alpha per second, so fading from full
			// opacity takes about half a second.
			walkTween.SetSpeedBased();
			walkTween.OnComplete(() =>
				{
					walkTween.Kill(false);
		            // Once faded out, the monster reappears at the lobby elevator, one unit lower
		            // if the lobby is unfinished. It fades back in over 2 seconds, idles, and
		            // calls ExitHotel when its move timer fires.
		            transform.position = GameObject.Find("Lobby/Elevator").transform.position;
					if(Messenger.Request<BuildState>("Get_LobbyBuildState") != BuildState.COMPLETE)
					{
						transform.position += new Vector3(0.0f, -1.0f, 0.0f);
					}
					DOTween.To(() => anim.skeleton.A, x => anim.skeleton.A = x, 1.0f, fadeTime);

					SetAnimation("idle", true);
					moveTimer.Initialize(TimeSpan.FromSeconds(fadeTime), ExitHotel);
					WalkSpeed = 1.0f;
				});
		}

		if(HotelCritic.InProgress)
		{
			Messenger.Broadcast("CheckForCriticRoom");
		}
	}

	public void ExitHotel()
	{
		ExitHotel(null);
	}

	public virtual void ExitHotel(RealTimer rt)
	{
		MonsterSpawner spawn = GameObject.Find("MonsterSpawner").GetComponent<MonsterSpawner>();
		transform.parent = GameObject.Find("CheckedOut").transform;
		SetAnimation("walking", true);
		walkTween.Kill(false);
		Vector3 temp = new Vector3(transform.position.x, spawn.transform.position.y, 0.0f);
		Vector3 endPos;
		// Picks one side of the street. The target x is the current x plus the spawn area width,
		// or the negation of that.
		if(UnityEngine.Random.Range(0, 100) > BASE_HAPPINESS)
		{
			endPos = new Vector3(temp.x + spawn.spawnArea.x, temp.y, 0.0f);
		}
		else
		{
			endPos = new Vector3(-(temp.x + spawn.spawnArea.x), temp.y, 0.0f);
		}
		streetType = StreetType.RANDOM;
		anim.skeleton.flipX = true;

		// The monster re-enters the street as an ordinary walker. It is clickable again and has a
		// fresh random quote.
		SetState(new HotelMonsterState.Walking(endPos));
	
		GetComponent<Collider2D>().enabled = true;
		SetRandomQuote();
	}

	public void MoveToDoor()
	{
		KillTween();
		hotelRoom.SetAnimation("occupied_enter");
		StartCoroutine(StartMoveToDoor(1.0f));
	}

	IEnumerator StartMoveToDoor(float secs)
	{
		yield return new WaitForSeconds(secs);
		WalkToDoor();
	}

	public void EnterRoom(bool startWalking, BuildableRoom room = null)
	{
		if(room == null)
		{
			room = hotelRoom;
		}

		if(room == null)
		{
			return;
		}

		// The monster is placed at waypoint 0, so walking starts toward waypoint 1.
		currentWaypoint = 1;
		SetWayPoints(room.waypoints);

		KillTween();

		Vector3 pos = Waypoint[0].position;
		pos.y += anim.GetComponent<Renderer>().bounds.size.y * COMMENT_CHANCE;
		transform.position = pos;

		if(startWalking)
		{
			hotelRoom.SetAnimation("occupied_enter");
			SetAnimation("walking", true);
			pos = Waypoint[1].localPosition;
			pos.y += anim.GetComponent<Renderer>().bounds.size.y * COMMENT_CHANCE;
			// Scales the monster to full size over 1.25 seconds, then walks to waypoint 1 at a
			// fixed speed. On arrival it idles and starts wandering a second later.
			emptyTween = DOTween.To(() => transform.localScale, 
			                        x => transform.localScale = x, 
			                        Vector3.one, 
			                        1.25f)
				.OnComplete(() => 
				{
					SetAnimation("walking", true);
					walkTween = DOTween.To(() => transform.localPosition, 
					                       x => transform.localPosition = x, 
					                       pos, 
					                       0.5f)
						.SetSpeedBased(true)
						.SetEase(Ease.Linear)
						.OnComplete(() =>
							{
								// On entering, a custom monster has a 40% chance to comment. The
								// comment comes from the room-type pool for an amenity, or from
								// the hotel room's own comment otherwise. Service rooms never get
								// one.
								if(data.custom && room.roomData.tag != "service" && UnityEngine.Random.value < COMMENT_CHANCE)
								{
									if(room.roomData.isamenity)
									{
										RoomCommentData rcd = DatabaseAsset<RoomCommentData>.Get(room.roomData.key);
										Comment(rcd.GetRandom());
									}
									else
									{
										Comment(hotelRoom.GetComment());
									}
								}
								SetAnimation("idle", true);
								hotelRoom.SetAnimation("occupied_idle");
								walking = false;
								moveTimer.Initialize(TimeSpan.FromSeconds(1), Wander);
							});
				});
		}
		else
		{
			// Without an entry walk, the monster starts wandering right away.
			Wander(null);
		}
	}

	public void BloopCallout(bool show)
	{
		callout.GetComponent<Collider2D>().enabled = show;
		calloutBloop.enabled = show;
		monsterBloop.enabled = show;

		if(show)
		{
			// Weird bug where child background and icon stop rendering, calling SetActive(false) and SetActive(true) again and it re-gets rendered correctly
			callout.SetActive(false);
			callout.SetActive(true);
		}

		// Shown callouts grow to full size at a higher offset, and hidden ones shrink to zero. The
		// callout object is only deactivated after the hide tween ends.
		Vector3 endVal = show ? Vector3.one : Vector3.zero;
		float yOffset = show ? 1.49f : 0.5f;
		Transform trans = callout.transform;
		if(trans != null)
		{
			// Kills the callout's running tweens by id first, so quick show and hide calls don't
			// run against each other.
			trans.DOKill(false);
			DOTween.To(() => trans.localScale, s => trans.localScale = s, endVal, 0.15f).SetId(trans)
				.OnComplete(() => 
					{
						if(!show)
						{
							callout.gameObject.SetActive(show);
						}
					});
			DOTween.To(() => trans.localPosition, p => trans.localPosition = p, new Vector3(0.15f, yOffset, -5.0f), 0.15f).SetId(trans);
		}
	}

	void SetAnimationTimeScale(float s)
	{
		anim.timeScale = s;
	}

	public static List<TimerInfo> checkedInMonsters;
	public static void ScheduleLocalNotifications()
	{
		string notificationSetting = Messenger.Request<string>("Get_NotificationSetting");
		// Outside the "Default" setting, each pending check-out gets its own notification, except
		// the one with the most time left, which gets an "all monsters" notice. With 100, 200 and
		// 300 seconds left, the first two get individual alerts and the third gets the combined
		// one. A single monster always gets an individual alert, and every old key is unscheduled
		// first.
		if(notificationSetting != "Default")
		{
			TimerInfo max = null;
			
			if(checkedInMonsters.Count > 0)
			{
				max = checkedInMonsters.OrderByDescending(m => m.RemainingSeconds).ToList().FirstOrDefault();
			}

			foreach(TimerInfo info in checkedInMonsters)
			{
				if(info.RemainingSeconds > 0)
				{
					// This compares by reference. When several monsters share the largest time,
					// only the first one in sort order counts as the maximum.
					bool hasMoreTime = (max == info) == false;
					Messenger.Broadcast("UnscheduleLocalNotification", info.notificationKey);
					if(hasMoreTime || checkedInMonsters.Count == 1)
					{
						string text = string.Format("NotificationMonsterCheckout".Localize(), info.name);
						info.notificationKey = Messenger.Request<int, string, float, bool>("ScheduleLocalNotification", text, info.RemainingSeconds, checkedInMonsters.Count == 1);
					}
					else if(max != null)
					{
						info.notificationKey = Messenger.Request<int, string, float, bool>("ScheduleLocalNotification", "NotificationAllMonstersCheckout".Localize(), info.RemainingSeconds, true);
					}
				}
			}
		}
		else
		{
			Messenger.Broadcast("ScheduleLocalNotificationsConsolidated");
		}
	}

	public static float TimeToAllCheckout()
	{
		if(checkedInMonsters.Count > 0)
		{
			// Returns the longest remaining stay in seconds, or 0 when no monsters are checked in.
			TimerInfo max = checkedInMonsters.OrderByDescending(m => m.RemainingSeconds).ToList().FirstOrDefault();
			return max.RemainingSeconds;
		}
		return 0;
	}

	static void EnableLuring()
	{
		luringEnabled = true;
	}

	static void DisableLuring()
	{
		luringEnabled = false;
	}

	void ShowArrow()
	{
		state.ShowArrow(this);
	}

	void HideArrow()
	{
		state.HideArrow(this);
	}

	void ActuallyRecycle()
	{
		// Clears everything under the "Animation" child and stops all tweens before returning the
		// object to the pool.
		NGUITools.DestroyChildren(transform.FindChild("Animation"));
		KillTween();
		this.Recycle();
	}

	void ResetLocalPosition()
	{
		transform.localPosition = Vector3.zero;
	}

	public virtual void PaintRequestComplete(bool correctColour)
	{
	}
}
