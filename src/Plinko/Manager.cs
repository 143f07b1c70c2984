/*
 * Runs one round of a Plinko-style board. Start loads the board prefab and scoring values. The
 * player drags to aim a cannon and taps to fire a ball, pegs the ball hits are scored, and the
 * round ends in a rewards window. The private State moves from Launch to Dropped when a ball is
 * fired and back to Launch when a ball is lost and balls remain. It moves to Celebrate once every
 * orange peg is hit, and to GameOver when no balls are left. Peg hits come in through the Ball's
 * hitCallback to OnOrangeHit, which drives the streak, multiplier, pitch and star progress. Static
 * properties keep the chosen board and the play flags across scene loads.
 */
using UnityEngine;
using System.Collections;
using DisableLogging;
using Vectrosity;
using DG.Tweening;
using System.Collections.Generic;
using System.Text;
using System.Linq;
using DarkTonic.MasterAudio;

namespace Plinko {

    public class Manager : MonoBehaviour {

        /// <summary>
        /// Launch allows aiming and firing from the cannon, Dropped means a ball is in play,
        /// Celebrate follows hitting every orange peg, and GameOver follows running out of balls.
        /// </summary>
        private enum State { Launch, Dropped, Celebrate, GameOver, }

        /// <summary>
        /// Pixel distance from the touch start inside which a release still counts as a tap;
        /// OnMouseUpAsButton uses it together with TIME_DEADZONE.
        /// </summary>
        private const float DEADZONE = 40f;
        /// <summary>
        /// Pitch rises by this step on each peg hit. The cap is checked before adding, so the last
        /// step can land on or just past MAX_PITCH.
        /// </summary>
        private const float PITCH_INCREMENT = 0.05f;
        private const float MAX_PITCH = 2.2f;
        /// <summary>
        /// Seconds a press may be held and still count as a tap.
        /// </summary>
        private const float TIME_DEADZONE = 0.3f;

        static ScreenOrientation ogOrientation = ScreenOrientation.LandscapeRight;

        /// <summary>
        /// Static so it outlives the scene; PlayAgain clears it.
        /// </summary>
        private static bool playedFromAd;
        public static bool PlayedFromAd
        {
            get { return playedFromAd; }
            set { playedFromAd = value; }
        }

        private static bool orientationChanged;

        public static bool HasOrientationChanged
        {
            get { return orientationChanged; }
            set { orientationChanged = value; }
        }

        public static ScreenOrientation PreviousOrientation
        {
            get { return ogOrientation; }
        }

        /// <summary>
        /// Names a prefab under Resources/Boards. It is also the key into highScores and the layout
        /// name searched for in boardAsset.
        /// </summary>
        private static string currentBoard = "Board1Layout1";
        public static string CurrentBoard
        {
            get
            {
                return currentBoard;
            }

            set
            {
                currentBoard = value;
            }
        }

        /// <summary>
        /// PlayAgain sets this from the tutorial flag, and GiveRewards reports it to analytics as
        /// "Free" or "Paid".
        /// </summary>
        private static bool isFreePlay;
        public static bool IsFreePlay
        {
            get
            {
                return isFreePlay;
            }

            set
            {
                isFreePlay = value;
            }
        }

        public BoardAsset boardAsset;

        public FloatingText normalPrefab;
        public FloatingText orangePrefab;
        public FloatingText explodePrefab;
        public FloatingText multiplierPrefab;
        public FloatingText captureBonusFloater;
        public SkeletonAnimation hitAnimationPrefab;

        public Transform starTrail;
        public GameObject fireworks;
        public Ball ballPrefab;

        public GameObject ball;
        public GameObject fakeBall;
        public GameObject fakeBucketBall;

        BoardData currentBoardData;

        public tk2dCamera mainCam;

        public Transform barrel;
        public Bucket bottomBucket;
        public Transform cannon;
        public Transform boardAnchor;
        public Transform cannonBallAnchor;

        public SkeletonAnimation cannonAnim;
        public SkeletonAnimation bucketAnim;

        public Collider2D ceilingCollider;

        public Transform ballGrid;

        public GameObject[] cornerObjects;
        public UIButton infoButton;

        public GameObject barrelTapLabel;

        public RewardsWindow rewardsWindow;

        public Texture lineTexture;

        public ArcadeWindow boardInfo;

        public TMPro.TextMeshPro scoreLabel;
        public TMPro.TextMeshPro multiplierLabel;
        public tk2dClippedSprite[] stars;
        public tk2dClippedSprite[] whiteStars;

        #region State Tracking
        /// <summary>
        /// Every Peg found in the scene when Start runs; Reset reactivates all of them.
        /// </summary>
        List<Peg> pegs;

        /// <summary>
        /// Number of orange pegs on the board, used as the divisor for star progress and rewards.
        /// </summary>
        int orangeCount;
        int blueCount;
        
        public float launchForce = 1f;
        public float maxSightLength = 4f;
        public float barrelPower = 10f;
        public float rotationSpeed = 10f;
        public int explodeStreak = 9;
        public float explosionForce = 3f;
        int startingBalls = 3;

        /// <summary>
        /// Streak thresholds in ascending order; reaching index i gives multiplier i + 2, so a
        /// streak of 9 gives x2, 16 gives x3 and 27 gives x4.
        /// </summary>
        int[] multiplierLevels = new int[] { 9, 16, 27 };

        /// <summary>
        /// A set, so an orange peg counts only once toward progress however often HitOrange sees
        /// it.
        /// </summary>
        HashSet<Peg> orangePegsHit;

