/*
 * Loads special events from server CSV text and tracks which are done in a persisted bit mask, one
 * bit per event in list order. StartNextEvents walks the list, marks expired events done and
 * starts a RealTimer for the first remaining one. Save and Load move the mask through Messenger
 * string storage under maskSaveKey. ParseServer must run before the other methods, since they read
 * events.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DisableLogging;
using UnityEngine;

public class SpecialEventsManager : MonoSingleton<SpecialEventsManager>
{
    /// <summary>
    /// Bit i belongs to events[i], so row order in the CSV must stay the same between sessions for
    /// the saved mask to line up.
    /// </summary>
    private static BitmaskString bitmask;
    private static List<SpecialEvent> events;

    public TextAsset csv;
    public string maskSaveKey;

    public void ParseServer(string data)
    {
        var lines = CSVParser.Parse(data);

        events = new List<SpecialEvent>();
        // Row 0 is a header, and parsing stops at the first empty row. Columns are key, type,
        // month, day, year, hour, duration in seconds and description; int.Parse throws on a
        // non-numeric cell.
        for (int i = 1; i < lines.Count && lines[i].Count > 0; i++)
        {
            var line = lines[i];
            var se = new SpecialEvent();

            var tournament = line[1];
            var month = int.Parse(line[2]);
            var day = int.Parse(line[3]);
            var year = int.Parse(line[4]);
            var hour = int.Parse(line[5]);

            se.type = tournament;
            se.key = line[0];
            se.desc = line[7];
            // Start falls on the hour in the device's current UTC offset; e.g. hour 18 with
            // duration 7200 ends at 20:00.
            se.startTime = new DateTimeOffset(year, month, day, hour, 0, 0, DateTimeOffset.Now.Offset);

            se.duration = int.Parse(line[6]);

            se.endTime = se.startTime.AddSeconds(se.duration);

            events.Add(se);
        }
    }

    /// <summary>
    /// Needs bitmask already loaded, as it has no null check. Only the first unset event that is
    /// current or not yet over gets a timer, and the loop stops there.
    /// </summary>
    public static void StartNextEvents()
    {
        string currentEvent = Messenger.Request<string>("Get_CurrentEvent");

        for (int i = 0; i < events.Count; i++)
        {
            SpecialEvent se = events[i];
            var now = DateTimeOffset.Now;
            if (!bitmask.IsSet(i))
            {
                // An ended event is marked done unless it is the one stored as current, which is
                // resumed as in progress instead.
                if (currentEvent != se.key && se.endTime < now)
                {
                    bitmask.Set(i, true);
                }
                else
                {
                    var rt = MonoSingleton<SpecialEventsManager>.Instance.gameObject.AddComponent<RealTimer>();
                    if (se.startTime > now)
                    {
                        // A future event waits for its start before Begin; one already running
                        // begins at once with inProgress true.
                        rt.Initialize(se.startTime - now, t => se.Begin(t));
                    }
                    else
                    {
                        se.Begin(rt, true);
                    }
                    Messenger.Broadcast("Set_CurrentEvent", se.key);
                    break;
                }
            }
        }
        Save();
    }

    public static SpecialEvent GetEvent(string key)
    {
        // Single throws unless exactly one event has the key.
        return events.Single(e => e.key == key);
    }

    public static void SetEvent(string key, bool on)
    {
        if (bitmask == null)
        {
            Load();
        }
        bitmask.Set(GetIndex(key), on);
    }

    public static bool IsSetEvent(string key)
    {
        if (bitmask == null)
        {
            Load();
        }
        return bitmask.IsSet(GetIndex(key));
    }

    public static int GetIndex(string key)
    {
        for (int i = 0; i < events.Count; i++)
        {
            if (events[i].key == key)
            {
                return i;
            }
        }
        // On a missing key it logs and returns 0, so callers act on the first event's bit.
        DisableLogging.Logger.LogError(string.Format("SpecialEventsManager::GetIndex could not find key {0}", key));
        return 0;
    }

    public static void ScheduleLocalNotifications()
    {
        // Schedules for the first unset event that has not ended, then stops; e.g. a start in 2 h
        // and an end in 26 h give 7200 s and 90000 s, so the end notice comes one hour early.
        foreach (var e in events.Where(ev => !ev.IsSet()))
        {
            if (e.endTime > DateTimeOffset.Now)
            {
                var startSeconds = e.startTime - DateTimeOffset.Now;
                var endSeconds = e.endTime - DateTimeOffset.Now;
                Messenger.Request<int, string, float, bool>("ScheduleLocalNotification", Utils.Localize("NotificationSpecialEventStart_"+e.type), (float)startSeconds.TotalSeconds, true);
                Messenger.Request<int, string, float, bool>("ScheduleLocalNotification", Utils.Localize("NotificationSpecialEventEnd_"+e.type), (float)endSeconds.TotalSeconds - (60*60), true);
                break;
            }
        }
    }

    public static void Save()
    {
        Messenger.Broadcast("SetString", MonoSingleton<SpecialEventsManager>.Instance.maskSaveKey, bitmask.Text);
        Messenger.Broadcast("SaveData");
    }

    public static void Load()
    {
        var value = Messenger.Request<string, string>("GetString", MonoSingleton<SpecialEventsManager>.Instance.maskSaveKey);
        if (!string.IsNullOrEmpty(value))
        {
            bitmask = new BitmaskString(value);
        }
        else
        {
            // With nothing saved, a fresh mask sized to the event count is created and stored at
            // once.
            bitmask = new BitmaskString(events.Count);
            Save();
        }
    }
}
