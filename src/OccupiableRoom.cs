/*
 * Runs a guest room that can hold one monster, shows its nightly rate, takes meals for the
 * occupant, gets dirty and is cleaned step by step, and saves all of this as a comma-separated
 * string. The Messenger bus ties it to the rest of the game: Start subscribes to the rate and
 * elevator messages, selecting the room broadcasts UI messages, and cleaning or feeding sends
 * rewards, analytics and save requests. The rate shown is PerceivedValue, scaled by
 * PreferredRoomBonus when the monster's requirements hold and then raised by bonusPercent.
 * Subclasses change behaviour through SelectRoomInterrupt, RefreshHappiness, SubSave, GetComment
 * and the overlay methods.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using Spine;
using DG.Tweening;
using TMPro;

public class OccupiableRoom : BuildableRoom
{
    /// <summary>
    /// Cap on dirtiness; SetMess clamps to it, and reaching it spawns a possum.
    /// </summary>
    public const int MAX_DIRTINESS = 5;
    /// <summary>
    /// Below this player level, selecting a vacant room also broadcasts HideBoxUp.
    /// </summary>
    const int BOX_UP_LEVEL         = 10;

    const float FEED_COMMENT_DELAY   = 1.5f;
    const float CLEAN_REWARD_CHANCE  = 0.15f;

    protected const float VIP_BONUS            = 0.30f;
    protected const float PREFERRED_ROOM_BONUS = 1.5f;

    public GameObject  roomRate;
    public GameObject  unavailableIcon;

    public GameObject  elevatorInfo;
    public TextMeshPro elevatorTime;
    public TextMeshPro elevatorRate;

    public GameObject  giftIcon;

    public tk2dBaseSprite rateBg;
    public tk2dBaseSprite elevatorRateBg;

    public HotelPossum possum;

	/// <summary>
	/// Its clean value is added to roomData.happiness in PerceivedValue.
	/// </summary>
	protected RoomHappiness roomHappiness = new RoomHappiness();

    /// <summary>
    /// SetMess turns on the first dirtiness entries and turns off the rest.
    /// </summary>
    public GameObject[] messObjects;
    /// <summary>
    /// Stays between 0 and MAX_DIRTINESS after each SetMess; it is written into the save string.
    /// </summary>
    public int dirtiness = 0;
    /// <summary>
    /// Only read here, as the PrevDirtiness analytics field sent when cleaning finishes.
    /// </summary>
    public int prevDirtiness = 0;
    public float zoom;

    // Kids Rooms
    protected HotelMonster occupant;
    public int bonusStays;

    protected int strokes        = 0;    
    protected float scrubMovement = 0;
    private bool  isCleaning     = false;

    // From villager quests
    public float bonusPercent;

    public RoomHappiness RoomHappiness
    {
        get
        {
            return this.roomHappiness;
        }
    }
    
    public HotelMonster Occupant
    {
        get
        {
            return this.occupant;
        }

        // The new occupant is parented to the room so it moves with it; clearing the occupant
        // unparents the old one. PositionOnGrid then lays the room out again with the new
        // occupant.
        set
        {
            if (value != null)
                value.transform.parent = this.transform;
            else if(occupant)
                occupant.transform.parent = null;

            this.occupant = value;
            
            this.PositionOnGrid(gridX, gridY);
        }
    }


    public virtual int PerceivedValue
    {
        get
        {
            // Base rate before the preferred-room and bonusPercent scaling applied in ShowRate and
            // ShowOverlay.
            return roomData.happiness + roomHappiness.clean;
        }
    }


    private static Dictionary<string, int> ats;

    /// <summary>
    /// The listeners added here are removed in RemoveListeners, and the two lists must stay
    /// matched.
    /// </summary>
    protected override void Start ()
    {
        base.Start();

        Messenger.AddListener("ShowRoomRates",   ShowRate);
        Messenger.AddListener("HideRoomRates",   HideRate);
        Messenger.AddListener("ClosedElevator",  HideOverlay);
        
        // HideOverlay ends by calling ShowRate, so the rate badge is on at this point; the next
        // check turns it off for rooms that are not finished building.
        HideOverlay ();

        if(buildState != BuildState.COMPLETE)
            ActivateRoomRate(false);

        // Rooms outside the home hotel get no collider, so they cannot be tapped.
        if (!Messenger.Request<bool>("IsHome"))
            GetComponent<Collider2D>().enabled = false;

        if (roomData.isamenity)
        {
            TextMeshPro title = transform.Find("Sprites/TextMesh").GetComponent<TextMeshPro>();
            title.text = Utils.Localize(roomData.title).ToUpper();
        }

        // With persistent rates the badge stays visible, and HideRate leaves it alone.
        if (HotelManager.persistentRoomRates && buildState == BuildState.COMPLETE)
            ShowRate();
    }


    protected override void RemoveListeners()
    {
        base.RemoveListeners();

        Messenger.RemoveListener("ShowRoomRates",  ShowRate);
        Messenger.RemoveListener("HideRoomRates",  HideRate);
        Messenger.RemoveListener("ClosedElevator", HideOverlay);
    }


    protected override void Clicked ()
    {
        base.Clicked ();
    }

	/// <summary>
	/// Occupant.RoomSelect returning true means the tap is checking the guest out. Subclasses get
	/// the first chance to stop selection through SelectRoomInterrupt. A checkout then stops before
	/// base selection, so no move-room box appears.
	/// </summary>
	public override void SelectRoom ()
	{
        // SelectRoomInterrupt
        bool checkingOut = (Occupant && Occupant.RoomSelect());
        // If it returns true then interrupt this thread.
        if (SelectRoomInterrupt(checkingOut))
            return;

        // If we're checking out a room, don't show the box to move rooms
        if (checkingOut) return;

		base.SelectRoom();

        // Stays null for a vacant room. The else-if below only runs when Occupant exists, so it is
        // only read when set.
        RealTimer timer = null;
        if(Occupant)
        {
            timer = Occupant.GetComponent<RealTimer>();

            Occupant.ShowHappyFace();
            
            Messenger.Broadcast <RealTimer>("SetOccupiedTime", timer);
            Messenger.Broadcast("SelectOccupiedRoom");

            Color rarityColour = DatabaseAsset<RarityData>.Get(Occupant.data.rarity).Colour;
            Messenger.Broadcast("SetAccelProgressBarTextColour", Occupant.data.name, rarityColour);

            // Lets the occupant's current state react after the UI messages above have been sent.
            Occupant.State.SelectRoom(Occupant);
        }

        if (roomData.isamenity)
            Messenger.Broadcast("SelectAmenity");
		else 
            Messenger.Broadcast("OpenHotelRoomSelect");

        if (dirtiness > 0)
            Messenger.Broadcast("SelectDirtyRoom");
        if (Occupant == null)
        {
            if (Messenger.Request<int>("Get_Level") < BOX_UP_LEVEL)
            {
                Messenger.Broadcast("HideBoxUp");
            }

            Messenger.Broadcast("SelectVacantRoom");            
        }
        else if (!timer.enabled)
        {
            Messenger.Broadcast("NoTimer");            
        }
	}


    /// <summary>
    /// Hook for subclasses: returning true ends SelectRoom at once. It receives whether the tap is
    /// a checkout.
    /// </summary>
    protected virtual bool SelectRoomInterrupt(bool checkingOut)
    {
        return false;
    }


	public override void DeselectRoom ()
	{
		base.DeselectRoom();
        // Sends deselect messages that mirror the select messages from SelectRoom.
        if (dirtiness > 0)
            Messenger.Broadcast("DeselectDirtyRoom");        
        if(Occupant)
        {
            Messenger.Broadcast("DeselectOccupiedRoom");     
            if (roomData.isamenity)
                Messenger.Broadcast("DeselectAmenity");   
		}
		HideBorder();
	}

    /// <summary>
    /// True only when this is the current room and a point test at the mouse position hits this
    /// object's collider on the HotelRoom layer. A zero direction makes the raycast a test at a
    /// single point.
    /// </summary>
    public bool CheckOnRoom ()
	{
        if (Messenger.Request<GridObject>("GetCurrentRoom") != this)
            return false;

		Vector2 mousePosition = (Vector2) Camera.main.ScreenToWorldPoint (Input.mousePosition);
		RaycastHit2D hit = Physics2D.Raycast(mousePosition, Vector3.zero, Mathf.Infinity, Utils.NameToLayerMask("HotelRoom"));
            
        if (hit && hit.collider.gameObject == gameObject)
            return true;

        return false;
    }
    
    /// <summary>
    /// Same test as above, for a given world point instead of the mouse.
    /// </summary>
    public bool CheckOnRoom(Vector2 point)
    {
        if (Messenger.Request<GridObject>("GetCurrentRoom") != this)
            return false;

        RaycastHit2D hit = Physics2D.Raycast(point, Vector3.zero, Mathf.Infinity, Utils.NameToLayerMask("HotelRoom"));

        if (hit && hit.collider.gameObject == gameObject)
            return true;

        return false;
    }

    protected override void Pressed (GridObject currentRoom, HotelState currentState)
	{
        base.Pressed(currentRoom, currentState);
	}

    public void Serve(int dbIndex)
    {
        if (Occupant)
        {
            MealData meal = DatabaseAsset<MealData>.Get(dbIndex);

            // Meals in stock are served at once. With none left, a confirm popup offers the meal
            // for the rarity's mealCost in hard currency, and its callback feeds the monster.
            if (meal.Quantity > 0)
            {
                FeedOccupant(meal);
            }
            else
            {
                int cost = DatabaseAsset<RarityData>.Get(meal.rarity).mealCost;

                Messenger.Broadcast (
                    "ConfirmPopup",
                    new ConfirmInfo 
                    {
                        hard     = cost,
                        title    = Utils.Localize("RoomKitchen"),
                        desc     = string.Format(Utils.Localize("IngredientsBuildMore"), Utils.Localize(meal.title)),
                        icon     = "Icon_kitchen",

                        callback = () => FeedOccupant(meal)
                    }
                );
            }
        }
    }

    private void FeedOccupant(MealData meal)
    {
        Occupant.Feed(meal);

        // A meal from the monster's kitchenMenu category gets a "fed" comment; any other category
        // gets a wrong-meal comment naming both categories and plays the mad animation.
        bool correctFood = (meal.category == Occupant.kitchenMenu);
        string comment = string.Empty;

        if (correctFood)
        {
            comment = GetCommentFed(Utils.Localize(meal.title));
        }
        else
        {
            comment = string.Format(
                Utils.Localize("CommentRoom_WrongMeal1"), 
                Utils.Localize(DatabaseAsset<MealCategoryData>.Get(meal.category).title), 
                Utils.Localize(DatabaseAsset<MealCategoryData>.Get(Occupant.kitchenMenu).title)
            );

            Occupant.SetAnimation("mad", false);
        }

        Comment(comment);

        // Spend it
        if (meal.Quantity > 0)
            meal.ModifyQuantity(-1);

        //  Rarity Complete Quest
        Messenger.Broadcast<string>("FedDishRarity", meal.rarity);

        // Cancel the feeding frenzy!!
        Messenger.Broadcast("FedMonster");
        Messenger.Broadcast("SaveData");
    }


	/// <summary>
	/// Example: index 3 with five mess objects turns on objects 0 to 2. Dirtiness is clamped to
	/// 0..MAX_DIRTINESS, so 7 is stored as 5.
	/// </summary>
	public void SetMess (int index)
    {
		for (int i = 0; i < messObjects.Length; i ++)
			messObjects[i].SetActive(i < index);
		dirtiness = Mathf.Clamp(index, 0, MAX_DIRTINESS);		
		
		PositionOnGrid(gridX, gridY);
	}
	
	public void AddMess ()
    {
		// Rooms only get messier once the player reaches the level that unlocks the houseKeeping
		// room.
		int level = Messenger.Request<int, string>("GetInt", "Level");
		int unlockLevel = DatabaseAsset<RoomData>.Get("houseKeeping").levelUnlocked;

		if (level >= unlockLevel)
        {
			dirtiness ++;

            // At 4 the room is reported as nearly at most mess, and at 5 a possum spawns. Calling
            // again at 5 raises dirtiness to 6, which matches neither check, and SetMess clamps it
            // back to 5, so neither message repeats.
            if (dirtiness == MAX_DIRTINESS - 1)
                Messenger.Broadcast("AddMessyIntensity", roomData);

            if (dirtiness == MAX_DIRTINESS)
                Messenger.Broadcast("SpawnPossum", this);

			SetMess(dirtiness);
		}		
	}

    /// <summary>
    /// Removes one level of mess per call and pays for it with roomData.soap from the soap
    /// resource. Each call grants XP and third-currency float-ups, rolls a chance for a guestbook
    /// token, and removes any possum.
    /// </summary>
    public void CleanMess (bool delayPopups = false)
    {
        Messenger.Broadcast(string.Format("Cleaned{0}", roomData.key));
        Messenger.Broadcast("CleanedLayer");

        DatabaseAsset<AmenityResourceData>.Get("soap").ModifyQuantity(-roomData.soap);

        // Checked before the decrement, so it only fires when cleaning starts from the maximum.
        if (dirtiness == MAX_DIRTINESS)
            Messenger.Broadcast("MessyRoomCleaned", roomData);

        dirtiness--;
        SetMess(dirtiness);
		
		int xpReward = GeneralUtils.CalculateReward("CleanXP", roomData.cleanXp);
        Messenger.Broadcast(
            "SpawnFloatToUI", 
            FloatToUI.Type.XP, 
            xpReward, 
            "level_star", 
            gameObject
        );

        int thirdReward = GeneralUtils.CalculateReward("CleanThird", roomData.thirdPerDirt);
        Messenger.Broadcast ("SpawnFloatToUI", FloatToUI.Type.ThirdCurrency, thirdReward, "Icon_third_currency", gameObject);

        // The chance is compared against Random.value in [0,1); for example 0.1 gives about one
        // token per ten cleans.
        float tokenChance = Messenger.Request<float, string>("GetFloatProperty", "CleanTokenChance");
        if (UnityEngine.Random.value < tokenChance)
            Messenger.Broadcast("SpawnRandomGuestbookToken", gameObject);

        if(possum)
        {
            Messenger.Broadcast("PossumRemoved");
            Destroy(possum.gameObject);
            possum = null;
        }

		// The final step ends the cleaning session, tells listeners that an occupied room is
		// clean, startles the occupant and logs analytics.
		if (dirtiness == 0)
        {
			isCleaning = false;
            Messenger.Broadcast ("CancelCleaning");
            Messenger.Broadcast ("FinishedCleaning");
			
			if (Occupant)
            {
                Messenger.Broadcast("RoomCleaned", this);
            }
			
			// scare start
			Surprise();
			// end

            // Analytics
            Dictionary<string, string> contextData = new Dictionary<string, string>()
            {
                { "Room", roomData.key },
                { "PrevDirtiness", prevDirtiness.ToString() },
            };            
            Messenger.Broadcast("LogAnalyticEvent", "ROOM_CLEAN", contextData, false);
		}

		// Stores the save string without writing it, then asks for one disk save.
		Save(false);
        Messenger.Broadcast("SaveData");
	}

    public override void AccelerateOccupant()
    {
        if (Occupant != null)
            Occupant.TryCheckOut();
    }

	/// <summary>
	/// Occupants who are away in an amenity are not startled.
	/// </summary>
	protected void Surprise ()	
	{
		if (Occupant && !Occupant.State.InAmenity)
        {
			Occupant.Surprise();
		}
	}

    /// <summary>
    /// Custom monsters and "ella" always get 1.5x. Any other monster gets 1 + its VIP room boost,
    /// e.g. a boost of 0.2 gives 1.2x.
    /// </summary>
    protected float PreferredRoomBonus(HotelMonster monster)
    {
        if (monster.data.custom || monster.data.key == "ella")
            return PREFERRED_ROOM_BONUS;

        VipLevel vipLevel = Messenger.Request<VipLevel, string>("GetVipLevel", monster.data.key);
        return 1 + vipLevel.roomBoost;
    }
    
    /// <summary>
    /// Shown while an elevator guest is being placed. An available, vacant room that is not being
    /// built shows stay time and the guest's rate. In every other case the room shows an n/a or
    /// occupied icon, except that an available room held by a reservation shows nothing.
    /// </summary>
    public virtual void ShowOverlay (bool available, HotelMonster queueMonster, bool preferred = false, bool hasPreference = false)
    {
        HotelMonster resident = Occupant;
        bool vacant = (resident == null);
        
        if (available && vacant && buildState != BuildState.BUILDING)
        {
            roomRate.SetActive(false);
            elevatorInfo.gameObject.SetActive(true);

            elevatorTime.text = Utils.SecondsToFormattedTime(roomData.stayTime, true, elevatorTime.fontSize, 2);

            int displayValue = PerceivedValue;
            // Same rate steps as ShowRate, but the preference check uses the waiting monster.
            // Example: value 20, bonus 1.5, bonusPercent 0.1 gives 30, then 33.
            if (queueMonster && RequirementsMet(queueMonster))
                displayValue = (int)(displayValue * PreferredRoomBonus(queueMonster));

            displayValue = displayValue + (int)(displayValue * bonusPercent);

            ActivateRoomRate(true);

            elevatorRate.color = bonusPercent > 0 ? ColourPalette.yellowTextFill : ColourPalette.lightBiege;
            elevatorRate.text = displayValue.ToString();
            // A rate of zero or less uses the red badge.
            elevatorRateBg.SetSprite(displayValue > 0 ? "room_rate" : "room_rate_red");

            elevatorTime.GetComponent<Renderer>().sortingLayerName = "UI";
            elevatorRate.GetComponent<Renderer>().sortingLayerName = "UI";


            if(preferred)
            {
                ShowBorder ("green");
            }
            else if(hasPreference)
            {
                // The guest has a preferred room and this one is not it.
                Unavailable(vacant);
            }
        }
        else
        {
            if(available && !vacant)
            {
                if(preferred)
                {
                    ShowBorder ("green");
                }

                overlay.SetActive (false);
                unavailableIcon.SetActive(false);
            }

            // An available room occupied by a non-reservation was hidden just above and is shown
            // again here with the occupied icon.
            if(vacant || (!vacant && !resident.IsReservation))
            {
                Unavailable(vacant);
            }
        }
    }

    private void Unavailable(bool vacant)
    {
        overlay.SetActive(true);
        unavailableIcon.SetActive(true);
        tk2dSprite sprite = unavailableIcon.GetComponent<tk2dSprite>();
        sprite.SetSprite(vacant ? "Icon_na" : "Icon_occupied");
    }

	public virtual void HideOverlay ()
	{
		unavailableIcon.SetActive(false);
		overlay.SetActive (false);
		dim.SetActive(false);
        elevatorInfo.SetActive(false);
		HideBorder();

        // Returning from the elevator view brings back the normal rate badge.
        ShowRate();
	}

    protected void ActivateRoomRate(bool on)
    {
        roomRate.SetActive(on);
    }

    protected void ShowRate ()
    {
        int displayValue = PerceivedValue;
        if (occupant && RequirementsMet (occupant))
            displayValue = (int)(displayValue * PreferredRoomBonus(occupant));

        // Integer truncation applies to each step. Example: PerceivedValue 24, preferred bonus 1.5
        // gives 36, and bonusPercent 0.25 adds 9 to give 45.
        displayValue = displayValue + (int)(displayValue * bonusPercent);

        ActivateRoomRate(true);
        roomRate.GetComponent<TextMeshPro>().text = displayValue.ToString();
        roomRate.GetComponent<TextMeshPro>().color = bonusPercent > 0 ? ColourPalette.yellowTextFill : ColourPalette.lightBiege;
        rateBg.SetSprite(displayValue > 0 ? "room_rate" : "room_rate_red");

        roomRate.GetComponent<Renderer>().sortingLayerName   = "UI";
    }

    protected void HideRate()
    {
        // Persistent rates stay on screen after HideRoomRates.
        if (!HotelManager.persistentRoomRates)
            ActivateRoomRate(false);
    }

    /// <summary>
    /// Checks whether the specified monster's custom room requirements are met.
    /// If the requirements field is blank, returns false;
    /// </summary>
    /// <param name="monster">The HotelMonster to check the requirements of.</param>
    public bool RequirementsMet(HotelMonster monster)
    {
        // Each requirement is queried against a list holding only this room. The result is true
        // only if every requirement returns a match, so a monster with none, or a null monster,
        // gives false.
        if (monster && monster.Requirements.Any())
        {
            List<OccupiableRoom> rooms = new List<OccupiableRoom>();
            rooms.Add(this);
            
            int requirementsMet = 0;
            
            foreach (RoomRequirements.Base req in monster.Requirements)
            {
                if (req.Query(rooms).Any())
                {
                    requirementsMet++;
                }
            }
            
            if (requirementsMet == monster.Requirements.Count())
            {
                return true;
            }
            else
                return false;
        }
        return false;
    }
	
	/// <summary>
	/// The occupant's progress bar is hidden along with the room and shown again in Undim.
	/// </summary>
	protected override void Dim ()
	{
		base.Dim();
		
		if (Occupant)
        { 
            foreach (Renderer renderer in Occupant.progressBar.GetComponentsInChildren<Renderer>())
                renderer.enabled = false;
        }
	}
	
	protected override void Undim()
	{
		// Clears any elevator overlay before the base undim.
		HideOverlay();
		base.Undim();
		
		if (Occupant)
        { 
            foreach (Renderer renderer in Occupant.progressBar.GetComponentsInChildren<Renderer>())
                renderer.enabled = true;
        }
	}

    /// <summary>
    /// Recomputes happiness, reapplies mess visuals and notifies listeners, and saves only when
    /// save is true.
    /// </summary>
    public void Refresh(bool save = true)
    {
        RefreshHappiness();
		SetMess(this.dirtiness);

        Messenger.Broadcast("RefreshRoom", save);
        if (save) Save(true);
    }

	/// <summary>
	/// The base room adds no happiness; subclasses return their own value.
	/// </summary>
	public virtual int RefreshHappiness()
	{
        return 0;
	}

    private int GetMealIndex(string category)
    {
        switch (category)
        {
            case "breakfast":
                return 0;
            case "lunch":
                return 1;
            case "dinner":
                return 2;
            case "dessert":
                return 3;
            default:
                return 4;
        }
    }

    /// <summary>
    /// Saves with the current occupant; the two-argument overload lets a caller record a different
    /// monster.
    /// </summary>
    public override void Save(bool toDisk = true)
    {
        Save(toDisk, Occupant);
    }

    public void Save(bool toDisk, HotelMonster monster)
    {
        // Only the home hotel is saved, and rooms that are not placed on the grid (negative
        // coordinates) are skipped.
        if (!HotelManager.isHome)
            return;

        if (gridX < 0 || gridY < 0)
            return;

        SaveBasic();
        saveData.Append(",");

        // "ella" and empty rooms leave the guest block out. The first four values are
        // comma-separated. The next five are written together: the request as an int, requestsMade
        // capped at 9 so it stays one digit, the hungry meal-category index or 0, then "y" or "X"
        // for feeding frenzy and "y" or "n" for preferred room.
        if (monster && monster.data.key != "ella")
        {
            saveData.AppendFormat(
                "{0},{1},{2},{3},{4}{5}{6}{7}{8}",
                monster.GetComponent<RealTimer>().TimeStamp,
                monster.data.index,
                monster.Happiness,
                monster.RemainingMinutesAfterService,
                (int)monster.State.CurrentRequest,
                Mathf.Min(monster.requestsMade, 9),
                monster.IsHungry ? DatabaseAsset<MealCategoryData>.Get(monster.kitchenMenu).index : 0,
                monster.feedingFrenzy ? "y" : "X",
                monster.inPreferredRoom ? "y" : "n"
            );

            // Each requirement takes four characters: a two-digit index, then a two-digit
            // parameter, or "-1" when the parameter is outside 0..99. Example: index 3 with
            // parameter 7 gives "0307".
            foreach (RoomRequirements.Base req in monster.Requirements)
            {
                saveData.Append(req.data.index.ToString("D2"));

                if (req.parameter >= 0 && req.parameter < 100)
                    saveData.Append(req.parameter.ToString("D2"));
                else
                    saveData.Append("-1");
            }

            saveData.Append(",");
        }

        // Dirtiness and bonusPercent always close the string before SubSave appends anything.
        saveData.AppendFormat("{0},", dirtiness);
        saveData.AppendFormat("{0}", bonusPercent);

        SubSave();

        // Stored under the GameObject's name.
        Messenger.Broadcast("SetString", name, saveData.ToString());

        if (toDisk)
            Messenger.Broadcast("SaveData");
    }

    protected virtual void SubSave()
    {
    }
	
	protected override void RemoveFromGrid ()
	{
		// The occupant's tweens are finished and its move timer stopped, so it does not keep
		// moving after the room leaves the grid.
		if (Occupant)
        {
            Occupant.transform.DOComplete(false);
			Occupant.moveTimer.enabled = false;
        }
		
		base.RemoveFromGrid();
	}
	
	public override bool SnapToGrid (int x, int y)
	{
        bool success = base.SnapToGrid(x, y);

        HotelMonster resident = Occupant;

		if (resident)
        {
            resident.RefreshSortingOrder();
            
            // An occupied room plays its occupied idle animation again after being placed.
            SetAnimation("occupied_idle");
	    }

        return success;
    }
	
	private void ResetOccupantTimer()
	{
        Occupant.GetComponent<RealTimer>().Reset();
	}

  	public virtual string GetComment ()
	{
		// Room-specific comments take priority; otherwise a random "cleanliness" comment is used.
		if (roomData.comments.Count > 0)
        {
            return Utils.Localize(roomData.comments.GetRandom());
        }

        return GetRandomComment("cleanliness");
	}
	
	public void Comment (string comment)
	{
		if(Occupant)
			Occupant.Comment(comment);
	}
	
	/// <summary>
	/// The wildcard is only inserted when the chosen comment has a "{0}" placeholder, so comments
	/// without one are returned unchanged.
	/// </summary>
	protected string GetCommentFormat (string key, string wildcard)
	{
        string comment = GetRandomComment(key);
		if(comment.Contains("{0}"))
        {
            return string.Format(comment, wildcard);
        }
        else 
            return comment;
	}
	
	protected string GetRandomComment (string key)
	{
        // Picks a random entry from the comment set for the key and localizes it.
        RoomCommentData commentData = DatabaseAsset<RoomCommentData>.Get(key);
		return Utils.Localize(commentData.comments.GetRandom());
	}
	
	public string GetCommentClean ()
    {
        return GetRandomComment("cleaned");
    }

    public string GetCommentMatched ()
    {
        return GetRandomComment("matched");
    }
	
	public string GetCommentUnmatched (string furniture)
	{
        return GetCommentFormat("unmatched", furniture);
	}

	public string GetCommentPainted ()
    {
        return GetRandomComment("painted");
    }

	public string GetCommentFurniturePlaced (string furniture)
    {
        return GetCommentFormat("furniturePlaced", furniture);
    }

	public string GetCommentFurnitureRemoved (string furniture)
    {
        return GetCommentFormat("furnitureRemoved", furniture);
    }


	
	public string GetCommentFed (string meal)
    {
        return GetCommentFormat("fed", meal);
    }
	
	public string GetCommentMoved ()
    {
        return GetRandomComment("moved");
    }
	
	public string GetCommentDirty ()
    {
        return GetRandomComment("dirty");
    }

    public string GetCommentVandalizeRoom ()
    {
        return GetRandomComment("vandal");
    }
	
	public string GetCommentHungry (string mealCategory)
    {
        return GetCommentFormat("hungry", mealCategory);
    }
}