        State state;
        /// <summary>
        /// Balls not yet fired, including the one loaded in the cannon; Launch decrements it and
        /// bonus balls and BuyBall raise it.
        /// </summary>
        int ballCount;
        Rect startRect;
        VectorLine sight;
        /// <summary>
        /// Sight line points: index 0 is the start, and MakeLine writes the predicted path from
        /// index 1 on.
        /// </summary>
        List<Vector3> points;
        Peg.Type pegType = Peg.Type.Destroy;
        Vector3 cannonTarget;
        float zoom = 1f;
        /// <summary>
        /// True while the ball sits in the bottom bucket's barrel. It switches dragging to moving
        /// the barrel and firing to the upward barrel shot.
        /// </summary>
        bool captured;
        Vector3 barrelDelta;
        Vector3 dragPos;
        Vector3 touchStart;
        StringBuilder sb = new StringBuilder();
        float pitch = 1f;
        float ballMass;
        float ballRadius;
        int streak;
        bool inTutorial;
        /// <summary>
        /// Reset in ReturnBall; the second and later orange hits within one drop each grant a bonus
        /// ball.
        /// </summary>
        int orangeHitThisDrop;
        /// <summary>
        /// Set when the barrel was dragged, so the release fires even though it exceeded the tap
        /// deadzone.
        /// </summary>
        bool capturedDragging;
        float holdTime;
        /// <summary>
        /// Ball icons taken from ballGrid in reverse child order.
        /// </summary>
        List<FakeBall> ballCounter;
        bool ballKilled;
        #endregion

        /// <summary>
        /// Defaults only; Start replaces all three with values from the property store.
        /// </summary>
        int orangePoints = 1000;
        int regularPoints = 100;
        int explodePoints = 500;

        int score;
        int multiplier = 1;
        int bestScore;
        int coins;
        /// <summary>
        /// Best star count (0 to 3) per board name, parsed from and written back to the arcade
        /// score string.
        /// </summary>
        Dictionary<string, int> highScores = new Dictionary<string, int>();
        List<int> scoreLevels;
        bool surpassedHighScore;

        bool canLaunch = true;
        bool boughtExtraBall;

        /// <summary>
        /// White-star flash tweens; KillRunningTweens stops and clears them so a new flash does not
        /// overlap an old one.
        /// </summary>
        List<Tween> runningTweens;

        #region Public Methods

        /// <summary>
        /// Runs as a coroutine. The 0.2 second wait comes after the board is instantiated, so the
        /// peg search and ball counter setup happen after the wait.
        /// </summary>
        IEnumerator Start() {

            startingBalls = Messenger.Request<int,string>("GetIntProperty", "PlinkoStartingBalls");

            GameObject prefab = Resources.Load<GameObject>(string.Format("Boards/{0}", CurrentBoard));
            GameObject board = GameObject.Instantiate(prefab);
            board.transform.parent = boardAnchor;
            board.transform.localPosition = Vector3.zero;
            // Get the scoring system first and set the variables
            orangePoints = Messenger.Request<int,string>("GetIntProperty", "PegOrange");
            regularPoints = Messenger.Request<int, string>("GetIntProperty", "PegRegular");
            explodePoints = Messenger.Request<int, string>("GetIntProperty", "PegExploded");

            // Picks the first BoardData whose layout list contains the current layout name; if
            // none matches, it warns and falls back to the first board.
            var v = boardAsset.boards.Where(b => b.boardLayouts.Contains(CurrentBoard));
            if (v.Any())
            {
                currentBoardData = v.FirstOrDefault();
            }
            else
            {
                DisableLogging.Logger.LogWarning(CurrentBoard + " is not assigned to any board. Prizes will be arbitrary");
                currentBoardData = boardAsset.boards[0];
            }
            // Get any scoreLevels
            scoreLevels = new List<int>();
            // Null rewards and rewards without a positive scoreTier are skipped.
            foreach(Reward reward in currentBoardData.rewards)
            {
                if(reward != null && reward.scoreTier > 0)
                {
                    scoreLevels.Add(reward.scoreTier);
                }
            }
            yield return new WaitForSeconds(0.2f);
            ballCount = startingBalls;
            state = State.Launch;
            ballCounter = new List<FakeBall>();
            // Iterates children last to first, so ballCounter[0] is ballGrid's last child.
            for(int i = ballGrid.childCount - 1; i >= 0; --i)
            {
                ballCounter.Add(ballGrid.GetChild(i).GetComponent<FakeBall>());
            }
            RefreshBallCount();
            pegs = new List<Peg>(FindObjectsOfType<Peg>());
            orangeCount = pegs.Count(p => p.orange);

            // Locks the device to portrait for the board; Back restores landscape.
            bool rotBool = false;
            Screen.autorotateToLandscapeRight = rotBool;
            Screen.autorotateToLandscapeLeft = rotBool;
            rotBool = true;
            Screen.autorotateToPortraitUpsideDown = rotBool;
            Screen.autorotateToPortrait = rotBool;
            Screen.orientation = ScreenOrientation.Portrait;
            Messenger.Broadcast("SetAutoRotation");

            orangePegsHit = new HashSet<Peg>();
            // Holds the start point, one placeholder and 40 more, 42 entries in all, which covers
            // MakeLine's 30 steps.
            points = new List<Vector3>() { cannon.position, Vector3.zero };
            for (int i = 0; i < 40; ++i)
            {
                points.Add(Vector3.zero);
            }
            sight = new VectorLine("Sight", points, lineTexture, 6f);
            sight.color = new Color32(10, 100, 138, 255);
            sight.layer = LayerMask.NameToLayer("Default");
            // Drawing begins at the third point rather than at the cannon position.
            sight.drawStart = 2;

            ballMass = ball.GetComponent<Rigidbody2D>().mass;
            ballRadius = ball.GetComponent<CircleCollider2D>().radius;

            // This local named sb is the Ball component and hides the StringBuilder field of the
            // same name inside Start.
            Ball sb = ball.GetComponent<Ball>();
            sb.killCallback += OnKillBall;
            sb.hitCallback += OnOrangeHit;
            // The bucket calls Capture when the ball lands in it.
            bottomBucket.callback = Capture;
            cannonTarget = cannon.position + Vector3.down;

            // Pools must exist before ScorePeg and HitOrange call Spawn.
            normalPrefab.CreatePool();
            orangePrefab.CreatePool();
            explodePrefab.CreatePool();
            hitAnimationPrefab.CreatePool();
            starTrail.CreatePool();
            runningTweens = new List<Tween>();
            //Make a High score table per board;
            string scoreData = Messenger.Request<string>("Get_ArcadeScores");
            if (!string.IsNullOrEmpty(scoreData))
            {
                var scores = scoreData.Split(',');
                foreach (var item in scores)
                {
                    var result = item.Split('|');
                    string key = result[0];
                    int value = int.Parse(result[1]);
                    if(value > 3)
                        value = 0;
                    this.highScores.Add(key, value);
                }
            }
            // bestScore stays 0 when this board has no stored entry.
            if (highScores.ContainsKey(CurrentBoard))
            {
                bestScore = highScores[CurrentBoard];
            }

            Messenger.Broadcast<string, string, Transform, float>("DGMChangeSong", DynamicMusicController.DEFAULT_PLAYLIST, "daytime_intense1", gameObject.transform, 0f);
            scoreLabel.text = "0";
            EventDelegate.Add(boardInfo.closeButton.onClick, HideInfo);
            Messenger.AddListener("ResetPlinkoFromAd", Reset);

            // GiveRewards removes this listener and Reset adds it again, so cancelling a confirm
            // leads to rewards only during a round.
            Messenger.AddListener("CancelConfirm", CancelConfirm);
        }

