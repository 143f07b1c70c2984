/*
 * Runs the critic special event through Messenger messages. A "critic" event arriving through
 * BeginSpecialEvent plays the intro, or resumes a saved visit, when the dock is open; otherwise it
 * asks the player to build the dock and retries once "dockBuilt" fires. EndSpecialEvent waits for
 * the critic to reach the boat, then shows rewards or a no-prize dialogue before LeaveHotel clears
 * the saved visit and marks the event done. currentEvent is the single active visit and gates
 * Begin, End and LeaveHotel. It also keeps a timed checkout bonus saved as "percent,start time",
 * slides the side card in and out, and in debug builds can start a one-hour dev critic.
 */
using UnityEngine;
using System.Collections;
using System.Linq;
using DG.Tweening;

public class HotelCritic : MonoBehaviour
{
    /// <summary>
    /// When false, Awake registers no listeners, so no message can start, end or query the critic.
    /// </summary>
    private bool ENABLE_CRITIC = true;
    /// <summary>
    /// Static so InProgress can be read without an instance; set true once the intro finishes or a
    /// saved visit resumes, and false in End.
    /// </summary>
    private static bool inProgress;
    public static bool InProgress { get { return inProgress; } }
    /// <summary>
    /// Maps the saved star-piece total to 0..5 using the gift box table: 0 pieces gives 0, and
    /// reaching the last entry's MaxStarPieces gives 5. Otherwise it returns the index of the first
    /// entry whose [BaseStarPieces, MaxStarPieces) range holds the total. For example, with an
    /// entry spanning 10 to 20, a total of 15 returns that entry's index; a total that falls in no
    /// range returns 0.
    /// </summary>
    public static int StarRating
    {
        get
        {
            GiftBoxData maxPieceData = GiftBoxAsset.Last;
            int starPieces = Messenger.Request<int>("Get_CriticStars");
            int starRating = 0;

            if (starPieces == 0)
                return 0;
            else if (starPieces >= maxPieceData.MaxStarPieces)
                return 5;

            foreach (var data in DatabaseAsset<GiftBoxData>.All)
            {
                if (starPieces >= data.BaseStarPieces && starPieces < data.MaxStarPieces)
                {
                    starRating = data.index;
                    break;
                }
            }

            return starRating;
        }
    }

    /// <summary>
    /// Static, so the no-dock dialogue plays at most once until something sets this back to true.
    /// </summary>
    public static bool playDockRequest = true;
    public BuildableServiceRoom kitchenRoom;
    public SkeletonDataAsset ellaSkeleton;
    public CriticMonster ella;
    public FsmTemplate introFSM;
    public CriticGiftCard sideCard;
    public BoxCollider2D boatCollider;

    /// <summary>
    /// The visit being played; null means Begin may accept a new critic event. waitingEvent holds
    /// an event deferred until the dock is built.
    /// </summary>
    private SpecialEvent currentEvent;
    private SpecialEvent waitingEvent;
    private bool checkoutEnd;
    private float percentBonus;
    private RealTimer bonusTimer;
    private int starPieceMin, starPieceMax;
    private string[] completeDialogue;
    private PlayMakerFSM fsmController;
    private Tweener cardTween;

    void Awake()
    {
        if (ENABLE_CRITIC == false)
            return;

        Messenger.AddListener<SpecialEvent, bool>("BeginSpecialEvent", Begin);
        Messenger.AddListener<SpecialEvent>("EndSpecialEvent", End);
        Messenger.AddListener("ForceEndCritic", ForceEnd);
        Messenger.AddListener("StartDevCritic", StartDevEvent);
        Messenger.AddListener<float>("StartCriticBonus", StartCheckoutBonus);
        Messenger.AddListener<float>("GetCriticCheckoutBonus", GetBonus);
        Messenger.AddListener("CriticCardRefreshFinished", HideSideCard);
        Messenger.AddListener<int>("AwardCriticStars", AwardStars);
        Messenger.AddListener("ShowSideCriticCard", ShowSideCard);
        Messenger.AddListener<CriticGiftCard>("GetCriticSideCard", GetSideCard);

        // Collects every scene localization key that contains the task-complete dialogue marker.
        completeDialogue = Localization.sceneDictionary.Keys.Where(k => k.Contains("Dialogue_CriticTaskComplete")).ToArray();
    }

