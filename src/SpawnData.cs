/*
 * Serializable spawn entry naming a monster, its arrival method and its requirements.
 */
using UnityEngine;
using System.Collections.Generic;

    [System.Serializable]
    public class SpawnData
    {
        public enum ArrivalType
        {
            Walk, Limo, Parachute, Random
        }

        public string monster;
        public ArrivalType transportation;
        public List<RequirementsData> requirements;
    }