        /// <summary>
        /// Enables the collider that receives the OnMouse* events, hides the board info window and
        /// draws the aim line.
        /// </summary>
        public void Play()
        {
            GetComponent<Collider>().enabled = true;
            boardInfo.gameObject.SetActive(false);
            BeginAim();
        }

        #endregion

        #region Drop Handling

        /// <summary>
        /// Draws the initial aim line and turns the ceiling collider off while aiming; Launch turns
        /// it back on.
        /// </summary>
        void BeginAim()
        {
            MakeLine(cannon.position, -cannon.up, launchForce);
            ceilingCollider.enabled = false;
        }

        /// <summary>
        /// Shows the first ballCount - slot icons. With the default slot of 1, the loaded ball is
        /// not shown: ballCount 3 shows icons 0 and 1. HitOrange passes 0 while a ball is in flight
        /// so every remaining ball shows.
        /// </summary>
        void RefreshBallCount(int slot = 1)
        {
            for(int i = 0; i < ballCounter.Count; ++i)
            {
                ballCounter[i].gameObject.SetActive(i < ballCount - slot);
            }
        }

        /// <summary>
        /// Besides gating firing, this puts the round into tutorial mode. That mode suppresses the
        /// celebration and the extra-ball offer, refills balls when they run out, and takes rewards
        /// from the tutorial board.
        /// </summary>
        void EnableLaunch(bool enable)
        {
            canLaunch = enable;
            inTutorial = true;
        }

        /// <summary>
        /// Predicts the ball path as a projectile. The impulse divided by the mass gives the launch
        /// velocity, and each step adds half of gravity times t squared. For example, direction
        /// (0,-1), force 1 and mass 0.5 give a velocity of -2, so at step 10 (t = 0.15) the drop is
        /// -0.3 + 0.5 * g * 0.0225. Each segment is circle-cast with the ball radius. The line
        /// stops at the first hit, at 30 steps, or once its length passes maxSightLength.
        /// </summary>
        void MakeLine(Vector3 start, Vector3 dir, float _force)
        {
            Vector2 forces = new Vector2(dir.x, dir.y) * _force;
            forces /= ballMass;
            float dT = 0.015f;
            points[0] = start;
            float length = 0f;
            int outT = 0;
            for (int t = 0; t < 30; ++t)
            {
                float delT = t * dT;
                float p = forces.x * delT;
                
                float q = (forces.y * delT) + 0.5f * Physics2D.gravity.y * Mathf.Pow(delT, 2f);
                Vector3 nextPos = start + new Vector3(p, q, 0f);
                // outT runs one ahead of t, so point t + 1 is written on step t, and points[t]
                // read below is the previous step's position.
                ++outT;
                if (t > 0)
                {
                    Vector3 prevPos = points[t];
                    Vector3 dif = nextPos - prevPos;
                    float dist = dif.magnitude;

                    length += dist;
                    RaycastHit2D hit = Physics2D.CircleCast(prevPos, ballRadius, dif, dist);
                    if (hit)
                    {
                        try
                        {
                            // Ends the line where the path segment crosses the horizontal through
                            // the hit point; if the helper throws, the unclipped step position is
                            // used.
                            Vector2 intersect = Utils.LineIntersectionPoint(prevPos, nextPos, hit.point, new Vector2(nextPos.x, hit.point.y));
                            points[outT] = intersect;
                        }
                        catch (System.Exception)
                        {
                            points[outT] = nextPos;
                        }
                        break;
                    }
                    else
                    {
                        if (length > maxSightLength)
                        {
                            points[outT] = nextPos;
                            break;
                        }
                    }
                }
                points[outT] = nextPos;
            }
            // Sets how far along the filled points the line is drawn.
            sight.drawEnd = outT > 0 ? outT - 1 : 0;
            sight.active = true;
            sight.Draw3D();
        }

