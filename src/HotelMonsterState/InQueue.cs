/*
 * Runs a hotel monster while it waits in the lobby queue. Enter sets up the monster, picks its
 * callout and subscribes to messenger events; monsters that start in the "Door" slot may join a
 * static wait list that advances one monster at a time. MoveUp reparents the monster to a slot
 * further along and starts a walk whose completion calls MoveUpOthers, so the monsters behind it
 * advance in turn. Click shows room overlays, opens the elevator and listens for the check-in
 * result. Exit undoes the subscriptions and flags and moves the remaining monsters up.
 */
using UnityEngine;
using System.Linq;
using System.Collections;
using System.Collections.Generic;

namespace HotelMonsterState
{
    public class InQueue : Idle
    {
        /// <summary>
        /// Monsters from the Door slot waiting to advance, in arrival order; it is static, so every
        /// InQueue instance shares it. The head is removed once its UpdateWaitQueue step has
        /// finished.
        /// </summary>
        public static List<InQueue> monWaitList     = new List<InQueue>();
        /// <summary>
        /// The wait-list entry whose UpdateWaitQueue coroutine is running. Null means no coroutine
        /// is running, so the next eligible Enter starts one.
        /// </summary>
        public static InQueue       currentMonster  = null;

        protected HotelMonster  me;
        /// <summary>
        /// Queue slots are sibling transforms under one parent, and their sibling index sets their
        /// order. MoveUp and UpdateWaitQueue overwrite this field, and later moves start from its
        /// new value.
        /// </summary>
        protected Transform     queueSlot;

        private RealTimer   timer;
        private float       vipWaitTime     = 0f;
        private float       elapsedWaitTime = 0f;

        /// <summary>
        /// Holds the rooms left by the last GetRoomThatSatisfiesRequirements call. Click passes it
        /// to the elevator, so that call has to run first.
        /// </summary>
        private IEnumerable<OccupiableRoom> query;
        private float       calloutCheckTime= 0f;

