/*
 * Shows the action buttons for the selected hotel room. Start subscribes to messenger events and,
 * a tenth of a second later, fetches the kitchen and housekeeping service rooms. OnSelectRoom then
 * shows, hides, enables or dims the decorate, feed, clean, paint, story and gallery buttons. It
 * decides from the room, its occupant, the player level and whether those two service rooms are
 * locked. currentMonster keeps the last occupant seen and is read by the hunger, gym and selfie
 * handlers, and the grid is repositioned after each selection to lay out the changed set of
 * buttons.
 */
using UnityEngine;

public class RoomUI : MonoBehaviour
{
    public UIGrid rightGrid;
    public UIButton decorate;
    public UIButton feed;
    public UIButton clean;
    public UIButton paint;
    public UIButton story;
    public UIButton gallery;

    private BuildableServiceRoom kitchen;
    private BuildableServiceRoom housekeeping;

    private HotelMonster currentMonster;

    private UISprite decoIcon;
    private UISprite feedIcon;
    private UISprite cleanIcon;
    private UISprite paintIcon;
    private UISprite storyIcon;
	private UISprite galleryIcon;

    private bool decorEnabled;

    void Start ()
    {
        Messenger.AddListener("SelectRoom", OnSelectRoom);
        Messenger.AddListener<HotelMonster>("BecameHungry", OnBecameHungry);
        Messenger.AddListener("EnableDecor", EnableDecor);
        Messenger.AddListener("MonsterEnteredGym", EnteredGym);

        // kitchen and housekeeping stay null until GetRooms runs, and OnSelectRoom reads both, so
        // room selection is expected to come after this delay.
        Invoke("GetRooms", 0.1f);

        // Each button needs a child named "Icon" with a UISprite; its alpha is how unusable
        // buttons are dimmed to 0.5.
        decoIcon = decorate.transform.FindChild("Icon").GetComponent<UISprite>();
        feedIcon = feed.transform.FindChild("Icon").GetComponent<UISprite>();
        cleanIcon = clean.transform.FindChild("Icon").GetComponent<UISprite>();
        paintIcon = paint.transform.FindChild("Icon").GetComponent<UISprite>();
        storyIcon = story.transform.FindChild("Icon").GetComponent<UISprite>();
		galleryIcon = gallery.transform.FindChild ("Icon").GetComponent<UISprite>();

        decorEnabled = true;
    }

    private void GetRooms()
    {
        kitchen = Messenger.Request<GameObject, string>("GetRoomByKey", "kitchen").GetComponent<BuildableServiceRoom>();
        housekeeping = Messenger.Request<GameObject, string>("GetRoomByKey", "houseKeeping").GetComponent<BuildableServiceRoom>();
    }

    private void EnteredGym()
    {
        // Uses the same InAmenity test as OnSelectRoom, so a monster moving into an amenity loses
        // its story button without a reselection.
        if (currentMonster != null && currentMonster.State.InAmenity)
            story.gameObject.SetActive(false);
    }

    private void OnSelectRoom()
    {
        HotelRoom currentRoom = Messenger.Request<HotelRoom>("GetCurrentHotelRoom");
        int level = Messenger.Request<int, string>("GetInt", "Level");

        // Feed is hidden first; when no room is current, every other button keeps whatever state
        // the previous selection gave it.
        feed.gameObject.SetActive(false);

        if (currentRoom != null)
        {
            clean.gameObject.SetActive(!housekeeping.Locked);
            // Paint is offered only from player level 3 upward.
            paint.gameObject.SetActive(level >= 3);
            decorate.gameObject.SetActive(decorEnabled);

            // Clean is usable only when the room has some dirt; the collider follows isEnabled so
            // a dimmed button gets no clicks.
            clean.isEnabled = currentRoom.dirtiness > 0;
            clean.GetComponent<BoxCollider>().enabled = clean.isEnabled;
            cleanIcon.alpha = clean.isEnabled ? 1 : 0.5f;

            if (currentRoom.Occupant != null)
            {
                // currentMonster changes only for an occupied room, so selecting an empty room
                // leaves the previous monster stored.
                currentMonster = currentRoom.Occupant;
                // Story is shown for non-custom monsters other than "buddy" that are not in an
                // amenity; gallery also needs the player level to reach the SelfieLevel property.
                story.gameObject.SetActive(!currentMonster.data.custom && currentMonster.data.key != "buddy" && !currentMonster.State.InAmenity);
                gallery.gameObject.SetActive(!currentMonster.data.custom && level >= Messenger.Request<int, string>("GetIntProperty", "SelfieLevel"));
                feed.gameObject.SetActive(!kitchen.Locked);
                feed.isEnabled = currentMonster.State.CurrentRequest == HotelMonsterState.CheckedIn.Request.Food;
                feed.GetComponent<BoxCollider>().enabled = feed.isEnabled;
                // The chained assignment gives isEnabled and the collider the same value; story is
                // clickable only when the monster's VIP entry has stories.
                story.isEnabled = story.GetComponent<BoxCollider>().enabled = !currentMonster.data.custom && DatabaseAsset<VipData>.Get(currentMonster.data.vipKey).stories != null && currentMonster.data.key != "buddy";
                // Gallery is clickable only while the monster is asking for a selfie, which also
                // triggers the SelectedRoomWithSelfieRequest broadcast below.
                gallery.isEnabled = gallery.GetComponent<BoxCollider>().enabled = currentMonster.State.CurrentRequest == HotelMonsterState.CheckedIn.Request.Selfie;
                if (story.isEnabled) Messenger.Broadcast("SetUnreadStoryCount");
                if (gallery.isEnabled) Messenger.Broadcast("SelectedRoomWithSelfieRequest");
                feedIcon.alpha = feed.isEnabled ? 1 : 0.5f;
                storyIcon.alpha = story.isEnabled ? 1 : 0.5f;
				galleryIcon.alpha = gallery.isEnabled ? 1 : 0.5f;
            }
            else
            {
                // Feed was already hidden above; here it is also disabled and dimmed, and story
                // and gallery are hidden for the empty room.
                feed.isEnabled = feed.GetComponent<BoxCollider>().enabled = false;
                story.gameObject.SetActive(false);
                gallery.gameObject.SetActive(false);
                feedIcon.alpha = 0.5f;
            }
        }

        rightGrid.Reposition();
    }

    private void OnBecameHungry(HotelMonster monster)
    {
        // The icon alpha is not touched here, so it keeps its dimmed value until OnSelectRoom runs
        // again.
        if (monster == currentMonster)
            feed.GetComponent<BoxCollider>().enabled = feed.isEnabled = true;
    }

    private void EnableDecor()
    {
        decorEnabled = true;
    }

    public void TakeSelfie()
    {
        // The room is deselected before the selfie starts; currentMonster must have been set by an
        // earlier selection of an occupied room.
        Messenger.Broadcast("PopUI");
        Messenger.Broadcast("DeselectCurrentRoom");

        Messenger.Broadcast("SelfieRequestBegin");
        Messenger.Broadcast<string>("TakeSelfie", currentMonster.data.key);
    }
}
