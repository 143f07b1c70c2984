/*
 * Forwards game events received through Messenger to FlurryAnalytics and splits currency changes
 * into earned and spent broadcasts. Awake subscribes the handlers and creates the queue. Start
 * waits each frame until the server connection is authenticated, then sets the account ID as the
 * user ID, starts the session and replays queued events. Until then LogEvent stores events in the
 * queue, while EndTimedEvent drops them. Logged and ended events get the player's level, XP and
 * currency balances appended from SaveManager. Debug builds send and queue nothing.
 */
using System.Collections.Generic;
using NORBERIO;
using NORBERIO.Network;
using Prime31;
using UnityEngine;

public class MonsterAnalytics : MonoBehaviour
{

    public string apiKeyGoogle;
    public string apiKeyIOS;
    /// <summary>
    /// Set only after the session starts; while false, logged events are queued and ended events
    /// are dropped.
    /// </summary>
    bool initialized;
    List<AnalyticEvent> queue;
	// Use this for initialization
	void Awake ()
    {
        Messenger.AddListener<string,Dictionary<string,string>,bool>("LogAnalyticEvent", LogEvent);
        Messenger.AddListener<int>("Mod_SoftCurrency", TrackSoft);
        Messenger.AddListener<int>("Mod_HardCurrency", TrackHard);
        Messenger.AddListener<string,Dictionary<string,string>>("EndAnalyticEvent", EndTimedEvent);

        Messenger.MarkAsPermanent("EndAnalyticEvent");
        Messenger.MarkAsPermanent("LogAnalyticEvent");
        Messenger.MarkAsPermanent("Mod_SoftCurrency");
        Messenger.MarkAsPermanent("Mod_HardCurrency");

        queue = new List<AnalyticEvent>();
	}
    System.Collections.IEnumerator Start()
    {
        // Polled once per frame; the coroutine never continues if authentication never happens.
        while (LGSingleton<LGServerCommunication>.Instance.State != LGServerCommunication.LGServerState.Authenticated)
        {
            yield return null;
        }
        //Flurry pukes if initialized in editor :<
        if (!Debug.isDebugBuild)
        {
            FlurryAnalytics.setUserID(LGSingleton<LGServerCommunication>.Instance.AccountID.ToString());
            FlurryAnalytics.startSession(apiKeyGoogle, false);

            initialized = true;
            LogEvent("SESSION_START", new Dictionary<string, string>(), true);
            ProcessQueued();
        }
    }
    void LogEvent(string evt,Dictionary<string,string> dict, bool timed)
    {
        if (!Debug.isDebugBuild)
        {
            if (initialized)
            {
                // Queued events get these parameters only here, when replayed, so the values
                // reflect the save state at send time rather than when the event was raised.
                AddCommonParameters(ref dict);
                FlurryAnalytics.logEvent(evt, dict, timed);
            }
            else
            {
                queue.Add(new AnalyticEvent { eventName = evt, parameters = dict, isTimed = timed });
            }
        }
    }
    void EndTimedEvent(string evt, Dictionary<string, string> dict)
    {
        if (initialized)
        {
            AddCommonParameters(ref dict);
            FlurryAnalytics.endTimedEvent(evt, dict);
        }
    }
    /// <summary>
    /// Dictionary.Add throws if a key already exists, so callers must not pass Level, XP,
    /// SoftCurrency or HardCurrency themselves, nor reuse a dictionary that was already sent once.
    /// </summary>
    void AddCommonParameters(ref Dictionary<string, string> dict)
    {
        //Common parameters
        SaveManager save = SaveManager.Instance;
        dict.Add("Level", save.Get<int>("Level").ToString());
        dict.Add("XP", save.Get<int>("XP").ToString());
        dict.Add("SoftCurrency", save.Get<int>("SoftCurrency").ToString());
        dict.Add("HardCurrency", save.Get<int>("HardCurrency").ToString());
    }
    void TrackSoft(int amount)
    {
        // Zero counts as spent: amount -30 broadcasts Spent with 30, and 0 broadcasts Spent with
        // 0.
        if (amount > 0)
        {
            Messenger.Broadcast<int>("Mod_SoftCurrencyEarned", amount);
        }
        else
        {
            Messenger.Broadcast<int>("Mod_SoftCurrencySpent", -amount);
        }
    }
    void TrackHard(int amount)
    {
        if (amount > 0)
        {
            Messenger.Broadcast<int>("Mod_HardCurrencyEarned", amount);
        }
        else
        {
            Messenger.Broadcast<int>("Mod_HardCurrencySpent", -amount);
        }
    }
    void OnApplicationPause(bool pause)
    {
        if (!Debug.isDebugBuild)
        {
            // Ending the timed SESSION_START event on pause and starting a new one on resume keeps
            // backgrounded time out of the session duration.
            if (pause)
            {
                EndTimedEvent("SESSION_START", new Dictionary<string, string>());
            }
            else
            {
                LogEvent("SESSION_START", new Dictionary<string, string>(), true);
            }
        }
    }
    struct AnalyticEvent
    {
        public string eventName;
        public Dictionary<string, string> parameters;
        public bool isTimed;
    }
    void ProcessQueued()
    {
        foreach (AnalyticEvent evt in queue)
        {
            LogEvent(evt.eventName, evt.parameters, evt.isTimed);
        }
    }
}
