/*
 * Keeps a secondary camera at a fixed 30.3-unit horizontal offset from the main camera and renders
 * it through a clipped viewport strip beside the main view. Start measures the margins between
 * native and current screen extents. LateUpdate sizes the strip from the main camera's x position
 * and zoom. Once the strip reaches full width, it snaps the main camera onto the secondary. Zoom
 * is copied to the secondary camera and to a static field each frame.
 */
using UnityEngine;

public class WrapAroundCam : MonoBehaviour 
{
	private static Vector3 offset = new Vector3(30.3f, 0f);
	public static Vector3 Offset { get { return offset; } }
	public static float Zoom;

	public tk2dCamera mainCam;
	public tk2dCamera secondaryCam;
	public Vector4 viewport;

	private Camera cam;
	private CameraDrag cameraDrag;

	private float widthOffset;
	private float zoomAdjust;

	#region MonoBehaviour
	void Awake()
	{
		float zoom = mainCam.ZoomFactor;
		secondaryCam.ZoomFactor = zoom;
		Zoom = zoom;
	}

	void Start()
	{
		cameraDrag = mainCam.GetComponent<CameraDrag>();
		cam = GetComponent<Camera>();

		secondaryCam.viewportClippingEnabled = true;

		// Set the vertical offset
		float vertOffset = 0f;
		if (secondaryCam.NativeScreenExtents.height != secondaryCam.ScreenExtents.height)
		{		
			// Half the height difference, converted to native pixels. Native extents 10, current
			// extents 8 and native height 768 give 2 × 76.8 / 2 = 76.8.
			vertOffset = secondaryCam.NativeScreenExtents.height - secondaryCam.ScreenExtents.height;
			float multiplier = secondaryCam.NativeResolution.y / secondaryCam.NativeScreenExtents.height;
			vertOffset *= multiplier;
			vertOffset /= 2f;
		}

		// Set the width offset
		if (secondaryCam.NativeScreenExtents.width != secondaryCam.ScreenExtents.width)
		{
			// Have to add it to the offset later, because it cancels because we're inverting the values
			widthOffset = secondaryCam.NativeScreenExtents.width - secondaryCam.ScreenExtents.width;
			float multiplier = secondaryCam.NativeResolution.x / secondaryCam.NativeScreenExtents.width;
			widthOffset *= multiplier;
			widthOffset /= 2f;
		}

		// Read as x, y, width and height; the height removes vertOffset at both the top and the
		// bottom.
		viewport = new Vector4(0, vertOffset, 1f, secondaryCam.nativeResolutionHeight + vertOffset * -2);
	}

	void LateUpdate()
	{
		zoomAdjust = 1540f * mainCam.ZoomFactor - 497;

		// Tests the width computed in the previous frame, before it is recalculated below.
		if (viewport.z >= secondaryCam.nativeResolutionWidth)
		{
			// Move the camera back into the grid without acting like it's moving
			mainCam.transform.position = secondaryCam.transform.position;
			cameraDrag.ResetClickPos();
		}

		Vector3 localPos = mainCam.transform.localPosition;
		if (localPos.x <= 0)
		{
			secondaryCam.transform.position = mainCam.transform.position + Offset;
			// With zoom 1, x = -15 and no width offset, zoomAdjust is 1043, so the width is 1500 −
			// 1043 = 457, clamped to at least 1.
			viewport.z = -(100f * mainCam.ZoomFactor) * mainCam.transform.position.x - zoomAdjust + -widthOffset;
			viewport.z = Mathf.Max(viewport.z, 1f);
			viewport.x = widthOffset;
		}
		else
		{
			secondaryCam.transform.position = mainCam.transform.position - Offset;
			viewport.z = (100f * mainCam.ZoomFactor) * mainCam.transform.position.x - zoomAdjust + -widthOffset;
			viewport.z = Mathf.Max(viewport.z, 1f);
			viewport.x = mainCam.nativeResolutionWidth - viewport.z + -widthOffset;
		}

		if (secondaryCam.viewportRegion != viewport)
		{
			bool viewportVisible = viewport.z >= 1f;
			cam.enabled = viewportVisible;

			if (viewportVisible)
			{
				secondaryCam.viewportRegion = viewport;
			}
		}

		float zoom = mainCam.ZoomFactor;
		this.secondaryCam.ZoomFactor = zoom;
		Zoom = zoom;
	}
	#endregion
}