        /// <summary>
        /// Velocity is zeroed before the impulse so no leftover motion adds to the shot, which
        /// travels along the cannon's negative up axis.
        /// </summary>
        void FireBall(GameObject _ball, float forceFactor = 1f)
        {
            Rigidbody2D body = _ball.GetComponent<Rigidbody2D>();
            body.velocity = Vector2.zero;
            _ball.SetActive(true);

            Vector3 dir = -cannon.up;
            body.AddForce(new Vector2(dir.x, dir.y) * launchForce * forceFactor, ForceMode2D.Impulse);
        }

        /// <summary>
        /// Puts the real ball back under the cannon anchor, hidden behind the fake ball. It also
        /// clears the per-drop streak, pitch and orange count so the next drop starts at x1.
        /// </summary>
        void ReturnBall()
        {
            ball.transform.parent = cannonBallAnchor;
            ball.transform.localPosition = Vector3.zero;
            ball.SetActive(false);
            fakeBall.SetActive(true);
            ResetPitch();
            cannonAnim.AnimationName = "idle";
            orangeHitThisDrop = 0;
        }

        /// <summary>
        /// Resetting streak here drops the multiplier back to 1 in RefreshMultiplier, which also
        /// hides its label and restores the plain ball sprite.
        /// </summary>
        void ResetPitch()
        {
            pitch = 1;
            streak = 0;
            ball.GetComponent<Ball>().ResetTrail();
            RefreshMultiplier();
            RefreshBallCount();
            UpdateBallSprite();
        }

        /// <summary>
        /// Restores a full round: pegs, counters, ball icons, the bucket, UI, score, stars and the
        /// cached best score.
        /// </summary>
        public void Reset()
        {
            // Clear all pegs
            foreach (var peg in pegs)
            {
                peg.gameObject.SetActive(true);
                peg.GetComponent<Collider2D>().enabled = true;
            }
            orangePegsHit.Clear();
            sb.Length = 0;
            blueCount = 0;
            ballCount = startingBalls;
            foreach (var ballDisplay in ballCounter)
                ballDisplay.Reset();
            RefreshBallCount(1);
            state = State.Launch;
            ReturnBall();
            if (captured)
            {
                bottomBucket.Oscillate();
                ClearBucket();
            }
            canLaunch = true;
            captured = false;
            bottomBucket.GetComponent<BoxCollider2D>().enabled = true;
            barrelTapLabel.SetActive(false);
            BeginAim();
            if(rewardsWindow.gameObject.activeInHierarchy)
            {
                Messenger.Broadcast<float, float, System.Action>("DGFadeVolume", 1f, 3f, null);
            }
            rewardsWindow.fillRoutine = null;
            foreach (var obj in cornerObjects)
            {
                obj.SetActive(true);
            }
            infoButton.isEnabled = true;
            ResetPitch();
            // Sets score to 0 and then adds 0, which refreshes the label; the multiplier is
            // already 1 after ResetPitch.
            UpdateScore(score = 0);
            coins = 0;
            RefreshMultiplier();
            surpassedHighScore = false;
            inTutorial = false;
            boughtExtraBall = false;
            ballKilled = false;
            foreach (var star in stars)
            {
                star.ClipRect = new Rect(0f, 0f, 0f, 1f);
            }
            // If we have an existing scores update it.
            if (highScores.ContainsKey(CurrentBoard))
            {
                bestScore = highScores[CurrentBoard];
            }
            // Pops one UI layer 0.1 seconds later.
            Invoke("PopShit", 0.1f);
            Messenger.AddListener("CancelConfirm", CancelConfirm);
        }

        private void PopShit()
        {
            UIElement.PopLayer();
        }

        /// <summary>
        /// Outside the tutorial, a free daily play resets at once. Otherwise a confirm popup asks
        /// for the ArcadePlayCost price and resets on confirm.
        /// </summary>
        public void PlayAgain()
        {
            PlayedFromAd = false;
            if (!inTutorial)
            {
                if (Messenger.Request<bool>("HasFreeDailyPlay"))
                {
                    Reset();
                }
                else
                {
                    int cost = Messenger.Request<int,string>("GetIntProperty", "ArcadePlayCost");
                    Messenger.Broadcast("ConfirmPopup", new ConfirmInfo
                    {
                        hard = cost,
                        title = Utils.Localize("RoomArcade"),
                        desc = Utils.Localize("BuyPlay"),
                        icon = "Icon_arcade",
                        callback = Reset
                    });
                }
            }
            IsFreePlay = inTutorial;
        }

        /// <summary>
        /// Checks thresholds from highest to lowest and takes the first one met. For example, a
        /// streak of 20 fails 27, meets 16 (index 1) and gives x3. Only a change in multiplier
        /// plays the sound, swaps the sprite, activates effect i and, outside Celebrate, makes the
        /// ball explode.
        /// </summary>
        void RefreshMultiplier()
        {
            int lastMult = multiplier;
            multiplier = 1;
            // reverse order
            for(int i = multiplierLevels.Length - 1; i >= 0; i--)
            {
                if(streak >= multiplierLevels[i])
                {
                    multiplier = i + 2;
                    multiplierLabel.text = string.Format("x{0}", multiplier);
                    multiplierLabel.gameObject.SetActive(true);
                    if(multiplier != lastMult)
                    {
                        Messenger.Broadcast(string.Format("SfxMultiplier{0}x", multiplier));
                        UpdateBallSprite();
                        var sBall = ball.GetComponent<Ball>();
                        sBall.ActivateEffect(i);
                        if (state != State.Celebrate)
                            sBall.Explode(OnOrangeHit);
                    }
                    return;
                }
            }
            multiplierLabel.gameObject.SetActive(false);
        }

