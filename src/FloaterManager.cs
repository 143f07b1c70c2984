/*
 * Spawns pooled floating icons of three kinds (to UI, flop-collect, fade away) in answer to
 * Messenger events, and persists the static dropped list across sessions. The three typed
 * listeners wrap their arguments in a FloaterInfo and funnel into SpawnFloater(FloaterInfo), which
 * picks the prefab and spawns through a shared overload. Save runs on focus loss but only after
 * Load has run for the level; Load runs when "Hotel" loads and rebuilds each stored floater,
 * aiming guest-linked ones at the guestbook.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

public class FloaterManager : MonoSingleton<FloaterManager>
{
    const string saveKey = "DropsToCollect";
    /// <summary>
    /// Static, so one list is shared by every instance and outlives scene loads; this class reads
    /// it in Save but never adds to it.
    /// </summary>
    public static List<FloatFlopCollect> dropped;

    public FloatToUI floatToUI;
    public FloatFadeAway floatFadeAway;
    public FloatFlopCollect floatFlopCollect;
    public FloaterFollower followerPrefab;
    public Guestbook guestbook;

    public DG.Tweening.Ease ease = DG.Tweening.Ease.InCubic;
    public float float_time = 1f;

    /// <summary>
    /// True only once Load has finished for the current level, so Save never writes before stored
    /// floaters are restored.
    /// </summary>
    private bool loaded = false;

    void Awake()
    {
        // Only the first instance allocates the list; later managers keep its entries.
        if(dropped == null)
            dropped = new List<FloatFlopCollect>();
    }

    void Start()
    {
        Messenger.AddListener<FloatToUI.Type, int, string, GameObject>("SpawnFloatToUI", SpawnFloaterToUI);
        Messenger.AddListener<FloatToUI.Type, int, string, GameObject>("SpawnFloatFlopCollect", SpawnFloaterFlop);
        Messenger.AddListener<FloatToUI.Type, int, string, GameObject>("SpawnFloatFadeAway", SpawnFloaterFadeAway);
        Messenger.AddListener<FloaterInfo>("SpawnFloat", SpawnFloater);

        Messenger.MarkAsPermanent("SpawnFloatToUI");
        Messenger.MarkAsPermanent("SpawnFloatFlopCollect");
        Messenger.MarkAsPermanent("SpawnFloatFadeAway");
        Messenger.MarkAsPermanent("SpawnFloat");
    }

    private void OnLevelWasLoaded()
    {
        ObjectPoolExtensions.CreatePool(floatToUI, 0);
        ObjectPoolExtensions.CreatePool(floatFadeAway, 0);
        ObjectPoolExtensions.CreatePool(floatFlopCollect, 0);
        ObjectPoolExtensions.CreatePool(followerPrefab, 0);
    }

    void SpawnFloater(FloaterInfo info)
    {
        // Only UI and FlopCollect broadcast a begin event; FadeAway spawns silently and any other
        // type spawns nothing.
        switch (info.floaterType)
        {
            case FloaterType.UI:
                SpawnFloater(floatToUI, info.floatToUiType, info.quantity, info.icon, info.origin, info.callback, info.offset, info.target);
                Messenger.Broadcast("FloaterBegin_Auto");
                break;
            case FloaterType.FlopCollect:
                // The floater is spawned through the FloatToUI overload, so it is cast back to
                // FloatFlopCollect to attach metadata.
                FloatFlopCollect floater = SpawnFloater(floatFlopCollect, info.floatToUiType, info.quantity, info.icon, info.origin, info.callback, info.offset, info.target) as FloatFlopCollect;
                floater.SetMetaData(info.metaData);
                Messenger.Broadcast("FloaterBegin_Tapped");
                break;
            case FloaterType.FadeAway:
                SpawnFloater(floatFadeAway, info.floatToUiType, info.quantity, info.icon, info.origin, info.callback, info.offset, info.target);
                break;
            default:
                break;
        }
    }

    void SpawnFloaterToUI(FloatToUI.Type type, int _quantity, string _icon, GameObject _origin)
    {
        // Callback, offset, target and metaData are left at FloaterInfo's defaults.
        FloaterInfo info = new FloaterInfo()
        {
            floaterType = FloaterType.UI,
            floatToUiType = type,
            quantity = _quantity,
            icon = _icon,
            origin = _origin
        };
        SpawnFloater(info);
    }

    void SpawnFloaterFlop(FloatToUI.Type type, int _quantity, string _icon, GameObject _origin)
    {
        FloaterInfo info = new FloaterInfo()
        {
            floaterType = FloaterType.FlopCollect,
            floatToUiType = type,
            quantity = _quantity,
            icon = _icon,
            origin = _origin
        };
        SpawnFloater(info);
    }

    void SpawnFloaterFadeAway(FloatToUI.Type type, int _quantity, string _icon, GameObject _origin)
    {
        FloaterInfo info = new FloaterInfo()
        {
            floaterType = FloaterType.FadeAway,
            floatToUiType = type,
            quantity = _quantity,
            icon = _icon,
            origin = _origin
        };
        SpawnFloater(info);
    }

    FloatToUI SpawnFloater(FloatToUI prefab, FloatToUI.Type type, int quantity, string icon, GameObject origin, FloatToUI.Callback callback, Vector3 offset, Transform target = null)
    {
        FloatToUI floater = prefab.Spawn();

        floater.Set(origin, type, quantity, icon, target, callback);
        floater.BeginAnimation();

        floater.name = string.Format("Floater_{0}", type);
        floater.targetOffset = offset;
        return floater;
    }

    /// <summary>
    /// Restore variant: takes a world position and numeric icon instead of an origin object and
    /// icon string.
    /// </summary>
    FloatToUI SpawnFloater(FloatToUI prefab, FloatToUI.Type type, int quantity, int icon, Vector3 pos, FloatToUI.Callback callback, Vector3 offset, Transform target = null)
    {
        FloatToUI floater = prefab.Spawn();

        floater.Set(pos, type, quantity, icon, callback, target);
        floater.BeginAnimation();

        floater.name = string.Format("Floater_{0}", type);
        floater.targetOffset = offset;
        return floater;
    }

    private void OnApplicationFocus(bool focused)
    {
        if(!focused)
            if(loaded)
                Save();
    }

    private void OnLevelWasLoaded(int a)
    {
        // Cleared first so a non-Hotel level never saves, since only Load sets the flag again.
        loaded = false;
        if (Application.loadedLevelName == "Hotel")
            Load();
    }

    void Save()
    {
        // Each entry becomes type,quantity,icon,x,y,z,metaData plus '|'; type 2, quantity 5, icon
        // 3, origin (1.5, 0, -2) and empty metadata give "2,5,3,1.5,0,-2,|". InvariantCulture
        // keeps the decimal point from clashing with the comma separator.
        StringBuilder sb = new StringBuilder();
        foreach (FloatFlopCollect item in dropped)
        {
            if(item != null)
                sb.AppendFormat(CultureInfo.InvariantCulture, "{0},{1},{2},{3},{4},{5},{6}|", (int)item.FloatType, item.Quantity, item.Icon, item.Origin.x, item.Origin.y, item.Origin.z, item.metaData);
        }

        // Removes the trailing '|'; an empty list leaves an empty string.
        if(sb.Length > 1)
            sb.Length -= 1;

        Messenger.Broadcast<string, string>("SetString", saveKey, sb.ToString());
        Messenger.Broadcast("SaveData");
    }

    void Load()
    {
        string data = Messenger.Request<string, string>("GetString", saveKey);
        // An empty stored string splits to one empty item, which the length check skips, so
        // nothing spawns.
        string[] allArray = data.Split('|');
        foreach (string item in allArray)
        {
            string[] split = item.Split(',');
            if(split.Length > 1)
            {
                FloatToUI.Type _type = (FloatToUI.Type)int.Parse(split[0]);
                int _quantity = int.Parse(split[1]);
                int _icon = int.Parse(split[2]);
                Vector3 _origin = new Vector3(float.Parse(split[3], CultureInfo.InvariantCulture), float.Parse(split[4], CultureInfo.InvariantCulture), float.Parse(split[5], CultureInfo.InvariantCulture));
                // A non-empty seventh field is guest metadata: the floater flies to the guestbook
                // center when WillBeComplete is true for that guest, otherwise to the guest card,
                // and reports through the guestbook callback.
                if(split.Length > 6 && !string.IsNullOrEmpty(split[6]))
                {
                    string player;
                    int guestId;
                    Guestbook.Progress progress = guestbook.GetProgressFromMeta(split[6], out player, out guestId);
                    Transform target = progress.WillBeComplete(guestId) ? guestbook.center : guestbook.card.transform;
                    FloatFlopCollect floater = SpawnFloater(floatFlopCollect, _type, _quantity, _icon, _origin, guestbook.FloaterCallback, Vector3.zero, target) as FloatFlopCollect;
                    floater.SetMetaData(split[6]);
                }
                else
                    SpawnFloater(floatFlopCollect, _type, _quantity, _icon, _origin, null, Vector3.zero);
            }
        }

        loaded = true;
    }
}
