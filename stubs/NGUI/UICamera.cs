// Stand-in for NGUI's UICamera: sends OnPress/OnClick/OnDrag/OnDrop/OnHover when the host or a test touches an object.
using System.Collections.Generic;
using UnityEngine;

public class UICamera : MonoBehaviour
{
	public class MouseOrTouch
	{
		public Vector2 pos;
		public Vector2 lastPos;
		public Vector2 delta;
		public Vector2 totalDelta;
		public GameObject last;
		public GameObject current;
		public GameObject pressed;
		public GameObject dragged;
		public bool dragStarted;
	}

	public delegate void VoidDelegate(GameObject go);
	public delegate void BoolDelegate(GameObject go, bool state);
	public delegate void VectorDelegate(GameObject go, Vector2 delta);
	public delegate void ObjectDelegate(GameObject go, GameObject obj);

	public static List<UICamera> list = new List<UICamera>();

	public static VoidDelegate onClick;
	public static BoolDelegate onPress;
	public static BoolDelegate onHover;
	public static VectorDelegate onDrag;
	public static ObjectDelegate onDrop;

	public static UICamera current;
	public static Camera currentCamera;
	public static int currentTouchID = 0;
	public static MouseOrTouch currentTouch = GetTouch(0);
	public static GameObject hoveredObject;
	public static GameObject selectedObject;
	public static Vector2 lastTouchPosition = Vector2.zero;
	public static bool isDragging = false;

	static Dictionary<int, MouseOrTouch> mTouches;
	static int mInstances = 0;
	static GameObject mLastClicked;
	static float mLastClickTime;

	public LayerMask eventReceiverMask = -1;

	public Camera cachedCamera
	{
		get { return GetComponent<Camera>(); }
	}

	public static Camera mainCamera
	{
		get { return list.Count > 0 ? list[0].cachedCamera : null; }
	}

	public static int touchCount
	{
		get
		{
			int count = 0;
			foreach (MouseOrTouch t in mTouches.Values)
			{
				if (t.pressed != null) ++count;
			}
			return count;
		}
	}

	protected virtual void Awake()
	{
		++mInstances;
	}

	protected virtual void OnDestroy()
	{
		--mInstances;
	}

	protected virtual void OnEnable()
	{
		list.Add(this);
		list.Sort((a, b) => GetDepth(b).CompareTo(GetDepth(a)));
	}

	protected virtual void OnDisable()
	{
		list.Remove(this);
	}

	static float GetDepth(UICamera cam)
	{
		Camera c = cam.cachedCamera;
		return c != null ? c.depth : 0f;
	}

	/// <summary>
	/// In NGUI negative IDs are mouse buttons kept apart from touches; this stub stores every ID,
	/// negative or not, as a touch.
	/// </summary>
	public static MouseOrTouch GetTouch(int id)
	{
		if (mTouches == null) mTouches = new Dictionary<int, MouseOrTouch>();
		MouseOrTouch touch;
		if (!mTouches.TryGetValue(id, out touch))
		{
			touch = new MouseOrTouch();
			mTouches.Add(id, touch);
		}
		return touch;
	}

	public static UICamera FindCameraForLayer(int layer)
	{
		int layerMask = 1 << layer;
		foreach (UICamera cam in list)
		{
			Camera c = cam.cachedCamera;
			if (c != null && (c.cullingMask & layerMask) != 0) return cam;
		}
		return null;
	}

	public static void Notify(GameObject go, string funcName, object obj)
	{
		if (go == null || !go.activeInHierarchy) return;
		if (obj == null) go.SendMessage(funcName, SendMessageOptions.DontRequireReceiver);
		else go.SendMessage(funcName, obj, SendMessageOptions.DontRequireReceiver);
	}

	// The camera whose event mask takes the object's layer, as NGUI's raycast would find it. With no UICamera
	// at all the event still goes through (with current null); with UICameras that are all disabled it does not.
	static bool FindEventCamera(GameObject go, out UICamera cam)
	{
		cam = null;
		if (mInstances <= 0) return true;
		int layerMask = 1 << go.layer;
		foreach (UICamera c in list)
		{
			Camera camera = c.cachedCamera;
			int cullingMask = camera != null ? camera.cullingMask : -1;
			if ((cullingMask & c.eventReceiverMask.value & layerMask) != 0)
			{
				cam = c;
				return true;
			}
		}
		return false;
	}

	static bool BeginEvent(GameObject go, int touchID)
	{
		UICamera cam;
		if (go == null || !FindEventCamera(go, out cam)) return false;
		current = cam;
		currentCamera = cam != null ? cam.cachedCamera : null;
		currentTouchID = touchID;
		currentTouch = GetTouch(touchID);
		currentTouch.last = currentTouch.current;
		currentTouch.current = go;
		if (currentCamera != null && currentTouch.pressed == null)
		{
			Vector3 sp = currentCamera.WorldToScreenPoint(go.transform.position);
			currentTouch.lastPos = currentTouch.pos;
			currentTouch.pos = new Vector2(sp.x, sp.y);
			lastTouchPosition = currentTouch.pos;
		}
		if (hoveredObject != go && currentTouch.pressed == null)
		{
			GameObject previous = hoveredObject;
			hoveredObject = go;
			if (previous != null)
			{
				if (onHover != null) onHover(previous, false);
				Notify(previous, "OnHover", false);
			}
			if (onHover != null) onHover(go, true);
			Notify(go, "OnHover", true);
		}
		hoveredObject = go;
		return true;
	}

