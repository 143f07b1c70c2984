/*
 * Runs a fixed service room that unlocks at a player level and must then be opened once. The
 * opened flag is kept as the int under saveKey. Start puts the room in one of three states:
 * locked, waiting for a level-up; opened, with its optional walker wandering; or unlocked but not
 * opened. Taps show locked dialogue, start opening (a "rip" notice animation, then OpenRoom), or
 * broadcast clickMessage.
 */
using UnityEngine;
using System.Text;
using Spine;
using DG.Tweening;
using TMPro;

public class ServiceRoom : BuildableRoom
{
	public string roomKey;
	public string saveKey;
	public string clickMessage;
	public string[] lockedDialogue;
	public GameObject lockedRoot;
	public SkeletonAnimation notice;
	public RoomWalker monster;
    protected GameObject indicator;

    /// <summary>
    /// Tracks whether the LevelUp listener was added, so OnLeaving only removes a listener that
    /// exists.
    /// </summary>
    private bool listening = false;
	
	public virtual bool Locked
	{
		get
		{
			return(Messenger.Request<int>("Get_Level") < roomData.levelUnlocked);   
		}
	}

    protected override bool ResizeColliderOnSnap
    {
        get
        {
            return false;
        }
    }
	
	public virtual bool Opened
	{
		get
		{
			// Counts as open only in the home hotel and only when the saved int is exactly 1.
			return (HotelManager.isHome && Messenger.Request<int, string>("GetInt", saveKey) == 1);
		}
	}

    /// <summary>
    /// Saves the flag first, then shows the contents and starts the walker on the room's waypoints.
    /// </summary>
    protected virtual void OpenRoom()
    {
        Messenger.Broadcast<string, int>("SetInt", saveKey, 1);
        Messenger.Broadcast("SaveData");

        lockedRoot.SetActive(false);
        transform.GetComponent<BoxCollider2D>().enabled = true;
        ActivateContents(true);

        if(monster != null)
        {
            monster.gameObject.SetActive(true);

            PositionOnGrid(gridX, gridY);
            monster.sort = false;

            monster.SetWayPoints(waypoints);
            monster.Wander(null);
        }
    }
	
	protected override void Start ()
	{
        // Placed on the grid first if it has a position, since PositionOnGrid and the waypoints
        // below rely on it.
        if(gridX > -1)
            SnapToGrid(gridX, gridY);

        roomData = DatabaseAsset<RoomData>.Get(roomKey);
		
		if(lockedRoot)
			lockedRoot.SetActive(true);
		
		if (Locked)
        {
			ActivateContents(false);
			Messenger.AddListener<int>("LevelUp", OnLevelledUp);
            listening = true;

            if(monster != null)
            {
                monster.gameObject.SetActive(false);
            }
		}
        else if (Opened)
        {
			if(lockedRoot)
				lockedRoot.SetActive(false);
			
            if(monster != null)
            {
                monster.gameObject.SetActive(true);

                PositionOnGrid(gridX, gridY);
                monster.sort = false;

                monster.SetWayPoints(waypoints);
                monster.Wander(null);
            }
		}
        else
        {
            ActivateContents(false);            
            // Passes the current level to OnLevelledUp, which opens the room only when the level
            // equals the unlock level exactly. Example: unlock level 5 opens at level 5; at level
            // 7 the room waits for a tap.
            OnLevelledUp (Messenger.Request<int>("Get_Level")); 

            if(monster != null)
            {
                monster.gameObject.SetActive(false);
            }
        }

        if (!HotelManager.isHome)
            GetComponent<Collider2D>().enabled = false;

        Messenger.AddListener("SceneFadingOut", OnLeaving);
	}


    protected override void SetSortableRenderers()
    {
        if (transform.Find("Sprites"))
            base.SetSortableRenderers();
    }

