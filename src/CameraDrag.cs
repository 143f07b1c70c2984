/*
 * Drags, pinch-zooms and tweens a tk2d camera from touch input, and keeps its view inside named
 * bound objects in the scene. Awake caches components and bound extents, and Start registers
 * Messenger listeners and loads per-scene zoom limits. Each frame Update turns the touches into
 * one input state, moves the transform so the world point first touched stays under the finger,
 * applies pinch zoom, then clamps to the bounds. The collider's size mirrors the visible area so
 * KeepWithinBounds knows the half-extents. Drag and zoom can be locked by one owner at a time, and
 * tweened moves or zooms hold input disabled until they complete.
 */
using UnityEngine;
using System.Collections;
using DG.Tweening;

public class CameraDrag : MonoBehaviour
{
	/// <summary>
	/// Scales each axis of the drag move; (1,1) makes the touched world point track the finger
	/// exactly.
	/// </summary>
	public Vector2 MoveFactor = new Vector2(1.0f, 1.0f);
	public tk2dCamera mainCamera;
	public tk2dCamera secondaryCamera;
	/// <summary>
	/// Both zoom limits are replaced in Start by per-scene values.
	/// </summary>
	public float MaxZoom	= 3.0f;
	public float MinZoom	= 0.3f;
	public float BounceSpeed = 700.0f;
	public float BorderDrag = 20.0f;
	public bool PinchZoomEnabled = false;
	/// <summary>
	/// Multiplied with the frame's pinch amount and Time.deltaTime to get the zoom change.
	/// </summary>
	public float pinchZoomSpeed = 2.0f;
	public float scrollSpeed = 1.5f;
	public float focusZoomValue = 0.7f;
	public Vector3 focusPosition = Vector2.zero;
	public float focusTweenInterval = 0.5f;

	/// <summary>
	/// Set on a press while input is enabled and cleared on release; moves are applied only while
	/// it is true.
	/// </summary>
	public bool IsDragging = false;
	public Vector3 ClickPos = Vector3.zero;// ワールド座標でのドラッグしたときの位置
	/// <summary>
	/// World units per second of the last drag move, handed to the rigidbody on release as a fling.
	/// </summary>
	public Vector2 DragVelocity = Vector2.zero;

	/// <summary>
	/// Static, so it is shared by every instance; Start applies it as the rigidbody's drag so a
	/// fling slows down.
	/// </summary>
	public static float NormalDrag = 20.0f;
	public Vector2 currentInputPosition = Vector2.zero;

	/// <summary>
	/// 0 means dragging is allowed and any positive value blocks it; EnableDrag and DisableDrag
	/// write this field directly rather than through the clamping setter.
	/// </summary>
	private int enableInput;
	public int EnableInput
	{
		get
		{
			return enableInput;
		}
		set
		{
			enableInput = value;
			if(enableInput < 0)
				enableInput = 0;
		}
	}

	bool zoomEnabled = true;

	Vector3 targetPositon;
	/// <summary>
	/// Multiplies the drag move together with MoveFactor; Awake sets it to (1,1).
	/// </summary>
	private Vector2 RatioToBorder = new Vector2(1.0f, 1.0f);
	private Vector3 posDiff = new Vector3();
	private Vector3 posDelta = new Vector3();
	private GameObject RightBound = null;
	private GameObject LeftBound = null;
	private GameObject TopBound = null;
	private GameObject BottomBound = null;
	private BoxCollider2D cachedCollider;
	private Rigidbody2D cachedRigigbody2D;
	/// <summary>
	/// Half of the visible width and height in world units, written by SetColliderSize.
	/// </summary>
	private float cameraHalfW = 0.0f;
	private float cameraHalfH = 0.0f;
	/// <summary>
	/// Outer edges of the bound colliders; each is used only while its bound object was found.
	/// </summary>
	private float rightExtent = 0.0f;
	private float leftExtent = 0.0f;
	private float topExtent = 0.0f;
	private float bottomExtent = 0.0f;

	private Transform cachedTransform = null;