	// Touch helpers for the host and tests (touch 0 unless given). Each returns false when no enabled UICamera takes the object's layer.
	public static bool Hover(GameObject go)
	{
		return BeginEvent(go, 0);
	}

	public static bool Press(GameObject go, bool down)
	{
		return Press(go, down, 0);
	}

	public static bool Press(GameObject go, bool down, int touchID)
	{
		bool hit = BeginEvent(go, touchID);
		if (down)
		{
			if (hit) PressTouch(currentTouch);
			return hit;
		}
		if (!hit)
		{
			// The finger lifts over nothing that takes events: the touch still ends.
			currentTouchID = touchID;
			currentTouch = GetTouch(touchID);
			currentTouch.current = null;
		}
		ReleaseTouch(currentTouch);
		return hit;
	}

	public static bool Click(GameObject go)
	{
		return Press(go, true) && Press(go, false);
	}

	// Moves the finger by delta over go; when nothing is pressed yet, go is pressed first.
	public static bool Drag(GameObject go, Vector2 delta)
	{
		MouseOrTouch touch = GetTouch(0);
		if (touch.pressed == null && !Press(go, true)) return false;
		GameObject previous = touch.current;
		if (!BeginEvent(go, 0)) return false;
		// NGUI only starts a drag once the touch moves past its drag threshold; here the first
		// Drag call starts it at once.
		if (!touch.dragStarted) StartDrag(touch);
		if (previous != go)
		{
			Notify(previous, "OnDragOut", touch.dragged);
			Notify(go, "OnDragOver", touch.dragged);
		}
		DragTouch(touch, delta);
		return true;
	}

	// Drops the dragged object on target: the drag starts if it has not yet, then the finger lifts over target.
	public static bool Drop(GameObject target, GameObject dragged)
	{
		MouseOrTouch touch = GetTouch(0);
		if (touch.pressed == null && !Press(dragged, true)) return false;
		if (!touch.dragStarted) StartDrag(touch);
		return Press(target, false);
	}

	static void PressTouch(MouseOrTouch touch)
	{
		touch.pressed = touch.current;
		touch.dragged = touch.current;
		touch.dragStarted = false;
		touch.delta = Vector2.zero;
		touch.totalDelta = Vector2.zero;
		if (selectedObject != touch.pressed)
		{
			GameObject previous = selectedObject;
			selectedObject = touch.pressed;
			Notify(previous, "OnSelect", false);
			Notify(selectedObject, "OnSelect", true);
		}
		if (onPress != null) onPress(touch.pressed, true);
		Notify(touch.pressed, "OnPress", true);
	}

	static void StartDrag(MouseOrTouch touch)
	{
		touch.dragStarted = true;
		isDragging = true;
		Notify(touch.dragged, "OnDragStart", null);
		isDragging = false;
	}

	static void DragTouch(MouseOrTouch touch, Vector2 delta)
	{
		if (touch.dragged == null) return;
		if (!touch.dragStarted) StartDrag(touch);
		touch.delta = delta;
		touch.totalDelta += delta;
		touch.lastPos = touch.pos;
		touch.pos += delta;
		lastTouchPosition = touch.pos;
		isDragging = true;
		if (onDrag != null) onDrag(touch.dragged, delta);
		Notify(touch.dragged, "OnDrag", delta);
		isDragging = false;
	}

	static void ReleaseTouch(MouseOrTouch touch)
	{
		GameObject pressed = touch.pressed;
		if (pressed != null)
		{
			if (onPress != null) onPress(pressed, false);
			Notify(pressed, "OnPress", false);
		}
		if (touch.dragStarted)
		{
			if (touch.current != null && touch.current != touch.dragged)
			{
				if (onDrop != null) onDrop(touch.current, touch.dragged);
				Notify(touch.current, "OnDrop", touch.dragged);
			}
			Notify(touch.dragged, "OnDragEnd", null);
		}
		else if (pressed != null && pressed == touch.current)
		{
			if (onClick != null) onClick(pressed);
			Notify(pressed, "OnClick", null);
			float time = Time.realtimeSinceStartup;
			if (mLastClicked == pressed && time - mLastClickTime < 0.35f)
			{
				Notify(pressed, "OnDoubleClick", null);
				mLastClicked = null;
			}
			else
			{
				mLastClicked = pressed;
				mLastClickTime = time;
			}
		}
		touch.dragStarted = false;
		touch.pressed = null;
		touch.dragged = null;
	}

	/// <summary>
	/// NGUI's ProcessTouch raycasts from the input and works out drags against a drag threshold;
	/// this stub does no hit testing and only runs the press and release steps on the current
	/// touch.
	/// </summary>
	public void ProcessTouch(bool pressed, bool released)
	{
		current = this;
		currentCamera = cachedCamera;
		if (currentTouch == null) currentTouch = GetTouch(currentTouchID);
		if (pressed) PressTouch(currentTouch);
		if (released) ReleaseTouch(currentTouch);
	}
}
