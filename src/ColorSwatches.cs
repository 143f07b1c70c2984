/*
 * A ScriptableObject of named colors, indexed by name into a dictionary when it is enabled.
 */
using UnityEngine;
using System.Collections.Generic;

public class ColorSwatches : ScriptableObject
{
    [System.Serializable]
    public class Swatch
    {
        public string name;
        public Color color;
        public int selected;
    }

    public List<Swatch> swatches;

    private Dictionary<string, Swatch> dict = new Dictionary<string, Swatch>();

    private void OnEnable()
    {
        foreach (var swatch in swatches)
        {
            // Dictionary.Add throws on a duplicate swatch name.
            dict.Add(swatch.name, swatch);
        }
    }

    public Color GetColor(string name)
    {
        // An unknown name throws KeyNotFoundException.
        return dict[name].color;
    }
}
