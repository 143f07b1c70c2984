/*
 * Serializable requirement with a type, a parameter and a random flag.
 */
using UnityEngine;

    [System.Serializable]
    public class RequirementsData
    {
        public string type;
        public string parameter;
        public bool random;
    }