	/// <summary>
	/// Only one state survives per frame, and a later touch in the loop can overwrite an earlier
	/// one.
	/// </summary>
	private enum InputState
	{
		INVALID = 0,
		ON_PRESS = 1,
		ON_RELEASE = 2,
		ON_MOVE = 3,
		ON_SCROLL = 4
	}
	
	/// <summary>
	/// Primary dragging finger and second pinch finger; -1 means none, and any third finger is
	/// ignored.
	/// </summary>
	private int FingerId1 = -1;
	private int FingerId2 = -1;
	private Vector3 CurrPinchCenter = Vector3.zero;
	private Vector3 PrevPinchCenter = Vector3.zero;

	private float positionCurrentTime = 0.0f;
	private float zoomCurrentTime = 0.0f;
	private float targetZoom = 0.0f;

	public bool cameraOutOfBound;
	public bool cachedPosition;

	tk2dCamera cachedTk2dCamera = null;

	private bool justUnlocked = false;
	/// <summary>
	/// While set, EnableDrag, DisableDrag, EnableZoom and DisableZoom do nothing, so only the lock
	/// holder's unlock changes the camera.
	/// </summary>
	private MonoBehaviour lockCameraOwner;

	void Awake()
	{
		RatioToBorder = new Vector2(1.0f, 1.0f);

		SetBounds();
		cachedTransform	= transform;
		cachedCollider = GetComponent<BoxCollider2D>();
		cachedTk2dCamera = GetComponent<tk2dCamera>();
		cachedRigigbody2D = GetComponent<Rigidbody2D>();
	}

	/// <summary>
	/// Finds the bounds by exact object name, and each extent is the center plus or minus half the
	/// collider size: RightBound at x 10 with size.x 4 gives rightExtent 12.
	/// </summary>
	void SetBounds()
	{
		RightBound = GameObject.Find( "RightBound" );
		if(RightBound)
		{
			rightExtent = RightBound.transform.position.x + RightBound.GetComponent<BoxCollider2D>().size.x * 0.5f;
		}

		LeftBound = GameObject.Find( "LeftBound" );
		if(LeftBound)
		{
			leftExtent = LeftBound.transform.position.x - LeftBound.GetComponent<BoxCollider2D>().size.x * 0.5f;
		}

		TopBound = GameObject.Find( "TopBound" );
		if(TopBound)
		{
			topExtent = TopBound.transform.position.y + TopBound.GetComponent<BoxCollider2D>().size.y * 0.5f;
		}

		BottomBound = GameObject.Find( "BottomBound" );
		if(BottomBound)
		{
			bottomExtent = BottomBound.transform.position.y - BottomBound.GetComponent<BoxCollider2D>().size.y * 0.5f;
		}
	}


	void Start ()
	{
		Messenger.AddListener("EnableDrag", EnableDrag);
		Messenger.AddListener("DisableDrag", DisableDrag);
		Messenger.AddListener<float, float>("SetCameraZoom", SetZoom);
		Messenger.AddListener<GameObject, Vector3, float, bool>("SetCameraTarget", SetTarget);
		Messenger.AddListener("StopCameraFollow", StopFollow);
		Messenger.AddListener<MonoBehaviour>("LockCamera",LockCamera);
		Messenger.AddListener<MonoBehaviour>("UnlockCamera",UnlockCamera);
		Messenger.AddListener("ForceUnlockCamera",ForceUnlockCamera);
		Messenger.AddListener("ResetCameraBounds",SetBounds);

		cachedRigigbody2D.drag = NormalDrag;
		SetColliderSize();

		// Keys include the scene name, for example MinZoom_ followed by the loaded level name.
		MinZoom = Messenger.Request<float,string>("GetFloatProperty", string.Format("MinZoom_{0}", Application.loadedLevelName));
		MaxZoom = Messenger.Request<float,string>("GetFloatProperty", string.Format("MaxZoom_{0}", Application.loadedLevelName));
	}


