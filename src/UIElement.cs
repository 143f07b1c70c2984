/*
 * Manages a stack of named UI layers shared by every instance through static state. Each element
 * owns a main layer, pushed by an "Open<name>" message, and can also appear on other layers.
 * Pushing closes the current top layer unless the new one shows on top, then opens the new one.
 * Popping closes the top layer and reopens the one beneath, and PopToBase unwinds to "Base".
 * Opening and closing tween every element of the layer and toggle game input, camera lock and
 * tap-outside-to-close. A global PlayMaker bool tracks whether "Base" is on top.
 */
using DG.Tweening;
using DisableLogging;
using HutongGames.PlayMaker;
using HutongGames.PlayMaker.Actions;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[RequireComponent(typeof(UIPanel))]
public class UIElement : MonoBehaviour
{
    public enum TweenType
    {
        None,
        Position,
        Scale
    }

    /// <summary>
    /// While closed, scale-tweened elements are parked at this local y; Show moves them back to
    /// originalPos.
    /// </summary>
    private const float OFFSCREEN_Y = 1500f;

    public TweenType tweenType;
    public Vector3 tweenStart;
    public Vector3 tweenEnd;
    public float tweenDuration;
    public Ease tweenEase;
    public float fadeDuration;

    private Tweener tween;
    /// <summary>
    /// The local position captured in Start after initial placement; only scale tweens restore it.
    /// </summary>
    private Vector3 originalPos;

    public bool hideWhenClosed;
    public bool lockCamera;
    public bool fadeInOut;
    public bool allowHotelInput;
    public bool activateByLevel;
    public bool doneButton;
    public bool sunburst;
    public bool showOnTop;
    public bool fixMcRib;

    /// <summary>
    /// Layer names from bottom to top, starting with "Base"; the last entry is CurrentLayer.
    /// </summary>
    private static List<string> stack;
    /// <summary>
    /// The elements shown on each layer name. Awake inserts each main-layer element at index 0 and
    /// appends other-layer elements, and pushing, popping and tap-closing act on index 0.
    /// </summary>
    private static Dictionary<string, List<UIElement>> layers;

    /// <summary>
    /// Every instance receives OnLevelWasLoaded, so this stops the shared listeners being re-added
    /// more than once for the same scene index.
    /// </summary>
    private static int lastScene;
    /// <summary>
    /// Every element that registered a main layer, kept so that its Open listener can be re-added
    /// after a scene load.
    /// </summary>
    private static List<UIElement> mainElements;
    private static bool lowPower;

    public LevelType activateLevelType;
    public int activateLevel;
    public Color sunburstBGColour;
    public string mainLayer;
    public List<string> otherLayers;
    protected UIPanel panel;

    public static string CurrentLayer {
        get {
            return stack.Last();
        }
    }

    public static UIElement CurrentElement {
        get {
            // Needs an element registered under the current layer name; for "Base" that means some
            // element must list it as a main or other layer.
            return layers[CurrentLayer][0];
        }
    }

    public static bool OnBaseUILayer {
        get {
            return CurrentLayer == "Base";
        }
    }

    /// <summary>
    /// The first instance to see a new scene index re-adds Open listeners for all main elements and
    /// the low-power listener. Every instance then reruns Awake, which registers its layers again.
    /// </summary>
    void OnLevelWasLoaded(int l)
    {
        if (l != lastScene)
        {
            lastScene = l;

            foreach (var element in mainElements)
            {
                if (element != null)
                {
                    Messenger.AddListener(string.Format("Open{0}", element.mainLayer), element.PushLayer);
                }
            }

            SetLowPower(Messenger.Request<int>("Get_LowPowerMode"));
            Messenger.AddListener<int>("Set_LowPowerMode", SetLowPower);
        }
        Awake();
    }

    static void SetLowPower(int value)
    {
        lowPower = value > 0;
    }

