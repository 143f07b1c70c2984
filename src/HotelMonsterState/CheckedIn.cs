/*
 * Runs a guest monster's behaviour while it occupies a hotel room. Enter reads unlock levels,
 * binds the monster, sets up a real-time stay timer when at home, and registers Messenger
 * listeners that Exit removes. Each Update moves the progress bar and counts down a random event
 * timer. When that timer runs out and the room still allows requests, SetEvent builds a weighted
 * list of event codes and picks one. The outcome is kept in the single request field, saved
 * through the room and shown as a callout; feeding, cleaning, painting, selfies and dirtying set
 * it back to None, and TimeUp sends the monster to check out.
 */
using UnityEngine;
using DG.Tweening;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace HotelMonsterState
{
  public class CheckedIn : Idle
  {
    // Ideally the Monster GameObject would have a CheckedIn Component attached to it.
    // The issue is that the configuration for CheckedIn is so complex (since it accounts for a large deal of game logic)
    // that configuring this in the editor would be a pain.  Therefore, we instantiate this class in code, and hold
    // all of the state here.  This is slightly more dirty in terms of encapsulating state,
    // but _much_ easier in terms of the work we have to do.
    public enum Request {None, Food, Clean, Amenity, Dirty, Selfie, Paint};
    /// <summary>
    /// Stay timer component on the monster; it is only assigned in the at-home branch of Enter, and
    /// Update dereferences it only after the isHome check.
    /// </summary>
    private RealTimer timer;
    /// <summary>
    /// Scratch list refilled by each SetEvent call: every entry is an event code, and duplicate
    /// entries act as weights for the random pick.
    /// </summary>
    private BestList<int> events = new BestList<int>();
    /// <summary>
    /// The three unlock flags come from comparing the player level with room unlock levels in Enter
    /// and can only be raised later by OnPlayerLevelUp; houseKeepingBuilt is filled one frame after
    /// Enter by EndOfFramCheck.
    /// </summary>
    private bool houseKeepingUnlocked, kitchenUnlocked, travelUnlocked, houseKeepingBuilt, isHome=false;
    private Request request = Request.None;
    private bool selfiesUnlocked;
    /// <summary>
    /// True once a meal of the requested category is in stock or has been made; it decides between
    /// the Regular and Bubble callout icons.
    /// </summary>
    private bool hasRequestedMeal=false;
    private bool listeningForSelfie=false;
    /// <summary>
    /// Colour asked for by RequestPaint; RoomPainted acts only while this is non-empty and then
    /// resets it to null.
    /// </summary>
    private string paintColour;
    private int remainingMinutes=0;
    /// <summary>
    /// Monster bound in Enter, used by listener callbacks and coroutines that receive no monster
    /// argument.
    /// </summary>
    private HotelMonster me;
    private Event stayEvent;
    /// <summary>
    /// Seconds left until the next request attempt, reduced by RealTime.deltaTime in Update.
    /// </summary>
    private float timeToEvent;
    private bool eventTimerActive;
    private MealCategoryData category;
    /// <summary>
    /// Set once DirtyRoom has messed up the room; from then on SetEvent no longer offers the dirty
    /// option (code 0) for this state instance.
    /// </summary>
    private bool dirtied;
    private bool missionRequested;
    private BuildableRoom requestedAmenity;
    /// <summary>
    /// Gates CalloutCheck and SpeechClose; set by the four-argument ShowCallout and cleared when a
    /// request is resolved.
    /// </summary>
    private bool hasCallout;
    /// <summary>
    /// Handle to the delayed meal callout coroutine, so ForceRequest and Exit can stop it before it
    /// shows a stale icon.
    /// </summary>
    private Coroutine calloutRoutine;

    /// <summary>
    /// Restores a saved request by casting the stored integer to the enum, so saved values follow
    /// the enum order (None is 0, Paint is 6); Enter then re-shows the food callout if the restored
    /// value is Food.
    /// </summary>
    public CheckedIn (HungerState state = null)
    {
      if (state != null)
      {
        this.request = (Request)state.value;  
      }
      else
      {
        this.request = Request.None;
      }
    }

    public override Request CurrentRequest
    {
      get{ return this.request; }
    }

    /// <summary>
    /// Records that this state put up a callout, which CalloutCheck requires before it does
    /// anything.
    /// </summary>
    public override void ShowCallout (HotelMonster monster, string icon, Base.IconType type, string paintColour = "")
    {
      base.ShowCallout(monster, icon, type, paintColour);
      this.hasCallout = true;
    }

    /// <summary>
    /// Only checks callouts this state raised; while one is showing, the progress bar is hidden so
    /// the two do not overlap.
    /// </summary>
    public override void CalloutCheck (HotelMonster monster)
    {
      if (this.hasCallout)
      {
        base.CalloutCheck(monster);
        if (ShowingCallout)
        {
          monster.ActivateProgressBar(false);
        }
      }
    }

    /// <summary>
    /// After a speech bubble closes, the progress bar returns only when no request callout is set.
    /// </summary>
    public override void SpeechClose (HotelMonster monster)
    {
      if (!this.hasCallout)
      {
        monster.ActivateProgressBar(true);
      }
    }

    /// <summary>
    /// Every request change is followed by a save of the monster's room.
    /// </summary>
    private void SetRequest (HotelMonster monster, Request req)
    {
      request = req;
      monster.hotelRoom.Save();
    }

    // Checkers should be in order of priority, so missions should be
    //  before hunger
    private bool RequestMission (HotelMonster monster)
    {
      // Candidates are missions whose keys are not in the comma-separated saved list and which no
      // other monster is already requesting; for a saved string of a,b and missions a,b,c only c
      // qualifies. The chosen mission is flagged as requesting, which Exit clears again.
      if (travelUnlocked)
      {
        string missionsSaveString = Messenger.Request<string, string>("GetString", "Missions");
        string[] missionsSave = missionsSaveString.Split(',');
        List<MissionData> availableMissions = DatabaseAsset<MissionData>.Where(m => missionsSave.Contains(m.key) == false && !m.requesting).ToList();
        if (availableMissions.Count > 0)
        {
          ShowCallout(monster, "Icon_exclamation", Base.IconType.Regular);
          monster.ActivateProgressBar(false);
          monster.mission = Utils.GetRandom<MissionData>(availableMissions);
          monster.mission.requesting = true;
          if (monster.mission.randomCountry) monster.mission.AssignRandomCountry();
          return true;
        }
      }
      return false;
    }

    private void RequestFood (HotelMonster monster)
    {
      // update hungry monster intensity
      category = null;
      // Resets the category so a value from an earlier request cannot leak into this one.
      Messenger.Broadcast<MonsterData>("AddHungryMonsterIntensity", monster.data);

      // Master Chef selects monster favourite meal
      // Ella and custom monsters have no guestbook entry
      if (!monster.data.custom && monster.data.key != "ella")
      {
        // Guestbook monsters always ask for the category of their favourite meal.
        Guestbook.Progress progress = Messenger.Request<Guestbook.Progress, string>("GetGuestbookProgress", monster.data.key);
        MealData meal = DatabaseAsset<MealData>.Get(progress.faveMeal);
        category = DatabaseAsset<MealCategoryData>.Get(meal.category);
      }
      // Custom monsters order based on the current meal time
      else if (monster.data.key != "ella")
      {
        string mealTimes = DayCycle.MealTime;
        // From lobby level 3, sometimes grab a random meal category
        if ((UnityEngine.Random.value > 0.8f) && (Messenger.Request<int>("Get_LobbyLevel") >= 3))
        {
          category = DatabaseAsset<MealCategoryData>.GetRandom();
        }
        else
        {
          string[] split = mealTimes.Split(',');
          // Random.Range with ints excludes the upper bound, so with two comma-separated meal
          // times the index is 0 or 1.
          int ranIndex = UnityEngine.Random.Range(0, split.Length);
          category = DatabaseAsset<MealCategoryData>.Get(split[ranIndex]);
        }
      }

      // For the excluded key the category stays null and kitchenMenu keeps its previous value,
      // which RefreshMealCallout then falls back on.
      if (category != null)
      {
        monster.kitchenMenu = category.key;
      }

      monster.wantsRareMeal = false;
      int level = Messenger.Request<int>("Get_Level");
      // Rare Foods
      // lvl 7:  20%
      // lvl 8:  40%
      // lvl 9:  60%
      // lvl 10: 80%
      // All levels after 10 cycle through these chances again.
      if (level >= 7)
      {
        // Worked values: level 7 gives modLevel 0 and 0.2, level 10 gives 3 and 0.8, and level 11
        // wraps back to 0 and 0.2.
        int modLevel = (level - 7) % 4;
        float perc = (modLevel * 0.2f) + 0.2f;
        if (UnityEngine.Random.value < perc)
        {
          monster.wantsRareMeal = true;
        }
      }

      // Hit this method on the next cycle, to access the new kitchen menu monster likes.
      this.RefreshCallout();
      monster.ActivateProgressBar(false);
      SetRequest(monster, Request.Food);
    }

    private void RefreshCallout ()
    {
      if (me != null) calloutRoutine = me.StartCoroutine(RefreshMealCallout());
    }

    private IEnumerator RefreshMealCallout ()
    {
      // Waiting to the end of the frame lets SetRequest(Food) at the end of RequestFood take
      // effect before the check below.
      yield return new WaitForEndOfFrame();
      if (request == Request.Food)
      {
        // Recovers the category from the saved kitchen menu when the request was restored from
        // save or no category was picked.
        if (category == null && me.kitchenMenu != null) category = DatabaseAsset<MealCategoryData>.Get(me.kitchenMenu);
        me.kitchenMenu = category.key;
        hasRequestedMeal = DatabaseAsset<MealData>.All.Any(m => m.category == category.key && m.Quantity > 0);
        // About one time in five the monster first says a hungry comment naming the category, and
        // the callout appears three seconds later.
        if (UnityEngine.Random.value < 0.2f)
        {
          string comment = me.hotelRoom.GetCommentHungry(Utils.Localize(category.title));
          me.Comment(comment);
          yield return new WaitForSeconds(3f);
        }
        // Regular icon when a matching meal is in stock, Bubble otherwise.
        ShowCallout(me, category.icon, hasRequestedMeal ? Base.IconType.Regular : Base.IconType.Bubble);
        SetRequest(me, Request.Food);
      }
    }

    private bool RequestClean (HotelMonster monster)
    {
      // Only a dirty room produces a clean request; the RoomCleaned listener added here is removed
      // in Clean once this room reports clean. Returning false lets callers skip the request.
      if (monster.hotelRoom.dirtiness > 0)
      {
        SetRequest(monster, Request.Clean);
        Messenger.AddListener<OccupiableRoom>("RoomCleaned", Clean);
        ShowCallout(monster, "Icon_clean", Base.IconType.Bubble);
        
        return true;
      }
      return false;
    }

    private void RequestDirty (HotelMonster monster)
    {
      SetRequest(monster, Request.Dirty);
      // The request stays Dirty until DirtyRoom runs one second later, and DirtyRoom only clears
      // it when housekeeping is built.
      monster.StartCoroutine(DirtyRoom(monster, 1f));
    }

    private void GoToAmenity (HotelMonster monster, string key)
    {
      GameObject roomGO = Messenger.Request<GameObject, string>("GetRoomByKey", key);
      AmenityRoom room = roomGO.GetComponent<AmenityRoom>();
      // Hands over to the current state's GoToAmenity, which walks the monster to the door and
      // switches to OccupyingAmenity once it arrives.
      monster.State.GoToAmenity(monster, room); 
      SetRequest(monster, Request.Amenity);

      // Notify any mission listeners
      Messenger.Broadcast(string.Format("MonsterEnter{0}", room.saveKey), monster);
      HideCallout(monster);
    }

    /// <summary>
    /// Amenity, Paint and None fall through the switch and still return true. A clean request on a
    /// clean room returns false early, leaving the event timer running.
    /// </summary>
    public override bool ForceRequest(HotelMonster monster, CheckedIn.Request request, string icon = "")
    {
      switch (request)
      {
        case Request.Food:
          RequestFood(monster);
          Messenger.Broadcast("HungryMonster");
          break;
        case Request.Clean:
          if(!RequestClean(monster)) return false;
          break;
        case Request.Dirty:
          RequestDirty(monster);
          break;
        case Request.Selfie:
          RequestSelfie(monster);
          break;
      }

      if (!string.IsNullOrEmpty(icon))
      {
        // A supplied icon replaces whatever callout was pending, so the delayed meal callout is
        // stopped first to keep it from overwriting this one.
        if (calloutRoutine != null) monster.StopCoroutine(calloutRoutine);
        ShowCallout(monster, icon, Base.IconType.Bubble);
      }

      // A forced request halts random events until Feed, DirtyRoom, SelectRoom or Update restarts
      // the event timer.
      eventTimerActive = false;
      return true;
    }

    /// <summary>
    /// The one-argument overload hides the progress bar and, unlike the four-argument one, leaves
    /// hasCallout unchanged.
    /// </summary>
    public override void ShowCallout (HotelMonster monster)
    {
      base.ShowCallout(monster);
      monster.ActivateProgressBar(false);
    }

    public override void HideCallout (HotelMonster monster)
    {
      // The bar only comes back when the hotel is showing home.
      base.HideCallout(monster);
      if(HotelManager.isHome)
        monster.ActivateProgressBar(true);
    }

    public override void Enter (HotelMonster monster)
    {
      // Stops any running movement tween before this state takes control.
      monster.sequence.Kill(false);
      Messenger.Broadcast<MonsterData>("SetMonsterIntensity", monster.data);
      Messenger.Broadcast<MonsterData>("AddCheckedInMonsterIntensity", monster.data);
      Messenger.AddListener("IntenseMode", monster.TryDance);
      // me is bound before base.Enter and before any coroutine or listener can use it.
      this.me = monster;
      base.Enter(monster);
      // isHome decides whether timers and request logic run at all; away from home Update only
      // refreshes sorting.
      this.isHome = Messenger.Request<bool>("IsHome");

      int level = Messenger.Request<int>("Get_Level");
      int kitchenLvl = DatabaseAsset<RoomData>.Get ("kitchen").levelUnlocked;
      int houseKeepingLvl = DatabaseAsset<RoomData>.Get ("houseKeeping").levelUnlocked;
      int travelLvl = DatabaseAsset<RoomData>.Get("terminal").levelUnlocked;

      monster.alwaysMove = false;
      monster.anim.timeScale = 1f; // Reset it just in case one of the clone features broke
      monster.ResetReachedDoor();
      this.kitchenUnlocked = level >= kitchenLvl;
      this.selfiesUnlocked = level >= Messenger.Request<int, string>("GetIntProperty", "SelfieLevel");
      this.houseKeepingUnlocked = level >= houseKeepingLvl;
      this.travelUnlocked = level >= travelLvl;
      ((HotelRoom)monster.hotelRoom).DisableCollection ();

      // The housekeeping check is deferred one frame.
      monster.StartCoroutine(EndOfFramCheck());
      monster.mission = null;
      if(isHome)
      {
        timer = monster.GetComponent<RealTimer>();
        // A monster not yet parented to its room is moved into it, given the room's waypoints and
        // made to enter, with its move timer switched on.
        if(monster.transform.parent != monster.hotelRoom.transform)
        {
          me.transform.parent = me.hotelRoom.transform;
          me.Waypoint = me.hotelRoom.waypoints;
          me.Pause(false);
          me.RefreshSortingOrder();
          me.hotelRoom.dim.SetActive(false);
          SetSortingOrderBasedOnState();

          me.EnterRoom(true);

          me.moveTimer.IsActive = true;
        }
        else if(monster.ignoreDuration == false)
        {
          // A timed stay reuses or adds a RealTimer that calls TimeUp at the end, resumed from the
          // monster's saved timestamp, and is registered in the static checkedInMonsters list
          // before notifications are rescheduled.
          if(timer == null)
          {
            timer = monster.gameObject.AddComponent<RealTimer>();
            timer.Initialize(monster.duration, TimeUp, monster.timeStamp, true);
          }
          else
            timer.Initialize(monster.duration, TimeUp, monster.timeStamp, true);

          monster.timerInfo = new TimerInfo(monster);
          HotelMonster.checkedInMonsters.Add(monster.timerInfo);

          // Persist local notifications
          HotelMonster.ScheduleLocalNotifications();
        }
        else
        {
          // Monsters that ignore duration get a timer with no callback; it is disabled below and
          // the progress bar is hidden.
          timer = monster.gameObject.AddComponent<RealTimer>();
          timer.Initialize(monster.duration, null, null);
        }
        timer.enabled = !monster.ignoreDuration;
        if(monster.ignoreDuration)
          monster.progressBar.gameObject.SetActive(false);
        StartEventTimer(monster);
      }
      else
      {
        // Away from home the bar is hidden and no event timer is started.
        monster.ActivateProgressBar(false);
      }

      monster.anim.gameObject.layer = 12; // BG Characters

      if (!this.kitchenUnlocked || !this.travelUnlocked)
      {
        // Level-up listeners are only added while kitchen or travel is still locked; Exit
        // evaluates the same condition before removing them.
        Messenger.AddListener<int>("LevelUp", OnPlayerLevelUp);
        Messenger.AddListener<int>("FinishLobbyUpgrade", OnLobbyLevelUp);
      }

      if (monster.hotelRoom.RoomHappiness.matching > 0)
      {
        // Broadcast when the room's happiness has a positive matching score.
        Messenger.Broadcast("CheckedIntoMatched");
      }

      // VIP Mission Tracking
      if (!monster.data.custom)
      {
        VipData vip = DatabaseAsset<VipData>.Get(monster.data.vipKey);
        // Only non-custom monsters have VIP data looked up; a timed check-in type sends its own
        // tracking broadcast.
        if (vip.checkinType == VipCheckInType.Timed)
        {
          Messenger.Broadcast("CheckedInTimedVip");
        }
      }

      // Each listener registered here has a matching removal in Exit.
      Messenger.AddListener("OpenFeed", EnterFeeding);
      Messenger.AddListener("OnUnfocus", ExitFeeding);
      Messenger.AddListener("DeselectCurrentRoom", ExitFeeding);
      Messenger.AddListener<MealData>("MealMade", OnMealMade);
      Messenger.AddListener("MonsterFed", RefreshCallout);
      monster.calloutBackground.color = Color.white;
      monster.calloutBackground.SetSprite("Thought_bubble_small");
      monster.calloutStars.SetActive(false);
      // A restored food request rebuilds its callout through the end-of-frame coroutine; any other
      // request only has its callout hidden.
      if (this.request == Request.Food)
      {
        RefreshCallout();
      }
      else
      {
        HideCallout(monster);
      }
    }

    public override void SetSortingOrderBasedOnState ()
    {
      // Set this monsters depth above the hotel room DIM when they check in
      me.SetSortingOrder(me.hotelRoom.BaseSortingOrder + 1);
    }

    IEnumerator EndOfFramCheck()
    {
      yield return new WaitForEndOfFrame();
      // Records whether a housekeeping room exists, which DirtyRoom requires before it can mess up
      // the room.
      this.houseKeepingBuilt = Messenger.Request<bool, string>("HasRoom", "houseKeeping");
    }

    private void StartEventTimer (HotelMonster monster)
    {
      // The float overload of Random.Range picks a delay between the monster's current min and max
      // event times, which grow after each successful request.
      this.timeToEvent = UnityEngine.Random.Range(monster.minEventTime, monster.maxEventTime);
      eventTimerActive = true;
    }

    private void OnPlayerLevelUp (int level)
    {
      // Each check only raises a flag to true; nothing here locks a feature again.
      if (level >= DatabaseAsset<RoomData>.Get ("terminal").levelUnlocked)
      {
        this.travelUnlocked = true;
      }
      if (level >= DatabaseAsset<RoomData>.Get ("kitchen").levelUnlocked)
      {
        this.kitchenUnlocked = true;
      }
      if (level >= DatabaseAsset<RoomData>.Get ("houseKeeping").levelUnlocked)
      {
        this.houseKeepingUnlocked = true;
      }
    }

    private void OnLobbyLevelUp (int level)
    {
    }

    private void EnterFeeding ()
    {
      // only show if hungry and current hotel room is this room
      if (IsHungry && Messenger.Request<HotelRoom>("GetCurrentHotelRoom") == this.me.hotelRoom)
      {
        ShowCallout(me);
        Messenger.Broadcast("HideRoomHandles");
      }
    }

    private void ExitFeeding ()
    {
    }

    private void OnMealMade (MealData meal)
    {
      // only show if hungry and this monster wants this meal
      if (IsHungry && !hasRequestedMeal && me.kitchenMenu == meal.category)
      {
        ShowCallout(me, me.calloutIcon.CurrentSprite.name, Base.IconType.Bubble);
        hasRequestedMeal = true;
      }
    }

    public override void Exit (HotelMonster monster)
    {
      if (!this.kitchenUnlocked || !this.travelUnlocked)
      {
        Messenger.RemoveListener<int>("LevelUp", OnPlayerLevelUp);
        Messenger.RemoveListener<int>("FinishLobbyUpgrade", OnLobbyLevelUp);
      }
      // Detaches TimeUp so the stay timer cannot call back into a state that is no longer active.
      if (timer != null) timer.RemoveCallback(TimeUp);
      Messenger.RemoveListener("OpenFeed", EnterFeeding);
      Messenger.RemoveListener("OnUnfocus", ExitFeeding);
      Messenger.RemoveListener("DeselectCurrentRoom", ExitFeeding);
      Messenger.RemoveListener<MealData>("MealMade", OnMealMade);
      Messenger.RemoveListener("MonsterFed", RefreshCallout);
      Messenger.RemoveListener("IntenseMode", monster.TryDance);
      if (calloutRoutine != null) monster.StopCoroutine(calloutRoutine);

      if (monster.mission != null)
      {
        monster.mission.requesting = false;
      }

      // The selfie listener is only removed when a selfie request is still open, because OnSelfie
      // already removes it.
      if(listeningForSelfie)
      {
        Messenger.RemoveListener("FlattenedMonsterIntoPhoto", OnSelfie);
      }

    }

    public override void Update (HotelMonster monster)
    {
      //Don't bother with ai calculations if it's not home
      if(!isHome)
      {
          if(monster.walking)
              monster.RefreshSortingOrder();
          return;
      }
      if (timer.enabled)
      {
        // The bar tracks the share of the stay timer that has elapsed.
        monster.progressBar.Value = timer.PercentElapsed;
      }

      // Doing a timer for the event so I can set the process where we are taking responses to occur closer to the end of the frame.
      // This way if the room has been cleaned in the frame we left it we can change behaviour so we are leaving a clean hotel room more often.
      CalloutCheck(monster);
      if (eventTimerActive)
      {
        timeToEvent -= RealTime.deltaTime;
        // With less than a minute of stay left, no new request is started.
        if (timer.Remaining.TotalMinutes < 1)
        {
          eventTimerActive = false;
        }
        else
        {
          if (timeToEvent <= 0)
          {
            // Requests are capped per room by maxRequests and globally by CanMakeRequest. On
            // success both bounds grow by 60, so a 30–90 window becomes 90–150; otherwise a fresh
            // delay is drawn and the attempt repeats.
            if (monster.requestsMade < monster.hotelRoom.roomData.maxRequests && Messenger.Request<bool>("CanMakeRequest"))
            {
              SetEvent(monster);
              eventTimerActive = false;
              monster.minEventTime += 60;
              monster.maxEventTime += 60;
            }
            else
            {
              StartEventTimer(monster);
            }
          }
        }
      }

      //update position for animation
      if (monster.walking)
      {
          monster.RefreshSortingOrder();
      }
    }

    private void FillEvents (int e, int weight)
    {
      // A weight of zero or less adds no entries, which removes that option from the pick.
      for (int i = 0; i < weight; ++i)
      {
        events.Add(e);
      }
    }
    private void SetEvent (HotelMonster monster)
    {
      // Only a monster with no open request can start a new one; requestsMade counts the attempt
      // even if no option turns out to be available.
      if (request == Request.None)
      {
        monster.requestsMade++;
        events.Clear();

        // monster wants food during feeding frenzy
        if (monster.feedingFrenzy)
        {
          RequestFood(monster);
          Messenger.Broadcast("HungryMonster");
          return;
        }

        // NOTE: This is all hard coded, but the drop tables aren't supplying us the data we need to make this work conveniently.
        RequestWeightData profile = monster.data.requestProfile;
        // Codes: 0 dirty the room, 1 food, 2 clean, 3 aquarium, 4 gym, 5 selfie; the dirty option
        // exists only for a clean room that this monster has not already dirtied.
        if (!dirtied && houseKeepingUnlocked  && monster.hotelRoom.dirtiness == 0)
        {
          FillEvents(0, 1);
        }
        if (kitchenUnlocked)
        {
          FillEvents(1, profile.hungryWeight);
        }
        if (monster.hotelRoom.dirtiness > 0)
        {
          // Clean weight scales with dirtiness; with cleanWeight 2, dirtiness 3, hungryWeight 4
          // and selfie 3 the list holds 6+4+3 entries, so clean is picked with probability 6/13.
          FillEvents(2, profile.cleanWeight * monster.hotelRoom.dirtiness);
        }
        if (Messenger.Request<bool>("CanEnterAquarium"))
        {
          float health = Messenger.Request<float>("GetAquariumMaintenance");
          if (health > 0)
          {
            FillEvents(3, 1);
          }
        }

        if (Messenger.Request<bool>("CanEnterGym"))
        {
          float health = Messenger.Request<float>("GetGymMaintenance");
          if (health > 0)
          {
            FillEvents(4, 1);
          }
        }

        if (selfiesUnlocked && !monster.data.custom)
        {
          FillEvents(5, 3);
        }

        // An empty list yields -1, which matches no case, so nothing is requested.
        int monsterChoice = events.size > 0 ? events[UnityEngine.Random.Range(0, events.size)] : -1;
        switch (monsterChoice)
        {
          case 0:
            // Unlike RequestDirty, this path never sets a Dirty request; DirtyRoom runs after its
            // default one-second delay.
            monster.StartCoroutine(DirtyRoom(monster));
            break;
          case 1:
            RequestFood(monster);
            Messenger.Broadcast("HungryMonster");
            // Food and a successful clean request return straight away, skipping the rest of the
            // switch.
            return;
          case 2:
            if(RequestClean(monster)) return;
            break;
          case 3:
            GoToAmenity(monster, "aquarium");
            break;
          case 4:
            GoToAmenity(monster, "gym");
            break;
          case 5:
            RequestSelfie(monster);
            break;
        }
      }
    }

    private void RequestSelfie(HotelMonster monster)
    {
      // The photo listener stays registered until OnSelfie or Exit removes it.
      SetRequest(monster, Request.Selfie);
      listeningForSelfie = true;
      Messenger.AddListener("FlattenedMonsterIntoPhoto", OnSelfie);
      ShowCallout(monster, "camera", Base.IconType.Bubble);
    }

    public override void RequestPaint(HotelMonster monster, string colour)
    {
      // Unlike the other requests this one is started from outside through the public override,
      // and the chosen colour is passed to the callout.
      SetRequest(monster, Request.Paint);
      paintColour = colour;
      ShowCallout(monster, "Icon_paint_bucket", Base.IconType.Bubble, paintColour);
    }

    public override void RoomPainted (string colour)
    {
      // A paint report counts only while a colour is pending; the monster's reaction depends on an
      // exact string match with that colour.
      if (!string.IsNullOrEmpty(paintColour))
      {
        SetRequest(me, Request.None);
        hasCallout = false;
        me.PaintRequestComplete(colour == paintColour);
        paintColour = null;
      }
    }

    void OnSelfie()
    {
      Messenger.RemoveListener("FlattenedMonsterIntoPhoto", OnSelfie);
      listeningForSelfie = false;
      me.StartCoroutine(SelfieReward());
    }

    IEnumerator SelfieReward()
    {
      // Polls every frame until the UI is back on its base layer before giving the reward.
      while (!UIElement.OnBaseUILayer)
      {
        yield return null;
      }

      SetRequest(me, Request.None);
      hasCallout = false;
      Messenger.Broadcast<float, float>("SetCameraZoom", 1f, 0.15f);
      Messenger.Broadcast<GameObject, Vector3, float, bool>("SetCameraTarget", me.gameObject, Vector3.zero, 0.15f, false);

      yield return new WaitForSeconds(0.3f);
      Messenger.Broadcast("SelfieRequestComplete");
      DropTable dt = Resources.Load<DropTable>("DropTables/Selfie");
      Drop.Item drop = dt.Drop();
      VipData vData = DatabaseAsset<VipData>.Get (me.data.vipKey);

      int val = 0;
      switch(drop.type)
      {
        case RewardType.SoftCurrency:
          // Soft reward is half the VIP's high soft tip using integer division, so 25 becomes 12
          // before CalculateReward.
          val = vData.softTipHigh / 2;
          int amountSoft = GeneralUtils.CalculateReward("SelfieSoft", val);
          Messenger.Broadcast("SpawnFloatToUI", FloatToUI.Type.SoftCurrency, amountSoft, "Icon_soft_currency", me.gameObject);
        break;

        case RewardType.Premium:
          // The int overload excludes hardTipHigh, so low 1 and high 3 yield 1 or 2.
          val = UnityEngine.Random.Range(vData.hardTipLow, vData.hardTipHigh);
          int amountHard = GeneralUtils.CalculateReward("SelfieHard", val);
          Messenger.Broadcast("SpawnFloatFlopCollect", FloatToUI.Type.HardCurrency, amountHard, "Icon_hard_currency", me.gameObject);
        break;

        case RewardType.ThirdCurrency:
          // The drop's first two parameters are parsed as an inclusive range through the +1; a
          // non-numeric parameter makes int.Parse throw.
          int min = int.Parse(drop.parameters[0]);
          int max = int.Parse(drop.parameters[1]);
          val = UnityEngine.Random.Range(min, max + 1);
          int amountThird = GeneralUtils.CalculateReward("SelfieThird", val);
          Messenger.Broadcast("SpawnFloatToUI", FloatToUI.Type.ThirdCurrency, amountThird, "Icon_third_currency", me.gameObject);
        break;
      }

      int amountXP = GeneralUtils.CalculateReward("SelfieXP", Messenger.Request<int, string>("GetIntProperty", "SelfieXP"));
      Messenger.Broadcast("SpawnFloatToUI", FloatToUI.Type.XP, amountXP, "level_star", me.gameObject);
      yield return new WaitForSeconds(1f);

      // A thank-you comment follows in about 80% of selfies.
      if (UnityEngine.Random.value < 0.8f)
      {
        me.Comment(GetRandomSelfieComment());
      }
    }

    private string GetRandomSelfieComment()
    {
      // Collects every localization key containing the selfie thanks marker and localizes one
      // picked at random.
      var rando = Localization.sceneDictionary.Where(k => k.Key.Contains("CommentSelfie_Thanks")).ToList();
      return Utils.Localize(Utils.GetRandom(rando).Key);
    }

    IEnumerator DirtyRoom (HotelMonster monster, float sec = 1f)
    {
      yield return new WaitForSeconds(sec);
      // Nothing happens unless a housekeeping room exists and the hotel room is still there, so
      // the request can stay Dirty.
      if (this.houseKeepingBuilt && monster.hotelRoom)
      {
        // Pauses movement for 5 while the mess is added and saved, then clears the request and
        // starts a new event timer.
        monster.moveTimer.PauseTimerForTime(5);
        dirtied = true;
        monster.hotelRoom.AddMess();
        monster.hotelRoom.Save(false);
        SetRequest(monster, Request.None);

        StartEventTimer(monster);

        monster.Surprise();
        if (UnityEngine.Random.value < 0.4f)
        {
          monster.Comment(monster.hotelRoom.GetCommentVandalizeRoom());
        }
      }
    }

    private void TimeUp (RealTimer timer)
    {
      HotelMonster monster = timer.GetComponent<HotelMonster>();
      // If this monster's room is open when time runs out, it is deselected and input re-enabled
      // before check-out starts.
      if(Messenger.Request<HotelState>("GetCurrentState") == HotelState.RoomSelected)
      {
        OccupiableRoom room = Messenger.Request<GridObject>("GetCurrentRoom") as OccupiableRoom;
        if(room != null)
        {
          if(room.Occupant == monster)
          {
        		Messenger.Broadcast("DeselectCurrentRoom");
        		Messenger.Broadcast("EnableInput");
          }
        }
      }

      Messenger.Broadcast("MonsterTimedOut");
      monster.ResetReachedDoor();
      // MoveToDoorCheckOut switches to CheckingOut at once, passing whether the monster left
      // hungry, and then waits for the door.
      monster.StartCoroutine(MoveToDoorCheckOut(monster));
      monster.moveTimer.IsActive = false;
      ((HotelRoom)monster.hotelRoom).EnableCollection ();
      // Collection is re-enabled and both sorting orders are recomputed from the room's grid
      // position.
      monster.hotelRoom.RefreshBaseSortingOrder(monster.hotelRoom.gridX, monster.hotelRoom.gridY);
      monster.hotelRoom.RefreshSortingOrder(monster.hotelRoom.gridX, monster.hotelRoom.gridY);
    }

    public override void Click (HotelMonster monster)
    {
      HotelState state = Messenger.Request<HotelState>("GetCurrentState");

      // Clicks on the monster are forwarded to its room, but only while panning the grid or with a
      // room selected.
      if (state == HotelState.GridPan || state == HotelState.RoomSelected)
      {
        monster.hotelRoom.SendMessage("Clicked");
      }
    }

    public override void SelectRoom (HotelMonster monster)
    {
      // Selecting the room while a clean request is open clears it without cleaning; the next
      // event waits at least 30 seconds, so min 10 and max 90 give 30–90.
      if (request == Request.Clean)
      {
        if (UnityEngine.Random.value < 0.4f)
        {
          monster.Comment(monster.hotelRoom.GetCommentDirty());
        }
        timeToEvent = UnityEngine.Random.Range(Mathf.Max(30, monster.minEventTime), monster.maxEventTime);
        eventTimerActive = true;
        request = Request.None;
      }
    }

    public override void GoToAmenity(HotelMonster monster, AmenityRoom room)
    {
      hasCallout = false;
      // Clears hasCallout, walks to the door, and stops the move timer so idle wandering does not
      // interfere.
      monster.WalkToDoor(null);
      monster.StartCoroutine(MoveToDoorAmenity(monster, room));
      monster.moveTimer.IsActive = false;
    }

    IEnumerator MoveToDoorAmenity (HotelMonster monster, AmenityRoom room)
    {
      while(!monster.ReachedDoor)
      {
        yield return null;
      }
      AmenityResourceData resourceData = null;
      if (room.roomData.key != "gym")
      {
        resourceData = DatabaseAsset<AmenityResourceData>.Get(room.roomData.amenityResourceKey);
      }
      // Broadcasts MonsterEntered plus the room's save key once the door is reached, then hands
      // over to OccupyingAmenity.
      Messenger.Broadcast(string.Format("MonsterEntered{0}", room.saveKey));
      monster.SetState(new OccupyingAmenity(room));
    }

    IEnumerator MoveToDoorCheckOut (HotelMonster monster)
    {
      monster.SetState(new CheckingOut(IsHungry));
      while(!monster.ReachedDoor)
      {
        yield return null;
      }
    }

    public override bool IsHungry
    {
      // Hunger is just an open food request.
      get {return request == Request.Food;}
    }

    public override int RemainingMinutesAfterService
    {
      get{ return remainingMinutes; }
    }

    public override void Clean (OccupiableRoom room)
    {
      // Reports for other rooms are ignored, so the listener stays until this room is cleaned.
      if (room == me.hotelRoom)
      {
        SetRequest(me, Request.None);
        hasCallout = false;
        Messenger.RemoveListener<OccupiableRoom>("RoomCleaned", Clean);
      }

    }
    public override void Feed (HotelMonster monster, MealData meal)
    {
      int level = Messenger.Request<int>("Get_Level");

      int curr = 0;
      // The request is cleared and the event timer restarted before any reward is given.
      SetRequest(monster, Request.None);


      StartEventTimer(monster);
      Messenger.Broadcast<MonsterData>("MonsterFedIntensity", monster.data);
      monster.ActivateProgressBar(true);
      if (!monster.data.custom && monster.data.key != "ella")
      {
        Guestbook.Progress progress = Messenger.Request<Guestbook.Progress, string>("GetGuestbookProgress", monster.data.key);
        // Serving the guestbook favourite adds a floating label, discovery broadcasts and a bonus
        // drop on top of the regular reward.
        if (meal.key == progress.faveMeal)
        {
          GameObject text = UnityEngine.Object.Instantiate(Resources.Load("FloatingText")) as GameObject;
          text.transform.parent = monster.transform;
          TMPro.TextMeshPro textMesh = text.GetComponent<TMPro.TextMeshPro>();
          textMesh.text = "Favourite Meal!";
          textMesh.transform.localPosition = Vector2.up * 0.25f;
          textMesh.color = Color.white;
          // After a one-second delay the label fades to transparent over one second.
          DOTween.To(()=>textMesh.color, x=>textMesh.color = x, new Color(1,1,1,0), 1).SetDelay(1f);
          Messenger.Broadcast("FavouriteMeal");

          Messenger.Broadcast<MonsterData>("DiscoverMeal", monster.data);
          Drop.Item drop = HotelMonster.favMealDT.Drop();
          ProductAsset.Data productData = HotelMonster.products.Get(drop.parameters[0]);
          // The bonus amount comes from the product named by the drop's first parameter and is
          // tripled during a frenzy, so 10 becomes 30.
          curr = productData.amount;
          if (monster.feedingFrenzy)
          {
            curr *= 3;
          }

          // Third currency bonuses need level 7; below that, anything but premium is paid as soft
          // currency.
          if (drop.type == RewardType.Premium)
          {
            Messenger.Broadcast("SpawnFloatFlopCollect", FloatToUI.Type.HardCurrency, curr, "Icon_hard_currency", monster.gameObject);
          }
          else if (drop.type == RewardType.ThirdCurrency && level >= 7)
          {
            Messenger.Broadcast("SpawnFloatToUI", FloatToUI.Type.ThirdCurrency, curr, "Icon_third_currency", monster.gameObject);
          }
          else
          {
            Messenger.Broadcast("SpawnFloatToUI", FloatToUI.Type.SoftCurrency, curr, "Icon_soft_currency", monster.gameObject);
          }
        }
      }

      // regular reward
      curr = meal.softCurrency;
      // Feeding frenzy triples the meal's base soft currency, so 5 becomes 15 before
      // CalculateReward.
      if (monster.feedingFrenzy)
      {
        curr *= 3;
      }
      int xpAmount = GeneralUtils.CalculateReward("FeedXP", meal.xp);
      Messenger.Broadcast("SpawnFloatToUI", FloatToUI.Type.XP, xpAmount, "level_star", monster.hotelRoom.gameObject);
      int amount2 = GeneralUtils.CalculateReward("FeedSoft", curr);
      Messenger.Broadcast("SpawnFloatToUI", FloatToUI.Type.SoftCurrency, amount2, "Icon_soft_currency", monster.hotelRoom.gameObject);

      // Third Reward
      if (meal.ThirdReward > 0 && level >= 7)
      {
        // Third currency is paid only when the meal has some and the player is level 7 or higher,
        // again tripled in a frenzy.
        curr = meal.ThirdReward;
        if (monster.feedingFrenzy)
        {
          curr *= 3;
        }
        int amount3 = GeneralUtils.CalculateReward("FeedThird", curr);
        Messenger.Broadcast("SpawnFloatToUI", FloatToUI.Type.ThirdCurrency, amount3, "Icon_third_currency", monster.hotelRoom.gameObject);
      }

      float feedTokenChance = Messenger.Request<float, string>("GetFloatProperty", "FeedTokenChance");
      if (UnityEngine.Random.value < feedTokenChance)
      {
        Messenger.Broadcast("SpawnRandomGuestbookToken", monster.hotelRoom.gameObject);
      }

      if (monster.feedingFrenzy)
      {
        // A frenzy lasts for one feed only.
        monster.feedingFrenzy = false;
      }

      monster.hotelRoom.Save(false);

      // Every checked-in state listens for MonsterFed and reruns RefreshCallout; monsters without
      // a food request skip the callout.
      Messenger.Broadcast("MonsterFed");
      Messenger.Broadcast("Unfocus");
      UIElement.PopToBase();
      HideCallout(monster);
      hasCallout = false;

      if (HotelCritic.InProgress)
      {
        Messenger.Broadcast("CriticFeed", meal, monster.hotelRoom);
      }

      // Add Analytic Event
      Dictionary<string, string> analyticData = new Dictionary<string, string>(){
        {"Meal", meal.key},
        {"Category", meal.category},
        {"GotRequested", (meal.category == monster.kitchenMenu).ToString()}
      };
      // GotRequested records whether the meal's category matched the kitchen menu the monster
      // asked for.
      Messenger.Broadcast<string, Dictionary<string, string>, bool>("LogAnalyticEvent", "MONSTER_FED", analyticData, false);
    }
  }
}
