/*
 * Turns gameplay events into an intensity score and picks a music mood from it. Listeners
 * registered in Awake adjust separate counters for queued, checked-in, checking-out, hungry and
 * messy-room load, and each counter handler then calls Calculate. Calculate compares the counters'
 * sum with half of a maximum built from level and room base values. Nothing is computed until
 * DGMStartMusic runs Init. Mood changes go out through SetMood, and a coroutine holds a switch
 * until the current mood has played for MIN_MOOD_PLAY_TIME seconds, as timed in Update.
 */
using UnityEngine;
using System.Collections;
using DarkTonic.MasterAudio;
using System.Collections.Generic;

public class IntensityCalculator : MonoBehaviour
{
	public const int MIN_INTENSITY_LEVEL = 4;

	public const int BASE_MONSTER = 3;
	public const int CHECK_IN_MONSTER = 6;
	public const int CHECK_OUT_MONSTER = 5;
	public const int FOOD_REQUEST = 3;
	public const int CLEAN_REQUEST = 2;

	/// <summary>
	/// Level 3 gives levelIntensity 36.
	/// </summary>
	public const int BASE_LEVEL_INTENSITY = 12;

	public const int MIN_MOOD_PLAY_TIME = 35;
	
	public int MAX_INTENSITY;

	public int maxIntensity;
	public int thresh;
	public int currentIntensity;

	public int roomBaseIntensity;
	public int roomOtherIntensity;
	public int queuedMonsterIntensity;
	public int vipQueuedMonsterIntensity;
	public int checkOutIntensity;
	public int checkedInIntensity;
	public int levelIntensity;
	public int messyIntensity;
	public int hungryIntensity;

	public DynamicMusicController.MusicMood currentMood;
	private DynamicMusicController.MusicMood oldMood;

	public bool inMoodForMinTime;
	public float moodElapsedTime;

	/// <summary>
	/// Non-null while a TrySwitchMood run is pending; Calculate leaves currentMood alone during
	/// that time.
	/// </summary>
	private Coroutine switchCo;

	/// <summary>
	/// Stays false until Init runs, so any earlier Calculate call returns at once.
	/// </summary>
	private bool active;

	void Awake()
	{
		//Listen for monsters and rooms
		Messenger.AddListener<MonsterData>("SetMonsterIntensity", SetMonsterIntenseStat);
		Messenger.AddListener<MonsterData>("AddQueuedMonsterIntensity", AddQueuedMonster);
		Messenger.AddListener<MonsterData>("AddCheckOutMonsterIntensity", AddCheckOutIntensity);
		Messenger.AddListener<MonsterData>("AddCheckedInMonsterIntensity", AddCheckedInIntensity);
		Messenger.AddListener<MonsterData>("CheckedOutIntensity", MonsterCheckedOut);
		Messenger.AddListener<MonsterData>("CheckInIntensity", MonsterCheckedIn);
		Messenger.AddListener<RoomData>("AddMessyIntensity", AddMessyRoomIntensity);
		Messenger.AddListener<RoomData>("MessyRoomCleaned", MessyRoomCleaned);
		Messenger.AddListener<MonsterData>("AddHungryMonsterIntensity", AddHungryMonsterIntensity);
		Messenger.AddListener<MonsterData>("MonsterFedIntensity", MonsterFedIntensity);

		Messenger.AddListener("RefreshRoomIntensity", SetRoomIntensity);

		Messenger.AddListener("DGMStartMusic",Init);

		Messenger.MarkAsPermanent("SetMonsterIntensity");
		Messenger.MarkAsPermanent("AddQueuedMonsterIntensity");
		Messenger.MarkAsPermanent("AddCheckOutMonsterIntensity");
		Messenger.MarkAsPermanent("AddCheckedInMonsterIntensity");
		Messenger.MarkAsPermanent("CheckedOutIntensity");
		Messenger.MarkAsPermanent("CheckInIntensity");

		Messenger.MarkAsPermanent("AddMessyIntensity");
		Messenger.MarkAsPermanent("MonsterFedIntensity");
		Messenger.MarkAsPermanent("MessyRoomCleaned");
		Messenger.MarkAsPermanent("AddHungryMonsterIntensity");
		Messenger.MarkAsPermanent("RefreshRoomIntensity");
		Messenger.MarkAsPermanent("DGMStartMusic");
		Messenger.AddListener("BeginLobbyUpgrade",OnLobbyUp);
		Messenger.MarkAsPermanent("BeginLobbyUpgrade");
	}