	void Update()
	{
		InputState state = InputState.INVALID;
		float magnitude = 0.0f;
		float pinchAmount = 0.0f;
		Vector2 touchPosition = Vector2.zero;
		for(int i=0;i<Input.touchCount;i++)
		{
			Touch touch = Input.GetTouch(i);
			switch(touch.phase)
			{
				case TouchPhase.Began:
					// The first new finger becomes the drag finger and clears the fling velocity.
					if(FingerId1 == -1)
					{
						FingerId1 = touch.fingerId;
						state = InputState.ON_PRESS;
						touchPosition = touch.position;
						DragVelocity = Vector2.zero;
					}
					else if(FingerId2 == -1)
					{
						FingerId2 = touch.fingerId;
					}
					break;
				case TouchPhase.Ended:
				case TouchPhase.Canceled:
					// When the primary finger lifts, the second is promoted and re-pressed at its
					// own position so ClickPos is re-anchored and the camera does not jump.
					if(touch.fingerId == FingerId1)
					{
						FingerId1 = FingerId2;
						FingerId2 = -1;
						if(FingerId1 != -1)
						{
							state = InputState.ON_PRESS;
							touchPosition = GetTouchPosById(FingerId1);
						}
						else
						{
							state = InputState.ON_RELEASE;
						}
					}
					else if(touch.fingerId == FingerId2)
					{
						if(FingerId1 == FingerId2)
						{
							FingerId1 = FingerId2 = -1;
							state = InputState.INVALID;
						}
						else
						{
							FingerId2 = -1;
							state = InputState.ON_PRESS;
							touchPosition = GetTouchPosById(FingerId1);
						}
						DragVelocity = Vector2.zero;
					}
					CurrPinchCenter = PrevPinchCenter = Vector3.zero;
					break;
				case TouchPhase.Moved:
					// A move counts only for a single-finger drag and only if nothing else set the
					// state this frame, so a press or release in the same frame wins.
					if(FingerId1 != -1 && FingerId2 == -1 && touch.fingerId == FingerId1 && state == InputState.INVALID)
					{
						state = InputState.ON_MOVE;
						touchPosition = GetTouchPosById(FingerId1);
					}
					break;
				default:
					break;
			}
		}

		// With two fingers the frame becomes a pinch, which suppresses dragging and stops any
		// fling.
		if(FingerId1 != -1 && FingerId2 != -1)
		{
			state = InputState.ON_SCROLL;
			cachedRigigbody2D.velocity = Vector2.zero;
			DragVelocity = Vector2.zero;

			int indexOfFinger1 = 0;
			int indexOfFinger2 = 0;
			if(Input.touchCount > 1)
			{
				indexOfFinger1 = GetTouchIndexById(FingerId1);
				indexOfFinger2 = GetTouchIndexById(FingerId2);
				if(indexOfFinger1 != -1 && indexOfFinger2 != -1)
				{
					Touch touch1 = Input.GetTouch(indexOfFinger1);
					Touch touch2 = Input.GetTouch(indexOfFinger2);
		
					Vector2 posDiff = touch1.position - touch2.position;
					Vector2 touchDeltaPos1 = touch1.position - touch1.deltaPosition;
					Vector2 touchDeltaPos2 = touch2.position - touch2.deltaPosition;
					Vector2 deltaPosDiff = touchDeltaPos1 - touchDeltaPos2;
		
					// Current finger distance minus last frame's distance: fingers 300 px apart
					// that were 280 px apart give 20, so pinchAmount 0.06 and spreading zooms in.
					float deltaDistance = posDiff.magnitude - deltaPosDiff.magnitude;
		
					pinchAmount = 0.003f * deltaDistance;
				}
			}
		}

		switch(state)
		{
			case InputState.ON_SCROLL:
				break;
			case InputState.ON_PRESS:
				if(EnableInput == 0)
				{
					IsDragging = true;
					ClickPos = mainCamera.ScreenCamera.ScreenToWorldPoint(new Vector3(touchPosition.x, touchPosition.y, cachedTransform.position.z));
					Messenger.Broadcast("StartCameraDrag");
				}
				// Velocity is cleared even when input is disabled, so a press always stops a
				// fling.
				cachedRigigbody2D.velocity = Vector2.zero;
				break;
			case InputState.ON_RELEASE:
				if(IsDragging && EnableInput == 0)
				{
					IsDragging = false;
					cachedRigigbody2D.velocity = DragVelocity;
					Messenger.Broadcast("EndCameraDrag");
				}
				break;
			case InputState.ON_MOVE:
				if(IsDragging && EnableInput == 0)
				{
					// ClickPos minus the world point now under the finger; adding it to the camera
					// brings ClickPos back under the finger. With a secondary camera, ClickPos is
					// mapped into its world through screen space and the smaller of the two moves
					// is used.
					Vector3 moveDistance;
					if(secondaryCamera)
					{
						Vector3 prevTouchPos = mainCamera.ScreenCamera.ScreenToWorldPoint(new Vector3(touchPosition.x, touchPosition.y, cachedTransform.position.z));
						Vector3 prevTouchPosOnSecondaryCam = secondaryCamera.ScreenCamera.ScreenToWorldPoint(new Vector3(touchPosition.x, touchPosition.y, cachedTransform.position.z));
						Vector3 clickedPosOnSecondaryCam = mainCamera.ScreenCamera.WorldToScreenPoint(ClickPos);
						clickedPosOnSecondaryCam = secondaryCamera.ScreenCamera.ScreenToWorldPoint(clickedPosOnSecondaryCam);
						Vector3 mainMove = ClickPos - prevTouchPos;
						Vector3 secondaryMove = clickedPosOnSecondaryCam - prevTouchPosOnSecondaryCam;
	
						if(secondaryMove.magnitude < mainMove.magnitude)
						{
							moveDistance = secondaryMove;
						}
						else
						{
							moveDistance = mainMove;
						}
					}
					else
					{
						Vector3 prevTouchPos = mainCamera.ScreenCamera.ScreenToWorldPoint(new Vector3(touchPosition.x, touchPosition.y, cachedTransform.position.z));
						moveDistance = ClickPos - prevTouchPos;
					}


						moveDistance.x *= (RatioToBorder.x * MoveFactor.x);
						moveDistance.y *= (RatioToBorder.y * MoveFactor.y);
						cachedTransform.position += moveDistance;

					// Normalizing and scaling by speed gives moveDistance divided by deltaTime: a
					// 0.2 move in 0.02 s becomes 10 units per second, and a zero move stays zero.
					float speed = moveDistance.magnitude / Time.deltaTime;
					moveDistance.Normalize();
					DragVelocity = moveDistance * speed;
				}
				break;
		}

		currentInputPosition = touchPosition;
		// Zero when no pinch happened: 0.06 times speed 2 times 0.016 s gives 0.00192.
		magnitude = pinchZoomSpeed * pinchAmount * Time.deltaTime;

		if(zoomEnabled)
		{
			float targetZoom = cachedTk2dCamera.ZoomFactor + magnitude;
			// Skipping unchanged zoom avoids broadcasting CameraZoomed every idle frame.
			if(targetZoom != cachedTk2dCamera.ZoomFactor)
			{
				SetZoom(targetZoom);
			}
		} 

		KeepWithinBounds();
	}
	
