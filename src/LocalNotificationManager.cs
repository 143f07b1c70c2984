/*
 * Manages the game's Android local notifications: other code queues reminders by message, and they
 * are only handed to the operating system when the app loses focus or quits. ScheduleNotification
 * records each request in memory with its creation time and scene. ProcessNotifications filters
 * the queue by the player's setting and schedules the survivors. ClearAll runs first on every
 * focus change, quit and level load, cancelling everything already posted and dropping expired
 * entries. The ids sent to the system are saved so a later session can cancel them after a
 * restart.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;
using DisableLogging;

public class LocalNotificationManager : MonoBehaviour
{
    /// <summary>
    /// Consecutive upper bounds in minutes for the Some setting; each pair of neighbours forms one
    /// band, starting from zero.
    /// </summary>
    public int[] timeRanges;
    int badgeCount;
    /// <summary>
    /// Next key to hand out; never reset, so keys are unique for this component's lifetime and
    /// double as system notification ids.
    /// </summary>
    int currKey;
    NotificationSetting setting;
    StringBuilder sb;
    StringBuilder emailBody;
    Dictionary<int, LocalNotification> notifications;
    bool initialized;

    void Awake()
    {
        // Registered as permanent so the handlers stay subscribed across level loads.
        Messenger.AddListener<int, string, float, bool>("ScheduleLocalNotification", new RequestCallback<int, string, float, bool>(ScheduleNotification));
        Messenger.AddListener<int>("UnscheduleLocalNotification", new Callback<int>(UnscheduleNotification));
        Messenger.AddListener<string>("Set_NotificationSetting", new Callback<string>(ChangeSetting));
        Messenger.MarkAsPermanent("ScheduleLocalNotification");
        Messenger.MarkAsPermanent("UnscheduleLocalNotification");
        Messenger.MarkAsPermanent("Set_NotificationSetting");
        notifications = new Dictionary<int, LocalNotification>();
        sb = new StringBuilder();
        emailBody = new StringBuilder();
    }

    IEnumerator Start()
    {
        // The setting request and the saved id list in ClearAll both need the save data, so wait
        // for it.
        while (!Game.SaveLoaded)
        {
            yield return null;
        }

        ChangeSetting(Messenger.Request<string>("Get_NotificationSetting"));
        initialized = true;
        ClearAll();
    }

    void OnLevelWasLoaded(int level)
    {
        ClearAll();

        if (notifications.Any())
        {
            // ToList takes a copy before removing, because UnscheduleNotification changes the
            // dictionary being enumerated; after a load, loadedLevelName is the new scene.
            var scheduledSceneNotifications = notifications.Values.Where(v => v.scene == Application.loadedLevelName).ToList();
            foreach (var notif in scheduledSceneNotifications)
            {
                UnscheduleNotification(notif.id);
            }
        }
    }

    /// <summary>
    /// Returns the key to the requester so it can later unschedule the same entry.
    /// </summary>
    int ScheduleNotification(string text, float seconds, bool alwaysFire = false)
    {
        var key = currKey++;
        notifications.Add(key, new LocalNotification(text, seconds, alwaysFire, key, Application.loadedLevelName)); ;
        return key;
    }

    void UnscheduleNotification(int key)
    {
        notifications.Remove(key);
    }

    void ActuallyScheduleNotification(LocalNotification notification)
    {
        // Callers pass notifications in ascending time order, so badge numbers count up in firing
        // order.
        badgeCount++;
        // Used only for the log line; the actual delay comes from SecondsLeft in milliseconds.
        var fireTime = TimeSpan.FromSeconds(notification.seconds) - (DateTimeOffset.Now - notification.initTime);
        DisableLogging.Logger.Log("Scheduled " + notification.text + " in " + fireTime.ToString() + " - badge: " + badgeCount);
        var builder = new Velnotia.Notifications.NotificationBuilder(notification.id, "Monsters Everywhere", notification.text).setDelay((long)(notification.SecondsLeft * 1000))
            .setAlertOnlyOnce(true)
            .setAutoCancel(true)
            .setRepeating(false)
            .setSound("alert")
            .setSmallIcon("ic_stat_checkin_bell_white")
            .setLargeIcon("ic_launcher")
            .setTicker(notification.text);

        if (Debug.isDebugBuild)
        {
            builder.setNumber(badgeCount);
        }

        Velnotia.Notifications.AndroidNotifications.scheduleNotification(builder.build());

        emailBody.AppendFormat("{0} - badge {1}\n", notification.text, badgeCount);
    }

    void ProcessNotifications()
    {
        emailBody.Length = 0;
        sb.Length = 0;
        badgeCount = 0;
        var nfToSchedule = new List<LocalNotification>();
        switch (setting)
        {
            case NotificationSetting.All:
                // Every notification that has not yet expired.
                nfToSchedule = notifications.Values.Where(n => n.SecondsLeft > 0).OrderBy(n => n.SecondsLeft).ToList();
                break;
            case NotificationSetting.Some:
                var lowerLimit = 0;// minutes
                foreach (var upperLimit in timeRanges) // minutes
                {
                    // Picks the latest-firing notification in each band; with timeRanges {60, 240}
                    // and entries at 10, 50 and 100 minutes, the 50- and 100-minute ones are kept.
                    var ranges = notifications.Values.Where(n => n.SecondsLeft >= lowerLimit * 60 && n.SecondsLeft < upperLimit * 60).OrderBy(n => n.SecondsLeft);
                    if (ranges.Any()) nfToSchedule.Add(ranges.Last());
                    lowerLimit = upperLimit;
                }

                // Always-fire entries are added whatever band they fall in, without duplicates.
                nfToSchedule.AddRange(notifications.Values.Where(n => n.alwaysFire && !nfToSchedule.Contains(n)));
                nfToSchedule = nfToSchedule.OrderBy(n => n.SecondsLeft).ToList();
                break;
            case NotificationSetting.Default:
                // Default schedules only always-fire entries.
                nfToSchedule = notifications.Values.Where(n => n.alwaysFire).OrderBy(n => n.SecondsLeft).ToList();
                break;
        }

        foreach (var notif in nfToSchedule)
        {
            ActuallyScheduleNotification(notif);
            sb.AppendFormat("{0},", notif.id);
        }

        // Drops the trailing comma so the saved list is "3,7" rather than "3,7,".
        if (sb.Length > 0)
            sb.Length--;

        // Persisted so ClearAll can cancel these ids in a later session.
        MonoSingleton<SaveManager>.Instance.Set<string>("NotificationIds", sb.ToString());

        Messenger.Broadcast<string, string>("SendEmail", "Notifications Scheduled", emailBody.ToString());
    }

    void OnApplicationFocus(bool focused)
    {
        if (!initialized) return;

        // Posted notifications are cleared whenever focus changes; they are only rescheduled when
        // focus is lost.
        ClearAll();

        if (!focused)
        {
            ProcessNotifications();
        }
    }

    void OnApplicationQuit()
    {
        if (!initialized) return;

        ClearAll();
        ProcessNotifications();
    }

    void ClearAll()
    {
        badgeCount = 0;
        var ids = MonoSingleton<SaveManager>.Instance.Get<string>("NotificationIds");
        // Unparsable pieces, such as an empty string, are skipped by TryParse.
        var splitIds = ids.Split(',');
        var id = 0;
        foreach (var idStr in splitIds)
        {
            if (int.TryParse(idStr, out id))
            {
                Velnotia.Notifications.AndroidNotifications.cancelNotification(id);
            }
        }

        foreach (var notif in notifications.Values)
        {
            Velnotia.Notifications.AndroidNotifications.cancelNotification(notif.id);
        }

        Velnotia.Notifications.AndroidNotifications.cancelAll();
        Velnotia.Notifications.AndroidNotifications.clearAll();

        if (notifications.Count > 0)
        {
            // Keys are copied first so entries can be removed while scanning; expired entries have
            // already fired.
            var toRemove = notifications.Keys.Where(k => notifications[k].SecondsLeft <= 0).ToList();
            foreach (var key in toRemove) notifications.Remove(key);
        }
    }

    void ChangeSetting(string s)
    {
        DisableLogging.Logger.Log("NOTIFICATIONS SET TO: " + s);
        // Enum.Parse throws on a name that does not match a NotificationSetting value.
        setting = (NotificationSetting)Enum.Parse(typeof(NotificationSetting), s);
        Messenger.Broadcast("SaveData");
    }

    class LocalNotification
    {
        public string text;
        public float seconds;
        public DateTimeOffset initTime;
        public bool alwaysFire;
        public int id;
        public string scene;

        public LocalNotification(string _text, float _seconds, bool _alwaysFire, int _id, string _scene)
        {
            text = _text;
            seconds = _seconds;
            alwaysFire = _alwaysFire;
            id = _id;
            initTime = DateTimeOffset.Now;
            scene = _scene;
        }

        public int SecondsLeft
        {
            get
            {
                var timepast = DateTimeOffset.Now - initTime;
                // Both values are truncated to whole seconds: seconds 90.7 after 30.9 seconds
                // gives 90 - 30 = 60, clamped at zero once past.
                var secondsLeft = (int)seconds - (int)timepast.TotalSeconds;
                return Mathf.Max(secondsLeft, 0);
            }
        }
    }
}
