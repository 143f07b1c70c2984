/*
 * Shows a Spine animation at the pointer on ShowMIA and hides it on HideMIA, starting hidden.
 * Listeners are removed on destroy unless the messenger was already cleared.
 */
using UnityEngine;
using Spine.Unity;

public class MIA : MonoBehaviour {

	public tk2dCamera					mainCamera;
	
	void Start () {
		Messenger.AddListener("ShowMIA", ShowMIA);
		Messenger.AddListener("HideMIA", HideMIA);
		HideMIA();
	}
	
	void ShowMIA () {
		gameObject.SetActive(true);
		GetComponent<SkeletonAnimation>().Reset();
		Vector3 pos = Camera.main.ScreenToWorldPoint(Input.mousePosition);
		pos.z = -9;
		// Scale is 1/zoom, so the on-screen size stays fixed; at zoom 1 it sits 1 unit above the
		// pointer, and at 1.5 exactly on it.
		pos.y += (2 * (1.5f - mainCamera.ZoomFactor));
		transform.position = pos;
		transform.localScale = new Vector3(1/mainCamera.ZoomFactor, 1/mainCamera.ZoomFactor, 1);
	}
	
	void HideMIA () {
		gameObject.SetActive(false);
	}
	
	void OnDestroy () {
		if ( !SceneManager.ClearedMessenger ) {
			RemoveListeners();
		}
	}
	
	public void RemoveListeners () {
		Messenger.RemoveListener("ShowMIA", ShowMIA);
		Messenger.RemoveListener("HideMIA", HideMIA);
	}
}
