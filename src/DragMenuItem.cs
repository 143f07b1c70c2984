using UnityEngine;

/// <summary>
/// Menu entry that tells a click from a leftward drag. A drag past the tolerance hands the item off
/// to placement.
/// </summary>
public class DragMenuItem : MonoBehaviour
{
	/// <summary>
	/// Negative because only a leftward drag counts. The thumbnail starts following after 25 units
	/// and the grab happens after 100.
	/// </summary>
	const float TOLERANCE = -100f;
	/// <summary>
	/// Shared across all items, and looked up once from the UI layer.
	/// </summary>
	static Camera uiCam;

	public UISprite thumbnail;	//VaultItem thumbnail

	private Vector3 thumbPos;		//Save the home position of the object
	private bool dragged;			//Was it dragged enough to count?
	private Vector2 drag;			//Drag offset

	//Save the home position of the thumbnail
	void Start()
	{
		if (uiCam == null)
		{
			uiCam = UICamera.FindCameraForLayer(LayerMask.NameToLayer("UI")).GetComponent<Camera>();
		}
		thumbPos = thumbnail.transform.localPosition;
	}

	void OnClick()
	{
		// Any drag movement at all since the press stops the click.
		if (drag.magnitude == 0)
		{
			Clicked();
		}
	}

	protected virtual void OnPress(bool isDown)
	{
		//If we just pressed, reset the drag offset
		if (isDown)
		{
			drag = Vector2.zero;
			dragged = false;
		}
		else
		{
			ResetThumbnailPos();
		}
	}

	protected virtual void OnDrag(Vector2 delta)
	{	//Update X coordinate for dragging
		drag += delta;
		// The thumbnail only follows the pointer horizontally and snaps home when moved back
		// inside the threshold.
		if (drag.x < -25f)
		{
			Vector3 pos = thumbnail.transform.position;
			pos.x = uiCam.ScreenToWorldPoint(UICamera.lastTouchPosition).x;
			thumbnail.transform.position = pos;
		}
		else
		{
			ResetThumbnailPos();
		}

		// dragged makes the grab fire once per press.
		if (drag.x < TOLERANCE && !dragged) //If far enough left
		{	//Spawn furniture under mouse, pass dragged item to placement system
			Dragged();
		}
	}

	protected virtual void Dragged()
	{
		Messenger.Broadcast("GrabbedVertMenuItem");
		thumbnail.gameObject.SetActive(false);
		dragged = true;
	}

	protected virtual void Clicked()
	{

	}

	protected void ResetThumbnailPos()
	{
		thumbnail.gameObject.SetActive(true);
		thumbnail.transform.localPosition = thumbPos;
	}
}