	/// <summary>
	/// Shifts the camera so the view edges lie inside the bound extents: rightExtent 12, x 11 and
	/// half width 2 give a right edge of 13, so x moves to 10. Left and bottom are applied after
	/// right and top, so they win when the view is wider or taller than the bounds.
	/// </summary>
	public void KeepWithinBounds()
	{
		Vector3 position = cachedTransform.position;
		float screenRightExtent = position.x + cameraHalfW;
		float screenLeftExtent = position.x - cameraHalfW;
		float screenTopExtent = position.y + cameraHalfH;
		float screenBottomExtent = position.y - cameraHalfH;

		if(RightBound != null)
		{
			float rightDist = rightExtent - screenRightExtent;
			if(rightDist < 0.0f)
			{
				position.x += rightDist;
			}
		}
		if(LeftBound != null)
		{
			float leftDist = -(leftExtent - screenLeftExtent);
			if(leftDist < 0.0f)
			{
				position.x -= leftDist;
			}
		}

		if(TopBound != null)
		{
			float topDist = topExtent - screenTopExtent;
			if(topDist < 0.0f)
			{
				position.y += topDist;
			}
		}
		if(BottomBound != null)
		{
			float bottomDist = -(bottomExtent - screenBottomExtent);
			if(bottomDist < 0.0f)
			{
				position.y -= bottomDist;
			}
		}
		cachedTransform.position = position;
	}

