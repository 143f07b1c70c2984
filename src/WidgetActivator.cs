/*
 * Shows or hides a UI widget by setting its alpha to 1 or 0 when any configured activate or
 * deactivate message arrives; the GameObject itself stays active.
 */
using UnityEngine;

[RequireComponent(typeof(UIWidget))]
public class WidgetActivator : MonoBehaviour
{
    public string[] activateEvents;
    public string[] deactivateEvents;

    UIWidget widget;

    void Start()
    {
        widget = GetComponent<UIWidget>();
        foreach (var @event in activateEvents)
        {
            Messenger.AddListener(@event, Activate);
        }
        foreach (var @event in deactivateEvents)
        {
            Messenger.AddListener(@event, Deactivate);
        }
    }

    void Activate()
    {
        widget.alpha = 1f;
    }

    void Deactivate()
    {
        widget.alpha = 0f;
    }
}