        private void ClearBucket()
        {
            fakeBucketBall.SetActive(false);
            barrelTapLabel.SetActive(false);
        }

        /// <summary>
        /// Firing from the bucket barrel costs no ball and works whatever the state. Otherwise a
        /// shot happens only in Launch, uses one ball and moves to Dropped. In Dropped with no
        /// capture, nothing is fired.
        /// </summary>
        public void Launch()
        {
            if (state == State.GameOver || state == State.Celebrate || ball == null)
                return;
            ball.transform.parent = boardAnchor.parent;
            ceilingCollider.enabled = true;
            if (captured)
            {
                ball.GetComponent<Rigidbody2D>().velocity = Vector2.zero;
                ball.transform.position = barrel.position;
                ball.SetActive(true);
                ClearBucket();
                Vector2 forces = new Vector2(0, barrelPower);
                ball.GetComponent<Rigidbody2D>().AddForce(forces, ForceMode2D.Impulse);
                captured = false;
                bucketAnim.state.SetAnimation(0, "fire", false);
                bucketAnim.state.AddAnimation(0, "idle", false, 0f);
                Messenger.Broadcast("LaunchBall");
                sight.active = false;
            } else if (state == State.Launch)
            {
                ball.SetActive(true);
                fakeBall.SetActive(false);
                FireBall(ball);
                ballCount--;
                state = State.Dropped;
                sight.active = false;
                cannonAnim.state.SetAnimation(0, "fire", false);
                cannonAnim.state.AddAnimation(0, "idle", false, 0f);
                Messenger.Broadcast("LaunchBall");
            }
        }

        /// <summary>
        /// Reverses the portrait lock from Start and returns to the Hotel scene.
        /// </summary>
        public void Back()
        {
            Messenger.Broadcast("EnableSaving");
            bool pbBool = true;
            Screen.autorotateToLandscapeRight = pbBool;
            Screen.autorotateToLandscapeLeft = pbBool;
            pbBool = false;
            Screen.autorotateToPortraitUpsideDown = pbBool;
            Screen.autorotateToPortrait = pbBool;
            Screen.orientation = ScreenOrientation.LandscapeLeft;
            Messenger.Broadcast("SetAutoRotation");
            Messenger.Broadcast<string>("SwitchScene", "Hotel");
        }

        #endregion

        #region Input

        /// <summary>
        /// Mouse events reach this object only through its collider, which Play enables.
        /// </summary>
        void OnMouseDown()
        {
            dragPos = Input.mousePosition;
            touchStart = dragPos;
            holdTime = 0f;
            Messenger.Broadcast("CannonDragStart");
        }

        /// <summary>
        /// Rotation is the horizontal drag as a fraction of screen width times rotationSpeed. For
        /// example, 108 px on a 1080 px screen with rotationSpeed 10 turns the cannon 1 degree.
        /// </summary>
        void OnMouseDrag()
        {
            holdTime += Time.deltaTime;
            if (!captured)
            {
                float delta = (Input.mousePosition.x - dragPos.x);
                float deltaFactor = delta / Screen.width;
                float rotAm = deltaFactor * rotationSpeed;
                cannon.Rotate(Vector3.forward * rotAm);
                // Clamp it to 90 degrees either side of straight down
                Vector3 rot = cannon.eulerAngles;
                // eulerAngles runs from 0 to 360, so angles past 180 are clamped to 270–360 and
                // the rest to 0–90, giving 90 degrees either side of angle 0.
                if (rot.z > 180f)
                {
                    rot.z = Mathf.Clamp(rot.z, 270f, 360f);
                }
                else
                {
                    rot.z = Mathf.Clamp(rot.z, 0f, 90f);
                }
                cannon.eulerAngles = rot;
                dragPos = Input.mousePosition;
                if (state == State.Launch)
                {
                    MakeLine(cannon.position, -cannon.up, launchForce);
                }
            } else
            {
                // Move barrel around on the mouse
                Vector3 mpos = mainCam.ScreenCamera.ScreenToWorldPoint(Input.mousePosition);
                Vector3 barrelPos = barrel.parent.position;
                // While captured, the barrel follows the pointer's world x, kept between the
                // bucket's start and end.
                barrelPos.x = Mathf.Clamp(mpos.x, bottomBucket.start.x, bottomBucket.end.x);
                barrel.parent.position = barrelPos;
                capturedDragging = true;
                // Make the line towards the direction that the barrel is facing
                MakeLine(barrel.position, Vector3.up, barrelPower);
            }
        }

        /// <summary>
        /// Fires after a barrel drag or on a short tap (under 40 px and 0.3 s); a longer cannon
        /// drag only aims.
        /// </summary>
        void OnMouseUpAsButton()
        {
            if (canLaunch)
            {
                if (capturedDragging || (((Input.mousePosition - touchStart).magnitude < DEADZONE) && (holdTime < TIME_DEADZONE)))
                {
                    capturedDragging = false;
                    Launch();
                }
            } else
            {
                Messenger.Broadcast("CannonReleased");
            }
        }

        #endregion

        #region Decisions

        void Log(string str)
        {
            sb.Append(str).Append("\n");
        }

