/*
 * Plays a particle effect at a position delivered by a configurable message and stops it on a
 * second message. Listeners are removed and then added again on each level load, so a reload does
 * not register them twice. They are removed again on destroy. The listenersAdded flag turns
 * removal into a no-op when nothing is registered.
 */
using UnityEngine;

public class BaseParticleEffect : MonoBehaviour
{
	public string message;
	public string stopMessage;

	public Camera cam;

	public bool startDisabled;

	private bool listenersAdded;

	void OnLevelWasLoaded()
	{
		RemoveListeners();

		if (!string.IsNullOrEmpty(message))
		{
			Messenger.AddListener<Vector3>(message, Activate);
		}

		if (!string.IsNullOrEmpty(stopMessage))
		{
			Messenger.AddListener(stopMessage, Stop);
		}

		listenersAdded = true;

		if (startDisabled)
		{
			gameObject.SetActive(false);
		}
	}

	void Activate(Vector3 screenPos)
	{
		// The object is activated first, because it may have been disabled on load through
		// startDisabled.
		gameObject.SetActive(true);
		transform.localPosition = screenPos;
		Play();
	}

	public void Play()
	{ 
		GetComponent<ParticleSystem>().Play();
	}

	public void Stop()
	{
		GetComponent<ParticleSystem>().Stop();
	}

	void OnDestroy()
	{
		RemoveListeners();
	}

	private void RemoveListeners()
	{
		if (!listenersAdded)
		{
			return;
		}

		if (!string.IsNullOrEmpty(message))
		{
			Messenger.RemoveListener<Vector3>(message, Activate);
		}

		if (!string.IsNullOrEmpty(stopMessage))
		{
			Messenger.RemoveListener(stopMessage, Stop);
		}

		listenersAdded = false;
	}
}
