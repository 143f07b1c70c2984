/*
 * Spawns a floating reward marker at a spot, drifts it briefly, then sends icon copies flying to a
 * target such as a currency counter. Set or SetForReal picks the target, the quantity per icon and
 * the text, and BeginAnimation starts the drift that leads to FinishAppear and FloatIcon. Each
 * FloaterFollower reports back through FollowerEvent: StartAfterDelay hides this object's own
 * icon, ReachedTarget applies the reward and pulses the target, and FollowComplete recycles the
 * floater. Static fields cache scene objects and a drift counter shared by every instance. Awake
 * must run before Set, and Set before BeginAnimation.
 */
using UnityEngine;
using System.Text;
using DG.Tweening;
using DisableLogging;

public class FloatToUI : MonoBehaviour
{
    /// <summary>
    /// Followers call this with null for the floater and meta. FloatToUI's own callback gets this
    /// instance and metaData.
    /// </summary>
    public delegate void Callback(Event e, FloatToUI f, string meta);

    #region Variables

    public enum Event
    {
        Clicked,
        ReachedTarget,
        StartAfterDelay,
        FollowComplete
    };

    public enum Type
    {
        SoftCurrency,
        HardCurrency,
        ThirdCurrency,
        XP,
        RoomRate,
        Other,
        Puzzle,
        CriticStar,
        VipCheckin
    }

    protected const float FADE_TIME = 0.5f;
    protected const float BLOOP_TIME = 1f;

    /// <summary>
    /// FloatIcon divides the quantity by the value chosen here to count icons. For example, 1000
    /// soft currency gives ceil(1000/80) = 13 icons.
    /// </summary>
    protected const float QUANTITY_PER_ICON_SOFT = 80f;
    protected const float QUANTITY_PER_ICON_THIRD = 20f;
    protected const float QUANTITY_PER_ICON_HARD = 1f;
    protected const float QUANTITY_PER_ICON_XP = 3f;
    protected const float SCALE_VARIANCE = 20f;
    protected const float MAX_SCALE = 150f;
    protected const float QUANTITY_AFFECT = 200f;
    protected const int MAX_ICONS = 30;
    protected const float MAX_TIME = 0.75f;

    /// <summary>
    /// Range for the target's pulse scale. FloatIcon grows the scale with quantity per icon and
    /// caps it at the maximum.
    /// </summary>
    protected const float TARGET_MAX_BLOOP_SCALE = 1.75f;
    protected const float TARGET_MIN_BLOOP_SCALE = 1.1f;

    /// <summary>
    /// Shared by all instances and looked up by scene path in Awake, so a missing object stays null
    /// until a later lookup finds it.
    /// </summary>
    protected static GameObject hardCurrency;
    protected static GameObject softCurrency;
    protected static GameObject thirdCurrency;
    /// <summary>
    /// Looked up on first use, and looked up again on each access while it is still not found.
    /// </summary>
    public static GameObject RoomRate
    {
        get
        {
            if (roomRate == null)
                roomRate = GameObject.Find("RoomRate/Grid/Rate");
            return roomRate;
        }
    }
    protected static GameObject roomRate;
    protected static GameObject levelBadge;

    const float X_VARIANCE = 1.0f;
    const float Y_VARIANCE = 1.0f;
    static StringBuilder sb;

    /// <summary>
    /// Counts BeginAnimation calls across all floaters. Its parity flips the sideways drift so that
    /// successive floaters spread left and right.
    /// </summary>
    protected static int count;

    protected int quantity;
    public SkeletonAnimation skelAnim;
    public TMPro.TextMeshPro textMesh;
    public tk2dSprite icon;
    public tk2dSprite glow;
    public Vector3 targetOffset;
    public Vector3 control1 = new Vector3(X_VARIANCE, 0, 0);
    public Vector3 control2 = new Vector3(X_VARIANCE, 0, 0);//for bezier path
    public float PATH_VARIANCE = 0.2f;
    float targetBloopDuration;
    float targetBloopScale;
    /// <summary>
    /// Set per type in SetForReal. Types that the switch does not list keep the current value,
    /// which is 1 on a new instance.
    /// </summary>
    float perIcon = 1f;
    /// <summary>
    /// Window over which follower launches are spread. FloatIcon overwrites it only when there are
    /// more than 10 icons.
    /// </summary>
    float duration = FADE_TIME;
    Camera targetCam;
    public Camera currentCam;

