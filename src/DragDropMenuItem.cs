/*
 * Drag sprite that follows the pointer after an amenity drag starts and resolves the drop on
 * release. A release over the current hotel room's collider sends dropMessage with the stored
 * index to that room and re-enables input; any other release broadcasts "Error". Each release
 * deactivates the sprite and, if set, broadcasts releaseMessage.
 */
using UnityEngine;
using HutongGames.PlayMaker;

public class DragDropMenuItem : MonoBehaviour {

	int dbIndex;
	public int DbIndex {
		set {
			dbIndex = value;
		}
		get {
			return dbIndex;
		}
	}

	const int THRESHOLD_X = 372;
	
	private Vector3 originalPos;
	public string dropMessage;
	public string releaseMessage;
	public UISprite sprite;

	public void SetSprite(string spriteName){
		sprite.spriteName = spriteName;
		sprite.MakePixelPerfect();
		// Parks the sprite far to the right until the next Update moves it under the pointer.
		transform.position = Vector3.right * 10000f;
	}

	void Start ()
	{
		originalPos = transform.position;
	}

	void Update ()
	{
		Vector3 temp = UICamera.currentCamera.ScreenToWorldPoint(Input.mousePosition);
		// Keeps the sprite's own depth while taking the pointer's x and y.
		temp.z = transform.position.z;
		transform.position = temp;

		if(Input.GetMouseButtonUp(0)){
			var error = true;
			HotelRoom current = Messenger.Request<HotelRoom>("GetCurrentHotelRoom");
			if(current){
				Vector2 wp = Camera.main.ScreenToWorldPoint(Input.mousePosition);
				// A zero-direction raycast on the HotelRoom layer acts as a point test at the
				// pointer.
				RaycastHit2D hit =  Physics2D.Raycast(wp, Vector2.zero, Mathf.Infinity, Utils.NameToLayerMask("HotelRoom"));
 
				// A hit on any room other than the current hotel room is still treated as an
				// error.
				if(hit && current.GetComponent<Collider2D>() == hit.collider){
					current.SendMessage(dropMessage, dbIndex);
					Messenger.Broadcast("EnableInput");
					error = false;
				}
			}
			if(error){
				Messenger.Broadcast("Error");
			}
			gameObject.SetActive(false);
			if(!string.IsNullOrEmpty(releaseMessage)){
				Messenger.Broadcast(releaseMessage);
			}
		}
	}
}