	IEnumerator Start()
    {
        starPieceMin = Messenger.Request<int>("GetIntProperty", "CriticStarPieceMin");
        starPieceMax = Messenger.Request<int>("GetIntProperty", "CriticStarPieceMax");

        // The button starts inactive; IntroCinematicRoutine activates it when a visit begins or
        // resumes.
        Messenger.Broadcast("DeactivateCriticButton");
        // Restores a bonus saved in an earlier session, so GetBonus can report it without
        // StartCheckoutBonus being called again.
        LoadCheckoutBonus();

        if (Debug.isDebugBuild)
        {
            // In debug builds the dev event is loaded only after hotel loading finishes.
            while (HotelManager.isLoading)
                yield return null;

            LoadDevEvent();
        }
    }

	private CriticGiftCard GetSideCard() { return sideCard; }

    /// <summary>
    /// Builds a one-hour (3600 seconds) critic event starting at the saved dev timestamp and starts
    /// it on a new RealTimer component; nothing happens when no dev timestamp is saved.
    /// </summary>
    private void LoadDevEvent()
    {
        string dev = Messenger.Request<string>("Get_DevCritic");
        if (!string.IsNullOrEmpty(dev))
        {
            SpecialEvent devEvent = new SpecialEvent
            {
                type = "critic",
                key = "devcritic",
                desc = "devcritic",
                startTime = System.DateTimeOffset.Parse(dev),
                duration = 3600
            };
            devEvent.endTime = devEvent.startTime.AddSeconds(devEvent.duration);

            devEvent.Begin(gameObject.AddComponent<RealTimer>(), false);
        }
    }

    private void StartDevEvent()
    {
        // Saves the current time as the dev start, so the LoadDevEvent call below and later debug
        // launches pick it up.
        Messenger.Broadcast("Set_DevCritic", System.DateTimeOffset.Now.ToString());
        Messenger.Broadcast("SaveData");

        LoadDevEvent();
    }

	/// <summary>
	/// The incoming alreadyStarted is replaced by whether a saved "CriticMonster" string exists, so
	/// a resumed visit is detected from saved data and not from the caller.
	/// </summary>
	private void Begin(SpecialEvent e, bool alreadyStarted)
    {
        string data = Messenger.Request<string>("GetString", "CriticMonster");
        alreadyStarted = !string.IsNullOrEmpty(data);

        // Ignores non-critic events and any event arriving while a visit is current; this also
        // keeps OnBuiltDock from restarting a visit already under way.
        if (e.type == "critic" && currentEvent == null)
        {
            if (Messenger.Request<bool>("IsDockOpened"))
            {
                currentEvent = e;
                StartCoroutine(IntroCinematicRoutine(alreadyStarted));
            }
            else if (e.realTimer.PercentElapsed < 1f)
            {
                // Without a dock, the request is made only for an unexpired event and only once
                // the player level reaches the dock's unlock level.
                if (Messenger.Request<int>("Get_Level") >= DatabaseAsset<RoomData>.Get("dock").LevelUnlocked)
                    StartCoroutine(NoDock(e));
            }
        }
    }

    /// <summary>
    /// Waits until the base UI layer is showing and no FSM is running. It then remembers the event
    /// and listens for "dockBuilt", so OnBuiltDock can call Begin again.
    /// </summary>
    IEnumerator NoDock(SpecialEvent e)
    {
        while (UIElement.OnBaseUILayer == false || Messenger.Request<bool>("GetFSMActive"))
            yield return null;

        waitingEvent = e;

        if (playDockRequest)
        {
            Messenger.Broadcast("Dialogue+", new DialogueCharacter.Options
            {
                character = "ella",
                messages = new string[] { "Dialogue_CriticNoDock1".Localize(), "Dialogue_CriticNoDock2".Localize() },
                skeletonData = ellaSkeleton,
                skin = "default",
                allowOverUI = false,
            });
            playDockRequest = false;
        }

        Messenger.AddListener("dockBuilt", OnBuiltDock);
    }

    void OnBuiltDock()
    {
        // Calls Begin again 0.1 seconds after the dock is built, when IsDockOpened is asked
        // afresh; the null check skips the call if no event is waiting.
        DOVirtual.DelayedCall(0.1f, () => { if (waitingEvent != null) Begin(waitingEvent, false); });
    }

    void End(SpecialEvent e)
    {
        // Only the current visit ends here; endings of other events are ignored.
        if (e == currentEvent)
        {
            inProgress = false;

            // inProgress is cleared at once, but rewards wait until the critic reaches the boat.
            StartCoroutine(WaitForCheckout());
            Messenger.Broadcast("DeactivateCriticButton");
        }
    }

