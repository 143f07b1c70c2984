/*
 * Places a "Floor N" label every six grid rows and keeps the labels over the hotel while shown.
 * Start creates the labels, mapping each row's world position to the screen through the main
 * camera and back into the UI through the UI camera. It pins each at local x 180 and starts them
 * hidden. Update repeats the placement each frame, but only while visible.
 */
using UnityEngine;
using System.Collections.Generic;

public class FloorLabels : MonoBehaviour {
	public GameObject label;
	public Camera UICamera;
	public tk2dCamera mainCamera;
	
	private HotelGrid hotelGrid;
	private List<GameObject> labels;
	private bool isVisible;
	
	void Awake () {
		hotelGrid = GameObject.FindGameObjectWithTag("HotelGrid").GetComponent<HotelGrid>();
		labels = new List<GameObject>();
	}
	
	void Start () {
		// Rows 6, 12, 18… below the grid height; for example, a height of 20 gives rows 6, 12 and
		// 18, labelled Floor 1 to 3.
		for (int i = 6; i < hotelGrid.height; i = i + 6) {
			Vector3 pos = hotelGrid.GetNodePosition(0, i);
			GameObject obj = (GameObject)Instantiate(label);
			labels.Add(obj);
			obj.transform.parent = transform;
			obj.transform.localPosition = new Vector3(0, 0, 0);
			obj.transform.localScale = new Vector3(1, 1, 1);
			Vector3 newPos = mainCamera.GetComponent<Camera>().WorldToScreenPoint(pos);
			newPos = UICamera.ScreenToWorldPoint(newPos);
			// z is flattened onto the UI plane.
			newPos.z = 0;
			obj.transform.position = newPos;
			Vector3 p = obj.transform.localPosition;
			p.x = 180;
			// Shifts labels up as the camera zooms out. A ZoomFactor of 1 adds 0, while 0.5 adds
			// 3.
			p.y += 3 * (1/tk2dCamera.Instance.ZoomFactor) - 3;
			obj.transform.localPosition = p;
			obj.GetComponent<UILabel>().text = "Floor " + (i/6);
		}
		
		OnClose();
	}
	
	void Update () {
		if (isVisible) {
			for (int i = 0; i < labels.Count; i++) {
				// Label i belongs to row (i+1)*6, matching the order Start created them in.
				Vector3 pos = hotelGrid.GetNodePosition(0, (i+1) * 6);
				GameObject obj = labels[i];
				Vector3 newPos = mainCamera.GetComponent<Camera>().WorldToScreenPoint(pos);
				newPos = UICamera.ScreenToWorldPoint(newPos);
				newPos.z = 0;
				obj.transform.position = newPos;
				Vector3 p = obj.transform.localPosition;
				p.x = 180;
				p.y += 3 * (1/mainCamera.ZoomFactor) - 3;
				obj.transform.localPosition = p;
			}
		}
	}

	public void OnOpen() {
		isVisible = true;
		foreach (GameObject obj in labels) {
			obj.SetActive(true);
		}
	}
	
	public void OnClose() {
		isVisible = false;
		foreach (GameObject obj in labels) {
			obj.SetActive(false);
		}
	}
}
