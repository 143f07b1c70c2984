/*
 * Crops a clipped sprite to the part of its own collider that another trigger collider with the
 * same tag overlaps. The crop resets to an all-zero rect when the other collider leaves, when any
 * tool activates, or when the tool closes. The 2D and 3D trigger handlers use the same math, each
 * against its own kind of collider.
 */
using UnityEngine;

[RequireComponent(typeof(tk2dClippedSprite))]
public class ClippedByCollider : MonoBehaviour
{
	private tk2dClippedSprite sprite;

	private void Start()
	{
		this.sprite = base.GetComponent<tk2dClippedSprite>();
		Messenger.AddListener("CloseTool", new Callback(this.OnClose));
		Messenger.AddListener<ClueTool>("ToolActivated", new Callback<ClueTool>(this.ToolActivated));
	}

	private void OnDestroy()
	{
		Messenger.RemoveListener("CloseTool", new Callback(this.OnClose));
		Messenger.RemoveListener<ClueTool>("ToolActivated", new Callback<ClueTool>(this.ToolActivated));
	}

	private void ToolActivated(ClueTool tool)
	{
		this.sprite.ClipRect = default(Rect);
	}

	private void OnClose()
	{
		this.sprite.ClipRect = default(Rect);
	}

	/// <summary>
	/// The clip rect is in fractions of the sprite's own bounds. With own min.x 0 and width 10,
	/// another collider spanning -3 to 4 gives width 0.4 from x 0. One starting at 6 gives x 0.6
	/// with the width left at 1.
	/// </summary>
	private void OnTriggerStay2D(Collider2D other)
	{
		// Colliders with a different tag leave the current clip unchanged.
		if (!other.CompareTag(base.tag))
		{
			return;
		}
		Bounds otherBounds = other.bounds;
		Bounds ownBounds = base.GetComponent<Collider2D>().bounds;
		Rect clipRect = new Rect(0f, 0f, 1f, 1f);
		if (otherBounds.min.x < ownBounds.min.x)
		{
			clipRect.width = (otherBounds.max.x - ownBounds.min.x) / ownBounds.size.x;
		}
		else
		{
			clipRect.x = (otherBounds.min.x - ownBounds.min.x) / ownBounds.size.x;
		}
		if (otherBounds.min.y < ownBounds.min.y)
		{
			clipRect.height = (otherBounds.max.y - ownBounds.min.y) / ownBounds.size.y;
		}
		else
		{
			clipRect.y = (otherBounds.min.y - ownBounds.min.y) / ownBounds.size.y;
		}
		this.sprite.ClipRect = clipRect;
	}

	private void OnTriggerExit2D(Collider2D other)
	{
		this.OnClose();
	}

	/// <summary>
	/// Same math as the 2D handler, applied to 3D colliders.
	/// </summary>
	private void OnTriggerStay(Collider other)
	{
		if (!other.CompareTag(base.tag))
		{
			return;
		}
		Bounds otherBounds = other.bounds;
		Bounds ownBounds = base.GetComponent<Collider>().bounds;
		Rect clipRect = new Rect(0f, 0f, 1f, 1f);
		if (otherBounds.min.x < ownBounds.min.x)
		{
			clipRect.width = (otherBounds.max.x - ownBounds.min.x) / ownBounds.size.x;
		}
		else
		{
			clipRect.x = (otherBounds.min.x - ownBounds.min.x) / ownBounds.size.x;
		}
		if (otherBounds.min.y < ownBounds.min.y)
		{
			clipRect.height = (otherBounds.max.y - ownBounds.min.y) / ownBounds.size.y;
		}
		else
		{
			clipRect.y = (otherBounds.min.y - ownBounds.min.y) / ownBounds.size.y;
		}
		this.sprite.ClipRect = clipRect;
	}

	private void OnTriggerExit(Collider other)
	{
		this.OnClose();
	}
}
