/*
 * The elevator check-in card for an arriving monster. It fills in the monster's name, bio, flag,
 * nights, rarity and requirement buttons, points the camera at a suitable room, and lets the
 * player drag an animated copy of the monster onto a room. OnElevator builds the UI and
 * possibleRooms. Drop checks the target and broadcasts "AcceptCheckIn", which returns to OnAccept
 * to check the monster into selectedRoom. For VIPs other than "ella", OnAccept then hands off to
 * the luggage through "LuggageOwnerCheckIn". A repeating wave animation plays while the card is
 * idle, and a press replaces it with pickup or surprise animations.
 */
using DG.Tweening;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;

public class DragDropMonster : DragAndDropCheckInObject {

    #region Constants
    /// <summary>
    /// Seconds before a speech bubble opened by SetSpeech closes itself.
    /// </summary>
    private const float SPEECH_BUBBLE_TIME = 3f;

    /// <summary>
    /// Seconds between repeats of the wave-then-idle chain.
    /// </summary>
    private const float IDLE_LOOP_TIME = 5f;
    #endregion

    /// <summary>
    /// Static, so all instances share it. It is only ever overwritten in SetupRequirements, so a
    /// monster without a paint requirement leaves the previous monster's colour in place.
    /// </summary>
    private static string vipPaintColour;

    public UISprite header;
    public UILabel nightsLabel;
    public UILabel nameLabel;
    public ColorizedLabel bioLabel;
    public UISprite flagSprite;
    public GameObject speechBubble;
    public ColorizedLabel speechLabel;
    public TimeLabel timeLabel;

    /// <summary>
    /// Set after each arrival to whether the monster's skeleton has all three of the pickup,
    /// pickup-idle and land animations.
    /// </summary>
    private bool hasPickUpAnimations;
    /// <summary>
    /// A reused builder for "&lt;monsterName&gt;_&lt;anim&gt;" names in SetAnimationChain; it is
    /// emptied before each use.
    /// </summary>
    private StringBuilder sb = new StringBuilder();
    private HotelMonster currentMonster;

    /// <summary>
    /// A deferred LINQ query over the candidate rooms, so each use in Drop sees the rooms'
    /// occupancy at that moment.
    /// </summary>
    protected IEnumerable<OccupiableRoom> possibleRooms;

    /// <summary>
    /// The requirement button whose description is showing; clicking it again hides the bubble.
    /// </summary>
    private RequirementButton currentButton;
    public GameObject vipInfo;
    public UIGrid requirementGrid;
    public List<UISprite> rarityStars = new List<UISprite>();

    private RoomCommentData roomComment;

    private MonsterSpawner spawner;

    protected override void Start() {
        base.Start();
        Messenger.AddListener("AcceptCheckIn", OnAccept);
        Messenger.AddListener<string>("GetVipPaintColour", GetVipPaintColour);
        Messenger.AddListener<HotelMonster>("GetElevatorMonster", GetElevatorMonster);

        roomComment = DatabaseAsset<RoomCommentData>.Get("rejected");
        spawner = FindObjectOfType<MonsterSpawner>();
    }

    public override void RemoveListeners() {
        base.RemoveListeners();
        Messenger.RemoveListener("AcceptCheckIn", OnAccept);
        Messenger.RemoveListener<HotelMonster>("GetElevatorMonster", GetElevatorMonster);
    }

    private HotelMonster GetElevatorMonster() {
        return currentMonster;
    }

    private void OnLevelUp() {
        // A level-up while the elevator layer is on top closes that layer.
        if (UIElement.CurrentLayer == "Elevator") {
            Messenger.Broadcast("PopUILayer");
        }
    }

