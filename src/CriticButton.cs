/*
 * A HUD button that shows the critic guest's current requirements and widens or narrows its
 * background sprite to reveal them. Messenger events subscribed in Start drive most of it. Request
 * events (clean, meal, paint, checkout) rewrite slot 0 of reqs and move it to the end of the grid.
 * SetCheckin fills the requirement slots, and CheckForRoom tests every unoccupied room against
 * them to swap the normal icon for a check-in bell. All width changes go through TweenToWidth,
 * where currentState, isOpen and isCheckedIn together pick one of three widths.
 */
using UnityEngine;
using System.Collections;
using DG.Tweening;
using System.Linq;
using System.Collections.Generic;

public class CriticButton : MonoBehaviour {
    /// <summary>
    /// Used with SetSpeedBased, so this is width units per second rather than a duration: a change
    /// from 100 to 370 takes about 0.27 seconds.
    /// </summary>
    private const float TWEEN_SPEED = 1000f;
    /// <summary>
    /// Widths of expandBG when collapsed, when showing one requirement, and when showing all of
    /// them.
    /// </summary>
    private const int NONE_WIDTH = 100, SINGLE_WIDTH = 170, ALL_WIDTH = 370;

    public UISprite icon;
    public UISprite checkinIcon;
    public UISprite expandBG;
    public UIGrid grid;
    public UILabel timeLabel;

    /// <summary>
    /// One requirement slot: its icon, a tint overlay used for paint colours, and the tooltip text
    /// read by ButtonTooltip. Because this is a struct, SetReq writes through reqs[i] so the array
    /// element itself changes; writing to a local copy would not.
    /// </summary>
    [System.Serializable]
    public struct Req {
        public UISprite icon;
        public UISprite paintColour;
        public string desc, title;
    }

    /// <summary>
    /// Indexes into reqs; ShowThemeReq uses Theme by name, while ShowPaintReq's literal 2 and the
    /// literal 0 used elsewhere line up with Paint and Room.
    /// </summary>
    private enum ReqOrder {
        Room,
        Theme,
        Paint,
        Clean
    }

    public enum ButtonState {
        None,
        Single
    }

    [SerializeField]
    public Req[] reqs;
    public BoxCollider buttonCollider;
    public UIPanel panel;
    private ButtonState currentState;
    /// <summary>
    /// isOpen records whether the background is expanded; isCheckedIn switches the expanded width
    /// from all requirements to a single one.
    /// </summary>
    private bool isOpen, isCheckedIn;
    /// <summary>
    /// Null until SetCheckin supplies requirements and cleared again on check-in, which sends
    /// CheckForRoom to its else branch.
    /// </summary>
    private List<RoomRequirements.Base> roomReqs;

    void Start() {
        Messenger.AddListener("ActivateCriticButton", ActivateButton);
        Messenger.AddListener("DeactivateCriticButton", DeactivateButton);
        Messenger.AddListener("OnBaseLayer", CloseExpand);
        Messenger.AddListener("OpenDecorate", ShowThemeReq);
        Messenger.AddListener("OpenPaint", ShowPaintReq);
        Messenger.AddListener("OffBaseLayer", CloseExpand);
        Messenger.AddListener("OpenHotelRoomSelect", OpenExpand);
        Messenger.AddListener<List<RoomRequirements.Base>>("SetCriticButtonCheckin", SetCheckin);
        Messenger.AddListener<SpecialEvent>("SetCriticTimer", SetTimer);
        // OnBaseLayer has two listeners, CloseExpand and CheckForRoom, so returning to the base
        // layer both collapses the button and rechecks rooms.
        Messenger.AddListener("OnBaseLayer", CheckForRoom);
        Messenger.AddListener("CheckForCriticRoom", CheckForRoom);

        Messenger.AddListener("CriticCheckin", OnCheckin);
        Messenger.AddListener("CriticRequestClean", OnRequestClean);
        Messenger.AddListener<MealData>("CriticRequestMeal", OnRequestMeal);
        Messenger.AddListener<PaintColourData>("CriticRequestPaint", OnRequestPaint);
        Messenger.AddListener("CriticWaitToCheckout", OnWaitCheckout);
        Messenger.AddListener("EllaReadyToCheckout", OnReadyCheckout);

        // Starts collapsed, with panel and collider disabled until ActivateCriticButton arrives.
        SetState(ButtonState.None);
        DeactivateButton();
    }

