/*
 * A kitchen menu entry with a title, a weight and a list of meal strings. Thumbnail returns the
 * fixed icon name "Icon_ingredients" for every menu.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class KitchenMenuData : UnlockableData
{
    public string title;
    public int weight;
    public List<string> meals = new List<string>();
    public override string Title
    {
        get
        {
            return title;
        }
    }
    public override string Thumbnail
    {
        get
        {
            return "Icon_ingredients";
        }
    }
}
