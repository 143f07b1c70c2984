// custom off-screen edge pointer

using UnityEngine;

public class HotelOffscreenPointer : MonoBehaviour
{
    public GameObject target;
    public GameObject icon;

	protected Camera mainCamera;
    protected Camera uiCamera;
    protected Transform _transform;
    protected Transform targetTransform;
    protected Transform iconTransform;
    protected float halfW;
    protected float halfH;
    protected BoxCollider _collider;
    protected UISprite fill;
    protected bool visible = true;
    protected Vector3 newPos;
    protected Vector3 newScale;
    protected Vector3 newRot;
    protected Vector3 iconScale;
    protected Vector3 iconRot;
    private bool loaded = false;

    /// <summary>
    /// Caches half the collider size, used to keep the pointer fully on screen at corners, and the
    /// UI camera that turns clamped screen positions back into world space. Requires a BoxCollider
    /// and an icon.
    /// </summary>
    protected virtual void Awake()
    {
        _collider = GetComponent<BoxCollider>();
        fill = GetComponent<UISprite>();
        halfW = _collider.size.x/2f;
        halfH = _collider.size.y/2f;
        _transform = transform;
        if (target)
            targetTransform = target.transform;
        iconTransform = icon.transform;

        mainCamera = Camera.main;
        uiCamera = UICamera.FindCameraForLayer(LayerMask.NameToLayer("UI")).GetComponent<Camera>();
	}

	protected virtual void Start()
	{
		// loaded lets OnEnable skip Show until Start has run.
		loaded = true;
	}

    protected virtual bool ShouldUpdate()
    {
		if (target != null) {
			// The pointer follows only an active target and only while UIElement.OnBaseUILayer
			// holds; otherwise LateUpdate hides it.
			return target.activeInHierarchy && UIElement.OnBaseUILayer;
		}
		return false;
    }

    protected virtual void LateUpdate()
    {
        if (ShouldUpdate())
        {
            newPos = GetScreenPosition();
            newScale = Vector3.one;
            newRot = Vector3.zero;
            iconScale = Vector3.one;
            iconRot = Vector3.zero;
        
            // When x is within the screen, the target is above or below, so the pointer turns 90
            // degrees. If y is also within, the target is on screen and the pointer hides. Note
            // that y equal to Screen.height counts as inside, while x equal to Screen.width does
            // not.
            if (newPos.x >= 0 && newPos.x < Screen.width)
            {
                newRot.z = 90;
                if (newPos.y >= 0 && newPos.y <= Screen.height)
                {
                    Hide();
                    return;
                }
            }
                
            if (!visible)
                Show();
        
            // Clamps to the bottom or top edge. The top case mirrors the pointer and icon and
            // turns the icon the other way.
            if (newPos.y < 0)
            {
                newPos.y = 0;
                iconRot.z = -90;
            }
            else if (newPos.y > Screen.height)
            {
                newPos.y = Screen.height;
                newScale.x = -1;
                iconScale.x = -1;
                iconRot.z = 90;
            }
        
            // Left or right clamping overrides the icon rotation. At a corner, y moves in by halfH
            // so the pointer stays fully on screen. For example, a target at (-50, -30) is clamped
            // to (0, 0), then to (0, halfH), with the icon rotation set to 0.
            if (newPos.x < 0)
            {
                newPos.x = 0;
                iconRot.z = 0;

                if (newPos.y == 0)
                    newPos.y = halfH;
                else if (newPos.y == Screen.height)
                {
                    newPos.y = Screen.height - halfH;
                    newScale.x = 1;
                }
                    
            }
            else if (newPos.x > Screen.width)
            {
                newPos.x = Screen.width;
                newScale.x = -1;
                iconScale.x = -1;
                iconRot.z = 0;

                if (newPos.y == 0)
                    newPos.y = halfH;
                else if (newPos.y == Screen.height)
                    newPos.y = Screen.height - halfH;
            }
            
            // Keeps the depth that WorldToScreenPoint returned for the target when converting back
            // through the UI camera.
            _transform.position = uiCamera.ScreenToWorldPoint(newPos);
            _transform.localScale = newScale;
            _transform.localEulerAngles = newRot;
            iconTransform.localScale = iconScale;
            iconTransform.localEulerAngles = iconRot;
                
        }
        else if (visible)
            Hide();
    }
      
    protected virtual Vector3 GetScreenPosition()
    {
        return mainCamera.WorldToScreenPoint(targetTransform.position);
    }

    protected virtual void OnClick()
    {
        // Clicking the pointer asks the camera to move to the target.
        Messenger.Broadcast("SetCameraTarget", target, Vector3.zero, 0.25f, false);
    }
    
    /// <summary>
    /// Only the sprites are disabled, so the object stays active and LateUpdate can show the
    /// pointer again.
    /// </summary>
    protected virtual void Hide()
    {
        visible = false;

        var sprites = GetComponentsInChildren<UISprite>();
        foreach (var s in sprites)
        {
            s.enabled = false;
        }
    }

    protected virtual void Show()
    {
        visible = true;
        var sprites = GetComponentsInChildren<UISprite>();
        foreach (var s in sprites)
        {
            s.enabled = true;
        }
    }

    void OnDisable()
    {
        Hide();
    }

    void OnEnable()
    {
        // Before Start has run, only the flag is set; the sprites are left as they are.
        visible = true;
		if (loaded)
		{
			Show();
		}
    }

    /// <summary>
    /// Requires a non-null target, since its transform is read straight away.
    /// </summary>
    public void SetTarget(GameObject _target)
    {
        target = _target;
        targetTransform = _target.transform;
    }
}