    private void OnCheckin() {
        isCheckedIn = true;
        // isCheckedIn is set before SetState because SetState copies it into isOpen; here isOpen
        // becomes true, so the next ToggleExpand collapses to NONE_WIDTH.
        SetState(ButtonState.None);
        SetReq(0, "Icon_check_in", Color.white, Utils.Localize("CriticButton_Checkin"), Utils.Localize("CriticButton_CheckinDesc"));
        // Moves the slot's parent to the end of the grid's children; Reposition then lays the
        // children out again in that order.
        reqs[0].icon.transform.parent.SetAsLastSibling();
        grid.Reposition();
        roomReqs = null;
    }

    private void OnRequestClean() {
        SetReq(0, "Icon_clean", Color.white, Utils.Localize("CriticButton_Clean"), Utils.Localize("CriticButton_CleanDesc"));
        reqs[0].icon.transform.parent.SetAsLastSibling();
        grid.Reposition();
        SetState(ButtonState.Single);
    }

    private void OnRequestMeal(MealData meal) {
        SetReq(0, meal.icon, Color.white, Utils.Localize("CriticButton_Feed"), Utils.Localize("CriticButton_FeedDesc"));
        reqs[0].icon.transform.parent.SetAsLastSibling();
        grid.Reposition();
        SetState(ButtonState.Single);
    }

    private void OnRequestPaint(PaintColourData paint) {
        SetReq(0, "Icon_paint_bucket", paint.colour, Utils.Localize("CriticButton_Paint"), Utils.Localize("CriticButton_PaintDesc"));
        reqs[0].icon.transform.parent.SetAsLastSibling();
        grid.Reposition();
        SetState(ButtonState.Single);
    }

    private void OnWaitCheckout() {
        SetReq(0, "Icon_check_out", Color.white, Utils.Localize("CriticButton_Checkout"), Utils.Localize("CriticButton_CheckoutDesc"));
        reqs[0].icon.transform.parent.SetAsLastSibling();
        grid.Reposition();
        SetState(ButtonState.Single);
    }

    /// <summary>
    /// Replaces the normal icon with a checkout sprite. CheckForRoom's else branch keeps it visible
    /// by checking for this exact sprite name.
    /// </summary>
    private void OnReadyCheckout() {
        icon.gameObject.SetActive(false);
        checkinIcon.gameObject.SetActive(true);
        checkinIcon.spriteName = "Icon_check_out";
        checkinIcon.width = 61;
        checkinIcon.height = 69;
    }

    /// <summary>
    /// requirements must not outnumber the slots in reqs, since entry i is written to reqs[i].
    /// </summary>
    void SetCheckin(List<RoomRequirements.Base> requirements) {
        isCheckedIn = false;
        roomReqs = requirements;
        for(int i = 0; i < requirements.Count; i++) {
            SetReq(i, requirements[i].Icon, requirements[i].Colour, requirements[i].TooltipTitle, requirements[i].TooltipDescription);
        }

        CheckForRoom();
    }

    /// <summary>
    /// The tint overlay shows only when colour is not exactly white, so Color.white means no paint.
    /// MakePixelPerfect resizes the icon to its new sprite.
    /// </summary>
    private void SetReq(int i, string icon, Color colour, string t, string d) {
        reqs[i].icon.spriteName = icon;
        reqs[i].paintColour.color = colour;
        reqs[i].paintColour.gameObject.SetActive(colour != Color.white);
        reqs[i].icon.MakePixelPerfect();
        reqs[i].title = t;
        reqs[i].desc = d;
    }