    public virtual void Awake()
    {
        // The shared state is created once, by the first Awake, with "Base" as the bottom of the
        // stack.
        if (stack == null)
        {
            stack = new List<string>();
            layers = new Dictionary<string, List<UIElement>>();
            mainElements = new List<UIElement>();

            stack.Add("Base");
            Messenger.AddListener("PopUILayer", PopLayer);
            Messenger.AddListener("DeactivateCinematicCamera", PopToBase);
            Messenger.MarkAsPermanent("DeactivateCinematicCamera");
            Messenger.MarkAsPermanent("PopUILayer");
            Messenger.MarkAsPermanent("GetCurrentUILayer");
            Messenger.MarkAsPermanent("IsBaseUILayer");
        }

        if (!string.IsNullOrEmpty(mainLayer))
        {
            if (!layers.ContainsKey(mainLayer))
            {
                layers.Add(mainLayer, new List<UIElement>());
            }
            Messenger.AddListener(string.Format("Open{0}", mainLayer), PushLayer);
            mainElements.Add(this);
            // If two elements share a main layer, the one whose Awake runs later takes index 0 and
            // becomes the element that opens and closes the layer.
            layers[mainLayer].Insert(0, this);
        }

        foreach (string layer in otherLayers)
        {
            if (!layers.ContainsKey(layer))
            {
                layers.Add(layer, new List<UIElement>());
            }
            layers[layer].Add(this);
        }

        panel = GetComponent<UIPanel>();
    }

    /// <summary>
    /// Waits until the end of the first frame. Non-Base elements are then placed closed at
    /// tweenStart; Base elements are placed open at tweenEnd and stay active only if the level
    /// requirement is met. The default case covers both None and Position.
    /// </summary>
    public virtual IEnumerator Start()
    {
        yield return new WaitForEndOfFrame();

        if (mainLayer != "Base")
        {
            gameObject.SetActive(!hideWhenClosed);
            switch (tweenType)
            {
                default:
                    transform.localPosition = tweenStart;
                    break;
                case TweenType.Scale:
                    transform.localScale = tweenStart;
                    break;
            }
        }
        else
        {
            gameObject.SetActive(RequiredLevelReached());
            switch (tweenType)
            {
                default:
                    transform.localPosition = tweenEnd;
                    break;
                case TweenType.Scale:
                    transform.localScale = tweenEnd;
                    break;
            }
        }

        originalPos = transform.localPosition;

        if (tweenType == TweenType.Scale)
        {
            transform.localPosition = new Vector3(0f, OFFSCREEN_Y, 0f);
        }
    }

    /// <summary>
    /// Does nothing if this layer is already on top. Otherwise, unless showOnTop, it closes the top
    /// layer, and if that layer was itself shown on top, also closes every layer beneath it. For
    /// example, with the stack Base, Shop, Info and Info showing on top, pushing Settings closes
    /// Info, then Shop and Base.
    /// </summary>
    public void PushLayer()
    {
        if (OnBaseUILayer)
        {
            Messenger.Broadcast("OffBaseLayer");
        }

        if (CurrentLayer != mainLayer)
        {
            if (!showOnTop)
            {
                layers[CurrentLayer][0].CloseLayer();

                if (layers[CurrentLayer][0].showOnTop)
                {
                    for (int i = stack.Count - 2; i >= 0; i--)
                    {
                        layers[stack[i]][0].CloseLayer();
                    }
                }
            }
            else if (!layers[CurrentLayer][0].doneButton)
            {
                // The layer beneath stays visible but stops closing on outside taps, so a tap only
                // dismisses the new top layer.
                UICamera.onClick -= TryTapOutsideClose;
            }
            stack.Add(mainLayer);
            // Opens the element at index 0 of the layer, which need not be the instance that
            // received the message.
            layers[mainLayer][0].OpenLayer();

            RefreshFsmState();
        }
    }

