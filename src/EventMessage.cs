using UnityEngine;
using System.Linq;

//General-Purpose GUI messaging tool.
//Sends a general message to the Messenger based on UI Events
//Use on: Button prefabs, Pallette Items, etc.
//Applications:
//	Click Pawn tiller, open pawn statistics
//	Click Pawn returner, destroy pawn statistics
//	Click Pawn placer, pick up pawn

public class EventMessage : MonoBehaviour 
{
	public bool baseUIOnly; //Respond only if we're at the base window. Used for paintbrush mode and movement mode.
	public string[] alternateBaseLayers;

	public string onClickMessage;		//Sends upon click
	public string onHoverOverMessage;	//On Hover
	public string onHoverOutMessage;	//Off Hover
	public string onSelectMessage;		//Selected 
	public string onDeselectMessage;	//Deselected
	public string onPressMessage;		//Press
	public string onReleaseMessage;		//Release
	public string onDoubleClickMessage; //Double click
	public string onDragOverMessage;	//On Drag
	public string onDragOutMessage;		//Off Drag
	public string onDropMessage;		//Dropped

	private void Broadcast(string msg)
	{
		// With baseUIOnly, messages go out only on the base UI layer or one of the listed
		// alternate layers. alternateBaseLayers must then be non-null.
		if (!baseUIOnly || UIElement.OnBaseUILayer || alternateBaseLayers.Contains(UIElement.CurrentLayer))
		{
			// Events with no message assigned are ignored, so one component can handle just the
			// events it needs.
			if (!string.IsNullOrEmpty(msg))
			{
				Messenger.Broadcast(msg);
			}
		}
	}

    void OnHover(bool isOver)
    {
		if (isOver)
			Broadcast(onHoverOverMessage);
		else
			Broadcast(onHoverOutMessage);
    }

    void OnPress(bool pressed)
    {
		if (pressed)
			Broadcast(onPressMessage);
		else
			Broadcast(onReleaseMessage);
    }

    void OnSelect(bool selected)
    {
		if (selected)
			Broadcast(onSelectMessage);
		else
			Broadcast(onDeselectMessage);
    }

    void OnClick()
    {
		Broadcast(onClickMessage);
	}

    void OnDoubleClick()
    {
		Broadcast(onDoubleClickMessage);
    }

    /// <summary>
    /// The dragged object passed in is ignored, and only the fixed message is sent.
    /// </summary>
    void OnDragOver(GameObject go)
    {
		Broadcast(onDragOverMessage);
    }

    void OnDragOut(GameObject go)
    {
		Broadcast(onDragOutMessage);
    }

    void OnDrop(GameObject drag)
    {
		Broadcast(onDropMessage);
    }
}