        public override void Enter( HotelMonster monster )
        {
            base.Enter( monster );

            // Get data from monster
            me          = monster;
            // The parent at entry is taken as the queue slot, so the monster must already be
            // parented to a slot when it enters this state.
            queueSlot   = me.transform.parent;

            // Setup
            monster.gameObject.layer = LayerMask.NameToLayer( "Lobby" );
            monster.WalkSpeed   = 0.8f;
            // IsInQueue keeps the CheckCallout loop started below running until Exit clears it.
            monster.IsInQueue   = true;

            // Show apporopriate callout
            if( HotelManager.isHome )
            {
                // Broadcast monster intensity
                if( monster.data.key != "mystery"  &&
                    monster.data.key != "mrcreeps" &&
                    monster.data.key != "doyle"    &&
                    monster.data.key != "ella"     )
                {
                    // Every monster except the four listed keys reports its intensity twice: once
                    // to set it and once to add it to the queued total.
                    Messenger.Broadcast<MonsterData>( "SetMonsterIntensity", monster.data );
                    Messenger.Broadcast<MonsterData>( "AddQueuedMonsterIntensity", me.data );
                }

                // Custom monster, show current req
                if( monster.data.custom &&
                    monster.Requirements.Any() )
                {
                    // Get callout icon
                    string callout = monster.Requirements.FirstOrDefault().Icon;

                    // Special case - paint colour
                    if( monster.Requirements.FirstOrDefault().data.key == "Paint" )
                    {
                        // When the first requirement is paint, the callout also gets the key of
                        // the paint colour that the requirement's parameter looks up.
                        ShowCallout    ( monster,
                                         callout,
                                         IconType.Regular,
                                         DatabaseAsset<PaintColourData>.Get( monster.Requirements.FirstOrDefault().parameter ).key );
                    }
                    else
                    {
                        ShowCallout    ( monster,
                                         callout,
                                         IconType.Regular,
                                         string.Empty );
                    }
                }
                else
                {
                    // Non-custom monsters, and custom ones with no requirements, show an
                    // exclamation if special and a check-in bell otherwise.
                    ShowCallout    ( monster,
                                     monster.data.special ? "Icon_exclamation" : "Checkin_bell",
                                     IconType.Regular,
                                     string.Empty );
                }
            }
            else
            {
                // Disable collider
                monster.GetComponent<Collider2D>().enabled = false;

                // Not in visitation mode, hide callouts
                HideCallout( monster );
            }

            if( !monster.data.custom )
            {
                VipData vip = DatabaseAsset<VipData>.Get( monster.data.vipKey );
            }

            monster.SpeechClick();

            // In queue, increment to front
            if( monster.data.custom )
            {
                // Custom monsters hide their callout and let the queue place them. Non-custom
                // monsters move up at once and are marked front of queue, which ShowCallout
                // requires before it shows anything.
                Messenger.Broadcast( "EnteredQueue" );

                HideCallout( monster );
                Messenger.Broadcast<HotelMonster>( "EnterQueue", monster );
            }
            else
            {
                Messenger.Broadcast( "EnteredVipQueue" );
                MoveUp();
                monster.frontOfQueue = true;
            }

            // Polls the callout every 0.5 seconds until IsInQueue becomes false.
            monster.StartCoroutine( CheckCallout( monster ) );

            // Walking
            monster.anim.gameObject.layer = 12;
            // The sorting order depends on the slot's sibling index, so it is set after the layer
            // and slot are known.
            SetSortingOrderBasedOnState();

            // Position
            monster.transform.SetLocalZ( 0 );

            // Wait for lobby unlock - go back to map
            Messenger.AddListener( "UnwrappedLobby",        OnLobbyUp );
            // Exit removes these three subscriptions. Each one must stay paired with that removal,
            // or the handlers keep firing for a monster that has left the queue.
            Messenger.AddListener( "IntenseMode",           monster.TryDance );
            Messenger.AddListener( "BeginLobbyUpgrade",     LeaveHotel );

            // Refresh queue labels
            Messenger.Broadcast( "RefreshLobbyQueueLabel" );

            // Only a monster sitting in the "Door" slot joins the wait list; processing starts at
            // once only when no other monster is currently being processed.
            if( monster.transform.parent.name == "Door" )
            {
                // Only custom monsters and the one named doyle are ordered through the wait list.
                // Other Door monsters were already moved up above.
                if( monster.data.custom ||
                    monster.monsterName == "doyle" )
                {
                    monWaitList.Add( this );

                    if( currentMonster == null )
                    {
                        currentMonster = this;
                        // The coroutine runs on this monster's component, so Unity stops it if
                        // that object is disabled or destroyed.
                        currentMonster.me.StartCoroutine( UpdateWaitQueue() );
                    }
                }
            }

            // Face correct direction
            monster.anim.skeleton.FlipX = true; // FACE RIGHT
        }

        public override void SetSortingOrderBasedOnState()
        {
            // If monster is active, set order
            if( me )
            {
                // Lower sibling indices draw on top. For example, slot 0 gives order 10 and slot 3
                // gives 10 - 6 = 4.
                me.SetSortingOrder( 10 - me.transform.parent.GetSiblingIndex() * 2 );
            }
        }

        void MoveUp()
        {
            // Moves this state's own monster.
            MoveUp( me );
        }


        /// <summary>
        /// Stops on the first poll after Exit has cleared IsInQueue.
        /// </summary>
        IEnumerator CheckCallout( HotelMonster m )
        {
            while( m.IsInQueue )
            {
                CalloutCheck( m );

                yield return new WaitForSeconds( 0.5f );
            }
        }