    public static void PopLayer()
    {
        if (OnBaseUILayer)
        {
            return;
        }

        string prevLayer = CurrentLayer;
        layers[prevLayer][0].CloseLayer();
        // Only the top entry is removed, so a name that is on the stack twice keeps its lower
        // entry.
        stack.RemoveAt(stack.Count - 1);

        layers[CurrentLayer][0].OpenLayer();

        RefreshFsmState();

        // We check the base layer because some popups need to know when it is complete
        Messenger.Broadcast(string.Format("Closed{0}", prevLayer));
        // This must always be after the rest of the calls in case the message is listened to by a different UI element that calls PopLayer
        if (OnBaseUILayer)
        {
            OnBaseLayer();
        }
    }

    public static void PopToBase()
    {
        if (OnBaseUILayer)
        {
            return;
        }

        // Walks down from the top to index 1. The i < stack.Count check stops the loop from
        // reading past the end if a "Closed" listener has already shortened the stack. For
        // example, Base, A, B closes B, then A, leaving Base.
        for (int i = stack.Count - 1; i > 0 && i < stack.Count; i--)
        {
            string prevLayer = stack[i];
            layers[prevLayer][0].CloseLayer();
            if (!layers[prevLayer][0].doneButton)
            {
                UICamera.onClick -= TryTapOutsideClose;
            }
            stack.RemoveAt(i);
            Messenger.Broadcast(string.Format("Closed{0}", prevLayer));
        }

        layers[CurrentLayer][0].OpenLayer();

        RefreshFsmState();
        OnBaseLayer();
    }

    public static string GetCurrentLayer()
    {
        return CurrentLayer;
    }

    public virtual void OpenLayer()
    {
        foreach (UIElement element in layers[mainLayer])
        {
            if (element != null)
            {
                element.Show();
            }
        }

        // This instance is passed as the key, and CloseLayer passes it again to re-enable input.
        if (!allowHotelInput)
        {
            Game.DisableInput(this);
        }
        else
        {
            Game.EnableInput(this);
        }

        if (!doneButton)
        {
            UICamera.onClick += TryTapOutsideClose;
        }

        if (sunburst)
        {
            Messenger.Broadcast<Color>("SetSunburstColour", sunburstBGColour);
        }

        if (lockCamera)
        {
            Messenger.Broadcast<MonoBehaviour>("LockCamera", this);
        }
    }

    /// <summary>
    /// Hides every element of the layer. Removing the tap handler when it was never added has no
    /// effect in C#, so it is removed whatever doneButton is.
    /// </summary>
    public virtual void CloseLayer()
    {
        foreach (UIElement element in layers[mainLayer])
        {
            element.Hide();
        }

        if (!allowHotelInput)
        {
            Game.EnableInput(this);
        }

        UICamera.onClick -= TryTapOutsideClose;

        if (lockCamera)
        {
            Messenger.Broadcast<MonoBehaviour>("UnlockCamera", this);
        }
    }

    public void Show()
    {
        // An element below its required level is left as it is, neither activated nor tweened.
        if (!RequiredLevelReached()) { return; }

        gameObject.SetActive(true);
        if (tweenType == TweenType.Scale)
        {
            transform.localPosition = originalPos;
        }
        PlayTween(tweenStart, tweenEnd, tweenEase, tweenDuration, false);
    }

    public void Hide()
    {
        // Runs the show tween backwards, linearly in 0.15 seconds, and deactivates the object
        // afterwards only when hideWhenClosed is set.
        PlayTween(tweenEnd, tweenStart, Ease.Linear, 0.15f, hideWhenClosed);
    }

