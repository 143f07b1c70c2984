/*
 * Keeps a rolling history of up to 50 reviews, each scored as a numerator over a denominator, and
 * turns the totals into a happiness fraction, a State band and a level. Those values drive the
 * progress bars, the face sprites and the dollar-stack alphas. Awake registers Messenger handlers
 * and then either seeds the history with 50 placeholder reviews or rebuilds it from a saved string
 * of six characters per review. DoEvent turns each incoming event into a review, drops the oldest
 * review once the history is full, recomputes Percent and saves. Reading Percent also sets state,
 * level and the bar colours, so SetProgress shows the current band only after Percent has been
 * read.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;

public class HappinessTracker : MonoBehaviour
{
   /// <summary>
   /// Cap on history length: Awake seeds exactly this many placeholders, and DoEvent removes the
   /// oldest review before adding a new one once the cap is reached.
   /// </summary>
   private const int MAX_HISTORY = 50;
   /// <summary>
   /// monsterIndex value that marks a placeholder review. Placeholders still count toward Percent,
   /// but History hides them and Awake skips the title and comment lookup for them.
   /// </summary>
   private const int MAX_MONSTER_INDEX = 63;

   /// <summary>
   /// Only numerator, eventIndex, monsterIndex and commentIndex are saved. On load, title and
   /// comment are looked up again and denominator is reset to the group's expected value.
   /// </summary>
   public class Review
   {
      public int          monsterIndex;
      public int          eventIndex;
      public string       title;
      public string       comment;
      public int          numerator;
      public int          denominator;
      public int          commentIndex;
   }

   /// <summary>
   /// SetProgress maps each band to a face sprite and to how many dollar stacks are drawn at full
   /// alpha: 0, 1, 2 or 3.
   /// </summary>
   public enum State
   {
      Low,
      Medium,
      High,
      Max
   }

    public HappinessEvent    eventData;
    public UISlider[]        progressBars;
    public UISprite[]        faces;

    public int               level;

    private State state;
    /// <summary>
    /// Holds the oldest review at the front and the newest at the back. DoEvent appends with
    /// AddLast and trims with RemoveFirst.
    /// </summary>
    private LinkedList<Review> history;

   public SpriteFader[]       dollarStacks;

    /// <summary>
    /// Fill colours for the progress bars, indexed by level minus one.
    /// </summary>
    private Color[]    barColours  = 
    {
        ColourPalette.invalidRed,
        ColourPalette.yellowTextFill,
        ColourPalette.greenHeader
    };

   /// <summary>
   /// Returns reviews newest first with placeholders left out; the window's grid is built from
   /// this.
   /// </summary>
   public IEnumerable<Review> History 
    {
        get
        {
            return history.Reverse().Where(r => r.monsterIndex != MAX_MONSTER_INDEX);
        }
    }

    /// <summary>
    /// Sums numerators and denominators over the whole history instead of averaging per review, so
    /// a review with a larger denominator weighs more. Reading it also sets state, level and the
    /// fill colour of every progress bar.
    /// </summary>
    public float Percent
    {
        get
        {
            int numerator   = 0;
            int denomenator = 0;

            foreach(Review review in history)
            {
                numerator   += review.numerator;
                denomenator += review.denominator;
            }

            // A negative total is clamped to zero, so the fraction cannot fall below 0.
            numerator   = Mathf.Max(0, numerator);
            float percent   = (float)numerator / (float)denomenator;

            if(Mathf.Approximately(percent, 1.0f))
            {
                state           = State.Max;
            }else if(percent > 0.66f)
            {
                state           = State.High;
            }
            else if(percent > 0.33f)
            {
                state           = State.Medium;
            }
            else
            {
                state           = State.Low;
            }
            // level steps up every 0.33 of the fraction. For example, 0.2 gives floor(1.61) = 1,
            // 0.5 gives 2, 0.7 gives 3, and a full 1.0 gives floor(4.03) = 4.
            level = Mathf.FloorToInt(percent / 0.33f + 1f);

            // A full score gives level 4, which is clamped to the last of the three colours.
            int colourIndex = Mathf.Clamp(level - 1, 0, barColours.Length - 1);
            for(int i = 0; i < progressBars.Length; i++)
            {
                progressBars[i].transform.FindChild("Fill").GetComponent<UISprite>().color = barColours[colourIndex];
            }

            return percent;
        }
    }

    private void Awake()
    {
        history     = new LinkedList<Review>();

        eventData.Init();
        Messenger.AddListener<HappinessEvent.Info>("HappinessEvent", DoEvent);
        Messenger.AddListener<State>("GetHappinessState", GetState);
        Messenger.AddListener<string>("GetLastSadReview", GetLastSadReviewType);
        Messenger.AddListener<int>("GetHappiness_Level", GetLevel);
        Messenger.MarkAsPermanent("GetLastSadReview");

        // The saved form uses six characters per review: one hex digit of numerator, one hex digit
        // of eventIndex, two decimal digits of monsterIndex and two of commentIndex.
        string histString   = Messenger.Request<string>("Get_HappinessEvents");
        if (string.IsNullOrEmpty(histString))
        {
            state       = State.Low;
            // Shows an empty bar and the Low face directly, without reading Percent.
            SetProgress(0f);
            for(int i = 0; i < MAX_HISTORY; i++)
            {
                Review review   = new Review();
                review.numerator = 1;
                review.eventIndex = 0;
                review.monsterIndex = MAX_MONSTER_INDEX;
                review.denominator = eventData.groups[review.eventIndex].expected;
                history.AddLast(review);
            }
        }
        else
        {
            // Steps through the string six characters at a time. If the length is not a multiple
            // of six, Substring throws on the last partial entry.
            for(int i = 0; i < histString.Length; i += 6)
            {
                Review review   = new Review();
                review.numerator    = int.Parse(histString.Substring(i, 1), System.Globalization.NumberStyles.HexNumber);
                review.eventIndex   = int.Parse(histString.Substring(i + 1, 1), System.Globalization.NumberStyles.HexNumber);
                review.monsterIndex = int.Parse(histString.Substring(i + 2, 2));
                review.commentIndex = int.Parse(histString.Substring(i + 4, 2));

                HappinessEvent.Group group  = eventData.groups[review.eventIndex];
                if(review.monsterIndex != MAX_MONSTER_INDEX)
                {
                    MonsterData monster = DatabaseAsset<MonsterData>.Get(review.monsterIndex);
                    HappinessEvent.Event currEvent  = null;
                    int idx = 0;

                    HappinessEvent.Group currGroup  = group;
                    // Follows the extends chain from the review's group until it reaches a group
                    // whose expected value equals the saved numerator, or until the chain ends.
                    // Comments are read from that group, while the default title still comes from
                    // the original group.
                    while(review.numerator != currGroup.expected && string.IsNullOrEmpty(currGroup.extends) == false)
                    {
                        int _;
                        currGroup = eventData.GetGroup(currGroup.extends, out _);
                    }


                    // commentIndex is a running index across the comments of all events in the
                    // group. With events holding 3 and 4 comments, index 5 passes the first event
                    // (idx 3) and stops at the second (idx 7), and that event's overrideTitle is
                    // used.
                    for(int j = 0; j < currGroup.events.Count; j++)
                    {
                        currEvent = currGroup.events[j];
                        idx += currEvent.comments.Count;

                        if(review.commentIndex < idx)
                            break;
                    }

                    if(string.IsNullOrEmpty(currEvent.overrideTitle))
                    {
                        review.title = string.Format(Utils.Localize(group.title), monster.name);
                    }
                    else
                    {
                        review.title = string.Format(Utils.Localize(currEvent.overrideTitle), monster.name);
                    }
                    review.comment      = Utils.Localize(currGroup.comments[review.commentIndex]);
                }
                // The denominator always comes from the review's own group, not from the group
                // reached through extends.
                review.denominator  = group.expected;
                history.AddLast(review);
            }

            // Read only for its side effects: it sets state, level and the bar colours from the
            // loaded history.
            float percent   = Percent;
        }
    }

    /// <summary>
    /// Maps the newest review scoring 3 or less to a category word. If no such review exists the
    /// default category is returned.
    /// </summary>
    private string GetLastSadReviewType()
    {
        LinkedList<Review> reviews = history;
        // Placeholders score 1, so in a freshly seeded history they match, and group 0's name
        // decides the word.
        var k  = reviews.LastOrDefault(h => h.numerator <= 3);
        if(k == null)
            return "Amenities";
        int type = k.eventIndex;

        HappinessEvent.Group group  = eventData.groups[type];
        switch( group.name )
        {
            case "CheckIn":
                {
                    return "Room";
                }
            case "Feed":
                {
                    return "Food";
                }
            case "Feeddeluxe":
                {
                    return "Food";
                }
            default:
                {
                    return "Amenities";
                }
        }
    }

    void Start()
    {
       Refresh();
    }

   /// <summary>
   /// Returns level as set by the last Percent read.
   /// </summary>
   private int GetLevel()
   {
      return level ;
   }

    public State GetState()
    {
        return state;
    }

   /// <summary>
   /// Uses strict less-than, so exactly 0.33 gets the middle sprite here, even though Percent puts
   /// that same value in the Low band.
   /// </summary>
   public static string GetFace(float pct)
   {
      if(pct < 0.33f)
      {
         return "e3";
      }
      else if(pct < 0.66f)
      {
         return "e4";
      }
      else
      {
         return "e6";
      }
   }

    /// <summary>
    /// Builds a review from an event. GetGroup fills eventIndex, the numerator is the sum of every
    /// matched event's value, and the first matched event supplies the title override and the
    /// comment choice.
    /// </summary>
    private void DoEvent(HappinessEvent.Info info)
    {
        Review review    = new Review();
        HappinessEvent.Group group  = eventData.GetGroup(info.group, out review.eventIndex);
        review.monsterIndex = info.monster.index;
        review.denominator  = group.expected;

        HappinessEvent.Event ev = null;
        HappinessEvent.Group eventGroup = null;

        // info.events needs at least one entry; otherwise ev stays null and the title step below
        // dereferences it.
        foreach(string evEvent in info.events)
        {
            HappinessEvent.Group _group;
            HappinessEvent.Event _event = group.GetEvent(evEvent, out _group);

            if(ev == null)
            {
                ev = _event;
                eventGroup = _group;
            }
            review.numerator += _event.value;
        }

        //Overriding title for special cases.
        if(string.IsNullOrEmpty(ev.overrideTitle))
        {
            review.title    = string.Format(Utils.Localize(group.title), info.monster.name);
        }
        else
        {
            review.title    = string.Format(Utils.Localize(ev.overrideTitle), info.monster.name);
        }

        int randIndex       = UnityEngine.Random.Range(0, ev.commentIndices.Length);    
        review.commentIndex = ev.commentIndices[randIndex];
        review.comment      = Utils.Localize(eventGroup.comments[review.commentIndex]);
        // The face is picked before the negative fix-up below, so a negative score maps to the
        // lowest face.
        info.face           = GetFace((float)review.numerator / (float)review.denominator );
        
        // A negative score is moved into the denominator, so -2 out of 5 becomes 0 out of 7.
        if(review.numerator < 0)
        {
            review.denominator  -= review.numerator;
            review.numerator    = 0;
        }

        if(history.Count == MAX_HISTORY)
        {
            history.RemoveFirst();
        }
        history.AddLast(review);

        State old = state;
        // Read for its side effect of recomputing state from the updated history.
        float newPercent = Percent;

        // The progress display is refreshed only when the caller runs onComplete, not here.
        info.onComplete = Refresh;

        // Only a change into Medium schedules the AverageHappiness broadcast, 0.1 s later, through
        // Invoke by method name.
        if(state == State.Medium && state != old )
        {
            Invoke("DoTutorial", 0.1f);
        }

        // Saves on every event, so the stored string matches the history after each change.
        Save();
    }

    void DoTutorial()
    {
        Messenger.Broadcast("AverageHappiness");
    }

    public void Refresh()
    {
        SetProgress(Percent);
    }


    /// <summary>
    /// The face and the dollar stacks come from state as Percent last set it, not from val; val
    /// only moves the sliders.
    /// </summary>
    private void SetProgress(float val)
    {
        foreach( UISlider bar in progressBars)
        {
            bar.value  = val;
        }

        string spriteName   = "e3";
        int out_maxLevelPixels = 0;

        switch (state)
        {
            case State.Low:
                spriteName  = "e3";
                break;
            case State.Medium:
                spriteName  = "e4";
                out_maxLevelPixels = 1;
                break;
            case State.High:
                spriteName  = "e6";
                out_maxLevelPixels = 2;
                break;
            case State.Max:
                spriteName  = "e6";
                out_maxLevelPixels = 3;
                break;
        }

        // Stacks below the band's count are opaque and the rest are half transparent, so High
        // lights the first two.
        for(int i = 0; i < dollarStacks.Length; i++) {
            dollarStacks[i].SetAlpha (i < out_maxLevelPixels ? 1.0f : 0.5f );
        }
        foreach(UISprite face in faces)
        {
            face.spriteName     = spriteName;  
            face.MakePixelPerfect();
        }
    }


    /// <summary>
    /// Writes the history oldest first in the six-character form that Awake parses. numerator and
    /// eventIndex must stay within 0–15 to fit one hex digit each, and the two indices within 0–99,
    /// or the fixed layout shifts.
    /// </summary>
    private void Save()
    {
        int count       = history.Count;
        StringBuilder sb    = new StringBuilder(count * 6);
        foreach(Review review in history)
        {
            sb.Append(review.numerator.ToString("X"));
            sb.Append(review.eventIndex.ToString("X"));
            sb.Append(review.monsterIndex.ToString("D2"));
            sb.Append(review.commentIndex.ToString("D2"));
        }
        Messenger.Broadcast<string>("Set_HappinessEvents",sb.ToString());
        Messenger.Broadcast("SaveData");
    }
}
