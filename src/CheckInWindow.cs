/*
 * Shows the check-in or reservation popup for a monster: it fills the requirement grid, works out
 * which rooms match, and enables the check-in or reserve button from those matches. ActivateMode
 * stores the monster, mode and matching rooms in fields that CheckIn, AcceptCheckIn, Dismiss and
 * Close read later, so it must run first. It adds the AcceptCheckIn listener each time the window
 * opens, and Close removes it.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public class CheckInWindow : MonoBehaviour
{
    public UILabel monsterName;
    public GameObject speechBubble;
    public Transform notch;
    public UIGrid requirementGrid;
    public ColorizedLabel speechLabel;
    public UIButton checkInButton;
    public UIButton reserveButton;
    public UILabel timeLabel;
    public SkeletonAnimation monsterAnim;
    public GameObject dismissButton;
    public GameObject occupied;
    public UILabel bioLabel;
    public UISprite flag;
    int nights;
    bool requestingColour;
    /// <summary>
    /// Cached on the first activation from the "Rooms" request and reused afterwards.
    /// </summary>
    IEnumerable<OccupiableRoom> rooms;
    HotelMonster currentMonster;
    List<OccupiableRoom> currentMatches;
    RequirementButton currentButton;
    bool reserveMode;

    void Start()
    {
        Messenger.AddListener<HotelMonster>("PopupCheckIn", Activate);
        Messenger.AddListener<HotelMonster>("PopupReserve", ActivateReserve);
        Messenger.AddListener("ReserveTimedOut", OnReserveTimedOut);

        // Lets every toggle, inactive ones included, end up with none checked.
        foreach (var toggle in GetComponentsInChildren<UIToggle>(true))
        {
            toggle.optionCanBeNone = true;
        }
    }

    void Activate(HotelMonster monster)
    {
        ActivateMode(monster, false);
    }

    void ActivateReserve(HotelMonster monster)
    {
        ActivateMode(monster, true);
    }

    void ActivateMode(HotelMonster monster, bool reserve)
    {
        reserveMode = reserve;
        Messenger.AddListener("AcceptCheckIn", AcceptCheckIn);
        Messenger.Broadcast("CheckInWindow");
        Messenger.Broadcast("DisableInput");
        Messenger.Broadcast<string, string>("Dialogue", reserveMode ? "doyle_phone" : "doyle", null);
        currentMonster = monster;
        // Monsters not marked custom must meet all requirements together; custom monsters keep
        // every room as a match.
        bool fromGenericPool = !monster.data.custom;
        monsterName.text = monster.data.name;
        timeLabel.text = nights.ToString();
        bioLabel.text = Utils.Localize(monster.data.bio);

        LocationData country = DatabaseAsset<LocationData>.Get(monster.data.country);
        flag.spriteName = country.flag;

        if (monsterAnim.skeletonDataAsset != monster.anim.skeletonDataAsset)
        {
            monsterAnim.skeletonDataAsset = monster.anim.skeletonDataAsset;
        }

        // Clearing the name and resetting before reassigning restarts the animation.
        monsterAnim.AnimationName = null;
        monsterAnim.Reset();
        monsterAnim.AnimationName = monster.anim.AnimationName;

        if (rooms == null)
        {
            rooms = Messenger.Request<IEnumerable<OccupiableRoom>>("Rooms");
        }

        // Grid children are used in order, one per requirement; any left over are disabled below.
        var cur = requirementGrid.transform.GetEnumerator();
        IEnumerable<OccupiableRoom> matches = fromGenericPool ? null : rooms;

        foreach (var req in monster.Requirements)
        {
            // Queried against all rooms, so each check mark shows whether any room meets that
            // single requirement.
            var f = req.Query(rooms);

            if (fromGenericPool)
            {
                if (matches == null)
                {
                    matches = f;
                }
                else
                {
                    // Narrows the running match set one requirement at a time, e.g. three rooms,
                    // two passing the first requirement and one of those the second, leave one
                    // match.
                    matches = req.Query(matches);
                }
            }

            cur.MoveNext();
            RequirementButton b = ((Transform)cur.Current).GetComponent<RequirementButton>();
            b.Requirement = req;
            b.GetComponent<UIToggle>().value = false;
            b.icon.gameObject.SetActive(true);
            b.label.gameObject.SetActive(false);
            b.gameObject.SetActive(true);
            b.GetComponent<UIButton>().isEnabled = true;

            b.checkMark.SetActive(f.Any());

            // A paint requirement also publishes the colour key to the PlayMaker global "colour"
            // and flags the request for Close.
            if (req.DescriptionKey == "Paint")
            {
                requestingColour = true;
                PaintColourData d = DatabaseAsset<PaintColourData>.Get(req.data.index);
                HutongGames.PlayMaker.FsmVariables.GlobalVariables.FindFsmString("colour").Value = d.key;
            }
        }

        while (cur.MoveNext())
        {
            UIButton b = ((Transform)cur.Current).GetComponent<UIButton>();
            b.isEnabled = false;
            RequirementButton r = b.GetComponent<RequirementButton>();
            r.icon.gameObject.SetActive(false);
            r.label.gameObject.SetActive(true);
            r.checkMark.SetActive(false);
        }

        requirementGrid.Reposition();
        speechBubble.SetActive(false);
        currentButton = null;
        currentMatches = matches.ToList();

        base.gameObject.SetActive(true);
        Messenger.Broadcast("DisableDrag");
        reserveButton.gameObject.SetActive(reserveMode);
        checkInButton.gameObject.SetActive(!reserveMode);
        bool hasMatches = currentMatches.Any();
        // Stays true only when every match has an occupant.
        bool occupied = true;

        foreach (var room in currentMatches)
        {
            if (room.Occupant == null)
            {
                occupied = false;
                break;
            }
        }


        // With at least one free match, or none at all, the active button is enabled exactly when
        // there are matches; when every match is occupied, the check-in buttons are disabled and
        // the occupied marker is shown.
        if (occupied == false || currentMatches.Count == 0)
        {
            if (reserveMode)
            {
                reserveButton.isEnabled = hasMatches;
            }
            else
            {
                foreach (var but in checkInButton.GetComponentsInChildren<UIButton>(true))
                {
                    but.isEnabled = hasMatches;
                }
            }

            this.occupied.gameObject.SetActive(false);
        }
        else
        {
            foreach (var but in checkInButton.GetComponentsInChildren<UIButton>(true))
            {
                but.isEnabled = false;
            }

            this.occupied.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Toggles the speech bubble: pressing the shown requirement again hides it, and pressing
    /// another moves the notch to that button's x position. Slots with no requirement are ignored.
    /// </summary>
    public void RequirementSelect(RequirementButton button)
    {
        if (button.Requirement != null)
        {
            if (currentButton == button)
            {
                speechBubble.SetActive(false);
                currentButton = null;
            }
            else
            {
                currentButton = button;
                speechBubble.SetActive(true);
                speechLabel.Set(button.Requirement.Description);
                var notchPos = notch.localPosition;
                notchPos.x = button.transform.localPosition.x;
                notch.localPosition = notchPos;
            }
        }
    }

    public void RequirementDeselect()
    {
        speechBubble.SetActive(false);
        currentButton = null;
    }

    public void Close()
    {
        Messenger.RemoveListener("AcceptCheckIn", AcceptCheckIn);
        Messenger.Broadcast("EnableDrag");
        Messenger.Broadcast("LeaveDialogue");
        Messenger.Broadcast("CloseCheckIn");

        // Overlays are hidden on the matched rooms; no matches together with a requested colour
        // starts the paint tutorial.
        if (currentMatches != null)
        {
            foreach (var room in currentMatches)
            {
                room.HideOverlay();
            }

            if (currentMatches.Count == 0 && requestingColour)
            {
                Messenger.Broadcast("StartPaintTutorial");
            }
        }

        currentMonster.anim.GetComponent<Renderer>().enabled = true;
    }

    /// <summary>
    /// Closes first, which hides the match overlays, then passes the monster, matches and nights to
    /// the elevator and redraws overlays. Only completed matching rooms get true as the first
    /// argument; unfinished matches and all other rooms get false.
    /// </summary>
    public void CheckIn()
    {
        Close();
        Messenger.Broadcast<HotelMonster, IEnumerable<OccupiableRoom>, int>("Elevator", currentMonster, currentMatches, nights);
        Messenger.Broadcast(reserveMode ? "EnterReservation" : "EnterElevator");
        Messenger.Broadcast("DimServiceRooms");
        Messenger.Broadcast("ZoomOutFromRoom");

        foreach (var room in currentMatches)
        {
            if (room.buildState == BuildState.COMPLETE)
            {
                room.ShowOverlay(true, currentMonster, true, true);
            }
            else
            {
                room.ShowOverlay(false, currentMonster, false, true);
            }
        }

        foreach (var room in rooms.Except(currentMatches))
        {
            room.ShowOverlay(false, currentMonster, false, true);
        }
    }

    /// <summary>
    /// Uses the listener added in ActivateMode; it also re-enables input and reports a reservation
    /// in reserve mode.
    /// </summary>
    void AcceptCheckIn()
    {
        Close();
        Messenger.Broadcast("EnableInput");

        if (reserveMode)
        {
            Messenger.Broadcast("ReservationMade");
        }
    }

    /// <summary>
    /// Sends the monster away by recycling it and reporting that it left the lobby queue.
    /// </summary>
    public void Dismiss()
    {
        Close();
        currentMonster.Recycle();
        Messenger.Broadcast("LeftLobbyQueue", currentMonster);
        Messenger.Broadcast("PopUIBase");
        Messenger.Broadcast("EnableInput");
    }

    /// <summary>
    /// Only the reserve button reacts; check-in mode is unchanged.
    /// </summary>
    void OnReserveTimedOut()
    {
        if (reserveMode)
        {
            reserveButton.isEnabled = false;
        }
    }
}