    Type type;
    Transform target;
    Vector3 origin;
    bool fromLeft;
    public string metaData;
    /// <summary>
    /// Captured in Awake so that SetForReal can put the text back after FadeText has moved it
    /// upward.
    /// </summary>
    Vector3 ogTextPosition = new Vector3(0, 0.5f, 0);

    BestList<FloaterFollower> followers;

    public BestList<FloaterFollower> Followers { get { return followers; } }
    public Type FloatType { get { return type; } }
    public int Icon { get { return icon.spriteId; } }
    public int Quantity { get { return quantity; } }
    public Vector3 Origin { get { return origin; } }
    protected Callback callback;
    #endregion

    #region Build

    protected virtual void Awake()
    {
        // levelBadge works as the "already cached" flag. If it is not found, every lookup, and the
        // StringBuilder creation, runs again on the next Awake.
        if (levelBadge == null)
        {
            levelBadge = GameObject.Find("LevelBar/Badge");
            hardCurrency = GameObject.Find("Currency/Hard");
            softCurrency = GameObject.Find("Currency/Soft");
            thirdCurrency = GameObject.Find("Currency/Soft/Label/Right/Third");
            sb = new StringBuilder();
        }

        followers = new BestList<FloaterFollower>();
        glow.gameObject.SetActive(false);

        // The text starts where the prefab placed it. Each Set restores this position.
        ogTextPosition = textMesh.transform.localPosition;
    }

    public void Set(GameObject _origin, Type _type, int _quantity, string _icon, Transform targetTransform, Callback _callback)
    {
        Utils.SetLayer(_origin.layer, skelAnim.transform);

        Vector3 position = _origin.transform.position;
        // The floater sits 10 units lower on z than the origin object.
        position.z -= 10;

        transform.parent = _origin.transform.parent;
        icon.SetSprite(_icon);

        if (glow.gameObject.activeSelf)
            glow.SetSprite(_icon + "_glow");

        // Passing -1 keeps SetForReal from replacing the sprite that was just set by name.
        Set(position, _type, _quantity, -1, _callback, targetTransform);
    }

    public void Set(Vector3 pos, Type _type, int _quantity, int _icon, Callback _callback, Transform targetTransform = null)
    {
        SetForReal(pos, _type, _quantity, _icon, targetTransform, _callback);
    }

