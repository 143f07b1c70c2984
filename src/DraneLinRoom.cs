/*
 * A service room stays hidden until the player's level reaches the unlock level in its room data,
 * then shows its contents and guestbook button. Awake reads the current level through Messenger
 * and either shows the room or waits for "LevelUp". VIP events keep a single callout and the alert
 * object in step with whether any VIP can level up. Clicking an unlocked room selects it, and in
 * the main or room-selected state it also broadcasts click messages and shows a gallery button
 * only when the "buddy" guestbook is complete.
 */
using UnityEngine;

public class DraneLinRoom : ServiceRoom
{
	public GameObject guestbookButton;
    public GameObject vipLevelUpAlert;
	private GameObject vipCallout;
    private GameObject galleryButton;

    protected override void Awake()
    {
        base.Awake();
        // OnLevelledUp reads this field, while DoUnlock looks the data up again by the same key.
        roomData = DatabaseAsset<RoomData>.Get(roomKey);

        int statValue = Messenger.Request<int, string>("GetInt", "Level");

        if(statValue < roomData.levelUnlocked)
        {
            // This listener is added only while locked and is never removed here. Each later
            // LevelUp at or above levelUnlocked calls StartOpen; for example, with levelUnlocked
            // 5, LevelUp(5) or LevelUp(7) opens the room.
            Messenger.AddListener<int>("LevelUp", DoUnlock);
            ActivateContents(false);
			guestbookButton.SetActive(false);
        }
        else
        {
            ActivateContents(true);
			guestbookButton.SetActive(true);
        }

		Messenger.AddListener("VipLevelledUp", OnVipLevelledUp);
		Messenger.AddListener("VipCanLevelUp", OnVipCanLevelUp);

		SetSortableRenderers();
    }



	protected override void Start()
    {
		base.Start();

		if (Messenger.Request<bool>("CanAnyVipLevelUp"))
		{
			vipCallout = CreateCallout();

			vipLevelUpAlert.SetActive(true);

    	}
		else 
		{
			vipLevelUpAlert.SetActive(false);
		}
	}

    void DoUnlock(int level)
    {
        RoomData roomData = DatabaseAsset<RoomData>.Get(roomKey);

        if(level >= roomData.levelUnlocked)
            StartOpen();
    }

    protected override void OpenRoom()
    {
        Messenger.Broadcast<string,int>("SetInt", saveKey, 1);
        Messenger.Broadcast("SaveData");
        lockedRoot.SetActive(false);
        gameObject.GetComponent<BoxCollider2D>().enabled = true;
    }

    protected override void OnLevelledUp(int value)
    {
        // The test is equality, so only the exact unlock level shows the contents; a level
        // reported past it does nothing here.
        if (roomData.levelUnlocked == value)
        {
            Messenger.Broadcast<string>("UnlockedRoom", saveKey);
            ActivateContents(true);
			guestbookButton.SetActive(true);
        }
    }

    void OnVipLevelledUp()
    {
		// The callout and alert stay up while any VIP can still level up.
		if (vipCallout != null && !Messenger.Request<bool>("CanAnyVipLevelUp"))
		{
			Destroy(vipCallout);
			vipLevelUpAlert.SetActive(false);
		}
    }

	void OnVipCanLevelUp()
	{
		// Creates a callout unless one is already kept in vipCallout.
		if (vipCallout == null)
			vipCallout = CreateCallout();
		vipLevelUpAlert.SetActive(true);
	}

	protected override void Clicked()
	{
		if (Locked)
		{
			base.Clicked();
		}
		else
		{
			GridObject currentRoom = Messenger.Request<GridObject>("GetCurrentRoom");
			if (currentRoom != this)
			{
    			// deselect whatever is selected
				if(currentRoom)
				{
	    			currentRoom.SendMessage("DeselectRoom");
				}
    			
				BaseSelectRoom();
				
				// The room is already selected by this point, so in other states it stays selected
				// but sends no click messages.
				var state = Messenger.Request<HotelState>("GetCurrentState"); 
				if (state != HotelState.MainScreen &&
					state != HotelState.RoomSelected)
				{
					return;
				}
				Messenger.Broadcast(clickMessage);
				Messenger.Broadcast("TappedRoom");

                if(galleryButton == null)
                {
                    // The button is found by path once and cached for later clicks.
                    galleryButton = GameObject.Find("DraneLinSelect/Gallery");
                }

                bool guestbookComplete = Messenger.Request<Guestbook.Progress, string>("GetGuestbookProgress", "buddy").IsComplete;
                galleryButton.SetActive(guestbookComplete);
            }
		}
	}


}
