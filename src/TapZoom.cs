/*
 * Treats a short tap on this object's 2D collider as a zoom shortcut. A single touch that hits it
 * on the OverHotel layer arms the tap. Releasing within 25 pixels of the press sets the camera to
 * maximum zoom for IN or minimum zoom for OUT.
 */
using UnityEngine;

public class TapZoom : MonoBehaviour
{
	public CameraDrag mainCamera;
	public enum ZoomDirection
	{
		IN,
		OUT
	}

	public ZoomDirection zoomDirection;
	bool down = false;
	Vector3 lastPos;

	void Update()
	{
		if(!down && UICamera.touchCount == 1)
		{
			if(Physics2D.Raycast(mainCamera.GetComponent<Camera>().ScreenToWorldPoint(Input.mousePosition), Vector2.zero, 1000f, Utils.NameToLayerMask("OverHotel")).collider == gameObject.GetComponent<Collider2D>())
			{
				lastPos = Input.mousePosition;
				down = true;
			}
		}
		else if(down && UICamera.touchCount == 0)
		{
			if((lastPos - Input.mousePosition).magnitude <= 25f)
			{ 
				if (zoomDirection == ZoomDirection.IN)
				{ 
					mainCamera.SetZoom(mainCamera.MaxZoom);
				}
				else if (zoomDirection == ZoomDirection.OUT)
				{ 
					mainCamera.SetZoom(mainCamera.MinZoom);
				}
			}
			down = false;
		}
	}
}
