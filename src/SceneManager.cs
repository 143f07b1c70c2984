/*
 * Drives scene transitions behind a full-screen white overlay on an object kept alive across
 * loads. Requests arrive as direct calls or as permanent Messenger events. LoadScene fades the
 * overlay and audio out. SceneRoutine waits for that fade, clears non-permanent listeners and
 * loads localization, and Loading streams the level while updating the bar, label and analytics.
 * Unity then calls OnLevelWasLoaded, which fades the overlay away and ends in FadeInComplete
 * announcing the scene is ready. sceneStack records scenes left by PushScene so PopScene can
 * return to them.
 */
using DG.Tweening;
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using DarkTonic.MasterAudio;

public class SceneManager : MonoSingleton<SceneManager>
{
    #region Constants

    /// <summary>
    /// Both fades last half a second, and other waits derive from them, such as the 0.25 s pause
    /// before fading in and the 2 s volume fade-up (0.5 × 4).
    /// </summary>
    private const float FADE_IN_TIME = 0.5f;
    private const float FADE_OUT_TIME = 0.5f;

    #endregion

    #region Fields

    private GameObject currentScene;
    private string previousScene;
    /// <summary>
    /// Names of scenes left via PushScene, most recent on top; only PushScene adds entries and only
    /// PopScene removes them.
    /// </summary>
    private Stack<string> sceneStack = new Stack<string>();
    /// <summary>
    /// True from the first step of SceneRoutine until the overlay fade-out finishes; while it is
    /// true, push, pop and switch requests are dropped.
    /// </summary>
    private bool loadingScene;

    public UITexture overlay;
    public UILabel label, tipLabel;
    public UIProgressBar loadingBar;
    private bool isFading;
    private PlaylistController playlist;

    private string loadingText;
    private int ellipsis;

    /// <summary>
    /// Case and clue from SetDetectiveScene, held until the next fade-in completes and then used
    /// once to reopen that case's clues.
    /// </summary>
    private CaseData currentCase;
    private ClueStatus foundClue;
    public bool shouldFadeIn = true;

    /// <summary>
    /// Set together with errorMessage by the logout methods just before they load the Blank scene.
    /// </summary>
    public static bool forceUpdate;
    /// <summary>
    /// True between Messenger.Cleanup in SceneRoutine and the next FadeInComplete.
    /// </summary>
    private static bool clearedMessenger;
    private List<KeyValuePair<string, string[]>> tips;
    /// <summary>
    /// Turned on at each completed fade-in and off by both logout methods.
    /// </summary>
    public bool AllowReconnect;

    /// <summary>
    /// Holds the current label text so UpdateLabel can trim back to it and append dots without
    /// rebuilding the string.
    /// </summary>
    private StringBuilder loadingSb = new StringBuilder();

    #endregion

    #region Properties

    public string PreviousScene { get { return previousScene; } }
    public GameObject Scene { get { return currentScene; } }
    public static string errorMessage = null;
    public static bool ClearedMessenger { get { return clearedMessenger; } }

    #endregion

    #region Functions

    /// <summary>
    /// Registers the transition handlers and marks them permanent so Messenger.Cleanup in
    /// SceneRoutine leaves them in place on every load; DontDestroyOnLoad keeps this object and its
    /// overlay alive through the switch.
    /// </summary>
    private void Awake()
    {
        DontDestroyOnLoad(gameObject);
        Messenger.AddListener<string>("PushScene", PushScene);
        Messenger.AddListener("PopScene", PopScene);
        Messenger.AddListener<string>("SwitchScene", LoadScene);
        Messenger.AddListener<ClueStatus, CaseData>("SetDetectiveScene", SetDetectiveScene);
        Messenger.MarkAsPermanent("PushScene");
        Messenger.MarkAsPermanent("PopScene");
        Messenger.MarkAsPermanent("SwitchScene");
        Messenger.MarkAsPermanent("SetDetectiveScene");
    }

    private void Start()
    {
        // Collects every localization entry whose key contains CommentLoadingTip; SetTipLabel
        // picks from this list, so it must be filled before the first load.
        tips = Localization.dictionary
                           .Where(k => k.Key.Contains("CommentLoadingTip"))
                           .ToList();
        SetTipLabel();
    }