    IEnumerator WaitForCheckout()
    {
        // Polls every frame until the critic is in the boat.
        while (ella.InBoat == false)
            yield return null;

        ella.SetState(new HotelMonsterState.Idle());
        // Raises the critic's sorting order to 2001 before the reward step.
        ella.SetSortingOrder(2001);

        //Get Awarded
        ShowGiftBoxes();

        // In debug builds the dev timestamp is cleared, so the dev critic does not start again on
        // the next load.
        if (Debug.isDebugBuild)
        {
            Messenger.Broadcast("Set_DevCritic", string.Empty);
            Messenger.Broadcast("SaveData");
        }
    }

    /// <summary>
    /// Rewards open only once the saved star pieces reach the first gift box's MaxStarPieces;
    /// otherwise the critic speaks a no-prize line. Either way LeaveHotel runs on the next matching
    /// message: ClosedCriticRewards after rewards, or DialogTapped after the dialogue.
    /// </summary>
    void ShowGiftBoxes()
    {
        int critic = Messenger.Request<int>("Get_CriticStars");
        GiftBoxData giftData = DatabaseAsset<GiftBoxData>.Get(0);

        if (critic >= giftData.MaxStarPieces)
        {
            Messenger.RemoveListener("DialogTapped", ShowGiftBoxes);

            Messenger.Broadcast("OpenCriticRewards");
            Messenger.AddListener("ClosedCriticRewards", LeaveHotel);
        }
        else
        {
            Messenger.Broadcast("Dialogue+", new DialogueCharacter.Options
            {
                character = "ella",
                messages = new string[] { "Dialogue_CriticEndNoPrize".Localize() },
                skeletonData = ellaSkeleton,
                skin = "default",
                allowOverUI = false,
            });

            Messenger.AddListener("DialogTapped", LeaveHotel);
        }
    }

    void LeaveHotel()
    {
        // Both listeners are removed whichever path led here, so neither message calls LeaveHotel
        // again.
        Messenger.RemoveListener("ClosedCriticRewards", LeaveHotel);
        Messenger.RemoveListener("DialogTapped", LeaveHotel);

        // Clearing the saved critic string makes the next Begin treat a critic event as new rather
        // than resumed.
        Messenger.Broadcast("SetString", "CriticMonster", string.Empty);

        // Marks the event with true and saves it; setting currentEvent to null then lets Begin
        // accept another critic event.
        SpecialEventsManager.SetEvent(currentEvent.key, true);
        SpecialEventsManager.Save();
        currentEvent = null;

        boatCollider.enabled = false;
        Messenger.Broadcast("CriticLeaveHotel");
        Messenger.Broadcast("sfx_CriticBoatLeave");
    }

    /// <summary>
    /// Sends a floater carrying the awarded quantity from the critic to the side card, offset to
    /// its progress bar. It then moves the camera to the critic and slides the card in.
    /// </summary>
    void AwardStars(int starsRewarded)
    {
        Transform target = sideCard.transform;

        var info = new FloaterInfo()
        {
            floaterType = FloaterType.UI,
            floatToUiType = FloatToUI.Type.CriticStar,
            quantity = starsRewarded,
            icon = "Icon_star_piece",
            origin = ella.gameObject,
            target = target,
            callback = null,
            offset = sideCard.progressBar.transform.position - sideCard.transform.position
        };
        Messenger.Broadcast("SpawnFloat", info);

        Messenger.Broadcast("SetCameraTarget", ella.gameObject, Vector3.zero, 0.15f, false);

        ShowSideCard();
    }

    void ShowSideCard()
    {
        sideCard.gameObject.SetActive(true);

        // Killing the previous tween stops a pending HideSideCard slide, whose OnComplete would
        // otherwise deactivate the card that was just shown.
        cardTween.Kill();
        cardTween = sideCard.transform.DOLocalMoveX(228f, 0.15f);
    }

    void HideSideCard()
    {
        // Runs on CriticCardRefreshFinished: after a one-second delay the card slides back to x =
        // -125 over 0.15 seconds and is then deactivated.
        cardTween = sideCard.transform.DOLocalMoveX(-125f, 0.15f).SetDelay(1f).OnComplete(() => sideCard.gameObject.SetActive(false));
    }

    void ForceEnd()
    {
        End(currentEvent);
    }

