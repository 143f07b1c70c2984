/*
 * Drives the happiness panel: it lists the tracker's reviews in a grid, shows the score as a
 * percentage, and swaps the face for a gift icon while gifts are queued. Tapping the gift turns
 * the queued gifts into rewards. RoomHappiness is a plain holder of four counters. Start waits
 * until the end of the first frame, then fills the grid, the label and the face. Later
 * OpenHappiness messages refill the grid. Other Messenger handlers let other code switch the bar
 * on or fetch the icon of a low review.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class RoomHappiness
{
   public int             furnished;
   public int             matching;
   public int             clean;
   public int             fed;
}

public class HappinessWindow : MonoBehaviour
{
    public const int        MAX_REVIEWS = 10;

    public HappinessItem[]  happinessItems;
    public UISprite face;

    public UILabel          progressLabel;

    public GameObject       progressBar;
    public UIGrid           grid;
    public string[]         closeMessages;

    public UIScrollView     view;

    private static bool     isOpen;
    private bool            refreshing;
    private bool            openedWhileRoomSelected;

    private HappinessTracker tracker;

   /// <summary>
   /// Static, so every window shares it. Start and the ActivateHappiness message both set it to
   /// true.
   /// </summary>
   private static bool canHappy = false;
   public static bool CanHappy
   { 
      get { return canHappy;} 
   }

    public static bool IsOpen
    {
        get { return isOpen; }
    }

    void Awake()
    {
        tracker     = GetComponent<HappinessTracker>();
        Messenger.AddListener<GameObject>("GetLastSadReviewObject", GetLastSadReviewGameObject);
       Messenger.AddListener("ActivateHappiness", OnActivate);

    }

   /// <summary>
   /// Turns the bar's panel and its collider on or off together.
   /// </summary>
   void Activate( bool on )
   {
      progressBar.GetComponent<UIPanel>().enabled = on;
      progressBar.GetComponent<Collider>().enabled = on;
   }

   void OnActivate()
   {
      Activate(true);
      canHappy = true;

      RefreshGift();
   }

    /// <summary>
    /// Init is registered for OpenHappiness here and is also called once directly after the frame
    /// wait.
    /// </summary>
    IEnumerator Start()
    {
		Messenger.AddListener("OpenHappiness", Init);

        canHappy = true;

        yield return new WaitForEndOfFrame();
        Init();
        Refresh(false);
        RefreshGift();
    }


    /// <summary>
    /// Fills one grid row per visible review, newest first, then redraws the tracker's bars and
    /// faces.
    /// </summary>
    void Init()
    {
        IEnumerable<HappinessTracker.Review> hist    = tracker.History;
        Utils.PopulateGrid(hist, grid, (HappinessTracker.Review e, Transform t) => 
        {
            HappinessItem item  = t.GetComponent<HappinessItem>();
            item.Set(e);
        }, null);
        tracker.Refresh();
    }

    void Refresh(bool save)
    {
        // The label shows the tracker's score as a percentage, e.g. 0.5 as "50%".
        progressLabel.text = string.Format("{0}%", Mathf.RoundToInt(tracker.Percent * 100f));
        if (save)
            Save();
    }

   GameObject GetLastSadReviewGameObject()
   {
      // Takes the first grid row whose amount label parses to 3 or less. First throws if no row
      // matches, and Int32.Parse throws on a non-numeric label.
      GameObject reviewGo = grid.GetChildList().First<Transform>((Transform t) => Int32.Parse(t.GetComponent<HappinessItem>().amount.text) <= 3).gameObject;
      return reviewGo.GetComponent<HappinessItem>().icon.gameObject;
   }

    void RefreshGift()
    {
        // A queued gift shows in place of the face until TapGift opens it.
        face.spriteName = Messenger.Request<int>("Get_QueuedGifts") > 0 ? "thumb_gift" : HappinessTracker.GetFace(tracker.Percent);
    }

    /// <summary>
    /// Does nothing away from home. Otherwise it rolls the Gift drop table once per queued gift,
    /// clears the queue and the overflow, sends the rewards, and refreshes the face so the gift
    /// icon is replaced.
    /// </summary>
    public void TapGift()
    {
       if (HotelManager.isHome == false)
          return;

        int queued  = Messenger.Request<int>("Get_QueuedGifts");
        List<Reward> rewards = new List<Reward>();
        DropTable dropTable = Resources.Load<DropTable>("DropTables/Gift");
        for(int i = 0; i < queued; i++)
        {
            Drop.Item drop  = dropTable.Drop();
            GetReward(drop, rewards);
        }

        Messenger.Broadcast<int>("Set_QueuedGifts", 0);
        Messenger.Broadcast<int>("Set_HappinessOverflow", 0);
        Messenger.Broadcast("TappedGift");


        int happiness = Messenger.Request<int>("Get_Happiness");
        Messenger.Broadcast<int>("Set_Happiness", happiness);
        

        Reward.SendRewards(rewards);
        RefreshGift();
        Messenger.Broadcast("SendTruckToHotel");
        Messenger.Broadcast("ConfettiBurst");

        Messenger.Broadcast("ResetHappiness");
    }

    /// <summary>
    /// Only Premium and Furniture drops yield a reward; any other type adds nothing to the list.
    /// </summary>
    void GetReward(Drop.Item drop, List<Reward> rewards)
    {
        switch(drop.type)
        {
            case RewardType.Premium:
                {
                    string countString  = Utils.GetRandom<string>(drop.parameters);

                    rewards.Add(new Reward("hardCurrency", countString));
                }
                break;
            case RewardType.Furniture:
                {
                    DropTable dropTable = Resources.Load<DropTable>("DropTables/FurnitureRarity");
                    Drop.Item rarity    = dropTable.Drop();
                    int level           = Messenger.Request<int>("Get_Level");
                    // Candidates must have the rolled rarity, come from a non-temporary theme and
                    // be unlocked at or below the player's level. If none qualify, basic furniture
                    // under the same rules is used instead.
                    List<FurnitureData> specials = DatabaseAsset<FurnitureData>.Where(f => f.rarity == rarity.parameters[0] && DatabaseAsset<ThemeData>.Get(f.theme).temp == false && f.levelUnlocked <= level).ToList<FurnitureData>();
                    if( specials.Any() == false )
                    {
                        specials    = DatabaseAsset<FurnitureData>.Where(f => f.rarity == "basic" && DatabaseAsset<ThemeData>.Get(f.theme).temp == false && f.levelUnlocked <= level).ToList<FurnitureData>();
                    }
                    FurnitureData furn  = Utils.GetRandom<FurnitureData>(specials);
                    rewards.Add(new Reward("furniture", furn.key));
                }
                break;
        }
    }

    void Save()
    {
        Messenger.Broadcast("SaveData");
    }

    public void TapBar()
    {
        // Reading Percent here also updates the tracker's state and bar colours, and the text
        // bands below match Percent's own thresholds.
        float pct   = tracker.Percent;
        
        string text = null;
        if( Mathf.Approximately(pct, 1f) )
        {
            text    = "HappinessPerfect";
        }
        else if( pct > 0.66f)
        {
            text = "HappinessHigh";
        }
        else if( pct > 0.33f )
        {
            text = "HappinessAverage";
        }
        else
        {
            text = "HappinessLow";
        }

        var options = new DialogueCharacter.Options()
        {
            character   = "doyle",
            allowOverUI = true,
            messages	= new string[]{ Utils.Localize(text) }
        };
        options.resetOnExit = false;
        Messenger.Broadcast<DialogueCharacter.Options>("DialogueLeft+", options);
    }
}