	public void SetForReal(Vector3 pos, Type _type, int _quantity, int _icon, Transform targetTransform, Callback _callback)
	{
        origin = pos;
        transform.position = pos;
		callback = _callback;
        type = _type;

        // With no explicit target, the type picks a cached HUD object. Type.Other and
        // Type.CriticStar leave target unchanged in this branch.
        if(targetTransform == null)
        {
            switch (type)
            {
                case Type.SoftCurrency:
                    target = softCurrency.transform;
                    perIcon = QUANTITY_PER_ICON_SOFT;
                    break;
                case Type.ThirdCurrency:
                        // This is checked again here because the Awake lookup may have run before
                        // that object existed.
                        if (thirdCurrency == null)
                            thirdCurrency = GameObject.Find("Currency/Soft/Label/Right/Third");
                    target = thirdCurrency.transform;
                    perIcon = QUANTITY_PER_ICON_THIRD;
                    break;
                case Type.HardCurrency:
                    target = hardCurrency.transform;
                    perIcon = QUANTITY_PER_ICON_HARD;
                    break;
                case Type.XP:
                    target = levelBadge.transform;
                    fromLeft = true;
                    perIcon = QUANTITY_PER_ICON_XP;
                    break;
                case Type.RoomRate:
                    target = RoomRate.transform;
                    fromLeft = true;
                    break;
                case Type.Puzzle:
                    fromLeft = true;
                    control1 = Vector3.zero;
                    control2 = Vector3.zero;
                    break;
            }
        }
        else
        {
            // With an explicit target, only Puzzle, CriticStar and VipCheckin change the path
            // settings. Other types keep their current perIcon and fromLeft.
            target = targetTransform;
            switch (type)
            {
                case Type.Puzzle:
                    fromLeft = true;
                    control1 = Vector3.zero;
                    control2 = Vector3.zero;
                    break;

                case Type.CriticStar:
                case Type.VipCheckin:
                    perIcon = 1f;
                    fromLeft = false;
                    break;
            }


        }

		quantity = _quantity;

        // A negative id keeps the current sprite, as the GameObject overload of Set relies on.
        if (_icon >= 0)
        {
            icon.SetSprite(_icon);
            if (glow.gameObject.activeSelf)
                glow.SetSprite(string.Format("{0}_glow", icon.CurrentSprite.name));
        }
		icon.color = icon.color.SetAlpha(1f);
		icon.gameObject.SetActive(true);

		// FloatIcon needs both cameras to map the floater's position into the target camera's
		// space. They are only refreshed when a target exists.
		if (target != null)
		{
            targetCam = UICamera.FindCameraForLayer(target.gameObject.layer).cachedCamera;
            currentCam = UICamera.FindCameraForLayer(skelAnim.gameObject.layer).cachedCamera;
		}

        // On UI layers the floater is moved under the first UIRoot and scaled by 80 on x and y.
        // The text gets a matching 80 on z, and z is flattened to 0.
        if (skelAnim.gameObject.layer == LayerMask.NameToLayer("UI") || skelAnim.gameObject.layer == LayerMask.NameToLayer("TopUI"))
        {
            transform.parent = UIRoot.list[0].transform;
            transform.localScale = new Vector3(80, 80, 1);
            transform.localPosition = new Vector3(transform.localPosition.x, transform.localPosition.y, 0);
            textMesh.transform.localScale = new Vector3(1, 1, 80);
        }
        else
        {
            transform.localScale = Vector3.one;
        }

		textMesh.text = FormatQuantity(quantity);
        textMesh.color = textMesh.color.SetAlpha(1f);
        textMesh.transform.localPosition = ogTextPosition;
	}

    /// <summary>
    /// Reuses the shared StringBuilder. Positive values get a '+', negative values keep their '-'
    /// from "N0", and zero gets no sign. For example, 1500 gives "+1,500" under a culture that uses
    /// comma grouping.
    /// </summary>
    string FormatQuantity(int q)
    {
        sb.Length = 0;

        if (q > 0)
        {
            sb.Append('+');
        }

        sb.Append(q.ToString("N0"));
        return sb.ToString();
    }

	#endregion

    #region Float Animation

	public virtual void BeginAnimation()
	{
        Messenger.Broadcast("FloaterBegin");

		skelAnim.state.SetAnimation(0, "appear", false);

        // The offsets scale with the floater's own scale. At scale 80, x falls between about 60.6
        // and 121.2 local units and y is negative, so the floater drifts down.
        float x = Random.Range(X_VARIANCE * 0.5f, X_VARIANCE) * transform.localScale.x / 0.66f;
        float y = Random.Range(-Y_VARIANCE, -(Y_VARIANCE * 0.5f)) * transform.localScale.y / 0.66f;
        float delay = skelAnim.skeleton.data.FindAnimation("appear").Duration;

        FloatToUI.count += 1;

        // Every second floater drifts left instead of right.
        if (FloatToUI.count % 2 == 0)
            x *= -1f;

        if(type == Type.CriticStar || type == Type.VipCheckin)
            y -= 0.5f;

        // Both moves last the "appear" duration plus 0.1 s. Late update runs them after other
        // updates in the frame.
        transform.DOLocalMoveX(transform.localPosition.x + x, delay + 0.1f).SetEase(Ease.OutQuad).SetUpdate(UpdateType.Late);

        // The vertical move starts 0.1 s later. When it finishes, FinishAppear is invoked after
        // another 0.1 s, unless the object is gone.
        transform.DOLocalMoveY(transform.localPosition.y + y, delay + 0.1f).SetEase(Ease.OutQuad).SetDelay(0.1f).SetUpdate(UpdateType.Late).OnComplete(() => 
        {
            if (gameObject != null)
                Invoke("FinishAppear", 0.1f);
        });
	}