        /// <summary>
        /// Applies the current multiplier and returns the amount actually added, as text for the
        /// floater. For example, 100 at x3 adds 300.
        /// </summary>
        string UpdateScore(int add)
        {
            int realAdd = add * multiplier;
            int oldScore = score;
            score += realAdd;
            scoreLabel.text = score.ToString();
            return realAdd.ToString();
        }

        /// <summary>
        /// Ball sprite name gets the multiplier as a suffix above x1, for example plinko_ball3.
        /// </summary>
        void UpdateBallSprite()
        {
            string ballName = multiplier > 1 ? multiplier.ToString() : string.Empty;
            ball.GetComponent<tk2dSprite>().SetSprite(string.Format("plinko_ball{0}", ballName));
        }

        /// <summary>
        /// Picks the hit animation from the peg's colour and type with the multiplier suffix,
        /// scores the points and floats the added amount above the peg. Pegs that are neither
        /// orange nor Explode also add coins, a random amount between the player's level and twice
        /// it.
        /// </summary>
        void ScorePeg(int add, Peg peg, FloatingText prefab)
        {
            var hitAnim = hitAnimationPrefab.Spawn(peg.transform.position);
            hitAnim.Reset();
            hitAnim.AnimationName = null;
            string mul = (multiplier > 1 ? multiplier.ToString() : string.Empty);
            if (peg.orange)
            {
                hitAnim.AnimationName = string.Format("yellow_hit{0}", mul);
            }
            else if (peg.type == Peg.Type.Explode)
            {
                hitAnim.AnimationName = string.Format("red_hit{0}", mul);
            }
            else
            {
                hitAnim.AnimationName = string.Format("blue_hit{0}", mul);
                int coinLevel = Messenger.Request<int>("Get_Level");
                int coinBonus = NGUITools.RandomRange(coinLevel, coinLevel * 2);
                coins += coinBonus;
            }
            var floater = prefab.Spawn<FloatingText>();
            var dScore = UpdateScore(add);
            Vector3 pos = peg.transform.position + (Vector3.up * 0.1f);
            floater.Go(dScore, pos);
            
            hitAnim.Reset();
            // Recycles the pooled animation once its track 0 entry reaches its end time.
            StartCoroutine(DoneHit(hitAnim, hitAnim.state.GetCurrent(0).EndTime));
        }

        IEnumerator DoneHit(SkeletonAnimation anim, float time)
        {
            yield return new WaitForSeconds(time);
            anim.Recycle();
        }

        /// <summary>
        /// Kill(false) stops the tweens without completing them, so their OnComplete callbacks do
        /// not run.
        /// </summary>
        void KillRunningTweens()
        {
            foreach(var tween in runningTweens)
            {
                tween.Kill(false);
            }
            runningTweens.Clear();
        }

        /// <summary>
        /// Records an orange hit, scores it, grants bonus balls, starts the celebration on the last
        /// peg and animates a trail into the star it fills.
        /// </summary>
        void HitOrange(Peg peg)
        {
            orangePegsHit.Add(peg);
            ScorePeg(orangePoints, peg, orangePrefab);
            Messenger.Broadcast("HitYellowPeg");
            orangeHitThisDrop++;
            // The second orange in a drop adds one ball and the third adds another; the label
            // shows how many extra hits this drop has made.
            if(orangeHitThisDrop > 1)
            {
                // Give them a bonus ball
                ballCount++;
                RefreshBallCount(0);
                var multFloater = multiplierPrefab.Spawn<FloatingText>();
                multFloater.Go(string.Format("BONUS BALL x{0}", orangeHitThisDrop - 1), peg.transform.position + (Vector3.up * 0.1f));
                Messenger.Broadcast("SfxMultiplier4x");
            }
            // It was the last orange peg.
            if (orangePegsHit.Count == orangeCount && !inTutorial)
            {
                Messenger.Broadcast("AllOrangeHit");
                StartCoroutine(Celebrate());
                StartCoroutine(ExplodeRemainingBalls());
            }
            // chunk is the number of orange pegs per star, rounded up; 10 pegs over 3 stars gives
            // 4.
            int chunk = 0;
            if (orangeCount % stars.Length == 0)
            {
                chunk = orangeCount / stars.Length;
            } else
            {
                chunk = Mathf.CeilToInt((float)orangeCount / stars.Length);
            }
            bool fullStar = false;
            float progress = (float)orangePegsHit.Count / orangeCount;
            int fillStar = (int)(stars.Length * progress);
            // With 10 pegs and 3 stars, hit 4 gives (int)1.2 = 1, which becomes star 0, full. Hit
            // 5 gives star 1, partial. Hit 10 is not a multiple of 4 but is the last, so it fills
            // star 2.
            if (orangePegsHit.Count % chunk == 0)
            {
                fillStar--;
                fullStar = true;
            } 
            else if (orangePegsHit.Count == orangeCount)
            {
                fillStar = stars.Length - 1;
                fullStar = true;
            }
            var trail = starTrail.Spawn<Transform>(peg.transform.position);
            Tweener trailTween = trail.DOMove(stars[fillStar].transform.position, 1f, false).SetEase(Ease.InOutCubic);
            // Each call captures its own fillStar. A full star fades its white overlay in over 0.5
            // s, then broadcasts EarnStar with a 1-based index, plays particles and punches the
            // scale. A partial star just flashes white in and out.
            if (fullStar)
            {
                trailTween.OnComplete(() => {
                    trail.Recycle<Transform>();
                    KillRunningTweens();
                    whiteStars[fillStar].color = new Color(1f, 1f, 1f, 0f);
                    var white = DOTween.ToAlpha(() => whiteStars[fillStar].color, (Color c) => whiteStars[fillStar].color = c, 1f, 0.5f).SetEase(Ease.OutQuad);
                    runningTweens.Add(white);
                    white.OnComplete(() =>
                    {
                        whiteStars[fillStar].color = new Color(1f, 1f, 1f, 0f);
                        Messenger.Broadcast(string.Format("EarnStar{0}", fillStar + 1));
                        stars[fillStar].GetComponentInChildren<ParticleSystem>().Play();
                        stars[fillStar].transform.DOPunchScale(Vector3.one * 1.1f, 0.15f, 10, 1f);
                        FillStars();
                        KillRunningTweens();
                    });
                });
            }
            else
            {
                trailTween.OnComplete(() => {
                    trail.Recycle<Transform>();
                    KillRunningTweens();
                    whiteStars[fillStar].color = new Color(1f, 1f, 1f, 0f);
                    Tweener t = DOTween.ToAlpha(() => whiteStars[fillStar].color, (Color c) => whiteStars[fillStar].color = c, 1f, 0.1f).SetEase(Ease.OutQuad).SetLoops(2, LoopType.Yoyo).OnComplete(() =>
                        {
                            KillRunningTweens();
                        });

                    runningTweens.Add(t);

                    FillStars();
                });
            }
        }

