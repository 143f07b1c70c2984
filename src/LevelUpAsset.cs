/*
 * Holds the per-level reward and XP list. FillDefault sets every entry to 100 soft currency, 1
 * hard currency and 100 XP, while ParseServer overwrites entries in order from CSV rows.
 */
using System.Collections.Generic;
using UnityEngine;

public class LevelUpAsset : ScriptableObject
{
	public TextAsset csv;
	public List<LevelUpData> list;
	[ContextMenu("Fill with default values")]
	public void FillDefault()
	{
		foreach (var xp in list)
		{
			xp.softCurrency = 100;
			xp.hardCurrency = 1;
			xp.requiredXp = 100;
		}
	}
	public void ParseServer(string serverData)
	{
		List<List<string>> parse = CSVParser.Parse(serverData);
		for (int i = 1; i < parse.Count; i++)
		{
			List<string> line = parse[i];
			string key = line[0];
			// Row i fills list[i-1] after the header, so the list must already have at least as
			// many entries as there are data rows; the key column is read but not used.
			LevelUpData lup = list[i - 1];
            lup.softCurrency = int.Parse(line[1]);
			lup.hardCurrency = int.Parse(line[2]);
			lup.requiredXp = int.Parse(line[3]);
            lup.goalList = new List<string>();
            // Columns from 4 onward are collected as goal keys until the first empty cell.
            for (int i2 = 4; i2 < line.Count; i2++)
            {
                if (string.IsNullOrEmpty(line[i2]))
                {
                    break;
                }
                lup.goalList.Add(line[i2]);
            }
        }
	}
}
