/*
 * Broadcasts each message in messagesOnEnable when enabled and each in messagesOnDisable when
 * disabled, in array order.
 */
using UnityEngine;

public class MessageOnEnable : MonoBehaviour 
{
	public string[] messagesOnEnable;

	public string[] messagesOnDisable;

	void OnEnable()
	{
		foreach (var msg in messagesOnEnable) 
		{
			Messenger.Broadcast(msg);
		}
	}

	void OnDisable()
	{
		foreach (var msg in messagesOnDisable) 
		{
			Messenger.Broadcast(msg);
		}
	}
}