    /// <summary>
    /// Logs the stack top first in development builds only, e.g. Scene stack: {Town, Map}; the
    /// Length -= 2 step drops the trailing comma and space when the stack is non-empty.
    /// </summary>
    private void PrintStack()
    {
        if (!Debug.isDebugBuild)
        {
            return;
        }

        StringBuilder sb = new StringBuilder();
        sb.Append("Scene stack: {");
        foreach (string s in sceneStack)
        {
            sb.Append(s).Append(", ");
        }
        if (sceneStack.Count > 0)
        {
            sb.Length -= 2;
        }
        sb.Append('}');
        print(sb.ToString());
    }
    
    /// <summary>
    /// Unity message after each level load; it is skipped for the Start scene or when shouldFadeIn
    /// is false, in which case the overlay is left as Fade set it and FadeInComplete does not run.
    /// </summary>
    private IEnumerator OnLevelWasLoaded()
    {
        if (shouldFadeIn && !Application.loadedLevelName.Equals("Start"))
        {
            overlay.color = Color.white;
            overlay.gameObject.SetActive(true);
            // The overlay stays fully white for a quarter second, then while unused assets from
            // the old scene are unloaded, hiding the new scene until that finishes.
            yield return new WaitForSeconds(FADE_IN_TIME / 2);
            yield return Resources.UnloadUnusedAssets();
            StartCoroutine(FadeIn());
        }
    }

    private IEnumerator FadeIn()
    {
        float time = 0f;
        // Time is advanced after the yield, so the first frame is fully opaque; alpha then falls
        // linearly, e.g. 0.25 s in it is 0.5, and the loop ends once 0.5 s have passed.
        while (time < FADE_IN_TIME)
        {
            overlay.color = Color.Lerp(Color.white, new Color(1, 1, 1, 0), time / FADE_IN_TIME);
            yield return null;
            time += Time.deltaTime;
        }

        FadeInComplete();
    }

    private void FadeInComplete()
    {
        overlay.gameObject.SetActive(false);
        Messenger.Broadcast("SceneFadedIn");
        Messenger.Broadcast("SceneFinishedLoad");
        clearedMessenger = false;
        // Brings music back to full volume over 2 seconds, undoing the fade to 0 started in
        // LoadScene.
        Messenger.Broadcast<float, float, Action>("DGFadeVolume", 1f, FADE_OUT_TIME * 4, null);

        // Detective data is consumed once: both fields are cleared so later scene loads do not
        // reopen the case.
        if (foundClue != null && currentCase != null)
        {
            Messenger.Broadcast("OpenDetectiveCase", currentCase);
            Messenger.Broadcast("OpenClues");
            currentCase  = null;
            foundClue = null;
        }
        
        AllowReconnect = true;
    }

    public void PushScene(string scene)
    {
        if (!loadingScene)
        {
            // Stores the scene being left, not the target, so PopScene returns to where the push
            // happened.
            sceneStack.Push(Application.loadedLevelName);
            PrintStack();
            LoadScene(scene);
        }
    }

    public void LoadScene(string scene)
    {
        if (!loadingScene)
        {
            SlideUI.messagesAdded = false;
            previousScene = Application.loadedLevelName;
            SetLabel(string.Format("Loading {0}", scene), 0.1f);
            // Fade must run before SceneRoutine so isFading is already true when the routine waits
            // on it.
            Fade(true, scene);
            SetTipLabel();
            StartCoroutine(SceneRoutine(scene));

            UICamera uiCamera = GameObject.Find("Global/UI Root/Camera").GetComponent<UICamera>();
            uiCamera.GetComponent<UICamera>().enabled = true;
            // Audio fades to silence over the same half second in which the overlay fades to
            // white.
            Messenger.Broadcast<float, float, Action>("DGFadeVolume", 0f, FADE_IN_TIME, null);
        }
    }

    private IEnumerator SceneRoutine(string scene)
    {
        // Set before the first yield, so a second request in the same frame is already rejected.
        loadingScene = true;
        yield return new WaitForSeconds(0.1f);
        while (isFading)
        {
            yield return null;
        }
        // DOTween safe mode is on only during the switch and is turned off again in Loading once
        // the level has loaded.
        DOTween.useSafeMode = true;
        PrintStack();
        // Cleared once the screen is white, so requests made during the asynchronous load itself
        // are not blocked.
        loadingScene = false;

        // Clear all messages prior to loading the scene. This excludes permanent messages.
        Messenger.Cleanup();
        // Lets other code see that listeners were just removed; FadeInComplete resets it.
        clearedMessenger = true;
        Localization.LoadSceneCSV(scene);
        RealTimer.sceneBegan = true;
        Game.ForceEnableInput();
        
        StartCoroutine(Loading(scene));
    }