    protected override void OnElevator(HotelMonster monster, IEnumerable<OccupiableRoom> rooms, int nights) {
        // Subscribed on each arrival and removed in OnAccept once the monster is checked in.
        Messenger.AddListener("OpenLevelUp", OnLevelUp);
        var rarityData = DatabaseAsset<RarityData>.Get(monster.data.rarity);
        currentMonster = monster;

        speechBubble.SetActive(false);
        // The real monster is hidden while the card shows its skeleton; OnAccept and Close turn
        // its renderer back on.
        monster.anim.GetComponent<Renderer>().enabled = false;
        InitSkeletonAnimation(monster.anim.skeletonDataAsset);

        if (monster.data.custom) {
            anim.skeleton.SetSkin(monster.data.skin);
        }

        bioLabel.Set(Utils.Localize(monster.data.bio));
        timeLabel.gameObject.SetActive(false);
        // VIPs always show the info panel, rarity stars, and a timer when their check-in type is
        // Timed. Custom monsters show the panel only if they have requirements, and never show
        // stars.
        if (!monster.data.custom) {
            vipInfo.SetActive(true);
            SetupRequirements();
            SetRarityStars(rarityData.rank);
            var monsterVipData = DatabaseAsset<VipData>.Get(monster.data.vipKey);
            if (monsterVipData.checkinType == VipCheckInType.Timed) {
                Messenger.Broadcast<RealTimer>("SetVIPTimer", monster.GetComponent<RealTimer>());
                timeLabel.gameObject.SetActive(true);
            }
        }
        else {
            if (currentMonster.Requirements.Count() > 0) {
                vipInfo.SetActive(true);
                SetupRequirements();  
            }
            else {
                vipInfo.SetActive(false);
            }
            //custom monsters don't show the rarity stars
            foreach (var star in rarityStars) {
                star.gameObject.SetActive(false);
            }
        }
        header.color = rarityData.Colour;
        nightsLabel.text = nights.ToString();
        nameLabel.text = monster.data.name;
        var locationData = DatabaseAsset<LocationData>.Get(monster.data.country);
        flagSprite.spriteName = locationData.flag;
        flagSprite.MakePixelPerfect();

        RoomRequirements.Base roomRequirement = null;
        if (monster.Requirements != null && monster.Requirements.Any()) {
            // Picks the single requirement whose icon starts with "rm". SingleOrDefault throws if
            // more than one matches.
            roomRequirement = monster.Requirements.SingleOrDefault(r => r.Icon.StartsWith("rm"));
        }

        possibleRooms = rooms.Where(r => r.Occupant == null);

        // When no candidate rooms were supplied, every room (first narrowed by the "rm"
        // requirement, if any) is scored by how many requirements it meets, and all rooms tied at
        // the highest score above zero are kept. For example, with three requirements, rooms
        // scoring 2, 2 and 1 give a list of the first two. possibleRooms was built from the empty
        // sequence, so this list affects only the zoom target and what the base class receives.
        if (!rooms.Any()) {
            var allRooms = Messenger.Request<IEnumerable<OccupiableRoom>>("Rooms");
            BestList<OccupiableRoom> bestList = new BestList<OccupiableRoom>();
            int bestValue = 0;

            if (roomRequirement != null) {
                allRooms = roomRequirement.Query(allRooms);
            }
            foreach (var r in allRooms) {

                int value = 0;
                IEnumerable<OccupiableRoom> enumerable = Enumerable.Repeat<OccupiableRoom>(r, 1);
                foreach(RoomRequirements.Base req in monster.Requirements) {
                    if (req.Query(enumerable).Any()) {
                        value++;
                    }
                }

                if(value > 0) {
                    if(value > bestValue) {
                        bestList.Clear();
                        bestList.Add(r);
                        bestValue = value;
                    }
                    else if(value == bestValue) {
                        bestList.Add(r);
                    }
                }
            }
            rooms = bestList;
        }
        // Complete rooms are ranked by PerceivedValue. The camera goes to the best free room, then
        // to the best room of any occupancy, and falls back to "Room0".
        var valueSortedRooms = rooms
            .OrderByDescending(r => r.PerceivedValue)
           .Where(r => r.buildState == BuildState.COMPLETE);
        var openRooms = valueSortedRooms.Where(r => r.Occupant == null);

        if (openRooms.Any()) {
            Messenger.Broadcast("ZoomInOnRoom", openRooms.FirstOrDefault().gameObject, Vector3.up * -0.5f);
        }
        else if (valueSortedRooms.Any()) {
            Messenger.Broadcast("ZoomInOnRoom", valueSortedRooms.FirstOrDefault().gameObject, Vector3.up * -0.5f);
        }
        else {
            Messenger.Broadcast("ZoomInOnRoom", GameObject.Find("Room0"), Vector3.up * -0.5f);
        }
        transform.localPosition = originalPos;
        Messenger.Broadcast<HotelState>("SetCurrentState", HotelState.CheckInMonster);

        base.OnElevator(monster, rooms, nights);
        // This runs after the base call and uses the animation suffixes that OnPress plays.
        hasPickUpAnimations = CheckForAnimations(currentMonster.monsterName , "_pickup", "_pickup_idle", "_land");
    }

    private void SetRarityStars(int rarityRank) {
        // Every star is first shown as empty, then the first min(rank, star count) are filled. For
        // example, rank 3 with five stars fills stars 0 to 2, and a rank of 0 leaves all empty.
        foreach (var star in rarityStars) {
            star.gameObject.SetActive(true);
            star.spriteName = "card_star_empty";
        }

        for(int i = 0; i < rarityRank && i < rarityStars.Count; ++i) {
            rarityStars[i].spriteName = "card_star_full";
        }
    }