	private int GetTouchIndexById(int fingerId)
	{
		for(int i=0;i<Input.touchCount;i++)
		{
			Touch touch = Input.GetTouch(i);
			if(touch.fingerId == fingerId)
			{
				return i;
			}
		}
		return -1;//invalid index
	}

	/// <summary>
	/// Native resolution over zoom, in pixels, scaled by 0.01 to world units: 1024x768 at zoom 2
	/// becomes 5.12 by 3.84, giving half sizes 2.56 and 1.92.
	/// </summary>
	private void SetColliderSize()
	{
		Vector3 dimensions = cachedTk2dCamera.NativeResolution / cachedTk2dCamera.ZoomFactor;
		dimensions.z = 1.0f;
		cachedCollider.size = dimensions * 0.01f;
		cameraHalfW = cachedCollider.size.x * 0.5f;
		cameraHalfH = cachedCollider.size.y * 0.5f;
	}

	/// <summary>
	/// Also re-anchors ClickPos to the first touch so a drag that is already under way does not
	/// jump.
	/// </summary>
	public void EnableDrag()
	{
		if(lockCameraOwner == null)
		{
			enableInput = 0;
			DragVelocity = new Vector2();
			ResetClickPos();
		}
	}

	public void DisableDrag()
	{
		if(lockCameraOwner == null)
		{
			enableInput = 1;
			DragVelocity = new Vector2();
		}
	}

	/// <summary>
	/// Only the first owner gets the lock, and drag and zoom are disabled before the owner is
	/// stored because they do nothing once a lock is held.
	/// </summary>
	protected void LockCamera(MonoBehaviour owner)
	{
		if(lockCameraOwner == null)
		{
			DisableDrag();
			DisableZoom();
			lockCameraOwner = owner;
			return;
		}
	}

	/// <summary>
	/// Only the owner can release, and the owner is cleared first so the enable calls are not
	/// blocked.
	/// </summary>
	protected void UnlockCamera(MonoBehaviour owner)
	{
		if(lockCameraOwner == owner)
		{
			lockCameraOwner = null;
			EnableDrag();
			EnableZoom();
			justUnlocked = true;
		}
	}

	public void ForceUnlockCamera()
	{
		lockCameraOwner = null;
		EnableDrag();
		EnableZoom();
		Game.ForceEnableInput();
		justUnlocked = true;
	}

	bool wasEnabled = false;
	/// <summary>
	/// Remembers whether drag was enabled so that a later EnableAndCheck restores it only in that
	/// case.
	/// </summary>
	void DisableAndCheck()
	{
		wasEnabled = enableInput == 0;
		DisableDrag();
		Game.DisableInput(this,true);
	}

	void EnableAndCheck()
	{
		if(wasEnabled)
		{
			EnableDrag();
			Game.EnableInput(this);
		}
	}

	public void EnableZoom()
	{
		if(lockCameraOwner == null)
		{
			zoomEnabled = true;
		}
	}

	public void DisableZoom()
	{
		if(lockCameraOwner == null)
		{
			zoomEnabled = false;
		}
	}

	protected Tweener followTween;
	protected Transform followTransform;
	protected Vector3 followOffset;
	/// <summary>
	/// Tweens the camera to the target plus offset with OutQuad easing. Killing an earlier
	/// CameraTarget tween also releases the input disable and lock it took, since its OnComplete
	/// will not run. A null target only stops following, and with follow set the end point tracks
	/// the target and FollowTarget pins the camera after completion.
	/// </summary>
	public virtual void SetTarget( GameObject target, Vector3 offset, float time, bool follow )
	{
		followTransform = target != null ? target.transform : null;
		followOffset = offset;
		StopCoroutine("FollowTarget");
		if(DOTween.Kill("CameraTarget") > 0)
		{
			Game.EnableInput(this);
			UnlockCamera(this);
		}
		if(target != null)
		{
			if(UIElement.OnBaseUILayer)
			{
				LockCamera(this);
			}
			Game.DisableInput(this,true);
			followTween = DOTween.To(()=>{return transform.position;}, (p)=>{transform.position = p;}, target.transform.position + offset, time)
				.SetId("CameraTarget")
				.SetEase(Ease.OutQuad)
				.OnComplete(()=>
				{
					if(follow)
					{
						StartCoroutine("FollowTarget");
					}
					Game.EnableInput(this);
					UnlockCamera(this);
				});
			if(follow)
				StartCoroutine("TweenToTarget");
		}
	}
	