    public IEnumerator Loading(string scene)
    {
        Dictionary<string, string> dict = new Dictionary<string, string>
        {
            { "Scene", scene }
        };
        // Analytics start and end events bracket the asynchronous load with the same scene key.
        Messenger.Broadcast("LogAnalyticEvent", "LOAD", dict, true);

        // Blank is the scene both logout methods load, so its label reads Lost Connection instead
        // of a loading message.
        if (scene.Equals("Blank"))
        {
            SetLabel(string.Format("Lost Connection"), 0.5f);
        }
        else
        {
            SetLabel(string.Format("Loading {0}", scene), 0.5f);
        }
        var op = Application.LoadLevelAsync(scene);

        float time = 0;
        while (!op.isDone)
        {
            time += Time.deltaTime;
            // For every half second of loading, the label gains another dot via UpdateLabel.
            if (time > 0.5f)
            {
                UpdateLabel();
                time = 0;
            }

            // The bar starts at 0.5 from SetLabel and fills the remaining half with load progress,
            // e.g. op.progress 0.4 shows 0.7.
            loadingBar.value = 0.5f + op.progress * 0.5f;
            yield return null;
        }
            
        DOTween.useSafeMode = false;
        
        dict = new Dictionary<string, string>
        {
            { "Scene", scene }
        };
        Messenger.Broadcast("EndAnalyticEvent", "LOAD", dict);
    }

    public void PopScene()
    {
        if (!loadingScene)
        {
            // Stack.Pop throws InvalidOperationException when the stack is empty; PopTo checks
            // Count first.
            LoadScene(sceneStack.Pop());
        }
    }

    /// <summary>
    /// Pops only when the target is the scene on top of the stack. Otherwise it does a plain
    /// switch and leaves the stack unchanged.
    /// </summary>
    public void PopTo(string scene)
    {
        if (sceneStack.Count > 0 && sceneStack.Peek() == scene)
        {
            PopScene();
        }
        else
        {
            LoadScene(scene);
        }
    }

    /// <summary>
    /// Only fade true starts the tween; isFading stays true until the 0.5 s tween to opaque white
    /// completes, which is what SceneRoutine waits for. SceneFadingOut is broadcast either way.
    /// </summary>
    private void Fade(bool fade, string scene)
    {
        isFading = fade;
        if (fade)
        {
            overlay.color = new Color(1, 1, 1, 0);
            overlay.gameObject.SetActive(true);
            DOTween.To(() => overlay.color, (c) => overlay.color = c, Color.white, FADE_OUT_TIME).SetEase(Ease.Linear).OnComplete(() =>
            {
                isFading = false;
            });
        }

        Messenger.Broadcast("SceneFadingOut");
    }

    public void SetLabel(string text, float progress)
    {
        loadingText = text;
        // Resets the builder to the new base text so the dots from UpdateLabel attach to it.
        loadingSb.Length = 0;
        loadingSb.Append(loadingText);
        label.text = text;
        loadingBar.value = progress;
    }

    public void SetTipLabel()
    {
        // The key is a random entry of tips, localized before display.
        tipLabel.text = Utils.Localize(Utils.GetRandom(tips).Key);
    }

    private void UpdateLabel()
    {
        // Trims to the base text, then appends ellipsis dots; ellipsis cycles 0, 1, 2, so Loading
        // Town shows with no dot, then one, then two, then none again.
        loadingSb.Length = loadingText.Length;
        loadingSb.Append('.', ellipsis);
        label.text = loadingSb.ToString();
        ellipsis = (ellipsis + 1) % 3;
    }

    private void SetDetectiveScene(ClueStatus _foundClue, CaseData _currentCase)
    {
        // Stores the pair for FadeInComplete, where both must be non-null for the case to open.
        currentCase = _currentCase;
        foundClue = _foundClue;
    }
#endregion
	
    /// <summary>
    /// Both logout paths disable reconnect and fade-in, log out of the server, then load Blank,
    /// which shows Lost Connection; they differ only in errorMessage and forceUpdate.
    /// </summary>
    public void LogoutWithoutError()
    {
        AllowReconnect = false;
        errorMessage = null;
        forceUpdate = false;
        shouldFadeIn = false;
        NORBERIO.LGSingleton<NORBERIO.Network.LGServerCommunication>.Instance.Logout();
        LoadScene("Blank");
    }

    public void LogoutWithError(string message, bool update = false)
    {
        AllowReconnect = false;
        errorMessage = message;
        forceUpdate = update;
        shouldFadeIn = false;
        NORBERIO.LGSingleton<NORBERIO.Network.LGServerCommunication>.Instance.Logout();
        LoadScene("Blank");
    }
}