    protected virtual void FinishAppear()
    {
        // Hides the skeleton once its job is done. From here on, the text and the flying icons
        // carry the effect.
        skelAnim.skeleton.A = 0f;
        FadeText();

        // Single-icon types send one follower. All other types send one per perIcon of the
        // absolute quantity.
        if (type == Type.XP || type == Type.RoomRate || type == Type.Other || type == Type.Puzzle)
        {
            FloatIcon(1);//just do one icon for xp and roomRate
        }
        else
            FloatIcon(UnityEngine.Mathf.Abs(quantity));
    }

    protected void FloatIcon(int q)
    {
        // For example, q = 1000 gives 80 + 1000/200 = 85. The cap of 150 is reached at q = 14000,
        // and each icon then varies by ±20 around that scale.
        float s = QUANTITY_PER_ICON_SOFT + (q / QUANTITY_AFFECT);
        s = Mathf.Min(s, MAX_SCALE);

        DisableLogging.Logger.Log("Scale: "+s);

        // For example, 13 soft icons exceed 10, so duration becomes 13/30 × 0.75 = 0.325 s. With
        // 30 icons it is the full 0.75 s.
        int icons = Mathf.CeilToInt(q / perIcon);
        icons = Mathf.Clamp(icons, 1, MAX_ICONS);

        if (icons > 10)
            duration = ((float)icons / MAX_ICONS) * MAX_TIME;

        // Converts the floater's spot through screen space, so followers start at the same
        // on-screen point in the target's camera space.
        Vector3 cameraPosition = currentCam.WorldToScreenPoint(transform.position);
        cameraPosition = targetCam.ScreenToWorldPoint(cameraPosition);

        // Followers are parented under whichever UIRoot contains the target. If several contain
        // it, the last one in the list wins.
        UIRoot root = null;
        foreach (UIRoot r in UIRoot.list)
        {
            if (target.IsChildOf(r.transform))
                root = r;
        }

        // Low power mode always sends one icon, whatever the quantity.
        if (Messenger.Request<int>("Get_LowPowerMode") > 0)
            icons = 1;

        followers.Clear();

        FloaterFollower follower = MonoSingleton<FloaterManager>.Instance.followerPrefab;

        for (int i = 0; i < icons; i++)
        {
            float sx = Random.Range(s - SCALE_VARIANCE, s + SCALE_VARIANCE);
            FloaterFollower f = follower.Spawn();
            f.Set(target.gameObject.layer, root.transform, cameraPosition, new Vector3(sx, sx, 0f));
            f.icon.SetSprite(icon.spriteId);
            
            followers.Add(f);

            // Launches are evenly spaced, at i × duration/icons. With 13 icons over 0.325 s they
            // are 0.025 s apart. Only the first follower reports arrival, and only the last
            // reports start and completion.
            FloaterFollower.Info info = new FloaterFollower.Info
            {
                delay = i * (duration / icons),
                target = target,
                targetOffset = targetOffset,
                control1 = control1,
                control2 = control2,
                pathVariance = PATH_VARIANCE,
                fromLeft = fromLeft,
                last = i == icons - 1,
                first = i == 0,
                type = type,
                callback = FollowerEvent
            };

            f.DoFloat(info);
        }

        if(type != Type.Puzzle)
            Messenger.Broadcast("CollectCoins");
        Messenger.Broadcast(string.Format("Collect_{0}", type.ToString()));

        // For example, 13 icons over 0.325 s give 0.325 − 0.025 = 0.3 s. That equals the last
        // icon's launch delay.
        targetBloopDuration = icons > 1 ? duration - (duration / icons) : 0.15f;//this ensures the bloop is syncd to the last coin
        // For example, 1000/80/30 ≈ 0.417 gives a pulse of about 1.517. The scale hits the 1.75
        // cap once quantity/perIcon reaches 19.5.
        targetBloopScale = Mathf.Min(TARGET_MIN_BLOOP_SCALE + (quantity / perIcon / 30), TARGET_MAX_BLOOP_SCALE);
    }

