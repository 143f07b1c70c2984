/*
 * Maps Messenger message names to inspector-set EventDelegate lists and runs the matching list
 * when its message arrives.
 */
using UnityEngine;
using System.Collections.Generic;

public class MessageTrigger : MonoBehaviour
{
    [System.Serializable]
    public struct Trigger
    {
        public string message;
        public List<EventDelegate> delegates;

        public Trigger(string msg)
        {
            message = msg;
            delegates = new List<EventDelegate>();
        }
    }
	public bool relistenOnLevelLoad;
    public List<Trigger> triggers = new List<Trigger>();

    private Dictionary<string, Trigger> map;

    void Start()
    {
        // The first Start builds the map and subscribes; Dictionary.Add throws if two triggers
        // share a message name. A later Start only resubscribes.
        if(map == null)
        {
            map = new Dictionary<string, Trigger>();
            foreach (Trigger item in triggers)
            {
                map.Add(item.message, item);
                Messenger.AddListener(item.message, OnMessage);
            }
        } else
        {
            Listen();
        }
    }

    void Listen()
    {
		foreach (Trigger item in triggers)
		{
            Messenger.AddListener(item.message, OnMessage);
		}
    }

	void OnLevelWasLoaded(int a)
	{
		// With relistenOnLevelLoad set, every trigger subscribes again after each level load.
		if(relistenOnLevelLoad)
        {
            Listen();
        }
	}

    void OnMessage()
    {
        // CurrentMessage names the message being dispatched, which selects the trigger to execute.
        EventDelegate.Execute(map[Messenger.CurrentMessage].delegates);
    }
}
