/*
 * Drag item that remembers its starting parent and local position and snaps back to them when
 * released. Setting ignoreStart skips the base drag-start setup for one drag. Each raw drag delta
 * is also reported to dragDelegate.
 */
using UnityEngine;

public class UIDragDropIgnoreRoot : UIDragDropItem{

	public delegate void DragDelegate(Vector2 delta);
	
	Vector3 ogPosition;
	Transform ogParent;
	public bool ignoreStart = false;
	
	public DragDelegate dragDelegate;
	
	
	void Awake() {
		this.ogParent = transform.parent;
		this.ogPosition = transform.localPosition;
		base.Awake();
	}
	
	public void PositonToOGPos() {
		transform.parent = this.ogParent;
		transform.localPosition = this.ogPosition;
	}
	
	protected override void OnDragDropStart() {
		UIDragDropRoot.root = null;
		if (ignoreStart) {
			mRoot = NGUITools.FindInParents<UIRoot>(this.ogParent);
		} else {
			base.OnDragDropStart();
		}
		ignoreStart = false;
	}

	protected override void OnDrag (Vector2 delta){
		// Movement uses the delta scaled by the root's pixel adjustment, while dragDelegate gets
		// the unscaled delta and must be set.
		OnDragDropMove(delta * mRoot.pixelSizeAdjustment);
		dragDelegate(delta);
	}
	
	protected override void OnPress (bool down){
		base.OnPress(down);
		if (!down) {
			PositonToOGPos();
		}
	}
	
}
