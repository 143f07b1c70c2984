/*
 * A continent entry: a BitmaskData with a title and a flag string.
 */
using UnityEngine;

[System.Serializable]
public class ContinentData : BitmaskData
{
    public string title;
    public string flag;
}
