/*
 * Counts down a wall-clock duration from a stored start time, so progress continues while the game
 * is closed. Elapsed, Remaining and IsComplete are worked out on demand as DateTimeOffset.Now
 * minus startTime. Skips, fast-forward and Cheat all move startTime earlier rather than changing
 * the duration. An Initialize method must run first to set the duration, callbacks and start time.
 * Update then polls each frame; on completion it disables the timer, invokes the callbacks and
 * broadcasts the optional message. The start time can be saved as a timestamp string or as a
 * packed four-character tick string, and each form is restored by its matching initializer.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

public class RealTimer : MonoBehaviour
{
    // A helper for debugging purpose
    public static int skippedHours = 0;

    private const int MAX_TIMERS = 32;

    private TimeSpan duration;
    private bool isActive;

    private RealTimerDelegate callback;
    private string messageOnComplete;

    public DateTimeOffset startTime;

    StringBuilder sb = new StringBuilder();
    private char[] ticksArray = new char[4];

    private float ffSpeed; // Approximate multiplicitave extra speed, 0.1f = 10%, etc.
    /// <summary>
    /// Fraction of the duration, from 0 to 1, up to which Update keeps fast-forwarding; Update
    /// compares it against PercentElapsed.
    /// </summary>
    private float ffTargetPercent;
    private DateTimeOffset boostStartTime;

    public static bool sceneBegan = false;

    private const float MINUTE = 60f;
    private const float HOUR = 60f * 60f;
    private const float DAY = HOUR * 24f;
    private const float WEEK = DAY * 7f;

    /// <summary>
    /// Once Initialize registers Skip for SkipAhead this stays true, so calling Initialize again
    /// does not register Skip a second time.
    /// </summary>
    bool listeningForSkip = false;

    public string MessageOnComplete
    {
        set { messageOnComplete = value; }
    }

    IEnumerator Start()
    {
        yield return new WaitForSeconds(2f);
    }

    /// <summary>
    /// Update skips inactive timers, but startTime is not moved, so elapsed time keeps growing
    /// during the pause. The pause only delays fast-forward and the completion check until the
    /// coroutine reactivates the timer.
    /// </summary>
    public void PauseTimerForTime(float time)
    {
        IsActive = false;
        StartCoroutine(Pause(time));
    }

    IEnumerator Pause(float secs)
    {
        yield return new WaitForSeconds(secs);
        IsActive = true;
    }

    void Skip(int seconds)
    {
        // Skip arrives through a Messenger listener that can outlive this component. Unity's
        // overloaded comparison makes a destroyed component equal null, so this check stops work
        // on a destroyed timer.
        if (this != null)
        {

            if (!IsActive)
            {
                // An inactive timer is cleared instead: FinishDontDisable sets startTime to
                // MinValue, so the rewind below is then bypassed.
                FinishDontDisable();
            }
            if (startTime > DateTimeOffset.MinValue)
            {
                // Moving the start back by the skipped seconds advances Elapsed by the same
                // amount; skipping 3600 makes a timer with 2 hours left show 1 hour. TimerSave
                // goes up the parent chain so an owner can store the new start time, and no
                // receiver is required.
                startTime -= TimeSpan.FromSeconds((double)seconds);
                SendMessageUpwards("TimerSave", SendMessageOptions.DontRequireReceiver);
            }

        }
    }

    RealTimer Init(TimeSpan _duration, RealTimerDelegate cb)
    {
        ffSpeed = 0f;
        ffTargetPercent = 0f;
        duration = _duration;
        // Clearing before adding drops callbacks left from an earlier initialization, so a reused
        // timer calls only cb.
        callback = null;
        callback += cb;
        ffSpeed = 0f;
        isActive = true;
        enabled = true;
        return this;
    }

    public RealTimer Initialize(TimeSpan _duration, RealTimerDelegate cb = null, string timestamp = null, bool listen = true)
    {
        Init(_duration, cb);
        try
        {
            // An empty timestamp starts the timer now. Otherwise DateTimeOffset.Parse reads
            // strings such as those TimeStamp produces, and a string that fails to parse falls
            // back to now with a warning.
            if (String.IsNullOrEmpty(timestamp))
            {
                startTime = DateTimeOffset.Now;
            }
            else
            {
                startTime = DateTimeOffset.Parse(timestamp);
            }
        }
        catch (Exception e)
        {
            DisableLogging.Logger.LogWarning("RealTimer:Initialize Error parsing startTime " + e);
            startTime = DateTimeOffset.Now;
        }

        if (!listeningForSkip && listen)
        {
            Messenger.AddListener<int>("SkipAhead", Skip);
        }

        listeningForSkip = listen;

        return this;
    }

    public RealTimer InitializeFromTicks(TimeSpan _duration, RealTimerDelegate cb, string ticksString)
    {
        Init(_duration, cb);
        if (String.IsNullOrEmpty(ticksString))
        {
            startTime = DateTimeOffset.Now;
        }
        else
        {
            // Reverses the Ticks property: each of the first four characters holds 16 bits, lowest
            // first. Characters with codes 4, 3, 2, 1 give ticks 0x0001000200030004, read with the
            // current local offset.
            long ticks = 0;
            for (int i = 0; i < 4; ++i)
            {
                long val = ticksString[i];
                ticks |= val << ((i * 16) % 64);
            }

            startTime = new DateTimeOffset(ticks, DateTimeOffset.Now.Offset);
        }
        return this;
    }

    public RealTimer InitializeFromTicks(TimeSpan _duration, RealTimerDelegate cb, long ticks)
    {
        Init(_duration, cb);
        // A negative tick count means there is no saved start, so the timer starts now.
        if (ticks < 0)
        {
            startTime = DateTimeOffset.Now;
        }
        else
        {
            startTime = new DateTimeOffset(ticks, DateTimeOffset.Now.Offset);
        }
        return this;
    }

    public TimeSpan Duration
    {
        get { return duration; }
    }

    public void AddCallback(RealTimerDelegate cb)
    {
        callback += cb;
    }

    public void RemoveCallback(RealTimerDelegate cb)
    {
        callback -= cb;
    }

    public bool IsActive
    {
        get { return isActive; }
        set { isActive = value; }
    }

    public TimeSpan Elapsed
    {
        get { return DateTimeOffset.Now - startTime; }
    }

    public TimeSpan Remaining
    {
        get { return duration - Elapsed; }
    }

    public string TimeRemainingString
    {
        get
        {
            return Utils.SecondsToFormattedTime(Remaining);
        }
    }

    public string TimeRemainingStringRichText
    {
        get
        {
            var remaining = Remaining;
            // The shared StringBuilder is cleared on each read, and ToString copies the result
            // out.
            sb.Length = 0;

            // At one hour or more it shows whole hours and minutes, otherwise minutes and seconds.
            // So 2 h 5 m 30 s gives 2h5m and 4 m 30 s gives 4m30s, each unit letter wrapped in a
            // size tag.
            if ((int)remaining.TotalHours > 0)
            {
                sb.AppendFormat("{0}<size=-100>h</size>{1}<size=-100>m</size>", (int)remaining.TotalHours, remaining.Minutes);
            }
            else
            {
                sb.AppendFormat("{0}<size=-100>m</size>{1}<size=-100>s</size>", remaining.Minutes, remaining.Seconds);
            }

            return sb.ToString();
        }
    }

    public float PercentElapsed
    {
        get
        {
            double elapsed = Elapsed.TotalSeconds;
            // Clamped, so an overrun timer reports 1 and a start time in the future reports 0.
            return Mathf.Clamp01((float)(elapsed / duration.TotalSeconds));
        }
    }

    public float FastForwardTargetPercent
    {
        get { return ffTargetPercent; }
    }

    public string TimeStamp
    {
        get { return startTime.ToString(); }
    }

    public string Ticks
    {
        get
        {
            // Packs the 64-bit tick count into four 16-bit characters, lowest bits first, reusing
            // ticksArray; InitializeFromTicks unpacks it.
            long ticks = startTime.Ticks;
            for (int i = 0; i < 4; ++i)
            {
                ticksArray[i] = Convert.ToChar(ticks & 0xFFFF);
                ticks >>= 16;
            }

            return new String(ticksArray);
        }
    }

    public bool IsComplete
    {
        // A remaining time of exactly zero already counts as complete.
        get { return (Remaining.TotalSeconds <= 0d); }
    }

    public string BoostTimeStamp
    {
        get { return boostStartTime.ToString(); }
    }

    public void Reset()
    {
        // Restarts the full duration from now and reactivates the timer; callbacks and
        // fast-forward settings are kept.
        startTime = DateTimeOffset.Now;
        isActive = true;
        enabled = true;
    }

    public void Update()
    {
        // Inactive timers do nothing here, which covers paused timers and those ended by Finish or
        // FinishDontDisable.
        if (IsActive)
        {
            // Fast forward
            if (ffTargetPercent > PercentElapsed)
            {
                // Each frame the start moves back by RealTime.deltaTime times ffSpeed seconds, on
                // top of normal time passing. Elapsed time therefore grows about 1 + ffSpeed times
                // as fast; with ffSpeed 2 it runs about three times real speed until the target
                // percent is passed.
                float t = RealTime.deltaTime * ffSpeed;
                startTime = startTime.Subtract(TimeSpan.FromSeconds(t));
            }

            if (IsComplete)
            {
                // Deactivating and disabling before the callbacks run lets a callback call Reset
                // or an initializer to restart the timer without being switched off again
                // afterwards.
                isActive = false;
                enabled = false;

                if (callback != null)
                    callback(this);

                if (!string.IsNullOrEmpty(messageOnComplete))
                    Messenger.Broadcast(messageOnComplete);
            }
        }
    }

    [ContextMenu("Cheat")]
    public void Cheat()
    {
        // Places the start so that exactly one second remains.
        startTime = DateTimeOffset.Now - duration + TimeSpan.FromSeconds(1d);
    }

    public void Finish()
    {
        IsActive = false;
        enabled = false;
        ffSpeed = 0f;
        // MinValue makes Elapsed huge, so IsComplete is true, and Skip ignores timers at this
        // value.
        startTime = DateTimeOffset.MinValue;
        ffTargetPercent = 0f;
    }

    public void FinishDontDisable()
    {
        // Same as Finish but leaves the component enabled; Update still runs but does nothing
        // while IsActive is false.
        IsActive = false;
        ffSpeed = 0f;
        startTime = DateTimeOffset.MinValue;
        ffTargetPercent = 0f;
    }

    public void FastForwardToPercent(float targetPercent, float speed)
    {
        ffTargetPercent = targetPercent;
        ffSpeed = speed;

        // Takes effect from the next Update; boostStartTime only feeds BoostTimeStamp.
        boostStartTime = DateTimeOffset.Now;
    }

    // Returns ticks in fixed timestep frames.
    public int GetFastForwardedDuration()
    {
        // Without fast-forward this is the whole duration in whole seconds. With it, the result is
        // elapsed seconds scaled by RealTime.deltaTime times (ffSpeed + 1).
        int realTime = (int)Duration.TotalSeconds;
        int fixedFrameTime = realTime;

        if (ffSpeed > 0f)
        {
            realTime = (int)Elapsed.TotalSeconds;
            fixedFrameTime = (int)(realTime * (RealTime.deltaTime * ffSpeed + RealTime.deltaTime));
        }
        return fixedFrameTime;
    }

    /// <summary>
    /// The amount of hard currency that is required to finish this timer
    /// </summary>
    public int SpeedUpCost
    {
        get { return CalculateHardCurrency((int)Remaining.TotalSeconds); }
    }

    /**
     * Formula for calculating HC cost
     * This function is a 2-piece piecewise function that represents 2 straight lines
     * The 2 lines make different slopes and will calculate the cost for speeding
     * up a timer. 
     * 
     * The breakpoint between the 2 will be between 1 minute(60 seconds) and
       1 hour (3600 seconds)
     * 
     **/
    public static int CalculateHardCurrency(int time)
    {

        // At one minute or less, including negative times from overrun timers, the cost stays at
        // the base of 1.
        float cost = 1;

        if (time > MINUTE && time <= HOUR)
        {
            // The segments meet: 1 + 0.00819209 × 3540 is about 30 at one hour. As an example,
            // 1860 seconds gives 1 + 0.00819209 × 1800, about 15.7, floored to 15.
            cost = 0.00819209f * (time - MINUTE) + 1;
        }
        else if (time > HOUR && time <= DAY)
        {
            // 30 + 0.004347826 × 82800 is about 390 at one day. As an example, 7200 seconds gives
            // 30 + 0.004347826 × 3600, about 45.7, floored to 45.
            cost = 0.004347826f * (time - HOUR) + 30;
        }
        else if (time > DAY)
        {
            // Past one day the slope is about half the hourly segment's, starting from 390.
            cost = 0.00214120370370370370370370370370f * (time - DAY) + 390;
        }

        return Mathf.FloorToInt(cost);
    }

}
