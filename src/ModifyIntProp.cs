/*
 * When the configured message is broadcast, sends each entry of delta on the message "Mod_" plus
 * the matching key entry. The two arrays are read in parallel by index, so delta must be at least
 * as long as key.
 */
using UnityEngine;

    public class ModifyIntProp : MonoBehaviour
    {
        public string message;
        public string[] key = new string[1];
        public int[] delta = new int[1];
        
        void Start()
        {
            if (!string.IsNullOrEmpty(message))
            {
                Messenger.AddListener(message, new Callback(Activate));
            }
        }

        /// <summary>
        /// Subscribes again after each level load.
        /// </summary>
        void OnLevelWasLoaded()
        {
            if (!string.IsNullOrEmpty(message))
            {
                Messenger.AddListener(message, new Callback(Activate));
            }
        }

        public void Activate()
        {
            for (int i = 0; i < key.Length; i++)
            {
              Messenger.Broadcast<int>("Mod_" + key[i], delta[i]);
            }
        }
    }