	IEnumerator TweenToTarget()
	{
		while(followTween.IsPlaying())
		{
			// Changing the end value and seeking back to the elapsed time keeps the tween's
			// progress while its destination moves.
			float e = followTween.Elapsed();
			followTween.ChangeEndValue(followTransform.position + followOffset);
			followTween.Goto(e, true);
			yield return new WaitForEndOfFrame();
		}
	}

	IEnumerator FollowTarget()
	{
		// Ends when the target is destroyed, since Unity's == treats destroyed objects as null, or
		// when StopFollow stops it.
		while(followTransform != null)
		{
			transform.position = followTransform.position + followOffset;
			yield return null;
		}
	}
	
	void StopFollow()
	{
		StopCoroutine("FollowTarget");
	}


	/// <summary>
	/// Clamps to the zoom limits, so 5 with MaxZoom 3 becomes 3. A positive time tweens ZoomFactor
	/// and refreshes the collider on every tween update; otherwise the zoom, collider and broadcast
	/// are applied at once. Killing an earlier zoom tween releases its input disable and lock.
	/// </summary>
	public void SetZoom( float zoom, float time = 0 )
	{
		zoom = Mathf.Clamp(zoom, MinZoom, MaxZoom );
		if(DOTween.Kill("CameraZoom") > 0)
		{
			Game.EnableInput(this);
			UnlockCamera(this);
		}
		if(time > 0)
		{
			if(UIElement.OnBaseUILayer)
			{
				LockCamera(this);
			}
			Game.DisableInput(this,true);
			DOTween.To(()=>{return cachedTk2dCamera.ZoomFactor;}, (z)=>{cachedTk2dCamera.ZoomFactor = z;}, zoom, time)
				.SetId("CameraZoom")
				.SetEase(Ease.OutQuad)
				.OnComplete(()=>
				{
					UnlockCamera(this);
					Game.EnableInput(this);
					Messenger.Broadcast("CameraZoomed",zoom);
				}).OnUpdate(SetColliderSize);
		}
		else
		{
			cachedTk2dCamera.ZoomFactor = zoom;
			Messenger.Broadcast("CameraZoomed",zoom);
			SetColliderSize();
		}
	}

	public void ResetClickPos()
	{
		Vector2 touchPosition = Vector2.zero;
		// With no touches, the screen origin is used.
		if(Input.touchCount > 0)
		{
			touchPosition = Input.GetTouch(0).position;
		}
		ClickPos = mainCamera.ScreenCamera.ScreenToWorldPoint(new Vector3(touchPosition.x, touchPosition.y, cachedTransform.position.z));
	}

	private Vector2 GetTouchPosById(int fingerId)
	{
		int indexOfFinger = GetTouchIndexById(fingerId);
		// An unknown finger falls back to touch index 0, and zero is returned with a warning only
		// when there are no touches.
		if(indexOfFinger < 0)
		{
			indexOfFinger = 0;
		}
		if(indexOfFinger < Input.touchCount)
		{
			return Input.GetTouch(indexOfFinger).position;
		}
		DisableLogging.Logger.LogWarning(string.Format("CameraDrag::GetTouchPosById could not get touch index {0}, touchCount: {1}", indexOfFinger, Input.touchCount));
		return Vector2.zero;
	}

	void OnApplicationFocus( bool focused )
	{
		// Clears finger tracking on regaining focus so ids left from before the focus loss do not
		// block new presses.
		if(focused)
		{
			FingerId1 = -1;
			FingerId2 = -1;
		}
	}
}