        /// <summary>
        /// Hits each orange peg still in its Normal state, one every 0.1 s.
        /// </summary>
        IEnumerator Celebrate()
        {
            state = State.Celebrate;
            foreach(Peg p in pegs)
            {
                if(p.orange && p.InState(Peg.State.Normal))
                {
                    p.Hit(i => { HitOrange(i); }, i => { }, hitAnimationPrefab);
                    yield return new WaitForSeconds(0.1f);
                }
            }
        }

        /// <summary>
        /// Explodes the remaining ball icons from the highest index down, 0.2 s apart, using
        /// ballCount as read when it starts.
        /// </summary>
        IEnumerator ExplodeRemainingBalls()
        {
            for(int i = ballCount - 1; i >= 0; --i)
            {
                ballCounter[i].Explode();
                yield return new WaitForSeconds(0.2f);
            }
        }

        /// <summary>
        /// Spreads progress across the stars. For example, 5 of 10 pegs over 3 stars gives 1.5, so
        /// star 0 gets width 1.5, star 1 gets 0.5 and the loop stops.
        /// </summary>
        void FillStars()
        {
            float numHit = orangePegsHit.Count;
            float fillPercent = numHit / orangeCount;
            float toFill = fillPercent * stars.Length;
            for(int i = 0; i < stars.Length; ++i)
            {
                stars[i].ClipRect = new Rect(0f, 0f, toFill, 1f);
                whiteStars[i].ClipRect = new Rect(0f, 0f, toFill, 1f);
                whiteStars[i].color = new Color(1f, 1f, 1f, 0f);
                if(toFill < 1f)
                {
                    break;
                }
                toFill -= 1;
            }
        }

        /// <summary>
        /// Handles every peg the ball hits, not only orange ones; pegs not in their Normal state
        /// are ignored.
        /// </summary>
        void OnOrangeHit(Peg peg)
        {
            if (!peg.InState(Peg.State.Normal))
                return;
            // The streak is raised and the multiplier refreshed before scoring, so this hit
            // already scores at the new multiplier.
            streak++;
            RefreshMultiplier();
            // Peg.Hit gets a scoring callback for the pegs it reports and a push callback that
            // knocks the ball away from peg p with explosionForce.
            peg.Hit(p => { if (p.orange) { HitOrange(p); } else { ScorePeg(explodePoints, p, normalPrefab); } },
                p => {
                    // Push all balls away from the peg
                    var rigid = ball.GetComponent<Rigidbody2D>();
                    var pos = ball.transform.position - p.transform.position;
                    rigid.AddForce(pos.normalized * explosionForce, ForceMode2D.Impulse);
                }, hitAnimationPrefab);
            if (peg.orange)
            {
                HitOrange(peg);
            }
            else if (peg.type == Peg.Type.Explode)
            {
                ScorePeg(explodePoints, peg, explodePrefab);
            }
            else
            {
                ScorePeg(regularPoints, peg, normalPrefab);
                blueCount++;
            }
            if (pitch < MAX_PITCH)
            {
                pitch += PITCH_INCREMENT;
            }
            MasterAudio.PlaySound("PegHit", 1f, pitch, 0f);
        }
        
        /// <summary>
        /// During Celebrate or GameOver the loss is recorded, and nothing more happens while the
        /// fireworks are showing. Otherwise the ball returns to the cannon if balls remain or the
        /// tutorial is running, and the round ends when none are left.
        /// </summary>
        void OnKillBall()
        {
            if(state == State.Celebrate || state == State.GameOver)
            {
                // Ball is already dead, ignore
                ballKilled = true;
                if (fireworks.activeInHierarchy)
                    return;
            }
            if (ballCount > 0 || inTutorial)
            {
                state = State.Launch;
                BeginAim();
                ReturnBall();
                if (inTutorial && ballCount == 0)
                {
                    ballCount = startingBalls;
                    RefreshBallCount();
                }
                Messenger.Broadcast("LostBall");
            } else
            {
                GameOver();
            }
        }

        /// <summary>
        /// Offers one paid extra ball per round if no orange pegs remain unhit outside the
        /// tutorial. Cancelling reaches GiveRewards through CancelConfirm.
        /// </summary>
        void GameOver()
        {
            state = State.GameOver;
            if (!inTutorial && !boughtExtraBall && orangePegsHit.Count < orangeCount)
            {
                int cost = Messenger.Request<int,string>("GetIntProperty", "ExtraBallCost");
                Messenger.Broadcast("ConfirmPopup", new ConfirmInfo
                {
                    hard = cost,
                    title = Utils.Localize("RoomArcade"),
                    desc = "Buy another ball?",
                    icon = "Icon_arcade",
                    callback = BuyBall
                });
            } else
            {
                GiveRewards();
            }
        }
        
