/*
 * Runs a photo mode in which a Spine monster can be dragged, pinch-scaled, twisted, flipped and
 * cycled through monsters and animations. On enable it fetches the completed VIP monsters and
 * picks the first if none is set. SetMonster loads that monster's skeleton bundle, OnAssetLoaded
 * installs it, and StartAnimation sets the animation key prefix and plays. Buttons are disabled
 * during a load. SkeletonLoadedAction holds one follow-up that runs after the next load, or at
 * once when none is needed, and is then cleared.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public class PhotoMonster : MonoBehaviour
{
    public float minScale;
    public float maxScale;
    public float scaleFactor;

    public SkeletonAnimation skelAnim;
    public BoxCollider2D bounds;
    public UILabel monsterLabel;
    public UILabel animationLabel;
    public GameObject loadingAnimation;
    public UIButton[] buttons;
    float selfieScale = 200f;
    Vector3 selfieLocalPos = new Vector3(-14.8f, -175.76f);

    string monsterName;

    /// <summary>
    /// -1 means no pinch is under way, so the next two-finger frame records the spacing instead of
    /// scaling.
    /// </summary>
    float initMagitude;
    float initScale;
    /// <summary>
    /// Zero means there was no two-finger frame before, so the first one sets the baseline without
    /// rotating.
    /// </summary>
    Vector3 lastVector;
    /// <summary>
    /// Offset from the touch point to the object, so the grab point stays under the finger while
    /// dragging.
    /// </summary>
    Vector3 posOffset;

    Camera uiCam;
    bool clockwise;
    bool flipped;
    /// <summary>
    /// Custom monsters and the "doyle" key cycle only the first eight names; the wrap skips the
    /// last two.
    /// </summary>
    string[] animationNames = new string[]{"wave","walking","surprise","pickup","mad","idle","pickup_idle","happy","parachute_idle","land"};
    private List<string> assetAnimations = new List<string>();
    int currentAnim;

    MonsterData currentMonster;

    List<MonsterData> monsters;
    int monsterIndex;

    System.Action SkeletonLoadedAction;

    void Awake()
    {
        Messenger.AddListener<string>("SetPhotoMonster",SetSelfieMonster);
    }

    void Start()
    {
        monsterIndex = 0;
        uiCam = UICamera.FindCameraForLayer(LayerMask.NameToLayer("UI")).cachedCamera;
    }

    void OnPress()
    {
        initScale = skelAnim.transform.localScale.x;
        initMagitude = -1;
        lastVector = Vector3.zero;
        // Reads touch 0, so a touch must be active when this runs.
        posOffset = transform.position - uiCam.ScreenToWorldPoint(Input.GetTouch(0).position);
        StartCoroutine(Drag());
    }

    void Update()
    {
        if(Input.touchCount == 2)
        {
            Touch t0 = Input.GetTouch(0);
            Touch t1 = Input.GetTouch(1);

            if(initMagitude < 0)
            {
                initMagitude = (t0.position - t1.position).magnitude;
            }
            else
            {
                float currentMag = (t0.position - t1.position).magnitude;
                float magChange = currentMag - initMagitude;
                // Example: initScale 100, spacing grown from 200 to 260 px and scaleFactor 0.5
                // give 100 + 60 × 0.5 = 130, which is then clamped. Scale goes to the skeleton,
                // but rotation goes to this transform.
                float scaleTarget = initScale + (magChange * scaleFactor);
                scaleTarget = Mathf.Clamp(scaleTarget,minScale,maxScale);
                skelAnim.transform.localScale = new Vector2(scaleTarget,scaleTarget);
            }

            Vector3 pos0 = uiCam.ScreenToWorldPoint(t0.position);
            Vector3 pos1 = uiCam.ScreenToWorldPoint(t1.position);
            Vector3 vectored = pos0 - pos1;

            if(lastVector != Vector3.zero)
            {
                // Vector3.Angle is unsigned (0 to 180). The direction comes from whether touch 0
                // moved right and which finger is higher.
                float angle = Vector3.Angle(lastVector, vectored);
                Vector3 rot = transform.localRotation.eulerAngles;
                if(t0.deltaPosition.x > 0)
                {
                    clockwise = pos0.y < pos1.y;
                }
                else
                {
                    clockwise = pos0.y > pos1.y;
                }

                if(clockwise)
                {
                    rot += new Vector3(0,0,angle);
                }
                else
                {
                    rot -= new Vector3(0,0,angle);
                }

                transform.localRotation = Quaternion.Euler(rot);
            }
            lastVector = vectored;
        }
        else
        {
            // Resetting the baselines outside a two-finger gesture lets the next pinch start from
            // the current scale without a jump.
            initMagitude = -1;
            initScale = skelAnim.transform.localScale.x;
            lastVector = Vector3.zero;
        }
    }

    IEnumerator Drag()
    {

        int lastCount = Input.touchCount;
        while(Input.touchCount > 0)
        {

            Vector3 pos;
            if(Input.touchCount == 1)
            {
                // Going from two fingers to one recomputes the offset, so the object doesn't leap
                // from the pinch midpoint to the remaining finger.
                if(lastCount > 1)
                {
                    posOffset = transform.position - uiCam.ScreenToWorldPoint(Input.GetTouch(0).position);
                }

                pos = uiCam.ScreenToWorldPoint(UICamera.lastTouchPosition);
                pos += posOffset;
            }
            else
            {
                Touch t0 = Input.GetTouch(0);
                Touch t1 = Input.GetTouch(1);

                Vector3 pos0 = uiCam.ScreenToWorldPoint(t0.position);
                Vector3 pos1 = uiCam.ScreenToWorldPoint(t1.position);

                Vector3 mid = new Vector3((pos0.x + pos1.x)/2,(pos0.y+pos1.y)/2,0);
                
                pos = mid;
            }

            // Each axis is held within the bounds' position ± size / 1000. For example, size.x 500
            // allows ±0.5 around the bounds' x.
            pos.x = Mathf.Clamp(pos.x,bounds.transform.position.x - (bounds.size.x/1000),bounds.transform.position.x + bounds.size.x/1000);
            pos.y = Mathf.Clamp(pos.y,bounds.transform.position.y - (bounds.size.y/1000),bounds.transform.position.y + bounds.size.y/1000);

            transform.position = pos;
            lastCount = Input.touchCount;
            yield return null;
        }
        Messenger.Broadcast("DraggedPhotoMonster");
    }

    public void Flip()
    {
        Messenger.Broadcast("FlippedPhotoMonster");
        flipped = !flipped;
        skelAnim.skeleton.FlipX = !skelAnim.skeleton.FlipX;
    }

    void OnEnable()
    {
        GetMonsters();
        if(skelAnim.state != null)
        {
            GetAnimations();
        }
        transform.localRotation = Quaternion.Euler(Vector3.zero);
        transform.localScale = Vector3.one * 100;
        EnableInput(true);
    }

    void OnDisable()
    {
        // Input is re-enabled on disable too, so hiding the object mid-load doesn't leave buttons
        // off and the loader showing.
        EnableInput(true);
    }

    void GetMonsters()
    {
        monsters = Messenger.Request<IEnumerable<MonsterData>>("GetCompletedVips").ToList();

        // An empty list selects nothing. A monster already set, for example by SetSelfieMonster,
        // is kept.
        if(monsters.Any() && currentMonster == null)
        {
            monsterIndex = 0;
            SetMonster(monsters[0].key);
        }
    }

    public void CycleAnimation()
    {
        Messenger.Broadcast("ChangedPhotoMonsterAnimation");
        currentAnim++;
        if(currentMonster.custom || currentMonster.key == "doyle")
        {
            // Example: a custom monster at index 7 steps to 8 % 8 = 0 ("wave"), so parachute_idle
            // and land are never reached.
            currentAnim = currentAnim % (animationNames.Length - 2);
        }
        else
        {
            currentAnim = currentAnim % animationNames.Length;
        }
        skelAnim.Reset();
        // The stored flip is written back after Reset, so the facing survives cycling.
        skelAnim.skeleton.FlipX = flipped;
        SetAnimation(animationNames[currentAnim]);
    }

    public void CycleMonster()
    {
        monsterIndex++;
        // Wraps round: with three monsters, index 2 goes to 0. The list must not be empty, as % 0
        // throws.
        monsterIndex = monsterIndex % monsters.Count;
        currentMonster = monsters[monsterIndex];
        SetMonster(monsters[monsterIndex].key);
    }

    void SetAnimation(string animName)
    {
        string animKey = string.Format("{0}_{1}",monsterName,animName);
        // A missing key moves on through CycleAnimation, which calls back here. At least one
        // listed name must exist in the skeleton for this to stop.
        if(!assetAnimations.Contains(animKey))
        {
            CycleAnimation();
            return;
        }
        skelAnim.state.ClearTrack(0);
        skelAnim.state.SetAnimation(0,animKey,true);
        skelAnim.skeleton.SetToSetupPose();
        animationLabel.text = Utils.Localize(animName);
    }

    void GetAnimations()
    {
        assetAnimations.Clear();
        foreach(Spine.Animation anim in skelAnim.state.Data.SkeletonData.animations)
        {
            assetAnimations.Add(anim.Name);
        }
    }

    void SetMonster(string monster)
    {
        // monsterName comes from the last StartAnimation. The bundle loads again unless it equals
        // the new skeletonName or is empty.
        var last = monsterName;
        currentMonster = DatabaseAsset<MonsterData>.Get(monster);

        if(last != currentMonster.skeletonName || string.IsNullOrEmpty(monsterName))
        {
            if(skelAnim.state != null)
            {
                // The old skeleton is hidden (alpha 0) and its animation cleared while the new
                // bundle loads.
                skelAnim.AnimationName = null;
                skelAnim.skeleton.A = 0;
            }
            EnableInput(false);
            MonoSingleton<AssetBundleManager>.Instance.LoadBundle(string.Format("photomonsters/{0}",currentMonster.skeletonName),OnAssetLoaded);
        }
        else
        {
            if(SkeletonLoadedAction != null)
            {
                SkeletonLoadedAction();
            }
            SkeletonLoadedAction = null;
        }

        monsterLabel.text = currentMonster.name;
    }

    void SetSelfieMonster(string monster)
    {
        // The placement is applied now and queued again for after the load. SetMonster runs before
        // SetActive, so OnEnable's GetMonsters finds currentMonster set and keeps it.
        ResetSelfie();
        SkeletonLoadedAction = ResetSelfie;
        SetMonster(monster);
        gameObject.SetActive(true);
    }

    void ResetSelfie()
    {
        skelAnim.transform.localPosition = selfieLocalPos;
        skelAnim.transform.localScale = Vector3.one * selfieScale;
    }

    void EnableInput(bool enable)
    {
        foreach(UIButton button in buttons)
        {
            button.isEnabled = enable;
        }
        loadingAnimation.SetActive(!enable);
    }

    void OnAssetLoaded(string bundleName, AssetBundle bundle)
    {
        if(bundle != null)
        {
            skelAnim.skeletonDataAsset = null;
            // The bundle's skeleton asset is named "{skeletonName}_big".
            SkeletonDataAsset ExportSkelDataAsset = bundle.LoadAsset<SkeletonDataAsset>(string.Format("{0}_big",currentMonster.skeletonName));
            if(ExportSkelDataAsset != null)
            {
                skelAnim.skeletonDataAsset = ExportSkelDataAsset;
                skelAnim.Reset();
                skelAnim.enabled = true;
                skelAnim.skeleton.A = 1;
                StartAnimation();
                Messenger.Broadcast("UnloadUnusedAssets");
                if(SkeletonLoadedAction != null)
                {
                    SkeletonLoadedAction();
                }
                EnableInput(true);
                Messenger.Broadcast("LoadedPhotoMonster");
            }
            else
            {
                DisableLogging.Logger.LogWarning("PhotoMonster::OnAssetLoaded skeleton could not be loaded from the bundle.");
            }
        }
        else
        {
            DisableLogging.Logger.LogWarning("PhotoMonster::OnAssetLoaded bundle was not loaded.");
        }
        // Reached on every path, so input always comes back and a queued follow-up is dropped if
        // the load fails.
        EnableInput(true);
        SkeletonLoadedAction = null;
    }

    void LoadMonsterFromResources()
    {
        skelAnim.skeletonDataAsset = currentMonster.skeleton;

        skelAnim.Reset();
        StartAnimation();
        ResetSelfie();
    }

    void StartAnimation()
    {
        if(currentMonster.custom)
        {
            // Sets the animation key prefix. Custom monsters also get their skin, and custom and
            // doyle keep currentAnim inside the first eight names.
            monsterName = currentMonster.skeleton.name;
            currentAnim = currentAnim % (animationNames.Length - 2);
            skelAnim.skeleton.SetSkin(currentMonster.skin);
        }
        else if(currentMonster.key == "doyle")
        {
            monsterName = currentMonster.skeleton.name.ToLower();
            currentAnim = currentAnim % (animationNames.Length - 2);
        }
        else
        {
            monsterName = currentMonster.skeleton.name;
        }
        // The animation list is refreshed from the new skeleton before the first key is checked.
        GetAnimations();
        SetAnimation(animationNames[currentAnim]);
    }
}
