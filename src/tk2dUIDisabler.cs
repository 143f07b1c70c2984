/*
 * Turns tk2d UI input off while this object is pressed. Release turns it back on, and so do
 * drag-out or disable, but only after a press.
 */
using UnityEngine;

public class tk2dUIDisabler : MonoBehaviour {

	bool wasDisabled;
	
	void OnPress(bool pressed)
	{
		if (pressed) {
			Enable(false);
			wasDisabled = true;
		} else {
			Enable(true);
		}
	}

	void OnDragOut()
	{
		OnDisable();
	}
	
	void Enable(bool enable)
	{
		tk2dUIManager.Instance.InputEnabled = enable;
	}
	
	void OnDisable()
	{
		if (wasDisabled) {
			wasDisabled = false;
			Enable(true);
		}
	}
}