        /// <summary>
        /// Acts on this state's own monster and queueSlot. It does nothing while a walk tween is
        /// playing or when the monster is already in the highest-index slot. Otherwise it picks a
        /// target slot, reparents the monster there and walks it over.
        /// </summary>
        public override void MoveUp( HotelMonster monster )
        {
            bool running = false;

            // Last slot
            if( me.walkTween != null &&
                me.walkTween.IsPlaying() )
            {
                // Ignore move up requests
                return;
            }

            Transform current = queueSlot;
            int siblingIdx = current.GetSiblingIndex();
            // Higher sibling indices are further along the queue, so the slot with the highest
            // index has nothing ahead of it.
            if( siblingIdx >= current.parent.childCount - 1 )
                return;

            Transform target = null;
            if( me.transform.parent.name == "Door" )
            {
                Transform root          = me.transform.parent.parent;
                string    getQueueRequest;

                if( me.data.custom )
                {
                    getQueueRequest = "Get_LobbyQueueSize";
                }
                else
                {
                    getQueueRequest = "Get_LobbyVipQueueSize";
                }

                int       queueSize     = Messenger.Request<int>( getQueueRequest );
                // The target is counted from the end of the queue using the size reported for this
                // monster's queue. With 10 slots and a size of 3, index = 10 - 3 - 1 = 6.
                int       index         = ( root.childCount - queueSize - 1 );

                target = root.GetChild( index );

                // Don't fast forward if there is a monster in the next slot
                while( target.childCount > 0 &&
                       index > 0 &&
                       index < root.childCount )
                {
                    // We don't want bubble to say anything if there is someone in the queue in front
                    running = true;
                    target = root.GetChild( index-- );
                }
            }
            else
            {
                // Outside the Door slot the monster only tries the next slot along.
                target = queueSlot.parent.GetChild( siblingIdx + 1 );
            }

            // If the target is taken, the monster stays put. The exception is a current slot that
            // is not the first and holds more than one child; then the monster steps back one slot
            // to siblingIdx - 1.
            if( target.childCount > 0 )
            {
                // The queue slot is taken
                target = current;
                if( current.GetSiblingIndex() > 0 &&
                    current.childCount > 1 )
                {
                    target = queueSlot.parent.GetChild( siblingIdx - 1 );
                }
            }

            // Staying in place starts no walk, so MoveUpOthers does not run either.
            if( target == current )
                return;

            // Reparent
            me.transform.parent = target;
            // StartWalk calls MoveUpOthers when the walk completes, which keeps the chain of
            // advances going slot by slot.
            queueSlot           = target;

            // Move
            StartWalk( me, target.transform.position, new EventDelegate.Callback( MoveUpOthers ), running );
        }

        /// <summary>
        /// Goes from this slot's index down to 0 and calls MoveUp on every monster it finds. The
        /// monster nearest the front moves first and frees the slot for the one behind it. Exit
        /// also calls this while queueSlot still points at the slot just left. Nothing happens if
        /// queueSlot is null.
        /// </summary>
        protected void MoveUpOthers()
        {
            // Move enter monster forward
            if( queueSlot != null )
            {
                Transform parent    = queueSlot.parent;
                int startingSlot    = queueSlot.GetSiblingIndex();

                // Check all slots first, we want to move the frontmost monster first
                for (int queueSlotIndex = startingSlot; queueSlotIndex >= 0; queueSlotIndex--)
                {
                    Transform slot = parent.GetChild(queueSlotIndex);
                    
                    // Move up
                    HotelMonster[] monsters = slot.GetComponentsInChildren<HotelMonster>();
                    // GetComponentsInChildren also finds monsters nested deeper under the slot.
                    foreach (HotelMonster monster in monsters)
                    {
                        monster.MoveUp();
                    }
                }

                Messenger.Broadcast( "SaveQueue" );
            }
        }

        /// <summary>
        /// Moves the current wait-list monster, waits, then hands its turn to the next entry, so
        /// only one of these coroutines runs at a time. With 10 slots and a queue size of 3, index
        /// is 6. queueSlot is then set to child 7, and MoveUp starts from that slot.
        /// </summary>
        static IEnumerator UpdateWaitQueue()
        {
            Transform queue     = currentMonster.queueSlot.parent;

            string    request;
            if( currentMonster.me.data.custom )
            {
                request = "Get_LobbyQueueSize";
            }
            else
            {
                request = "Get_LobbyVipQueueSize";
            }

            int       queueSize = Messenger.Request<int>( request );
            int       index     = ( queue.childCount - queueSize - 1 );

            Transform nextSlot  = queue.GetChild( index );

            currentMonster.queueSlot = queue.GetChild( nextSlot.GetSiblingIndex() + 1 );
            currentMonster.MoveUp( currentMonster.me );

            // The 0.75-second pause spaces out the advances of consecutive monsters.
            yield return new WaitForSeconds( 0.75f );
            
            monWaitList.Remove( currentMonster );

            currentMonster = null;
            if( monWaitList.Count > 0 )
            {
                // The next monster is taken in the order it was added in Enter.
                currentMonster = monWaitList.FirstOrDefault();
                currentMonster.me.StartCoroutine( UpdateWaitQueue() );
            }
        }

