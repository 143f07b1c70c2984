/*
 * Forwards messages to a MasterAudio EventSounds component. After each scene load other than
 * "Blank", it subscribes to the custom event name of every user-defined sound group and relays the
 * current message as that event.
 */
using HutongGames.PlayMaker;

using UnityEngine;

using DarkTonic.MasterAudio;

[RequireComponent(typeof(EventSounds))]
public class AudioTrigger : MonoBehaviour
{
    EventSounds eventSounds;

    void Awake()
    {
        eventSounds = GetComponent<EventSounds>();
    }

    void Listen()
    {
        var userDefinedGroups = eventSounds.userDefinedSounds;
        foreach (var group in userDefinedGroups)
        {
            Messenger.AddListener(group.customEventName, OnEvent);
        }
    }

    void OnLevelWasLoaded(int _)
    {
        if (!Application.loadedLevelName.Equals("Blank"))
        {
            Listen();
        }
    }

    void OnEvent()
    {
        eventSounds.ReceiveEvent(Messenger.CurrentMessage, Vector3.zero);
    }
}
