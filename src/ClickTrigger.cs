/*
 * Runs the onClick delegates and broadcasts each listed message when a press is released, unless
 * the pointer moved further than dragThreshold meanwhile.
 */
using UnityEngine;
using System.Collections.Generic;

public class ClickTrigger : MonoBehaviour
{
	public List<EventDelegate> onClick = new List<EventDelegate>();
	public List<string> messages = new List<string>();
	public bool onlyOnBaseUILevel;
	public float dragThreshold;
	
	private bool dragged;
	private Vector2 dragAmount;

	void OnPress(bool isDown)
	{
		if(isDown)
		{
			dragged = false;
			dragAmount = Vector2.zero;
		}
		else if(!dragged)
		{
			// With onlyOnBaseUILevel set, a release while another UI layer is open does nothing.
			if(onlyOnBaseUILevel && !UIElement.OnBaseUILayer)
				return;

			// perform button press event
			EventDelegate.Execute(onClick);
			foreach(string message in messages)
			{
				Messenger.Broadcast(message);
			}
		}
	}

	void OnDrag(Vector2 delta)
	{
		// The delta is summed as a vector, so back-and-forth motion that cancels out does not
		// count as a drag.
		dragAmount += delta;
		if(dragAmount.magnitude > dragThreshold )
		{
			dragged = true;
		}
	}
}