        /// <summary>
        /// Static, but each instance registers it in Enter. It empties the list and clears
        /// currentMonster. A coroutine still waiting then finds the list empty after its pause and
        /// starts no successor.
        /// </summary>
        static void OnLobbyUp()
        {
            // Skip if null
            if( currentMonster == null )
                return;

            monWaitList.Clear();
            currentMonster = null;
        }

        /// <summary>
        /// Only a monster marked front of queue shows a callout. The sound event is sent only when
        /// no callout is already showing.
        /// </summary>
        public override void ShowCallout( HotelMonster monster )
        {
            // Only show callouts if in front of queue
            if( monster.frontOfQueue )
            {
                // Play sfx if callout not up
                if( !ShowingCallout )
                    Messenger.Broadcast( "ShowQueueCallout" );

                base.ShowCallout( monster );
            }
        }

        public virtual void HideCallout( HotelMonster monster )
        {
            // Hides the callout through BloopCallout with false.
            monster.BloopCallout( false );
        }

        /// <summary>
        /// Runs on BeginLobbyUpgrade. It reports the monster as leaving the queue, then sends it
        /// out of the hotel.
        /// </summary>
        void LeaveHotel()
        {
            Messenger.Broadcast<HotelMonster>   ( "LeftLobbyQueue", me );
            me.ExitHotel();
        }

        /// <summary>
        /// Narrows the rooms to those that meet the monster's requirements, stores them in query
        /// and sets room overlays. It returns the first matching room's object, or null when
        /// requirements exist but nothing matches.
        /// </summary>
        GameObject GetRoomThatSatisfiesRequirements( HotelMonster monster )
        {
            IEnumerable<OccupiableRoom> rooms = Messenger.Request<IEnumerable<OccupiableRoom>>( "Rooms" );

            query = null;
            GameObject room = null;

            bool hasReqs = monster.Requirements.Any();
            if( !monster.data.custom )
            {
                if( hasReqs )
                {
                    foreach( RoomRequirements.Base requirement in monster.Requirements )
                    {
                        // For non-custom monsters every requirement is applied in turn. With
                        // requirements A and B, query becomes A(rooms), then B(A(rooms)).
                        var queryResult = requirement.Query( rooms );

                        if( query == null )
                            query = queryResult;
                        else
                            query = requirement.Query( query );

                        // room is updated after each requirement, so it ends as the first room
                        // that passed the last non-empty narrowing.
                        if( query.Count() > 0 )
                        {
                            room = query.FirstOrDefault().gameObject;
                        }
                    }
                }
                else
                {
                    query = rooms;
                    room  = rooms.FirstOrDefault().gameObject;
                }
            }
            else
            {
                if( hasReqs )
                {
                    // For custom monsters only the first requirement filters the rooms.
                    RoomRequirements.Base requirement = monster.Requirements.FirstOrDefault();

                    query = requirement.Query( rooms );
                    if( query.Any() )
                    {
                        room = query.FirstOrDefault().gameObject;
                    }
                }
                else
                {
                    query = rooms;
                    room  = rooms.FirstOrDefault().gameObject;
                }
            }

            // Found stuff, hide overlays
            if( hasReqs && !monster.data.custom )
            {
                // Matched rooms get overlays, and the first and third arguments are true only when
                // the room's build state is complete.
                foreach( OccupiableRoom occupiableRoom in query )
                {
                    if( occupiableRoom.buildState == BuildState.COMPLETE )
                    {
                        occupiableRoom.ShowOverlay( true,
                                                    monster,
                                                    true,
                                                    true );
                    }
                    else
                    {
                        occupiableRoom.ShowOverlay( false,
                                                    monster,
                                                    false,
                                                    true );
                    }
                }

                // Rooms outside the match get an overlay with the third argument false.
                IEnumerable<OccupiableRoom> rest = rooms.Except( query );
                foreach( OccupiableRoom occupiableRoom in rest )
                {
                    occupiableRoom.ShowOverlay( true,
                                                monster,
                                                false,
                                                true );
                }
            }
            // None found, tint all
            else
            {
                // Covers custom monsters and monsters without requirements. Every room gets the
                // same overlay, with the fourth argument false.
                foreach( OccupiableRoom occupiableRoom in rooms )
                {
                    occupiableRoom.ShowOverlay( true,
                                                monster,
                                                false,
                                                false );
                }
            }

            return room;
        }

