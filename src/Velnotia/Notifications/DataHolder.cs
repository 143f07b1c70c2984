/*
 * Asset that stores a list of NotificationInstance entries along with a class name string; print
 * calls each entry's Print in list order.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Velnotia.Notifications
{
    [System.Serializable]
    public class DataHolder : ScriptableObject
    {
        public List<NotificationInstance> notifications = new List<NotificationInstance>();
        public string unityClass = "com.unity3d.player.UnityPlayerNativeActivity";

        public void print()
        {
            foreach (var n in notifications)
            {
                n.Print();
            }
        }
    }
}
