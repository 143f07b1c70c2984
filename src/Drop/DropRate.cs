/*
 * Defines weighted drop tables as assets: each item carries a reward type, weight and include
 * flag, Drop picks one included item with odds proportional to its weight, and ParseServer
 * rebuilds the list from rows of strings. Bundles pair a table with a chance held in 0..1.
 */
using UnityEngine;
using System.Collections.Generic;
using Drop;
using System.Linq;

[System.Serializable]
public class DropUnit
{
    [Range(0, 1)]
    public float chance;

    public DropTable dropTable;
}

public class DropBundle : ScriptableObject
{
    public List<DropUnit> dropUnits;
}


namespace Drop
{
    [System.Serializable]
    public class Item
    {
        public RewardType type;
        public string[] parameters;
        protected int parameter;

        protected int quantity;

        [DropWeight]
        public int weight = 1;
        // A soft remove.
        public bool include = true;

        public int TypeIndex
        {
            get
            {
                return (int)type;
            }
        }

        public int Parameter
        {
            get
            {
                return parameter;
            }
        }

        public int Quantity
        {
            set
            {
                quantity = value;
            }
            get
            {
                return quantity;
            }
        }
    }
}


[System.Serializable]
public class DropTable : ScriptableObject
{
    public List<Drop.Item> items;


    /// <summary>
    /// Changes the flag on every item of the type, so picks skip or restore them without removing
    /// entries.
    /// </summary>
    public void Include(RewardType type, bool include)
    {
        foreach (Drop.Item i in items)
        {
            if (i.type == type)
                i.include = include;
        }
    }


    public Drop.Item Drop()
    {   
        // Only included items count: with included weights 1 and 3, total is 4, index is 0..3,
        // index 0 picks the first item and 1..3 the second.
        int total = items.Sum(item => (item.include) ? item.weight : 0);
        int index = UnityEngine.Random.Range(0, total);
        int counter = 0;
        for (int i = 0; i < items.Count; i++) {
            if (items[i].include) {
                counter += items[i].weight;
                if (index < counter)
                    return items[i];
            }
        }   

        // Reached when no included item has positive weight, because Range(0,0) gives 0 and
        // counter never exceeds it; the fallback draws from the whole list, ignoring include.
        return items.GetRandom();
    }

    public void ParseServer(List<List<string>> lines)
    {
        items.Clear();
        // Row 0 is skipped as a header, reading stops at the first empty row, and only rows whose
        // second column equals this asset's name become items.
        for (int i = 1; i < lines.Count && lines[i].Count > 0; i++)
        {
            List<string> line = lines[i];
            string name = line[1];
            if (name.Equals(this.name))
            {
                Drop.Item drop = new Drop.Item()
                {
                    type = (RewardType)System.Enum.Parse(typeof(RewardType), line[2]),
                    weight = int.Parse(line[3]),
                };

                // The optional fifth column holds semicolon-separated parameters.
                if (line.Count > 4 && !string.IsNullOrEmpty(line[4]))
                {
                    drop.parameters = line[4].Split(';');
                }

                items.Add(drop);
            }
        }
    }
}

public class DropWeightAttribute : PropertyAttribute
{
    public DropWeightAttribute()
    {
    }
}
