// Stand-in for NGUI's UIDragDropItem and UIDragDropRoot: an item that follows the drag under the drag root and goes back on release.
using UnityEngine;

public class UIDragDropRoot : MonoBehaviour
{
	public static Transform root;

	protected virtual void OnEnable()
	{
		root = transform;
	}

	protected virtual void OnDisable()
	{
		if (root == transform) root = null;
	}
}

public class UIDragDropItem : MonoBehaviour
{
	protected Transform mTrans;
	protected Transform mParent;
	protected UIRoot mRoot;
	protected UIGrid mGrid;
	protected UITable mTable;
	protected int mTouchID = int.MinValue;
	protected bool mPressed = false;
	protected bool mDragging = false;

	protected virtual void Awake()
	{
		mTrans = transform;
	}

	protected virtual void OnPress(bool isPressed)
	{
		mPressed = isPressed;
	}

	protected virtual void OnDragStart()
	{
		if (!enabled || mTouchID != int.MinValue) return;
		if (mTrans == null) mTrans = transform;
		mDragging = true;
		OnDragDropStart();
	}

	protected virtual void OnDrag(Vector2 delta)
	{
		if (!mDragging || !enabled || mTouchID != UICamera.currentTouchID) return;
		OnDragDropMove(delta * (mRoot != null ? mRoot.pixelSizeAdjustment : 1f));
	}

	protected virtual void OnDragEnd()
	{
		if (!enabled || mTouchID != UICamera.currentTouchID) return;
		StopDragging(UICamera.hoveredObject);
	}

	public void StopDragging(GameObject go)
	{
		if (mDragging)
		{
			mDragging = false;
			OnDragDropRelease(go);
		}
		mTouchID = int.MinValue;
	}

	protected virtual void OnDragDropStart()
	{
		if (mTrans == null) mTrans = transform;
		mTouchID = UICamera.currentTouchID;
		mParent = mTrans.parent;
		mRoot = NGUITools.FindInParents<UIRoot>(mParent);
		mGrid = NGUITools.FindInParents<UIGrid>(mParent);
		mTable = NGUITools.FindInParents<UITable>(mParent);
		if (UIDragDropRoot.root != null) mTrans.parent = UIDragDropRoot.root;
		if (mTable != null) mTable.repositionNow = true;
		if (mGrid != null) mGrid.repositionNow = true;
	}

	protected virtual void OnDragDropMove(Vector2 delta)
	{
		mTrans.localPosition += new Vector3(delta.x, delta.y, 0f);
	}

	// Back under the parent the drag started from; a grid or table there lays it out again.
	protected virtual void OnDragDropRelease(GameObject surface)
	{
		mTouchID = int.MinValue;
		if (mTrans == null) mTrans = transform;
		// The surface argument is ignored here. NGUI's item moves under a UIDragDropContainer
		// found above the surface when there is one, and only otherwise goes back to its first
		// parent.
		if (mParent != null) mTrans.parent = mParent;
		if (mTable != null) mTable.repositionNow = true;
		if (mGrid != null) mGrid.repositionNow = true;
	}
}