    protected override void InitSkeletonAnimation(SkeletonDataAsset skeletonData) {
        base.InitSkeletonAnimation(skeletonData);

        anim.skeleton.FlipX = false;
        anim.loop = true;
        anim.GetComponent<Renderer>().enabled = true;
        // Any running wave loop is cancelled before DoWave starts a new one, so repeated
        // initialisation does not stack InvokeRepeating calls.
        CancelInvoke("WaveLoop");

        // When a "land" animation on track 0 ends, the idle wave loop restarts; this is how a
        // release with pickup animations returns to waving.
        anim.state.End += delegate(Spine.AnimationState state, int trackIndex) {
            var trackEntry = state.GetCurrent(0);
            if (trackEntry.Animation.Name.EndsWith("land")) {
                DoWave();
            }
        };

        DoWave();
    }

    private void SetupRequirements() {
        var rooms = Messenger.Request<IEnumerable<OccupiableRoom>>("Rooms");

        // Grid children are used in order, one button per requirement, and the leftover children
        // are hidden. The grid needs at least as many children as the monster has requirements.
        var gridChild = requirementGrid.transform.GetEnumerator();
        foreach (RoomRequirements.Base monsterRequirement in currentMonster.Requirements) {
            // A paint requirement also announces itself and stores its colour key for
            // "GetVipPaintColour".
            if (monsterRequirement.Icon == "Icon_paint_bucket") {
                Messenger.Broadcast("VipRequirePaint");
                PaintColourData monsterDesiredPaint = DatabaseAsset<PaintColourData>.Get(monsterRequirement.parameter);
                vipPaintColour = monsterDesiredPaint.key;
            }

            gridChild.MoveNext();
            var button = ((Transform)gridChild.Current).GetComponent<RequirementButton>();
            button.Requirement = monsterRequirement;
            button.icon.gameObject.SetActive(true);
            button.label.gameObject.SetActive(false);
            button.gameObject.SetActive(true);
            button.GetComponent<UIButton>().isEnabled = true;
            button.paintColour.gameObject.SetActive(monsterRequirement.DescriptionKey == "Paint");
        }

        while (gridChild.MoveNext()) {
            ((Transform)gridChild.Current).gameObject.SetActive(false);
        }

        requirementGrid.repositionNow = true;
        // Clearing the selection stops a button from the previous monster from toggling the bubble
        // off.
        currentButton = null;
    }

    /// <summary>
    /// Plays "&lt;monsterName&gt;_&lt;animName1&gt;" once and queues
    /// "&lt;monsterName&gt;_&lt;animName2&gt;" to loop straight after it; for example, ("wave",
    /// "idle") waves once and then idles.
    /// </summary>
    public void SetAnimationChain(string animName1, string animName2) {
        sb.Length = 0;
        sb.AppendFormat("{0}_{1}", currentMonster.monsterName, animName1);
        anim.state.SetAnimation(0, sb.ToString(), false);
        sb.Length = 0;
        sb.AppendFormat("{0}_{1}", currentMonster.monsterName, animName2);

        anim.state.AddAnimation(0, sb.ToString(), true, 0f);
    }

    private void DoWave() {
        // Fires right away and then every IDLE_LOOP_TIME seconds; each caller cancels "WaveLoop"
        // first so only one repeat is active.
        InvokeRepeating("WaveLoop", 0f, IDLE_LOOP_TIME);
    }

    void WaveLoop() {
        SetAnimationChain("wave", "idle");
    }

    protected override void OnPress(bool pressed) {
        base.OnPress(pressed);
        CancelInvoke("WaveLoop");

        if (pressed) {
            // Tells the luggage whether the monster is held, which starts or stops its bounce.
            Messenger.Broadcast<bool>("LuggageMonsterSelected", true);

            if (hasPickUpAnimations) {
                anim.state.ClearTrack(0);
                SetAnimationChain("pickup", "pickup_idle");
            }else {
                anim.AnimationName = currentMonster.monsterName + "_surprise";
            }

            CloseSpeechBubble();
        }else {
            Messenger.Broadcast<bool>("LuggageMonsterSelected", false);

            if (hasPickUpAnimations) {
                // The land animation plays once; the End handler set in InitSkeletonAnimation
                // resumes waving when it finishes.
                anim.state.SetAnimation(0, string.Format("{0}_land", currentMonster.monsterName), false);
                anim.skeleton.SetToSetupPose();
            }else {
                DoWave();
            }
        }
    }

    private void PunchSpeechBubble() {
        speechBubble.transform.DOPunchScale(new Vector3(0.2f, 0.2f, 0f), 1f, 4, 0.5f).SetEase(Ease.InOutQuad);
    }

