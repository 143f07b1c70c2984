/*
 * Switches this object's 2D and 3D colliders on or off when the configured messages are broadcast;
 * an empty message name registers no listener.
 */
using UnityEngine;

public class EnableColliderOnEvent : MonoBehaviour
{
	public string enableMessage;
	public string disableMessage;

	// Use this for initialization
	void Start ()
	{
		if(!string.IsNullOrEmpty(enableMessage))
		{
			Messenger.AddListener(enableMessage,OnEnableEvent);
		}
		if(!string.IsNullOrEmpty(disableMessage))
		{
			Messenger.AddListener(disableMessage,OnDisableEvent);
		}
	}

	void OnEnableEvent()
	{
		// Either collider kind may be absent, and each one is switched only if it is present.
		if(GetComponent<Collider2D>())
		{
			GetComponent<Collider2D>().enabled = true;
		}
		if(GetComponent<Collider>())
		{
			GetComponent<Collider>().enabled = true;
		}
	}

	void OnDisableEvent()
	{
		if(GetComponent<Collider2D>())
		{
			GetComponent<Collider2D>().enabled = false;
		}
		if(GetComponent<Collider>())
		{
			GetComponent<Collider>().enabled = false;
		}
	}
}
