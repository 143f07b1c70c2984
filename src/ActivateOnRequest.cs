/*
 * Turns a set of objects on or off depending on whether the string returned for a request message
 * equals a condition. The check runs on every enable and, if a check message is set, 0.1 seconds
 * after each time that message arrives.
 */
using UnityEngine;

public class ActivateOnRequest : MonoBehaviour
{
    public GameObject[] objects;
    public string requestMessage;
    public string condition;
    public string checkMessage;

    void Start()
    {
        if (!string.IsNullOrEmpty(checkMessage))
        {
            Messenger.AddListener(checkMessage, DelayedCheck);
        }
    }

    void OnEnable()
    {
        Check();
    }

    void DelayedCheck()
    {
        Invoke("Check", 0.1f);
    }

    void Check()
    {
        string val = Messenger.Request<string>(requestMessage);
        if (val.Equals(condition))
        {
            Activate(true);
        }
        else
        {
            Activate(false);
        }
    }

    void Activate(bool on)
    {
        foreach (var ob in objects)
        {
            ob.SetActive(on);
        }
    }
}
