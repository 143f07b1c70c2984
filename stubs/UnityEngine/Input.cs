// Stand-in for Unity's Input, Touch, LocationService and their enums: answers what the host or a test sets (no touch, no button, no location by default).
using System.Collections.Generic;

namespace UnityEngine
{
	public enum TouchPhase
	{
		Began,
		Moved,
		Stationary,
		Ended,
		Canceled
	}

	public enum DeviceOrientation
	{
		Unknown,
		Portrait,
		PortraitUpsideDown,
		LandscapeLeft,
		LandscapeRight,
		FaceUp,
		FaceDown
	}

	public enum KeyCode
	{
		None = 0,
		R = 114
	}

	public struct Touch
	{
		public int fingerId { get; set; }
		public Vector2 position { get; set; }
		public Vector2 deltaPosition { get; set; }
		public float deltaTime { get; set; }
		public int tapCount { get; set; }
		public TouchPhase phase { get; set; }
	}

	public enum LocationServiceStatus
	{
		Stopped,
		Initializing,
		Running,
		Failed
	}

	public struct LocationInfo
	{
		public float latitude { get; set; }
		public float longitude { get; set; }
		public float altitude { get; set; }
		public float horizontalAccuracy { get; set; }
		public double timestamp { get; set; }
	}

	public class LocationService
	{
		// Set by the host or a test; a device without location answers false.
		public bool isEnabledByUser { get; set; }
		public LocationServiceStatus status { get; private set; }
		public LocationInfo lastData { get; set; }

		public void Start() { Start(10f, 10f); }

		public void Start(float desiredAccuracyInMeters, float updateDistanceInMeters)
		{
			status = isEnabledByUser ? LocationServiceStatus.Running : LocationServiceStatus.Failed;
		}

		public void Stop() { status = LocationServiceStatus.Stopped; }
	}

	public static class Input
	{
		static Touch[] touchList = new Touch[0];
		static readonly bool[] buttons = new bool[3];
		static readonly int[] buttonFrame = { -10, -10, -10 };
		static readonly Dictionary<KeyCode, bool> keys = new Dictionary<KeyCode, bool>();
		static readonly Dictionary<KeyCode, int> keyFrame = new Dictionary<KeyCode, int>();

		public static Vector3 mousePosition { get; set; }
		public static bool multiTouchEnabled { get; set; } = true;
		public static DeviceOrientation deviceOrientation { get; set; }
		public static LocationService location { get; } = new LocationService();

		// Host/test: the touches of the coming frames (none clears them).
		public static void SetTouches(params Touch[] touches) { touchList = touches ?? new Touch[0]; }

		public static int touchCount { get { return touchList.Length; } }
		public static Touch[] touches { get { return (Touch[])touchList.Clone(); } }
		public static Touch GetTouch(int index) { return touchList[index]; }

		// Host/test: presses or releases a mouse button; GetMouseButtonDown/Up answer true during the next frame.
		public static void SetMouseButton(int button, bool down)
		{
			if (buttons[button] == down)
				return;
			buttons[button] = down;
			buttonFrame[button] = Time.frameCount + 1;
		}

		public static bool GetMouseButton(int button) { return buttons[button]; }
		public static bool GetMouseButtonDown(int button) { return buttons[button] && buttonFrame[button] == Time.frameCount; }
		public static bool GetMouseButtonUp(int button) { return !buttons[button] && buttonFrame[button] == Time.frameCount; }

		// Host/test: presses or releases a key, as SetMouseButton.
		public static void SetKey(KeyCode key, bool down)
		{
			if (GetKey(key) == down)
				return;
			keys[key] = down;
			keyFrame[key] = Time.frameCount + 1;
		}

		public static bool GetKey(KeyCode key) { return keys.TryGetValue(key, out bool d) && d; }
		public static bool GetKeyDown(KeyCode key) { return GetKey(key) && keyFrame[key] == Time.frameCount; }
		public static bool GetKeyUp(KeyCode key) { return !GetKey(key) && keyFrame.TryGetValue(key, out int f) && f == Time.frameCount; }
	}
}
