/*
 * Destroys its GameObject when any message in onMessages is broadcast, and removes every listener
 * so the messenger holds no reference to the destroyed component.
 */
using UnityEngine;

public class Destroyable : MonoBehaviour
{
	public string[] onMessages;

	// Use this for initialization
	void Start ()
	{
		foreach(string message in onMessages)
		{
			Messenger.AddListener(message,Destroy);
		}
	}
	
	public void Destroy()
	{
		GameObject.Destroy(gameObject);
		foreach(string message in onMessages)
		{
			Messenger.RemoveListener(message,Destroy);
		}
	}
}