	void OnLevelWasLoaded()
	{

		// This listener is added on every level load and, unlike the listeners added in Awake, is
		// not marked permanent.
		Messenger.AddListener<int>("LevelUp",OnLevelUp);
		resetIntensity();
	}

	private void Init()
	{
		// The room and level sums are filled while active is still false, so their Calculate calls
		// return early. The single Calculate call after active is set sees both sums.
		SetRoomIntensity();

		OnLevelUp(Messenger.Request<int>("Get_Level"));

		currentMood = DynamicMusicController.MusicMood.Moderate;

		active = true;
		Calculate();
	}

	
	private void resetIntensity()
	{
		queuedMonsterIntensity = 0;
		vipQueuedMonsterIntensity = 0;
		checkOutIntensity = 0;
		checkedInIntensity = 0;
		messyIntensity = 0;
		hungryIntensity = 0;
	}
	
	private void Calculate()
	{
		if(!active)
			return;

		maxIntensity = 0;
		currentIntensity = 0;

		// Holds the mood the music controller reports right now; it is compared below to decide
		// whether to start a switch.
		oldMood = Messenger.Request<DynamicMusicController.MusicMood>("GetMood");

		maxIntensity += levelIntensity;
		maxIntensity += roomBaseIntensity;

		currentIntensity += queuedMonsterIntensity;
		currentIntensity += vipQueuedMonsterIntensity;
		currentIntensity += checkedInIntensity;
		currentIntensity += checkOutIntensity;
		currentIntensity += messyIntensity;
		currentIntensity += hungryIntensity;

		// Takes the integer half of the maximum. Level 5 (60) plus rooms worth 25 gives 85 and
		// thresh 42, so a sum of 42 or more picks Intense.
		thresh = maxIntensity/2;

		if(switchCo == null && MIN_INTENSITY_LEVEL <= Messenger.Request<int>("Get_Level"))
		{
			if(currentIntensity >= thresh)
			{
				currentMood = DynamicMusicController.MusicMood.Intense;
			}
			else
			{
				currentMood = DynamicMusicController.MusicMood.Moderate;
			}
			// When no switch is pending and the level is high enough, the chosen mood is broadcast
			// at once.
			Messenger.Broadcast<DynamicMusicController.MusicMood>("SetMood",currentMood);
		}

		if(switchCo == null && oldMood != currentMood)
		{
			// If the reported mood differs, this starts TrySwitchMood, which calls SwitchMood
			// after the minimum play time if a switch is still needed.
			switchCo = StartCoroutine(TrySwitchMood());
		}

		Messenger.Broadcast<int,int>("SetIntensityHUD",currentIntensity,thresh);
	}

	private IEnumerator TrySwitchMood()
	{
		while(moodElapsedTime < MIN_MOOD_PLAY_TIME)
		{
			yield return null;
		}
		// Each Calculate during the wait refreshes oldMood, so a mood that has already taken
		// effect is not switched again.
		if(oldMood != currentMood)
		{
			SwitchMood();
		}
		switchCo = null;
	}

	private void OnLobbyUp()
	{
		queuedMonsterIntensity = 0;
		vipQueuedMonsterIntensity = 0;

		Calculate();
	}

	private void SwitchMood()
	{
		moodElapsedTime = 0;
		inMoodForMinTime = false;
		// When called from TrySwitchMood, this stops that same coroutine. Its own clearing of
		// switchCo then never runs, so it is done here instead.
		if(switchCo != null)
			StopCoroutine(switchCo);
		switchCo = null;
		Messenger.Broadcast<DynamicMusicController.MusicMood>("SetMood",currentMood);
	}

	void Update()
	{
		// Time stops accumulating once the minimum is reached; SwitchMood resets both fields to
		// restart the count.
		if(!inMoodForMinTime)
		{
			moodElapsedTime += Time.deltaTime;
			if(moodElapsedTime >= MIN_MOOD_PLAY_TIME)
				inMoodForMinTime = true;
		}
	}

