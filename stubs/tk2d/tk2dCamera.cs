// Stand-in for 2D Toolkit's tk2dCamera: holds the zoom and native resolution, answers the screen extents and keeps its Camera's orthographic size in step.
using UnityEngine;

[RequireComponent(typeof(Camera))]
public class tk2dCamera : MonoBehaviour
{
	// World units are pixels / 100 (WrapAroundCam.cs works with 100 * ZoomFactor pixels per unit).
	const float PixelsPerMeter = 100f;

	static tk2dCamera inst;

	public int nativeResolutionWidth = 960;
	public int nativeResolutionHeight = 640;
	public bool viewportClippingEnabled;
	public Vector4 viewportRegion = new Vector4(0f, 0f, 100f, 100f);
	[SerializeField] float zoomFactor = 1f;

	public static tk2dCamera Instance
	{
		get
		{
			if (inst == null)
				inst = FindObjectOfType<tk2dCamera>();
			return inst;
		}
	}

	public float ZoomFactor
	{
		get { return zoomFactor; }
		set
		{
			zoomFactor = Mathf.Max(0.01f, value);
			UpdateCamera();
		}
	}

	public Camera ScreenCamera
	{
		get { return GetComponent<Camera>(); }
	}

	public Vector2 NativeResolution
	{
		get { return new Vector2(nativeResolutionWidth, nativeResolutionHeight); }
	}

	// The native resolution's area in world units around the camera, at the current zoom.
	public Rect NativeScreenExtents
	{
		get { return Extents(nativeResolutionWidth, nativeResolutionHeight); }
	}

	// The screen's area in world units around the camera, at the current zoom.
	public Rect ScreenExtents
	{
		get { return Extents(Screen.width, Screen.height); }
	}

	Rect Extents(float pixelWidth, float pixelHeight)
	{
		float w = pixelWidth / PixelsPerMeter / zoomFactor;
		float h = pixelHeight / PixelsPerMeter / zoomFactor;
		return new Rect(-w / 2f, -h / 2f, w, h);
	}

	void UpdateCamera()
	{
		Camera cam = GetComponent<Camera>();
		if (cam != null)
		{
			cam.orthographic = true;
			cam.orthographicSize = ScreenExtents.height / 2f;
		}
	}

	void Awake()
	{
		if (inst == null)
			inst = this;
		UpdateCamera();
	}

	void OnDestroy()
	{
		if ((object)inst == this)
			inst = null;
	}
}
