/*
 * Turns lists of GameObjects on and off when named Messenger events fire. OnLevelWasLoaded, or
 * Start when level-load-only setup isn't requested, subscribes each entry's activate and
 * deactivate names. It also records the entry under each name in map, so the shared handlers can
 * find their targets through Messenger.CurrentMessage. Deactivation can be deferred to the end of
 * the frame, or held while this object is inactive until OnEnable runs.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;

public class ActivateEvent : MonoBehaviour 
{
	[System.Serializable]
	public struct ActivationTarget
	{
		public string activateEvent;
		public string deactivateEvent;
		public GameObject[] targets;
	}

	public ActivationTarget[] targets;
	public bool disableOnStart;
	public bool delayDeactivation;
	public bool initOnlyOnLevelLoad;

	/// <summary>
	/// Keyed by event name. Each name may appear only once across all entries, because
	/// Dictionary.Add throws on a repeated key.
	/// </summary>
	private Dictionary<string, ActivationTarget> map = new Dictionary<string, ActivationTarget>();
	private string currentMessage;
	private bool deactivateWhileDisabled;

	#region MonoBehaviour
	void OnLevelWasLoaded()
	{
		map.Clear();

		foreach (ActivationTarget target in targets)
		{
			if (!string.IsNullOrEmpty(target.activateEvent))
			{
				Messenger.AddListener(target.activateEvent, OnActivate);
				this.map.Add(target.activateEvent, target);
			}

			if (!string.IsNullOrEmpty(target.deactivateEvent))
			{
				Messenger.AddListener(target.deactivateEvent, OnDeactivate);
				this.map.Add(target.deactivateEvent, target);
			}
		}

		if (disableOnStart)
		{
			gameObject.SetActive(false);
		}
	}

	void Start()
	{
		// Skips when setup is reserved for level load, or when map already holds entries, so the
		// listeners aren't added a second time.
		if (!initOnlyOnLevelLoad && map.Count == 0)
		{
			OnLevelWasLoaded();
		}
	}

	void OnActivate()
	{
		foreach (GameObject go in this.map[Messenger.CurrentMessage].targets)
		{
			go.SetActive(true);
		}
	}

	void OnDeactivate()
	{
		if (delayDeactivation)
		{
			if (gameObject.activeInHierarchy)
			{
				StartCoroutine(DelayedDeactivate(Messenger.CurrentMessage));
			}
			else
			{
				// A coroutine can't be started on an inactive object, so the message is stored
				// here and replayed by OnEnable. A second deactivate while inactive overwrites the
				// first.
				deactivateWhileDisabled = true;
				currentMessage = Messenger.CurrentMessage;
			}
		}
		else
		{
			Deactivate(Messenger.CurrentMessage);
		}
	}

	void OnEnable()
	{
		// Deactivate after we are enabled
		if (deactivateWhileDisabled)
		{
			Deactivate(currentMessage);
			deactivateWhileDisabled = false;
		}
	}

	IEnumerator DelayedDeactivate(string message)
	{
		yield return new WaitForEndOfFrame();
		Deactivate(message);
	}

	void Deactivate(string message)
	{
		foreach (GameObject go in this.map[message].targets)
		{
			go.SetActive(false);
		}
	}

	void OnDestroy()
	{
		// We can skip when messenger has gotten wiped
		// This may cause memory leaks if we don't ever reload Messenger
		if (Messenger.IsTableClean)
		{
			return;
		}

		foreach (ActivationTarget target in targets)
		{
			if (!string.IsNullOrEmpty(target.activateEvent))
			{
				Messenger.RemoveListener(target.activateEvent, OnActivate);
			}

			if (!string.IsNullOrEmpty(target.deactivateEvent))
			{
				Messenger.RemoveListener(target.deactivateEvent, OnDeactivate);
			}
		}
	}
	#endregion
}
