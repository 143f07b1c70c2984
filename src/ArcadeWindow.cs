/*
 * Drives the arcade popup that starts Plinko. It picks a board of the day from a weekday CSV and
 * shows either free-play or paid-play controls. It gates a once-per-calendar-day ad play using a
 * saved timestamp. Play sets the static Manager fields and switches scene. It is reached directly,
 * after a confirm popup, or through the "EnterPlinkoFromArcadeAd" message. When inArcade is set,
 * the play-again, ad and countdown controls are hidden.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using Plinko;

public class ArcadeWindow : MonoBehaviour
{
    public bool inArcade = false;
    public BoardAsset boardAsset;
    public TextAsset boardsOfTheDay;
    public BoardInfo boardInfo;
    public GameObject playAgain, freePlay;
    public UILabel costLabel;
    public UILabel nextFree;
    public GameObject playAd;
    public UILabel playAdRemaining;
    public GameObject instructions;
    public UIButton closeButton;

    string[] boards;
    int option = -1;

    string boardOfTheDay = "Board1Layout1";
    string lastPlayedAd;
    void Start()
    {
        // Play is also started by this message, so an ad flow can enter Plinko through the same
        // board choice.
        Messenger.AddListener("EnterPlinkoFromArcadeAd", Play);
        Messenger.AddListener("OpenArcade", OnOpen);
        Messenger.AddListener("ClosedArcade", OnClose);

        lastPlayedAd = SaveManager.Instance.Get<string>("PlinkoLastPlayedAd");

        // A server load fetches the CSV by the TextAsset's name, and a local load uses its
        // embedded text.
        if (GameInitialization.Instance.loadType == GameInitialization.LoadType.Server)
            ParseServer(GameInitialization.GetData(boardsOfTheDay.name));
        else
            ParseServer(boardsOfTheDay.text);

        // In debug builds, every board prefab under Resources/Boards is listed by name so OnGUI
        // can offer a manual pick.
        if (Debug.isDebugBuild)
        {
            var loaded = Resources.LoadAll<GameObject>("Boards");
            boards = new string[loaded.Length];
            for (int i = 0; i < loaded.Length; ++i)
                boards[i] = loaded[i].name;
        }

        if (inArcade)
        {
            playAgain.transform.parent.gameObject.SetActive(false);
            playAd.SetActive(false);
            nextFree.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Parse CSV string to determine Plinko board of the day
    /// </summary>
    void ParseServer(string serverData)
    {
        List<List<string>> lines = CSVParser.Parse(serverData);
        DateTimeOffset now = DateTimeOffset.Now;
        // The CSV columns follow System.DayOfWeek, so Sunday is column 0 and Saturday is column 6.
        int dayOfWeek = (int)now.DayOfWeek;
        List<string> boardsToday = new List<string>();

        for (int i = 1; i < lines.Count; ++i)
        {
            // Rows too short to reach today's column, and empty cells, are skipped. Only rows with
            // a board name for today count.
            if (dayOfWeek < lines[i].Count)
            {
                string board = lines[i][dayOfWeek];
                if (!string.IsNullOrEmpty(board))
                    boardsToday.Add(board);
            }
        }

        var dayOfYear = now.DayOfYear;
        // For example, 3 candidates on day-of-year 100 gives 100 % 3 = 1, which is the second
        // candidate. The pick changes daily within the same weekday's list.
        int boardOfTheDayIndex = dayOfYear % boardsToday.Count;
        boardOfTheDay = boardsToday[boardOfTheDayIndex];
    }

    void OnEnable()
    {
        // -1 means no debug board is picked, so Play uses the board of the day.
        option = -1;

        if (inArcade)
        {
            instructions.SetActive(false);
            return;
        }

        //update cost of second play
        if (Messenger.Request<bool>("HasPlayedPlinkoToday"))
        {
            // After the day's free play is used, the paid price is shown and a countdown to the
            // next free play runs.
            var cost = Messenger.Request<int, string>("GetIntProperty", "ArcadePlayCost");
            costLabel.text = cost.ToString();

            playAgain.SetActive(true);
            freePlay.SetActive(false);

            nextFree.gameObject.SetActive(true);
            StartCoroutine(updateTime());
        }
        else
        {
            playAgain.SetActive(false);
            freePlay.SetActive(true);
            nextFree.gameObject.SetActive(false);
        }

        //see if you can play the ad
        if (!Messenger.Request<bool, string>("IsTutorialNameComplete", "TutorialPeggle"))
        {
            // The ad button stays disabled and shows x0 until the TutorialPeggle tutorial is
            // complete.
            var collider = playAd.GetComponent<BoxCollider>();
            var on = false;
            playAd.GetComponent<UIButton>().isEnabled = on;
            collider.enabled = on;
            playAdRemaining.text = string.Format("x{0}", "0");
            return;
        }

        // The timestamp is reloaded on each enable because PlayAd's flow may have changed it since
        // Start.
        lastPlayedAd = SaveManager.Instance.Get<string>("PlinkoLastPlayedAd");
        // With no saved timestamp, the ad has never been played, so one play is offered.
        if (string.IsNullOrEmpty(lastPlayedAd))
        {
            var collider = playAd.GetComponent<BoxCollider>();
            var on = true;
            playAd.GetComponent<UIButton>().isEnabled = on;
            collider.enabled = on;
            playAdRemaining.text = string.Format("x{0}", "1");
            return;
        }

        var lastPlayed = DateTimeOffset.Parse(lastPlayedAd);
        // Both day of year and year must match. The same date in an earlier year therefore does
        // not block the ad.
        if (DateTimeOffset.Now.DayOfYear == lastPlayed.DayOfYear && DateTimeOffset.Now.Year == lastPlayed.Year)
        {
            var collider = playAd.GetComponent<BoxCollider>();
            var on = false;
            playAd.GetComponent<UIButton>().isEnabled = on;
            collider.enabled = on;
            playAdRemaining.text = string.Format("x{0}", "0");
            return;
        }

        // Reached only when the last ad play was on an earlier day, so one play is available
        // again.
        var col = playAd.GetComponent<BoxCollider>();
        var onn = true;
        playAd.GetComponent<UIButton>().isEnabled = onn;
        col.enabled = onn;
        playAdRemaining.text = string.Format("x{0}", "1");
        return;

    }

    IEnumerator updateTime()
    {
        while (gameObject.activeInHierarchy)
        {
            // The countdown is to local midnight and updates every frame. The loop ends once this
            // window leaves the active hierarchy.
            DateTime tomorrow = DateTime.Today.AddDays(1);
            TimeSpan timeleft = tomorrow - DateTime.Now;
            nextFree.text = string.Format("{0}: {1}", "NextFreePlay".Localize(), ((int)timeleft.TotalSeconds).SecondsToFormattedTime());
            yield return null;
        }
    }

    void OnGUI()
    {
        if (Debug.isDebugBuild && !inArcade)
        {
            // The debug grid writes the picked index straight into option, which Play then uses in
            // place of the board of the day.
            option = GUI.SelectionGrid(new Rect(Screen.width - 150, 80, 100, Screen.height * .8f), option, boards, 1);
        }
    }

    public void SelectBoard(GameObject board)
    {
        Manager.PlayedFromAd = false;
        bool hasPlayed = Messenger.Request<bool>("HasPlayedPlinkoToday");
        // A confirm popup with the hard-currency cost appears only for a repeat play of the board
        // of the day. A debug-picked board goes straight to Play.
        if (hasPlayed && option == -1)
        {
            var cost = Messenger.Request<int, string>("GetIntProperty", "ArcadePlayCost");
            Messenger.Broadcast("ConfirmPopup", new ConfirmInfo
            {
                hard = cost,
                title = "RoomArcade".Localize(),
                desc = "ArcadeNotEnough".Localize(),
                icon = "Icon_arcade",
                callback = Play
            });
        }
        else Play();
    }

    void Play()
    {
        string boardName;
        if (option == -1)
        {
            boardName = boardOfTheDay;
        }
        else
        {
            boardName = boards[option];
        }
        Manager.CurrentBoard = boardName;
        // This is read before entering the scene, so the first play of the day is marked free.
        Manager.IsFreePlay = !Messenger.Request<bool>("HasPlayedPlinkoToday");
        Messenger.Broadcast("EnterPlinko");
        Messenger.Broadcast<string>("SwitchScene", "Plinko");
    }

    public void PlayAd()
    {
        Manager.PlayedFromAd = true;
        // This only flags the ad route and requests the ad. Entering Plinko is left to the
        // "EnterPlinkoFromArcadeAd" listener.
        Messenger.Broadcast("PlayInterstitialAd");
    }

    void OnOpen()
    {
        Messenger.Broadcast("SetFailedToPlayAdAlert", true);
        Messenger.Broadcast("SetAdType", AdsManager.AdType.ArcadeWindow);
    }

    void OnClose()
    {
        Messenger.Broadcast("SetFailedToPlayAdAlert", false);
    }

    public void TapClose()
    {
        // Inside the arcade scene the window just hides itself. Elsewhere it is closed by popping
        // the UI layer stack.
        if (inArcade)
            gameObject.SetActive(false);
        else
            Messenger.Broadcast("PopUILayer");
    }

}