    void StartCheckoutBonus(float percent)
    {
        // Saves the bonus as "percent,start time" with an invariant-culture percent, so 0.25
        // becomes "0.25," followed by the current time. It then reloads the value so the timer
        // starts at once.
        Messenger.Broadcast("Set_CriticRewardBonus", string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0},{1}", percent, System.DateTimeOffset.Now.ToString()));
        Messenger.Broadcast("SaveData");

        LoadCheckoutBonus();
    }

    void LoadCheckoutBonus()
    {
        string data = Messenger.Request<string>("Get_CriticRewardBonus");
        if (!string.IsNullOrEmpty(data))
        {
            // s[0] is the percent and s[1] is the saved start time, which the timer counts its
            // CriticBonusDuration seconds from.
            string[] s = data.Split(',');
            // Parses with the invariant culture, matching how the value was written with
            // string.Format.
            percentBonus = float.Parse(s[0], System.Globalization.CultureInfo.InvariantCulture);
            // One RealTimer is created on the first load and reinitialised on later loads.
            if (bonusTimer == null)
                bonusTimer = gameObject.AddComponent<RealTimer>();

            int bonusDuration = Messenger.Request<int>("GetIntProperty", "CriticBonusDuration");
            bonusTimer.Initialize(System.TimeSpan.FromSeconds(bonusDuration), EndCheckoutBonus, s[1]);
        }
    }

    /// <summary>
    /// Runs when the bonus timer finishes; it clears the saved value and zeroes the percent.
    /// </summary>
    void EndCheckoutBonus(RealTimer rt)
    {
        Messenger.Broadcast("Set_CriticRewardBonus", string.Empty);
        Messenger.Broadcast("SaveData");
        percentBonus = 0f;
    }

	private float GetBonus()
	{
		// Reports the percent only while a timer exists and has not fully elapsed; before any
		// bonus is loaded this returns 0.
		if (bonusTimer != null && bonusTimer.PercentElapsed < 1f)
			return percentBonus;
		else
			return 0f;
	}

    IEnumerator IntroCinematicRoutine(bool alreadyStarted)
    {
        // Players below the dock's unlock level get no visit at all.
        if (Messenger.Request<int>("Get_Level") < DatabaseAsset<RoomData>.Get("dock").LevelUnlocked)
            yield break;

        while (UIElement.OnBaseUILayer == false || Messenger.Request<bool>("GetFSMActive"))
            yield return null;

        string data = Messenger.Request<string>("GetString", "CriticMonster");
        // The saved string is read again after the wait. In the resume branch the routine waits
        // for hotel loading plus one second, then places the critic at the hotel without the
        // intro.
        if (alreadyStarted == true && !string.IsNullOrEmpty(data))
        {
            while (HotelManager.isLoading)
                yield return null;

            yield return new WaitForSeconds(1f);

            Messenger.Broadcast("PositionCriticAtHotel");
            Messenger.Broadcast("ActivateCriticButton");
            Messenger.Broadcast("OpenBase");

            inProgress = true;

            sideCard.gameObject.SetActive(true);

            Messenger.Broadcast("SetCriticTimer", currentEvent);
        }
        else if (currentEvent.realTimer.PercentElapsed < 1f)
        {
            // For a new visit with time left, the routine waits for no FSM and the base UI layer,
            // sends the critic, and plays introFSM to completion. The PlayMakerFSM component it
            // uses is added once and reused.
            while (Messenger.Request<bool>("GetFSMActive"))
                yield return null;

            while (UIElement.OnBaseUILayer == false)
                yield return null;

            Messenger.Broadcast("SendCriticToHotel");
            Messenger.Broadcast("sfx_CriticBoatSpawn");

            if (fsmController == null)
                fsmController = gameObject.AddComponent<PlayMakerFSM>();

            fsmController.SetFsmTemplate(introFSM);

            while (fsmController.Fsm.Finished == false)
                yield return null;

            Messenger.Broadcast("FinishedCriticIntro");

            // The visit counts as in progress only after the intro finishes.
            inProgress = true;

            Messenger.Broadcast("SetCriticTimer", currentEvent);
            Messenger.Broadcast("ActivateCriticButton");

            sideCard.gameObject.SetActive(true);

            // Reset star pieces globally to 0..
            Messenger.Broadcast("SetInt", "CriticStars", 0);
            Messenger.Broadcast("SaveData");
        }
        else
        {
            // The event has already expired, so it is marked and saved without any visit being
            // played.
            SpecialEventsManager.SetEvent(currentEvent.key, true);
            SpecialEventsManager.Save();
        }
    }
}
