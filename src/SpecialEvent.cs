/*
 * Describes one scheduled event. Begin starts the given RealTimer for duration seconds and
 * announces the event, with End announcing its close when the timer expires. IsSet asks the
 * manager whether this event's bit is set.
 */
using System;

public class SpecialEvent
{
    public DateTimeOffset startTime;
    public DateTimeOffset endTime;
    public int duration;

    public string key;
    public string type;
    public string desc;

    public RealTimer realTimer;

    public void Begin(RealTimer rt, bool inProgress = false)
    {
        realTimer = rt;
        realTimer.Initialize(TimeSpan.FromSeconds(duration), End, startTime.ToString(), false);
        Messenger.Broadcast("BeginSpecialEvent", this, inProgress);
    }

    private void End(RealTimer rt)
    {
        Messenger.Broadcast("EndSpecialEvent", this);
    }

    public bool IsSet()
    {
        return SpecialEventsManager.IsSetEvent(key);
    }
}
