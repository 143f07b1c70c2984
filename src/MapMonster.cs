/*
 * Moves a monster between MapLocations. TravelTo records the destination and draws a curved
 * Vectrosity path, using a route across the map edge when that is shorter. The monster walks along
 * the path, then shrinks into a location marker while a RealTimer counts down. Progress is saved
 * under saveKey as a comma-separated string: location index, timer stamp, duration and
 * '|'-separated visited indices. Load replays that string one frame after Start, redrawing past
 * paths and resuming a running timer. Subclasses supply TargetTravelTime and can override Init,
 * StartTimer, EndTravel, Collect and Accelerate. All instances share one static notification key.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using DG.Tweening;
using TMPro;
using Vectrosity;

public class MapMonster : MonoBehaviour
{
    public enum TravelState
    {
        Idle,
        Travelling,
        Investigating,
        Finished,
    }

    /// <summary>
    /// −1 means nothing is scheduled. Because the key is static, scheduling for any monster cancels
    /// the previous notification.
    /// </summary>
    public static int NotifKey = -1;
    
    const float DROP_TIME = 2.0f;
    /// <summary>
    /// The walk always lasts this many seconds, whatever the path length. DROP_TIME and DROP_DIST
    /// drive the bounce-in tween.
    /// </summary>
    const float TRAVEL_TIME = 2.0f;
    const float DROP_DIST = 5.0f;
    const float LINE_WIDTH = .1f;

    /// <summary>
    /// Loaded once by the first Awake and shared by all instances.
    /// </summary>
    private static Texture dotsTexture;
    private static Texture lineTexture;
    static Camera mainCam;
    static Camera secondaryCam;

    // Shared
    public string saveKey;
    public string monsterKey;

    // Spine
    public BoxCollider2D collider;
    public SkeletonAnimation anim;
    
    // Marker
    public GameObject marker;
    public TextMeshPro markerTitle;
    
    // Callout
    public GameObject callout;

    // Logic
    protected RealTimer realTimer;
    protected MapLocation currentLocation;
    protected bool travelling;
    /// <summary>
    /// Location indices in visit order. On Load, each consecutive pair is redrawn as a path.
    /// </summary>
    protected List<int> visited;
    protected TravelState travelState;

    // Properties
    public virtual int TargetTravelTime
    {
        get
        {
            return 0;
        }
    }

    // Lines
    private int lineCount;

    protected virtual void Awake()
    {
        // Init vars
        realTimer = GetComponent<RealTimer>();
        visited = new List<int>();
        if (collider != null)
        {
            collider.enabled = false;
        }

        if (dotsTexture == null)
        {
            dotsTexture = Resources.Load<Texture>("travelDot");
        }
        
        if (lineTexture == null)
        {
            lineTexture = Resources.Load<Texture>("travelLine");
        }

        if (mainCam == null)
        {
            mainCam = Camera.main;
            secondaryCam = GameObject.Find("SecondaryCam").GetComponent<Camera>();
        }
    }

    protected virtual IEnumerator Start()
    {
        // Load waits one frame.
        yield return null;
        SetAnimation("idle", true);
        Load();
    }

    /// <summary>
    /// For location 3, a running timer with stamp S, duration 00:10:00 and visited 1,3, this writes
    /// "3,S,00:10:00,1|3".
    /// </summary>
    protected void Save()
    {
        System.Text.StringBuilder sb = new StringBuilder();

        // append current location
        sb.Append(currentLocation != null ? currentLocation.Data.index.ToString() : string.Empty);
        sb.Append(',');

        // append travel state
        sb.Append(travelling ? realTimer.TimeStamp : string.Empty);
        sb.Append(',');

        // append duration
        sb.Append(realTimer.Duration.ToString());
        sb.Append(',');

        // append visited
        foreach (var v in visited)
        {
            sb.Append(v.ToString());
            sb.Append('|');
        }
        // Removes the trailing '|'. When visited is empty it removes the last ',' instead, leaving
        // three fields, which Load detects with split.Length > 3.
        sb.Length -= 1;

        // Set and save
        Messenger.Broadcast("SetString", saveKey, sb.ToString());
        Messenger.Broadcast("SaveData");
    }

    private void Load()
    {
        var data = Messenger.Request<string, string>("GetString", saveKey);
        if (!string.IsNullOrEmpty(data))
        {
            var split = data.Split(',');

            int idx = 0;

            // Load current location
            int locationIndex = -1;
            Int32.TryParse(split[idx], out locationIndex);
            // Loads a location only for an index inside the LocationData database.
            if (locationIndex > -1 && locationIndex < DatabaseAsset<LocationData>.Size)
            {
                currentLocation = MapLocation.Get(DatabaseAsset<LocationData>.Get(locationIndex));
            }
            // Unity's object truth test: a missing location hides the monster.
            if (currentLocation)
            {
                transform.position = GetCountryPosition(currentLocation);
            }
            else
            {
                gameObject.SetActive(false);
            }
            idx++;

            // Load travel state
            var loadTimeStamp = split[idx];
            idx++;
            var loadDuration = split[idx];
            // The timer resumes only if a timestamp was saved and the location is known. Passing
            // the saved stamp keeps the original start time.
            if (!string.IsNullOrEmpty(loadTimeStamp) && currentLocation)
            {
                // Parses the text written by TimeSpan.ToString in Save.
                var duration = TimeSpan.Parse(loadDuration);
                StartTimer(duration, loadTimeStamp);

                marker.SetActive(true);
                markerTitle.gameObject.SetActive(true);
                markerTitle.text = Utils.Localize(currentLocation.Data.title);
                anim.gameObject.SetActive(false);

                travelling = true;
            }
            idx++;

            // Load past visited locations
            if (split.Length > 3)
            {
                int i = 0;
                var visitedString = split[idx].Split('|');
                foreach (var v in visitedString)
                {
                    if (Int32.TryParse(v, out i))
                    {
                        visited.Add(i);
                    }
                }

                if (visited.Count > 0)
                {
                    // Starts at k = 1 to pair each stop with the one before it. These redrawn
                    // paths are not animated.
                    for (int k = 1; k < visited.Count; k++)
                    {
                        var start  = MapLocation.Get(DatabaseAsset<LocationData>.Get(visited[k - 1])).transform;
                        var end = MapLocation.Get(DatabaseAsset<LocationData>.Get(visited[k])).transform;

                        DrawTravelPath(start, end);
                    }
                }
            }

            // Rewrites the save in the current format.
            Save();
        }
        else
        {
            gameObject.SetActive(false);
        }
        
        // Runs whether or not saved data existed.
        Init();
    }

    protected virtual void Init() { }

    /// <summary>
    /// _target is the key handed to MapLocation.Get.
    /// </summary>
    public virtual void TravelTo(string _target)
    {
        // Set Current Location
        currentLocation = MapLocation.Get(_target);
        visited.Add(currentLocation.Data.index);

        // Move to Hotel
        if (!gameObject.activeSelf)
        {
            gameObject.SetActive(true);
            if (MapManager.locationFound)
            {
                transform.position = MapManager.HotelLocation;
            }
            else
            {
                transform.position = currentLocation.transform.position - new Vector3(-4.0f, 0.0f, 0.0f);
                anim.skeleton.A = 0;
                DOTween.To(() => anim.skeleton.A, (float a) => anim.skeleton.A = a, 1f, .5f);
            }
        }

        // Draws an animated path from wherever the monster stands now.
        DrawTravelPath(transform, currentLocation.transform, true);
        StartTimer(TimeSpan.FromSeconds(TargetTravelTime));
        travelling = true;
        Save();
        travelState = TravelState.Travelling;
    }

    /// <summary>
    /// Raises the monster DROP_DIST up, then bounce-tweens it back over DROP_TIME while its scale
    /// eases from 2 to 1. ArriveAtDestination runs when the scale tween completes.
    /// </summary>
    private void DropOnCountry()
    {
        SetAnimation("idle", true);
        var pos = transform.localPosition;
        pos.y += DROP_DIST;
        transform.localPosition = pos;
        pos.y -= DROP_DIST;
        DOTween.To(() => transform.localPosition, (Vector3 p)=> transform.localPosition = p, pos, DROP_TIME).SetEase(Ease.OutBounce);
        anim.transform.localScale = Vector3.one * 2;
        DOTween.To(() => anim.transform.localScale, (Vector3 p) => anim.transform.localScale = p, Vector3.one, DROP_TIME).SetEase(Ease.OutBounce).OnComplete(() => ArriveAtDestination());
        Messenger.Broadcast("MapMonsterFallDownSFX");
    }
    
    protected virtual void StartTimer(TimeSpan duration, string timeStamp = null)
    {
        realTimer.Initialize(duration, EndTravel, timeStamp, false);
        // Any earlier notification is cancelled before one is scheduled for the new remaining
        // time.
        UnscheduleLocalNotification();
        ScheduleLocalNotification();
    }

    protected virtual void EndTravel(RealTimer rt)
    {
        marker.gameObject.SetActive(false);
        markerTitle.gameObject.SetActive(false);
        
        anim.gameObject.SetActive(true);
        anim.transform.localScale = Vector3.one;
    }

    protected void UnscheduleLocalNotification()
    {
        if (NotifKey >= 0)
        {
            Messenger.Broadcast<int>("UnscheduleLocalNotification", NotifKey);
        }
        // Reset even when nothing was scheduled.
        NotifKey = -1;
    }

    protected virtual void ScheduleLocalNotification()
    {
        // The returned key is kept so a later start or Accelerate can cancel this notification.
        NotifKey = Messenger.Request<int, string, float, bool>("ScheduleLocalNotification", Utils.Localize("NotificationTravelComplete"), (float)realTimer.Remaining.TotalSeconds, false);
    }

    protected virtual void Collect()
    {
        travelling = false;
    }

    #region Helpers
    private Vector3 GetCountryPosition(MapLocation c)
    {
		// Takes currentLocation's position but keeps the monster's own z.
		Vector3 newPosition = currentLocation.transform.position;
		newPosition.z = this.transform.position.z;
		return newPosition;
    }

    protected void SetAnimation(string animation, bool loop)
    {
        anim.state.ClearTrack(0);
        // Animation names are prefixed with monsterKey; "blue" with "idle" becomes "blue_idle".
        anim.state.SetAnimation(0, string.Format("{0}_{1}", monsterKey, animation), loop);
        anim.skeleton.SetToSetupPose();
    }
    #endregion

    public virtual void TryAccelerate()
    {
        // The popup price comes from the timer. Accelerate runs only through the confirm callback.
        var confirmInfo = new ConfirmInfo()
        {
            hard = realTimer.SpeedUpCost,
            title = Utils.Localize("ConfirmBoost"),
            desc = Utils.Localize("Speed_up_icon"),
            callback = new EventDelegate.Callback(Accelerate),
        };
        Messenger.Broadcast("ConfirmPopup", confirmInfo);
    }

    protected virtual void Accelerate()
    {
        // Cancels the pending notification before finishing the timer.
        UnscheduleLocalNotification();
        realTimer.Finish();
        EndTravel(realTimer);
    }

    /// <summary>
    /// For TRAVEL_TIME seconds, the solid line grows from the start while the dots line is trimmed
    /// from the front, so the dots show what remains. With 200 segments at half time, line.drawEnd
    /// and dots.drawStart are both 100. A duplicate skeleton follows the wrapped line at the same
    /// distance.
    /// </summary>
    private IEnumerator AnimateTravel(VectorLine line, VectorLine dots, VectorLine wrapLine, VectorLine wrapDots)
    {
        Messenger.Broadcast("MapMonsterBeginTravelSFX");
        
        SetAnimation("walking", true);

        float time = 0.0f;
        float dist = 0.0f;

        line.drawStart = 0;
        dots.drawEnd = dots.GetSegmentNumber() - 1;

        SkeletonAnimation duplicate = null;
        if (wrapLine != null && wrapDots != null)
        {
            duplicate = Instantiate(anim);
            duplicate.AnimationName = anim.AnimationName;
            duplicate.skeleton.FlipX = anim.skeleton.FlipX;
            duplicate.transform.parent = transform.parent;
        }

        // Also stops once the vector canvas is gone, for example after SwitchScene.
        while (time <= TRAVEL_TIME && VectorLine.canvas != null)
        {
            var per = time / TRAVEL_TIME;

            line.drawEnd = (int)(line.GetSegmentNumber() * per);
            line.Draw();

            dots.drawStart = line.drawEnd;
            dots.Draw();

            dist = line.GetLength() * per;

            if (wrapLine != null && wrapDots != null)
            {
                wrapLine.drawEnd = line.drawEnd;
                wrapDots.drawStart = dots.drawStart;

                wrapLine.Draw();
                wrapDots.Draw();

                duplicate.transform.position = wrapLine.GetPoint(dist);
                duplicate.transform.localScale = transform.localScale;
                duplicate.transform.SetLocalZ(0.0f);
            }

            Utils.LookAt2D(transform, line.GetPoint(dist));
            transform.position = line.GetPoint(dist);
            transform.SetLocalZ(0.0f);

            time += Time.deltaTime;
            yield return null;
        }

        transform.localRotation = Quaternion.Euler(Vector3.zero);
        ArriveAtDestination();

        // With a wrapped route, the monster jumps to the duplicate, which ends at the real
        // destination, and the duplicate is removed.
        if (duplicate != null)
        {
            transform.position = duplicate.transform.position;
            Destroy(duplicate.gameObject);
        }
    }

    // Assumes start is to the left of end
    private VectorLine DrawCurve(Vector2 start, Vector2 end, Color c, Texture tex, float width)
    {
        // Builds a cubic Bezier. Control points at the quarter and three-quarter marks are pushed
        // sideways by max(0.5, length/5). For (0,0) to (10,0), the cross product gives (0,−10),
        // normalized and scaled to (0,−2). Since end is to the right, it flips to (0,2), giving
        // controls (2.5,2) and (7.5,2).
        Vector2 middlePoint = new Vector2((end.x + start.x) / 2, (end.y + start.y) / 2);

        Vector2 diff = end - start;
        Vector2 dir = Vector3.Cross(diff, Vector3.forward);
        dir.Normalize();

        dir *= Mathf.Max(.5f, diff.magnitude / 5);

        bool rightSide = end.x > start.x;
        if (rightSide)
        {
            dir *= -1;
        }

        Vector2 control1 = new Vector2((middlePoint.x + start.x) / 2, (middlePoint.y + start.y) / 2);
        control1 += dir;

        Vector2 control2 = new Vector2((end.x + middlePoint.x) / 2, (end.y + middlePoint.y) / 2);
        control2 += dir;

        // Point count is max(100, 20 × whole units of length); a length of 10.7 gives 200.
        Vector2[] points = new Vector2[Mathf.Max(100, (int)diff.magnitude * 20)];
        VectorLine curve = new VectorLine(name + "_Line" + lineCount, new List<Vector2>(points), tex, width, LineType.Continuous);
        curve.color = c;
        curve.joins = Joins.Weld;
        curve.AddNormals();
        curve.MakeCurve(start, control1, end, control2);
        curve.Draw();

        lineCount++;

        return curve;
    }

    /// <summary>
    /// Compares the straight distance with the distance to the end shifted by WrapAroundCam.Offset.
    /// The end is shifted by +Offset when start.x &gt; 0, otherwise by −Offset. If the shifted end
    /// is closer, the main line runs to it. A second curve then runs from the oppositely shifted
    /// start to the real end, so the continuation shows on the far edge.
    /// </summary>
    private void DrawTravelPath(Transform start, Transform end, bool animate = false)
    {
        var shortestPath = false;

        var defaultDist = (start.position - end.position).magnitude;
        var curveDist = 0.0f;

        Vector3 wrapped = Vector3.zero;
        Vector3 useWrapped = Vector3.zero;
        VectorLine wrappedLine = null;
        VectorLine wrappedDots = null;

        if (start.position.x > 0)
        {
            wrapped = end.position + WrapAroundCam.Offset;
            curveDist = (start.position - wrapped).magnitude;
            if (curveDist < defaultDist)
            {
                shortestPath = true;
                useWrapped = wrapped;
                wrappedLine = DrawCurve(start.position - WrapAroundCam.Offset, end.position, ColourPalette.lightBlueTitleFill, lineTexture, LINE_WIDTH);
                if (animate)
                {
                    wrappedDots = DrawCurve(start.position - WrapAroundCam.Offset, end.position, ColourPalette.navyBlue, dotsTexture, LINE_WIDTH);
                }
            }
        }

        else if (start.position.x <= 0)
        {
            wrapped = end.position - WrapAroundCam.Offset;
            curveDist = (start.position - wrapped).magnitude;
            if (curveDist < defaultDist)
            {
                shortestPath = true;
                useWrapped = wrapped;
                wrappedLine = DrawCurve(start.position + WrapAroundCam.Offset, end.position, ColourPalette.lightBlueTitleFill, lineTexture, LINE_WIDTH);
                if (animate)
                {
                    wrappedDots = DrawCurve(start.position + WrapAroundCam.Offset, end.position, ColourPalette.yellowTextFill, dotsTexture, LINE_WIDTH);
                }
            }
        }

        if(!shortestPath)
        {
            useWrapped = end.position;
        }

        if(wrappedDots != null)
        {
            // Dot lines repeat their texture instead of stretching it along the whole curve.
            wrappedDots.continuousTexture = false;
            wrappedDots.textureScale = 1;
        }

        VectorLine travelLine = DrawCurve(start.position, useWrapped, ColourPalette.lightBlueTitleFill, lineTexture, LINE_WIDTH);
        travelLine.Draw();

        if (animate)
        {
            // Faces right when the target lies to the right. LookAt2D rotates the start transform,
            // which is this monster when called from TravelTo.
            anim.skeleton.FlipX = start.position.x < useWrapped.x;
            Utils.LookAt2D(start, end);

            VectorLine dots = DrawCurve(start.position, useWrapped, ColourPalette.yellowTextFill, dotsTexture, LINE_WIDTH);

            dots.continuousTexture = false;
            dots.textureScale = 1;
            StartCoroutine(AnimateTravel(travelLine, dots, wrappedLine, wrappedDots));
        }
    }

    protected virtual void ArriveAtDestination()
    {
        // The monster shrinks away in 0.15 s. The marker then grows back to its original scale,
        // captured before it is zeroed. Only after that are the title set, the arrival messages
        // broadcast and the state set to Investigating.
        anim.transform.DOScale(Vector3.zero, .15f).OnComplete(() => {
            marker.SetActive(true);

            var finalScale = marker.transform.localScale;
            marker.transform.localScale = Vector3.zero;
            marker.transform.DOScale(finalScale, .15f).SetDelay(.01f).OnComplete(() => {
                markerTitle.gameObject.SetActive(true);
                markerTitle.text = Utils.Localize(currentLocation.Data.title);
                
                Messenger.Broadcast("ArrivedAtDestination");
                Messenger.Broadcast("OpenAccelerate");

                travelState = TravelState.Investigating;
            });
        });
    }

    public void ShowCallout()
    {
        callout.gameObject.SetActive(true);
        // Every callout tween uses callout as its id, so this kill stops any show, bounce or hide
        // in progress.
        DOTween.Kill(callout);
        callout.transform.localScale = Vector3.zero;
        callout.transform.DOScale(1f, 0.15f).SetId(callout).OnComplete(() => BounceCallout());
    }

    /// <summary>
    /// Waits 2 s, punches 1 unit up, then calls itself again. It loops until a Kill by the callout
    /// id.
    /// </summary>
    private void BounceCallout()
    {
        DOTween.Kill(callout);
        var s = DOTween.Sequence();
        s.SetId(callout);
        s.SetDelay(2.0f);
        s.Append(callout.transform.DOPunchPosition(new Vector3(0f, 1f, 0f), 1, 5, 0));
        s.OnComplete(() => BounceCallout());
    }

    public void HideCallout()
    {
        DOTween.Kill(callout);
        callout.transform.DOScale(0f, 0.15f).SetId(callout).OnComplete(() => {
            callout.gameObject.SetActive(false);
        });
    }
}