    public void SetState(ButtonState state) {
        currentState = state;
        switch(currentState) {
            case ButtonState.None:
                TweenToWidth(NONE_WIDTH);
                break;
            case ButtonState.Single:
                TweenToWidth(SINGLE_WIDTH);
                break;
        }
        // Resets isOpen to isCheckedIn, so before check-in any state change counts as closed and
        // the next ToggleExpand opens to ALL_WIDTH.
        isOpen = isCheckedIn;
    }

    /// <summary>
    /// Example before check-in in Single state: closed goes to 370 and then open goes back to 170.
    /// After check-in, open goes to 100 and closed goes to 170.
    /// </summary>
    public void ToggleExpand() {
        if(isOpen) {
            switch(currentState) {
                case ButtonState.None:
                    TweenToWidth(NONE_WIDTH);
                    break;
                case ButtonState.Single:
                    if(isCheckedIn) {
                        TweenToWidth(NONE_WIDTH);
                    }
                    else {
                        TweenToWidth(SINGLE_WIDTH);
                    }
                    break;
            }
        }
        else if(isCheckedIn) {
            TweenToWidth(SINGLE_WIDTH);
        }
        else {
            TweenToWidth(ALL_WIDTH);
        }
        isOpen = !isOpen;

        // Every toggle also focuses the critic's room, whichever width was chosen.
        SelectRoom();
    }

    void SelectRoom() {
        // Only selects the room and moves the camera while the base UI layer is showing; a null
        // room from the request is ignored.
        if(UIElement.OnBaseUILayer) {
            OccupiableRoom room = Messenger.Request<OccupiableRoom>("GetCriticRoom");
            if(room != null) {
                room.SelectRoom();
                Messenger.Broadcast<GameObject, Vector3, float, bool>("SetCameraTarget", room.gameObject, Vector3.zero, 0.5f, false);
            }
        }
    }

    private void TweenToWidth(int width) {
        // Stops any running width tween without completing it, so two tweens never write
        // expandBG.width at once. Kill finds it because of SetTarget(this) below.
        DOTween.Kill(this, false);

        if(gameObject.activeInHierarchy) {
            DOTween.To(() => expandBG.width, (w) => expandBG.width = w, width, TWEEN_SPEED).SetSpeedBased(true).SetEase(Ease.InQuad).SetTarget(this);
        }
        else {
            // While the button is inactive in the hierarchy, the width is set at once instead of
            // animated.
            expandBG.width = width;
        }
    }

    void CloseExpand() {
        TweenToWidth(NONE_WIDTH);
        isOpen = false;
    }

    void OpenExpand() {
        if(isCheckedIn) {
            TweenToWidth(SINGLE_WIDTH);
        }
        else {
            TweenToWidth(ALL_WIDTH);
        }
        isOpen = true;
    }

    void ShowThemeReq() {
        // Does nothing after check-in, when the button only shows check-in and request slots.
        if(!isCheckedIn) {
            reqs[(int)ReqOrder.Theme].icon.transform.parent.SetAsLastSibling();
            grid.Reposition();
            SetState(ButtonState.Single);
        }
    }

    void ShowRoomReq() {
        if(!isCheckedIn) {
            reqs[0].icon.transform.parent.SetAsLastSibling();
            grid.Reposition();
            SetState(ButtonState.Single);
        }
    }
    
    void ShowPaintReq() {
        if(!isCheckedIn) {
            reqs[2].icon.transform.parent.SetAsLastSibling();
            grid.Reposition();
            SetState(ButtonState.Single);
        }
    }

    void SetTimer(SpecialEvent e) {
        // Activates the object first because Unity cannot start a coroutine on an inactive
        // GameObject.
        gameObject.SetActive(true);
        StartCoroutine(UpdateTimer(e));
    }

