/*
 * Toggles UI input and UI camera rendering in response to configurable Messenger events,
 * subscribing afresh on every level load. By default, input is disabled on scene fade-out and
 * enabled on fade-in.
 */
using UnityEngine;

public class CameraEventHandler : MonoBehaviour
{
	public CameraEventHandler()
	{
	}

	private void Start()
	{
		this.uiCamera = base.GetComponent<UICamera>();
		// The mask is cached here so Show can restore it after Hide sets it to zero.
		this.cullingMask = this.uiCamera.cachedCamera.cullingMask;
	}

	private void StartListening()
	{
		foreach (string message in this.disableOnEvents)
		{
			Messenger.AddListener(message, new Callback(this.Disable));
		}
		foreach (string message2 in this.enableOnEvents)
		{
			Messenger.AddListener(message2, new Callback(this.Enable));
		}
		foreach (string message3 in this.hideLayerOnEvents)
		{
			Messenger.AddListener(message3, new Callback(this.Hide));
		}
		foreach (string message4 in this.showLayerOnEvents)
		{
			Messenger.AddListener(message4, new Callback(this.Show));
		}
	}

	private void OnLevelWasLoaded(int level)
	{
		this.StartListening();
	}

	private void Disable()
	{
		// This component is passed as the owner of the input lock.
		Game.DisableInput(this, true);
	}

	private void Enable()
	{
		Game.EnableInput(this);
	}

	private void Hide()
	{
		// A culling mask of 0 makes the camera render no layers.
		this.uiCamera.cachedCamera.cullingMask = 0;
	}

	private void Show()
	{
		this.uiCamera.cachedCamera.cullingMask = this.cullingMask;
	}

	public string[] disableOnEvents = new string[]
	{
		"SceneFadingOut"
	};

	public string[] enableOnEvents = new string[]
	{
		"SceneFadedIn"
	};

	public string[] hideLayerOnEvents;

	public string[] showLayerOnEvents;

	private UICamera uiCamera;

	private int cullingMask;

	private bool inputEnabled = true;
}
