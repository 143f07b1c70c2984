/*
 * A serializable amenity record holding display text, a cost, several string keys and a prefab.
 * Title and Thumbnail return the title and thumbnail fields through the UnlockableData overrides.
 */
using UnityEngine;

[System.Serializable]
public class AmenitiesData : UnlockableData
{
    public string title;
    public string description;
    public int cost;
    public string thumbnail;
    public string tag;
    public string saveKey;
    public string wallBot;
    public string wallTop;
    public string roof1;
    public string roof2;
    public string roof3;
    public string spriteTop;
    public string spriteBot;
    public GameObject prefab;


    public override string Title { get { return title; } }

    public override string Thumbnail { get { return thumbnail; } }
}
