/*
 * Shows an integer from the message bus in the UILabel. With isSaveKey and message "Level", it
 * listens on "Set_Level" and pulls "Get_Level" on each enable. Otherwise it only listens on
 * message itself.
 */
using UnityEngine;

[RequireComponent(typeof(UILabel))]
public class NumberLabel : MonoBehaviour
{
    UILabel label;
    public string message;
    public bool isSaveKey = false;

    void Awake()
    {
        label = GetComponent<UILabel>();
        if (isSaveKey)
        {
            Messenger.AddListener<int>(string.Format("Set_{0}", message), OnUpdate);
        }
        else
        {
            Messenger.AddListener<int>(message, OnUpdate);
        }
    }

    void OnEnable()
    {
        if (isSaveKey)
        {
            int stat = Messenger.Request<int>(string.Format("Get_{0}", message));
            OnUpdate(stat);
        }
    }

    void OnUpdate(int value)
    {
        label.text = value.ToString();
    }
}
