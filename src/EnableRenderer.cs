/*
 * Turns a list of renderers on or off whenever one of the configured enable or disable messages is
 * broadcast, skipping null entries.
 */
using UnityEngine;

public class EnableRenderer : MonoBehaviour
{
	public Renderer[] renderers;
	public string[] enableMessages;
	public string[] disableMessages;

	void Start()
	{
		foreach (string msg in enableMessages)
		{
			Messenger.AddListener(msg, Enable);
		}
		foreach (string msg in disableMessages)
		{
			Messenger.AddListener(msg, Disable);
		}
	}

	void Enable()
	{
		foreach(Renderer r in renderers)
		{
			if (r != null)
			{
				r.enabled = true;
			}
		}
	}

	void Disable()
	{
		foreach (Renderer r in renderers)
		{
			if (r != null)
			{
				r.enabled = false;
			}
		}
	}
}