	private void SetRoomIntensity()
	{
		var rooms = Messenger.Request<List<BuildableRoom>>("GetAllRooms");
		roomBaseIntensity = 0;
		// With no room list, the base stays 0 and no recalculation happens.
		if(rooms != null)
		{
			foreach(var room in rooms)
			{
				roomBaseIntensity += room.roomData.intensity.baseIntensity;
			}
			Calculate();
		}
	}

	/// <summary>
	/// Monsters whose custom flag is set go to the plain queue and the rest to the VIP queue;
	/// MonsterCheckedIn subtracts from the same queue.
	/// </summary>
	private void AddQueuedMonster(MonsterData data)
	{
		if(data.custom)
			queuedMonsterIntensity += data.intensity.awaitingCheckIn;
		else
			vipQueuedMonsterIntensity += data.intensity.awaitingCheckIn;

		Calculate();
	}

	private void AddCheckOutIntensity(MonsterData data)
	{
		checkOutIntensity += data.intensity.awaitingCheckOut;

		// The monster's checked-in share moves to checkout. The floors at 0 here and in the
		// subtracting handlers keep unmatched events from making a counter negative.
		checkedInIntensity -= data.intensity.baseIntensity;
		if(checkedInIntensity < 0)
			checkedInIntensity = 0;
		Calculate();
	}

	private void AddCheckedInIntensity(MonsterData data)
	{
		checkedInIntensity += data.intensity.baseIntensity;
		Calculate();
	}

	private void AddMessyRoomIntensity(RoomData data)
	{
		messyIntensity += data.intensity.awaitingClean;
		Calculate();

	}

	private void AddHungryMonsterIntensity(MonsterData data)
	{
		hungryIntensity += data.intensity.requestingFood;
		Calculate();

	}

	private void MonsterCheckedOut(MonsterData data)
	{
		checkOutIntensity -= data.intensity.awaitingCheckOut;

		if(checkOutIntensity < 0)
			checkOutIntensity = 0;
		Calculate();
	}
	
	private void MonsterCheckedIn(MonsterData data)
	{
		if(data.custom)
			queuedMonsterIntensity -= data.intensity.awaitingCheckIn;
		else
			vipQueuedMonsterIntensity -= data.intensity.awaitingCheckIn;
		if(queuedMonsterIntensity < 0)
			queuedMonsterIntensity = 0;
		if(vipQueuedMonsterIntensity < 0)
			vipQueuedMonsterIntensity = 0;
		Calculate();
	}
	
	private void MessyRoomCleaned(RoomData data)
	{
		messyIntensity -= data.intensity.awaitingClean;
		if(messyIntensity < 0)
			messyIntensity = 0;
		Calculate();
	}
	
	private void MonsterFedIntensity(MonsterData data)
	{
		hungryIntensity -= data.intensity.requestingFood;
		if(hungryIntensity < 0)
			hungryIntensity = 0;
		Calculate();
	}

	private void SetMonsterIntenseStat(MonsterData data)
	{
		if(data != null)
		{
			// The rarity multiplier scales each field: a multiplier of 2 gives base 6, check-in
			// 12, check-out 10, food 6 and clean 4. This handler does not call Calculate, because
			// it only fills in data.
			int multi = DatabaseAsset<RarityData>.Get(data.rarity).intensityMultiplier;
			if(data.intensity == null)
				data.intensity = new Intensity();
			data.intensity.baseIntensity = BASE_MONSTER * multi;
			data.intensity.awaitingCheckIn = CHECK_IN_MONSTER * multi;
			data.intensity.awaitingCheckOut = CHECK_OUT_MONSTER * multi;
			data.intensity.requestingFood = FOOD_REQUEST * multi;
			data.intensity.requesingClean = CLEAN_REQUEST * multi;
		}
	}

	private void OnLevelUp(int level)
	{
		// Replaces the value rather than adding to it: level 4 sets 48.
		levelIntensity = level * BASE_LEVEL_INTENSITY;
		Calculate();
	}
}
