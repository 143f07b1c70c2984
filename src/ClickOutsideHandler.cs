/*
 * On each frame in which the first touch is pressing an object whose tag differs from this
 * object's tag, it runs every configured event delegate and broadcasts each message name, so it
 * fires again on every such frame.
 */
using UnityEngine;
using System.Collections.Generic;

public class ClickOutsideHandler : MonoBehaviour
{
    public string[] messages;
    public List<EventDelegate> events = new List<EventDelegate>();

	void Update () {
        if (UICamera.GetTouch(0).pressed != null && !UICamera.GetTouch(0).pressed.CompareTag(tag))
        {
            foreach (var e in events)
            {
                e.Execute();
            }

            if (messages != null)
            {
                foreach (var m in messages)
                {
                    Messenger.Broadcast(m);
                }
            }
        }
	}
}
