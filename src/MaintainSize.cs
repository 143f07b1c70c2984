/*
 * Scales its object inversely to the tk2d camera zoom so its on-screen size stays fixed; scale is
 * its localScale at zoom 1.
 */
using UnityEngine;

public class MaintainSize : MonoBehaviour
{
	public float scale;
	float prevZoom;
	void Start()
	{
		if(scale == 0)
		{
			scale = transform.localScale.x * tk2dCamera.Instance.ZoomFactor;
		}
	}
	
	void LateUpdate()
	{
		if(tk2dCamera.Instance.ZoomFactor != prevZoom)
		{
			Refresh();
			prevZoom = tk2dCamera.Instance.ZoomFactor;
		}
	}
	
	public void Refresh()
	{
		transform.localScale = Vector3.one * (1/tk2dCamera.Instance.ZoomFactor) * scale;
	}
}
