/*
 * Settings for one lobby level: the required player level, cost, seconds, queue sizes, XP award,
 * goal list, and unlockables that each have a sprite, title and description.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class LobbyLevelData
{
    [System.Serializable]
    public class Unlockable
    {
        public string sprite;
        public string title;
        public string desc;
    }

    public int requiredPlayerLevel;
    public int cost;
    public int seconds;

    public int queueSize;
    public int vipQueueSize;

    public int xpAward;

    public List<string> goals;

    public List<Unlockable> unlocks;

    /// <summary>
    /// Starts both lists empty, so a newly constructed level has non-null goals and unlocks.
    /// </summary>
    public LobbyLevelData()
    {
        goals = new List<string>();
        unlocks = new List<Unlockable>();
    }
}