        /// <summary>
        /// A non-special monster is blocked with a dialogue when every hotel room has an occupant.
        /// Special non-custom monsters only send tap events and return. The rest get overlays and
        /// an open elevator.
        /// </summary>
        public override void Click( HotelMonster monster )
        {
            // Find an empty room
            bool hasEmptyRooms      = HotelManager.hotelRooms.Where( r => r.Occupant == null ).Any();

            // Return if there are no empty rooms
            if( !hasEmptyRooms &&
                !monster.data.special )
            {
                // Doyle bubble - need more rooms!
                string   request = "Dialogue+";
                // The options are filled inside a plain block before they are broadcast.
                DialogueCharacter.Options o = new DialogueCharacter.Options();
                {
                    o.character    = "doyle";
                    o.messages     = new string[] { "NoEmptyRooms".Localize() };
                    o.skeletonData = null;
                    o.allowOverUI  = true;
                }
                Messenger.Broadcast( request, o );
                return;
            }

            // Get all click items and release
            tk2dUIItem[] items = monster.transform.GetComponentsInChildren<tk2dUIItem>( true );
            foreach(tk2dUIItem item in items)
            {
                // Every UI item under the monster is released, including inactive ones.
                item.Release();
            }

            // Only show looking for room if this is a standard monster
            if( !monster.data.custom )
            {
                if( monster.data.special )
                {
                    Messenger.Broadcast( "TapSpecial" );

                    if(monster.data.key == "mystery")
                    {
                        Messenger.Broadcast("TapMysteryMonster");
                    }
                    // Special monsters stop here, before any overlay or elevator work.
                    return;
                }
                else
                {
                    Messenger.Broadcast( "TapVIP" );
                    // The event name is built from the monster's name.
                    Messenger.Broadcast( "CheckingIn" + monster.data.name );

                    Messenger.Broadcast<IEnumerable<RoomRequirements.Base>>( "VipCheckIn", monster.Requirements );
                }
            }

            // Show overlays
            GetRoomThatSatisfiesRequirements( monster );

            // Check in - close elevator button
            Messenger.AddListener( "AcceptCheckIn",     AcceptCheckIn );
            // AcceptCheckIn calls CancelCheckIn, so whichever event comes first removes both
            // listeners.
            Messenger.AddListener( "ClosedElevator",    CancelCheckIn );

            // Open elevator
            Messenger.Broadcast<HotelMonster, IEnumerable<OccupiableRoom>, int>( "Elevator", monster, query, 0 );

            // Set rare/super-rare stars
            Messenger.Broadcast<HotelMonster>( "SetRarityStars", monster );
            
            // Doors
            Messenger.Broadcast( "OpenElevator" );
            Messenger.Broadcast( "DimServiceRooms" );
        }

        void AcceptCheckIn()
        {
            // The listeners are dropped before the check-in events are sent.
            CancelCheckIn();
            Messenger.Broadcast( "EnableDrag" );
            Messenger.Broadcast( me.data.name + "CheckedIn" );
            Messenger.Broadcast< MonsterData >( "CheckInIntensity", me.data );
        }

        void CancelCheckIn()
        {
            Messenger.RemoveListener( "AcceptCheckIn", AcceptCheckIn );
            Messenger.RemoveListener( "ClosedElevator", CancelCheckIn );
        }

        public override void Exit( HotelMonster monster )
        {
            // These removals pair with the subscriptions made in Enter.
            Messenger.RemoveListener( "BeginLobbyUpgrade", LeaveHotel );
            Messenger.RemoveListener( "UnwrappedLobby", OnLobbyUp );

            // Set flags
            monster.IsInQueue    = false;
            // Clearing IsInQueue ends the CheckCallout loop at its next poll.
            monster.frontOfQueue = false;

            // Set message
            HideCallout( monster );

            Messenger.Broadcast<HotelMonster>( "LeftQueue", monster );
            Messenger.RemoveListener( "IntenseMode", monster.TryDance );

            // Update labels
            if( monster.data.custom )
            {
                // Custom and VIP monsters update different queue labels.
                Messenger.Broadcast( "RemoveFromQueue" );
            }
            else
            {
                Messenger.Broadcast( "RemoveFromVipQueue" );
            }

            Messenger.Broadcast( "RefreshLobbyQueueLabel" );

            // Runs before the base Exit while queueSlot still names the slot just left, so the
            // monsters behind it move up.
            MoveUpOthers();

            base.Exit( monster );
        }
    }
}