    private void PlayTween(Vector3 start, Vector3 end, Ease ease, float duration, bool disableOnComplete)
    {
        if (this == null) { return; }

        if (lowPower)
        {
            duration = 0f;
        }

        // Killing the previous tween lets a show interrupt a hide and the reverse.
        if (tween != null)
        {
            tween.Kill(false);
        }

        switch (tweenType)
        {
            // Covers None as well as Position, so None still tweens the position. OnStart snaps to
            // the start value before the tween begins.
            default:
                tween = DOTween.To(() => transform.localPosition, (s) => transform.localPosition = s, end, duration)
                                .OnStart(() => transform.localPosition = start)
                                .SetEase(ease)
                                .OnComplete(() =>
                                {
                                    gameObject.SetActive(!disableOnComplete);
                                    if (fixMcRib) { Invoke("FixMcRib", 0.1f); }
                                });
                break;
            case TweenType.Scale:
                tween = DOTween.To(() => transform.localScale, (s) => transform.localScale = s, end, duration)
                                .OnStart(() => transform.localScale = start)
                                .SetEase(ease)
                                .OnComplete(() =>
                                {
                                    gameObject.SetActive(!disableOnComplete);
                                    if (fixMcRib) { Invoke("FixMcRib", 0.1f); }
                                    // Only a closing tween starts at tweenEnd, so only then is the
                                    // element parked offscreen.
                                    if (start == tweenEnd)
                                    {
                                        transform.localPosition = new Vector3(0f, OFFSCREEN_Y, 0f);
                                    }
                                });
                break;
        }

        if (fadeInOut)
        {
            // Show passes tweenStart and fades to 1, and Hide passes tweenEnd and fades to 0; if
            // the two vectors are equal, both fade to 1.
            float alpha = start == tweenStart ? 1f : 0f;
            DOTween.To(() => panel.alpha, (a) => panel.alpha = a, alpha, fadeDuration).SetEase(Ease.Linear);
        }
    }

    private static void TryTapOutsideClose(GameObject go)
    {
        // Needs the current element's tween, so nothing closes until that element has been shown
        // or hidden at least once.
        if (CurrentElement != null && CurrentElement.tween != null && !IsolateCollider.Isolating && !CurrentElement.tween.IsPlaying() && !go.transform.IsChildOf(CurrentElement.transform) && !DialogueCharacter.IsActive)
        {
            foreach (UIElement element in layers[CurrentLayer])
            {
                if (element != null && go.transform.IsChildOf(element.transform))
                {
                    return;
                }
            }

            PopLayer();
        }
    }

    bool RequiredLevelReached()
    {
        if (!activateByLevel) { return true; }

        // Holds the current lobby or player level. With activateLevel 5 and a lobby level of 4,
        // the result is false. Other level types leave it at 0, so they pass only when
        // activateLevel is 0 or below.
        int requiredLv = 0;
        switch (activateLevelType)
        {
            case LevelType.LOBBY:
                requiredLv = Messenger.Request<int>("Get_LobbyLevel");
                break;
            case LevelType.PLAYER:
                requiredLv = Messenger.Request<int>("Get_Level");
                break;
        }
        if (requiredLv >= activateLevel)
        {
            return true;
        }

        return false;
    }

    static void RefreshFsmState()
    {
        // Requires a global FsmBool named "onBaseLevelUI" to exist.
        FsmBool b = FsmVariables.GlobalVariables.FindFsmBool("onBaseLevelUI");
        b.Value = OnBaseUILayer;
    }

    /// <summary>
    /// Marks every child widget and panel dirty so that they are rebuilt; it runs 0.1 seconds after
    /// a tween completes when fixMcRib is set.
    /// </summary>
    void FixMcRib()
    {
        var widgets = transform.GetComponentsInChildren<UIWidget>();
        foreach (var widget in widgets)
        {
            widget.SetDirty();
        }

        var panels = transform.GetComponentsInChildren<UIPanel>();
        foreach (var panel in panels)
        {
            panel.SetDirty();
        }
    }

    /// <summary>
    /// Forces input back on and the camera unlocked, whatever individual elements did, before
    /// announcing "OnBaseLayer".
    /// </summary>
    static void OnBaseLayer()
    {
        Game.ForceEnableInput();
        Messenger.Broadcast("ForceUnlockCamera");
        Messenger.Broadcast("OnBaseLayer");
    }

    void OnDestroy()
    {
        if (tween != null)
        {
            // Stops the tween so that its callbacks do not act on a destroyed object.
            tween.Kill(false);
        }
    }
}
