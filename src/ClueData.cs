/*
 * A clue entry whose discovered state is the bitmask flag kept by ClueAsset. magnify, clueometer
 * and robot default to true, meaning each lead is required until changed. LeadsToLocation picks
 * one of the clue's countries by the leadsTo index.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class ClueData : BitmaskData, IEncyclopediaEntry
{
    public const int MAX_POSSIBLE_COUNTRIES = 10;
    public string title;
    public string description;
    public string icon;
    public string leadsToClue;
    public string prefabName;
    public int leadsTo;
    public int travelCost;
    public int travelTime;
    public float mapZoom;
    public bool magnify = true;
    public bool clueometer = true;
    public bool robot = true;
    public bool seen = false;
    public string magnifyFail;
    public string magnifyFound;
    public string clueometerFail;
    public string clueometerFound;
    public string robotFail;
    public string robotFound;
    public FsmTemplate clueFoundFsm;
    public List<string> countries = new List<string>();
    public string clueIntroFsm;
    public string investigateGoal;

    public string Title { get { return title; } }

    public string Description { get { return description; } }

    public string Thumbnail { get { return icon; } }

    /// <summary>
    /// leadsTo must be a valid index into countries.
    /// </summary>
    public string LeadsToLocation { get { return countries[leadsTo]; } }

    /// <summary>
    /// Reports the clue's own bitmask flag through IsSet.
    /// </summary>
    public bool Discovered(int mask)
    {
        return IsSet;
    }
}
