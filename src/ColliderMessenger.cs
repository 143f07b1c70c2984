/*
 * On a mouse click released over this object's collider, sends onClickMessage to target by
 * SendMessage; an empty message sends nothing.
 */
using UnityEngine;

public class ColliderMessenger : MonoBehaviour
{
	public GameObject target;
	public string onClickMessage;

	void OnMouseUpAsButton()
	{
		MessageTarget(onClickMessage);
	}

	void MessageTarget(string message)
	{
		if(!string.IsNullOrEmpty(message))
		{
			target.SendMessage(message);
		}
	}
}