    IEnumerator UpdateTimer(SpecialEvent e) {
        // Refreshes the label once per frame until the timer's elapsed fraction reaches 1; the
        // label then keeps the last value written.
        while(e.realTimer.PercentElapsed < 1f) {
            timeLabel.text = Utils.SecondsToFormattedTime(e.realTimer.Remaining);
            yield return null;
        }
    }

    void CheckForRoom() {
        if(!isCheckedIn && roomReqs != null) {
            bool isReady = false;
            foreach(OccupiableRoom r in Messenger.Request<IEnumerable<OccupiableRoom>>("Rooms").Where(r => r.Occupant == null)) {
                int reqCount = 0;
                // Wraps the single room in a one-element sequence so each requirement's Query can
                // test this room alone.
                IEnumerable<OccupiableRoom> rm = Enumerable.Repeat(r, 1);
                foreach(RoomRequirements.Base roomReq in  roomReqs) {
                    if(roomReq.Query(rm).Any()) {
                        reqCount++;
                    }
                }

                // A room is ready only if it meets every requirement. With 3 requirements and a
                // room meeting 2, reqCount is 2 and the scan moves on. An empty list gives 0 == 0,
                // so any unoccupied room is ready. The first ready room ends the scan.
                if(reqCount == roomReqs.Count) {
                    isReady = true;
                    break;
                }
            }

            // Fires only when the bell was not already showing, so the notification comes on the
            // change to ready rather than on every check.
            if(!checkinIcon.gameObject.activeSelf && isReady) {
                Messenger.Broadcast<string, string>("ShowCriticNotification", Utils.Localize("CriticNotification_RoomReady"), Utils.Localize("CriticNotification_RoomReadyDesc"));
            }

            icon.gameObject.SetActive(!isReady);
            checkinIcon.gameObject.SetActive(isReady);
            // The bell sprite and size are applied even when the icon is hidden, so it is ready
            // whenever it is shown.
            checkinIcon.spriteName = "Checkin_bell";
            checkinIcon.width = 76;
            checkinIcon.height = 72;
        } else {
            // After check-in, or before requirements arrive, the alternate icon stays up only if
            // it is showing the checkout sprite.
            bool showingCheckout = checkinIcon.gameObject.activeSelf && checkinIcon.spriteName == "Icon_check_out";
            icon.gameObject.SetActive(!showingCheckout);
            checkinIcon.gameObject.SetActive(showingCheckout);
        }
    }

    public void OnClick() {
        // activeInHierarchy makes clicks act only while the bell or checkout icon is visible and
        // the button itself is active.
        if(checkinIcon.gameObject.activeInHierarchy) {
            CriticMonster m = GameObject.FindObjectOfType<CriticMonster>();
            if(m) {
                m.OnClick();
            }
        }
    }

    void ActivateButton() {
        transform.localPosition = new Vector3(50, -345, 0);
        gameObject.SetActive(true);
        panel.enabled = buttonCollider.enabled = true;
        buttonCollider.gameObject.SetActive(true);

        CloseExpand();
    }

    void DeactivateButton() {
        // Hides the button and stops clicks without deactivating the GameObject, so its listeners
        // and the timer coroutine keep running.
        panel.enabled = buttonCollider.enabled = false;
        buttonCollider.gameObject.SetActive(false);
    }

    public void ButtonTooltip(Transform t) {
        // A default Req has a null icon, which the check below uses to tell that no slot's parent
        // matched t.
        Req r = new Req();
        foreach(Req r2 in reqs) {
            if(r2.icon.transform.parent == t) {
                r = r2;
                break;
            }
        }
        if(r.icon != null) {
            ToolTipInfo tt = new ToolTipInfo();
            tt.side = ToolTipInfo.Side.Top;
            tt.desc = r.desc;
            tt.title = r.title;
            tt.target = t;
            Messenger.Broadcast("SetToolTip", tt);
            Messenger.Broadcast("ShowCriticToolTip");
        }
    }
}