    private void TryDrop() {
        // Only finished rooms accept the monster; otherwise the monster names the room under
        // construction in its speech bubble.
        if (selectedRoom.buildState == BuildState.COMPLETE) {
            Messenger.Broadcast("AcceptCheckIn");
            Messenger.Broadcast("DropMonster");
        }
        else {
            Messenger.Broadcast("Error");
            SetSpeech(string.Format(Utils.Localize("CommentRoomConstruction"), Utils.Localize(selectedRoom.roomData.title)));
            PunchSpeechBubble();
        }
    }

    protected override void Drop(Vector2 world, RaycastHit2D hit) {
        // Outcomes: no hit gives "Error". A hit with no room gives "Error" and a random rejection
        // line. A room in possibleRooms is tried directly. A free room outside that set shows the
        // first requirement it fails; custom monsters still attempt the drop, while VIPs get
        // "Error". If such a room fails none, nothing happens. An occupied room gets the occupied
        // line.
        if (hit) {
            selectedRoom = hit.collider.GetComponent<OccupiableRoom>();
            if (selectedRoom) {
                if (possibleRooms.Contains(selectedRoom)) {
                    TryDrop();
                }
                else if (selectedRoom.Occupant == null) {
                    var queryRooms = Enumerable.Repeat(selectedRoom, 1);
                    foreach (var r in currentMonster.Requirements) {
                        if (!r.Query(queryRooms).Any()) {
                            SetSpeech(r.Description);
                            PunchSpeechBubble();
                            if (currentMonster.data.custom) {
                                TryDrop();
                            }
                            else {
                                Messenger.Broadcast("Error");
                            }
                            break;
                        }
                    }
                }
                else {
                    SetSpeech(Utils.Localize("CommentRoomOccupied"));
                    PunchSpeechBubble();
                }
            }
            else {
                Messenger.Broadcast("Error");
                SetSpeech(roomComment.GetRandom());
                PunchSpeechBubble();
            }
        }
        else {
            Messenger.Broadcast("Error");
        }
    }

    private void SetSpeech(string text) {
        speechLabel.Set(text);
        speechBubble.SetActive(true);
        // Each call schedules its own close after SPEECH_BUBBLE_TIME; earlier scheduled closes are
        // not cancelled.
        Invoke("CloseSpeechBubble", SPEECH_BUBBLE_TIME);
    }

    private void CloseSpeechBubble() {
        speechBubble.SetActive(false);
    }

    /// <summary>
    /// Without selectedRoom, only the renderers and the level-up state are restored. VIPs other
    /// than "ella" lose the card's collider and pass to the luggage step. Custom monsters and
    /// "ella" have no luggage step, so the layer closes and "CheckinMonster" is sent at once.
    /// </summary>
    protected override void OnAccept() {
        //only check in if the monster was dropped into a room
        if (selectedRoom) {
            Messenger.RemoveListener("OpenLevelUp", OnLevelUp);
            
            currentMonster.IsReservation = false;
            currentMonster.CheckInto(selectedRoom, true, null);

            if (!currentMonster.data.custom && currentMonster.data.key != "ella") {
                anim.gameObject.GetComponent<Collider>().enabled = false;
                Messenger.Broadcast("LuggageOwnerCheckIn", currentMonster);
            }
        }

        currentMonster.anim.GetComponent<Renderer>().enabled = true;
        anim.GetComponent<Renderer>().enabled = false;

        if(currentMonster.data.custom || currentMonster.data.key == "ella") {
            Messenger.Broadcast("PopUILayer");
            Messenger.Broadcast("CheckinMonster");
        }

        var emptyRooms = HotelManager.hotelRooms.Where(r => r.Occupant == null);

        if(!emptyRooms.Any()) {
            // Sent when the static room list has no free room left after this check-in.
            Messenger.Broadcast("FullHouse");
        }

        CancelInvoke("WaveLoop");
    }

    protected override void Close() {
        base.Close();
        // Restores the real monster's renderer and stops waving, but only if a monster arrived.
        if(currentMonster) {
            currentMonster.anim.GetComponent<Renderer>().enabled = true;
            CancelInvoke("WaveLoop");
        }
    }

    public void RequirementSelect(RequirementButton button) {
        // Clicking the shown button hides its description, and clicking another switches to that
        // one; buttons without a requirement are ignored.
        if (button.Requirement != null) {
            if(currentButton == button) {
                speechBubble.SetActive(false);
                currentButton = null;
            }else {
                currentButton = button;
                speechBubble.SetActive(true);
                speechLabel.Set(button.Requirement.Description);
            }
        }
    }

    private string GetVipPaintColour() {
        return vipPaintColour;
    }
}