        /// <summary>
        /// Gives exactly one ball, and boughtExtraBall blocks a second offer in this round.
        /// </summary>
        void BuyBall()
        {
            state = State.Launch;
            BeginAim();
            ReturnBall();
            ballCount = 1;
            RefreshBallCount();
            boughtExtraBall = true;
            Messenger.Broadcast("ConfirmedPurchase");
        }

        /// <summary>
        /// The 0.1 s delay and the window check keep the rewards from being opened again once the
        /// window is already showing.
        /// </summary>
        void CancelConfirm()
        {
            if (!rewardsWindow.gameObject.activeInHierarchy)
            {
                Invoke("GiveRewards", 0.1f);
            }
        }

        /// <summary>
        /// Stars are the truncated share of orange pegs times 3; for example, 7 of 10 gives 2.1, so
        /// 2. Only a new best is saved, by rewriting the whole score string.
        /// </summary>
        void GiveRewards()
        {
            // Reward based on percentage of orange pegs hit
            float percent = (float)orangePegsHit.Count / orangeCount;
            int rewardCount = (int)(percent * 3);
            DisableLogging.Logger.Log(string.Format("Hit {0}/{1} yellow pegs for {2} stars", orangePegsHit.Count, orangeCount, rewardCount));

            bool playCelebrate = rewardCount > bestScore;
            if (playCelebrate)
            {
                highScores[CurrentBoard] = rewardCount;
                StringBuilder sb = new StringBuilder();
                foreach (var item in highScores)
                {
                    sb.AppendFormat("{0}|{1},", item.Key, item.Value);
                }
                // Drops the trailing comma; highScores always has at least the entry just set.
                sb.Length--;
                Messenger.Broadcast<string>("Set_ArcadeScores", sb.ToString());
                Messenger.Broadcast("SaveData");
            }
            Dictionary<string,string> ae = new Dictionary<string,string>() {
                {"Board", CurrentBoard},
                {"Score", rewardCount.ToString()},
                {"Payment", IsFreePlay ? "Free" : "Paid"}
            };
            Messenger.Broadcast<string, Dictionary<string, string>, bool>("LogAnalyticEvent", "ARCADE_PLAYED", ae, false);

            // From the current board, find the available available rewards
            var bd = currentBoardData;
            if (inTutorial)
            {
                GameObject inGame = GetComponent<PlayMakerFSM>().Fsm.GetFsmGameObject("tutorialBoard").Value;
                // Takes the tutorial board's object name up to the first '(' as the layout name,
                // and Single requires exactly one board to list it.
                string boardName = inGame.name.Substring(0, inGame.name.IndexOf('('));
                bd = boardAsset.boards.Single(b => b.boardLayouts.Contains(boardName));
            }
            int coinScaler = Messenger.Request<int,string>("GetIntProperty", "ArcadeBaseReward");
            int rewardCoins = (int)(percent * coinScaler);
            // Add 20 for the Bucket Capture bonus
            int actualMoves = ballCount + (captured ? 20 : 0);
            rewardsWindow.Set(bd, rewardCount, rewardCoins, playCelebrate, actualMoves, false);
            foreach (var obj in cornerObjects)
            {
                obj.SetActive(false);
            }
            infoButton.isEnabled = false;
            boardInfo.gameObject.SetActive(false);
            Messenger.Broadcast("OpenArcadeRewards");
            Messenger.RemoveListener("CancelConfirm", CancelConfirm);
        }

        /// <summary>
        /// Moves the hidden ball into the barrel and shows a bucket ball with the same sprite. In
        /// Celebrate it awards the +20 floater and ends the round unless fireworks are showing.
        /// Otherwise it waits for a tap to fire.
        /// </summary>
        public void Capture()
        {
            Messenger.Broadcast("CapturedBall");
            ball.transform.parent = barrel;
            ball.transform.localPosition = Vector3.zero;
            ball.SetActive(false);
            // Set up the fake ball in the bucket.
            fakeBucketBall.GetComponent<tk2dSprite>().SetSprite(ball.GetComponent<tk2dSprite>().spriteId);
            fakeBucketBall.SetActive(true);
            captured = true;
            if (state == State.Celebrate)
            {
                FloatingText ft = Instantiate<FloatingText>(captureBonusFloater);
                ft.Go("+20", barrel.position);
                if(!fireworks.activeInHierarchy)
                    GameOver();
            }
            else
            {
                barrelTapLabel.SetActive(true);
                StartCoroutine(CaptureUpdate());
            }
        }

        /// <summary>
        /// Updates barrelDelta every frame with the barrel's movement and stops once the ball
        /// leaves the bucket.
        /// </summary>
        IEnumerator CaptureUpdate()
        {
            var oldBarrelPos = barrel.position;
            while (captured)
            {
                barrelDelta = barrel.position - oldBarrelPos;
                oldBarrelPos = barrel.position;
                yield return null;
            }
        }

        /// <summary>
        /// Blocks input and firing while the board info window is open; HideInfo, hooked to its
        /// close button in Start, undoes this.
        /// </summary>
        public void ShowInfo()
        {
            Game.DisableInput(this,false);
            canLaunch = false;
            boardInfo.gameObject.SetActive(true);
        }

        public void HideInfo()
        {
            Game.EnableInput(this);
            canLaunch = true;
            boardInfo.gameObject.SetActive(false);
        }

        #endregion
    }

}
