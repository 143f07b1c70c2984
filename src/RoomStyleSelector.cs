/*
 * Clicking broadcasts "SetStyle" with this GameObject's name as the style.
 */
using UnityEngine;

public class RoomStyleSelector : MonoBehaviour {
	
	public void OnClick() {
		Messenger.Broadcast("SetStyle", name);
	}
}
