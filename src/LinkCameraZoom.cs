using UnityEngine;

/// <summary>
/// Hack to ZoomFactor the secondary camera when the primary changes.
/// </summary>
public class LinkCameraZoom : MonoBehaviour {
	public tk2dCamera primary;
	public tk2dCamera secondary;

	void Start () {
		
	}
	
	/// <summary>
	/// Copies the zoom every frame, so the secondary camera always matches within the same frame.
	/// </summary>
	void Update () {
		secondary.ZoomFactor = primary.ZoomFactor;
	}
}