    protected void FadeText()
    {
        textMesh.gameObject.SetActive(true);
        // The text rises over 1 s. The fade starts after a 0.5 s delay and lasts 0.5 s, so both
        // end together.
        textMesh.transform.DOLocalMoveY(1.5f, 1f).SetEase(Ease.InQuad);
        DOTween.ToAlpha(() => { return textMesh.color; }, c => { textMesh.color = c; }, 0f, FADE_TIME).SetDelay(FADE_TIME);
    }

    public void SetMetaData(string meta)
    {
        metaData = meta;
    }

    #endregion

    #region Events

    /// <summary>
    /// Runs once per floater, when the first follower arrives. It applies the reward by message,
    /// pulses the target and saves.
    /// </summary>
    protected virtual void ReachTarget()
    {
        switch (type)
        {
            case Type.HardCurrency:
                Messenger.Broadcast("Mod_HardCurrency", quantity);
                break;
            case Type.SoftCurrency:
                Messenger.Broadcast("Mod_SoftCurrency", quantity);
                break;
            case Type.XP:
                Messenger.Broadcast("Mod_XP", quantity);
                break;

            case Type.ThirdCurrency:
                Messenger.Broadcast("Mod_ThirdCurrency", quantity);
                break;

            case Type.RoomRate:
                Messenger.Broadcast("PunchRoomRate");
                break;
			case Type.CriticStar:
				// A scale of 1 with zero duration leaves the target's size unchanged, so these
				// types get no visible pulse.
				targetBloopScale = 1;
				targetBloopDuration = 0;
				Messenger.Broadcast ("Mod_CriticStars", quantity);
				break;
            case Type.VipCheckin:
                targetBloopScale = 1;
                targetBloopDuration = 0;
                break;


        }

        if(type != Type.Puzzle)
        {
            if (!Mathf.Approximately(targetBloopScale, 0f))
            {
                // Finishes any pulse already on the target first. Otherwise a new yoyo would start
                // from a mid-pulse scale and return there, leaving the target enlarged.
                DOTween.Complete(target);
                target.DOScale(targetBloopScale, targetBloopDuration).SetEase(Ease.InCirc).SetLoops(2, LoopType.Yoyo);
            }
		}

        Messenger.Broadcast("SaveData");

        if (callback != null)
            callback(Event.ReachedTarget, this, metaData);
    }

    void PopLayer()
    {
        Messenger.Broadcast("PopUILayer");
    }

    /// <summary>
    /// Followers already in flight switch to the new target and are moved under its parent.
    /// </summary>
    public void ChangeTarget(Transform t)
    {
        target = t;

        foreach (FloaterFollower f in followers)
            f.ChangeTarget(target);
    }

    void FollowerEvent(Event e, FloatToUI f, string meta)
    {
        // Unity's null check fails once this floater is destroyed, so late follower events are
        // ignored.
        if (this != null)
        {
            switch (e)
            {
                case Event.StartAfterDelay:
                    icon.gameObject.SetActive(false);
                    break;

                case Event.ReachedTarget:
                    ReachTarget();
                    break;

                case Event.FollowComplete:
                    // The last non-Puzzle follower sends this after recycling itself. Puzzle
                    // followers never send it, so their cleanup goes through FadeOut.
                    this.Recycle();
                    break;
            }
        }
    }

    /// <summary>
    /// Needs at least one follower, so call it after FloatIcon. It fades the first follower for 0.1
    /// s, then recycles it and this floater.
    /// </summary>
    public void FadeOut()
    {
        tk2dSprite s = followers[0].icon;
        DOTween.ToAlpha(() => { return s.color; }, c => { s.color = c; }, 0, 0.1f).OnComplete(() => {
            followers[0].Recycle();
            this.Recycle();
        });
    }

    #endregion
}