	protected virtual void Popup()
	{
   		GameObject popUp = Instantiate(Resources.Load("FloatingText")) as GameObject;
        StringBuilder sb = new StringBuilder();
        sb.AppendFormat(Utils.Localize("UnlocksAtText"), roomData.levelUnlocked);
		popUp.transform.parent = transform;
		TextMeshPro textMesh = popUp.GetComponent<TextMeshPro>();
		textMesh.text = string.Format("{0} {1}",Utils.Localize(roomData.title),sb.ToString());
		textMesh.transform.localPosition = Vector2.up * 0.25f;
		textMesh.color = new Color(1,1,1,1);
	    // The text rises 2 units over 3 seconds and fades out over 1 second after a 1-second
	    // delay.
	    textMesh.transform.DOMoveY(2, 3).SetRelative();
        DOTween.To(()=> textMesh.color, (c) => textMesh.color = c, new Color(1,1,1,0), 1).SetDelay(1);
	}
	
    protected void HideLockPopUp()
    {
    }
	
    private void OnLeaving()
	{
        if(listening)
		    Messenger.RemoveListener<int>("LevelUp", OnLevelledUp);
	}
	
	protected virtual void LockFail(string character="doyle", string skin="default")
	{
		if (notice != null)
		{
            notice.state.SetAnimation(0, "tap", false);
            notice.state.AddAnimation(0, "idle", false, 0);
		}

		Popup();
		
		string[] messages = new string[lockedDialogue.Length];
		for(int i = 0; i < messages.Length; i++)
        {
			messages[i] = Utils.Localize(lockedDialogue[i]);
        }
		
		string message = "Dialogue+";
        DialogueCharacter.Options options = new DialogueCharacter.Options();
        options.character = character;
        options.messages = messages;
        options.isService = true;
        options.skeletonData = null;
        options.skin = skin;
		Messenger.Broadcast(message, options);
	}
	
	/// <summary>
	/// Taps count only in the Hotel or RoomSelected states and on the base UI layer; any callout
	/// indicator is removed after a tap.
	/// </summary>
	protected override void Clicked()
	{
		HotelState state = Messenger.Request<HotelState>("GetCurrentState");
		if (state != HotelState.Hotel && state != HotelState.RoomSelected)
			return;

        if (!UIElement.OnBaseUILayer)
            return;

        Messenger.Broadcast("DeselectCurrentRoom");
		Messenger.Broadcast("Tapped" + saveKey);
		
		if (Locked)
        {
			LockFail();
		}
        else if(!Opened)
        {
		    StartOpen();
        }
        else if(!string.IsNullOrEmpty(clickMessage))
		{
			Messenger.Broadcast(clickMessage);
		}

        if (indicator != null)
            Destroy(indicator);
	}

    public override void RefreshSortingOrder(int x, int y)
    {
        base.RefreshSortingOrder(x, y);

        if (notice != null)
        {
            Renderer r = notice.GetComponent<Renderer>();
            r.sortingOrder = baseSortingOrder + 9;
            r.sortingLayerName = "Default";
        }
    }
	
	/// <summary>
	/// With no notice, the room opens at once. Otherwise the collider is turned off while the rip
	/// plays, and OpenRoom turns it back on when the animation completes.
	/// </summary>
	protected virtual void StartOpen()
	{
        if (notice == null)
        {
            OpenRoom();
            return;
        }
        notice.state.SetAnimation (0, "rip", false);
        transform.GetComponent<BoxCollider2D>().enabled = false;

        notice.state.Complete += (s, trackIndex, loopCount) =>
        {
            OpenRoom();
        };
	}
	
	protected virtual void OnLevelledUp (int value)
	{
		if (roomData.levelUnlocked == value)
        {
            CallAttention();
            
            Messenger.Broadcast("UnlockedRoom", saveKey);

            StartOpen();
        }
    }

    public virtual void CallAttention()
    {
        // Creates at most one indicator, and only while this object still exists in the home
        // hotel.
        if (indicator == null && this != null && HotelManager.isHome)
        {
            indicator = CreateCallout();
        }
    }

	/// <summary>
	/// Empty: the opened state is stored through SetInt in OpenRoom instead.
	/// </summary>
	public override void Save (bool toDisk)
	{	
	}
}
