/*
 * A draggable VIP luggage item that is shown when a non-custom monster arrives by elevator, and
 * that can only be delivered after that monster has checked into a room. OnElevator resets it and
 * records the owner. The "LuggageOwnerCheckIn" message then stores the owner's room and enables
 * the collider. Drop accepts only a hit on that room and broadcasts "AcceptLuggageCheckIn", which
 * returns to OnAccept and CheckIn. CheckIn pays a soft-currency tip and a tier-based bonus. The
 * three private fields carry the state between these message handlers, and each new arrival resets
 * them.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;

public class DragDropLuggage : DragAndDropCheckInObject {
    /// <summary>
    /// The arriving monster that owns this luggage; every reward popup in DropReward and CheckIn is
    /// spawned at its game object.
    /// </summary>
    private HotelMonster ownerMonster;
    /// <summary>
    /// The room the owner checked into. It is null until "LuggageOwnerCheckIn" fires and is cleared
    /// on each arrival, and while it is null Drop and OnAccept refuse delivery.
    /// </summary>
    private BuildableRoom ownersRoom;
    /// <summary>
    /// True from the owner's check-in until the next arrival; SetPlayBounceAnimation reads it to
    /// decide whether the item keeps bouncing.
    /// </summary>
    private bool ownerCheckedIn;

    protected override void Start() {
        base.Start();
        InitSkeletonAnimation(null);
        // The collider starts disabled so the luggage cannot be picked up until OwnerCheckedIn
        // turns it on.
        GetComponent<Collider>().enabled = false;

        // Each listener added here has a matching removal in RemoveListeners with the same
        // signature; a change to one needs the same change to the other.
        Messenger.AddListener("AcceptLuggageCheckIn", OnAccept);
        Messenger.AddListener<HotelMonster>("LuggageOwnerCheckIn", OwnerCheckedIn);
        Messenger.AddListener<bool>("LuggageMonsterSelected", SetPlayBounceAnimation);
        Messenger.AddListener<GameObject>("ReturnOwnerRoom", ReturnOwnerRoom);
        Messenger.AddListener<string>("GetCheckedInMonster", GetCheckedInMonster);
    }

    public override void RemoveListeners() {
        base.RemoveListeners();

        Messenger.RemoveListener("AcceptLuggageCheckIn", OnAccept);
        Messenger.RemoveListener<HotelMonster>("LuggageOwnerCheckIn", OwnerCheckedIn);
        Messenger.RemoveListener<bool>("LuggageMonsterSelected", SetPlayBounceAnimation);
        Messenger.RemoveListener<GameObject>("ReturnOwnerRoom", ReturnOwnerRoom);
        Messenger.RemoveListener<string>("GetCheckedInMonster", GetCheckedInMonster);
    }

    private void SetPlayBounceAnimation(bool play) {
        // Once the owner has checked in and the item is not draggable, a request to stop is turned
        // into a request to play, so the bounce cannot be switched off in that state.
        if (ownerCheckedIn && !draggable)
            play = true;

        if (anim) {
            if (play) {
                anim.state.SetAnimation(0, "animation", true);
            }
            else {
                // Stopping resets the skeleton to its setup pose and then clears track 0, so the
                // item rests in its default pose rather than at the frame where the loop was cut.
                anim.skeleton.SetToSetupPose();
                anim.state.ClearTrack(0);
            }
        }
    }

    private void OwnerCheckedIn(HotelMonster monster) {
        // Acts only if the monster has a hotel room and this luggage is visible. OnElevator hides
        // the renderer for custom monsters and "ella", so their check-ins never enable the
        // luggage.
        if (monster.hotelRoom && GetComponent<Renderer>().enabled) {
            ownersRoom = monster.hotelRoom;
            GetComponent<Collider>().enabled = true;
            ownerCheckedIn = true;

            SetPlayBounceAnimation(true);
            Messenger.Broadcast("VIPLuggageReady");
        }
    }

    protected override void OnElevator(HotelMonster monster, IEnumerable<OccupiableRoom> rooms, int nights) {
        // Custom monsters and "ella" get no luggage: the item is hidden and the method returns
        // before base.OnElevator, so none of the owner state is reset for them.
        if (monster.data.custom || monster.data.key == "ella") {
            GetComponent<Renderer>().enabled = false;
            return;
        }

        // For other monsters the state is cleared before the base call, so luggage left over from
        // an earlier guest cannot be delivered to that guest's room.
        ownerCheckedIn = false;
        SetPlayBounceAnimation(false);

        GetComponent<Renderer>().enabled = true;
        ownerMonster = monster;
        ownersRoom = null;
        GetComponent<Collider>().enabled = false;

        base.OnElevator(monster, rooms, nights);
    }

    protected override void InitSkeletonAnimation(SkeletonDataAsset skeletonData) {
        base.InitSkeletonAnimation(skeletonData);
    }

    protected virtual void OnPress(bool pressed) {
        base.OnPress(pressed);

        // Pressing stops the bounce and releasing restarts it, subject to the override in
        // SetPlayBounceAnimation.
        if (pressed) {
            SetPlayBounceAnimation(false);
        }
        else {
            SetPlayBounceAnimation(true);
        }
    }

    private void OnDestroy() {
    }

    protected override void Drop(Vector2 world, RaycastHit2D hit) {
        // Delivery succeeds only when a collider was hit, the owner already has a room, and the
        // OccupiableRoom on the hit collider is that exact room. Every other case broadcasts
        // "Error" and leaves the state unchanged.
        if (hit) {
            if (ownersRoom != null) {
                selectedRoom = hit.collider.GetComponent<OccupiableRoom>();
                if (selectedRoom == ownersRoom) {
                    // OnAccept here listens to this same message, so this broadcast is what runs
                    // CheckIn.
                    Messenger.Broadcast("AcceptLuggageCheckIn");
                    Messenger.Broadcast<MonoBehaviour>("UnlockDrag", this);
                }
                else {
                    Messenger.Broadcast("Error");
                }
            }
            else {
                Messenger.Broadcast("Error");
            }
        } else {
            Messenger.Broadcast("Error");
        }
    }
        
    protected override void OnAccept() {
        // CheckIn runs only after the owner's room has been recorded.
        if (ownersRoom) {
            CheckIn();
        }
    }

    private void DropReward(DropTable dropTable, VipLevel vipLevel) {
        // Draws one reward from the table and reads only its first parameter. The numeric types
        // scale it by (vipLevel.index + 1) and then truncate it to an int; for example, "5" at
        // index 2 gives 15, and "2.5" at index 0 gives 2.
        var reward = dropTable.Drop();
        var param = reward.parameters[0];
        var icon = Reward.GetIcon(reward.type);

        switch (reward.type) {
            case RewardType.Premium:
                var premium = (float.Parse(param)) * (vipLevel.index + 1);
                Messenger.Broadcast<FloatToUI.Type, int, string, GameObject>("SpawnFloatFlopCollect",
                    FloatToUI.Type.HardCurrency, (int) premium, icon, ownerMonster.gameObject);
                break;
            
            case RewardType.ThirdCurrency:
                var third = (float.Parse(param)) * (vipLevel.index + 1);
                Messenger.Broadcast<FloatToUI.Type, int, string, GameObject>("SpawnFloatFlopCollect",
                    FloatToUI.Type.ThirdCurrency, (int) third, icon, ownerMonster.gameObject);
                break;

            // A Vip reward ignores the parameter and asks for a random guestbook token at the
            // owner instead.
            case RewardType.Vip:
                Messenger.Broadcast<GameObject>("SpawnRandomGuestbookToken", 
                    ownerMonster.gameObject);
                break;

            case RewardType.Xp:
                var xp = (float.Parse(param)) * (vipLevel.index + 1);

                Messenger.Broadcast<FloatToUI.Type, int, string, GameObject>("SpawnFloatToUI",
                    FloatToUI.Type.XP, (int) xp, icon, ownerMonster.gameObject);
                break;

            // The parameter is parsed as a whole number and is not scaled by VIP level. It is
            // shown as a fading float and also added to the monster queue.
            case RewardType.Checkin:
                // Free monster check ins
                var other = int.Parse(param);

                Messenger.Broadcast<FloatToUI.Type, int, string, GameObject>("SpawnFloatFadeAway",
                    FloatToUI.Type.Other, other, icon, ownerMonster.gameObject);
                Messenger.Broadcast<int>("AddQueueMonster", other);
                break;
        }
    }
    
    private void CheckIn() {
        // Custom owners get no tip. The soft-currency tip comes from the owner's VIP level for the
        // current player level, and it is both shown as a float and broadcast as "LuggageSCTip".
        if (ownerMonster != null && !ownerMonster.data.custom) {
            var vipData = Messenger.Request<VipLevel, string>("GetVipLevel", ownerMonster.data.key);
            var playerLevel = Messenger.Request<int>("Get_Level");
            var reward = vipData.GetTipForPlayerLevel(playerLevel);

            Messenger.Broadcast<FloatToUI.Type, int, string, GameObject>("SpawnFloatToUI", FloatToUI.Type.SoftCurrency, 
                reward, "Icon_soft_currency", ownerMonster.gameObject);
            Messenger.Broadcast<int>("LuggageSCTip", reward);

            DropTable dropTable = null;
            // The VIP tier string selects which drop table supplies the bonus reward; only
            // "basic", "deluxe" and "rare" load a table.
            switch (vipData.tier) {
                case "basic": dropTable = Resources.Load<DropTable>("DropTables/VipTipBasic"); break;
                case "deluxe": dropTable = Resources.Load<DropTable>("DropTables/VipTipDeluxe"); break;
                case "rare": dropTable = Resources.Load<DropTable>("DropTables/VipTipRare"); break;
            }

            DropReward(dropTable, vipData);

            // The owner speaks a random luggage-thanks comment with a 40% chance.
            if (UnityEngine.Random.Range(0f, 1f) < 0.4f) {
                var vipInfo = DatabaseAsset<VipData>.Get(ownerMonster.data.vipKey);
                var lugComment = DatabaseAsset<RoomCommentData>.Get(vipInfo.luggageThanks);
                ownerMonster.Comment(lugComment.GetRandom());
            }

            // The completion broadcasts go out after the rewards; "VipLuggageCheckedIn" comes
            // last, once the bounce has been stopped.
            Messenger.Broadcast("VipTipped");
            Messenger.Broadcast("PopUILayer");
            SetPlayBounceAnimation(false);
            Messenger.Broadcast<HotelMonster>("VipLuggageCheckedIn", ownerMonster);
        }
    }

    /// <summary>
    /// Answers "ReturnOwnerRoom" requests, and returns null before the owner has checked in.
    /// </summary>
    private GameObject ReturnOwnerRoom() {
        if (ownersRoom) {
            return ownersRoom.gameObject;
        }
        return null;
    }

    private string GetCheckedInMonster() {
        // Answers with an empty string when no owner has arrived yet.
        return ownerMonster == null ? string.Empty : ownerMonster.data.key;
    }

    protected override void Close() {
        // The collider is disabled before the base close so the hidden luggage cannot be dragged.
        GetComponent<Collider>().enabled = false;
        base.Close();
    }
}
