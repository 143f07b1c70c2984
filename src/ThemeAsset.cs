/*
 * Holds theme entries with costs in two currencies, read from server CSV rows. ThemeAsset keeps
 * static arrays of theme keys: all keys, and keys for each rarity. Each array is built on first
 * access and then kept for as long as the static field holds it. The all-keys array comes either
 * from loading the asset by path or from Start on a live instance, whichever runs first.
 * UnlockLevel is derived from the furniture database rather than stored.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class ThemeData : BaseData
{
	public string title;

	public string icon;

	public string rarity;

	public string style;

	public int rateOffset;

	public int bedCost;

	public int chairCost;

	public int lampCost;

	public int miscCost;

	public int wallCost;

	public int thirdBedCost;

	public int thirdChairCost;

	public int thirdLampCost;

	public int thirdMiscCost;

	public int thirdWallCost;

	public bool temp;

	public string furnitureCurrencyType;

	public int UnlockLevel
	{
		get
		{
			// Uses the lowest levelUnlocked among furniture of this theme, which needs at least
			// one such furniture entry.
			IOrderedEnumerable<FurnitureData> orderedEnumerable = from f in DatabaseAsset<FurnitureData>.Where((FurnitureData f) => f.theme == key)
				orderby f.levelUnlocked
				select f;
			return orderedEnumerable.FirstOrDefault().LevelUnlocked;
		}
	}
}
public class ThemeAsset : DatabaseAsset<ThemeData>
{
	private static string[] themes;

	private static string[] basicThemes;

	private static string[] deluxeThemes;

	private static string[] rareThemes;

	private static string[] legendaryThemes;

	public static string[] Themes
	{
		get
		{
			if (themes == null)
			{
				// Loaded by resource path only when Start has not already filled the array.
				themes = Resources.Load<ThemeAsset>("Resources/Themes").KeyArray;
			}
			return themes;
		}
	}

	public static string[] BasicThemes
	{
		get
		{
			if (basicThemes == null)
			{
				basicThemes = GetThemesOfRarity("basic");
			}
			return basicThemes;
		}
	}

	public static string[] DeluxeThemes
	{
		get
		{
			if (deluxeThemes == null)
			{
				deluxeThemes = GetThemesOfRarity("deluxe");
			}
			return deluxeThemes;
		}
	}

	public static string[] RareThemes
	{
		get
		{
			if (rareThemes == null)
			{
				rareThemes = GetThemesOfRarity("rare");
			}
			return rareThemes;
		}
	}

	public static string[] LegendaryThemes
	{
		get
		{
			if (legendaryThemes == null)
			{
				legendaryThemes = GetThemesOfRarity("legendary");
			}
			return legendaryThemes;
		}
	}

	public override ThemeData DefaultEntry()
	{
		return new ThemeData();
	}

	private void Start()
	{
		if (themes == null)
		{
			themes = base.KeyArray;
		}
	}

	private static string[] GetThemesOfRarity(string rarity)
	{
		// Matches rarity by exact string and leaves out the editor placeholder key "[New Entry]".
		IEnumerable<ThemeData> source = DatabaseAsset<ThemeData>.Where((ThemeData t) => t.rarity == rarity);
		List<string> list = new List<string>();
		foreach (ThemeData item in source)
		{
			if (item.key != "[New Entry]")
			{
				list.Add(item.key);
			}
		}
		return list.ToArray();
	}

	public override bool ParseServer(params string[] serverData)
	{
		// Row 0 is a header. The style column sits between the soft costs and the third costs, so
		// the column order here must match the sheet.
		List<List<string>> rows = CSVParser.Parse(serverData[0]);
		for (int i = 1; i < rows.Count; i++)
		{
			List<string> row = rows[i];
			string key = row[0];
			ThemeData themeData = DatabaseAsset<ThemeData>.Get(key);
			themeData.title = row[1];
			themeData.rarity = row[2];
			themeData.rateOffset = int.Parse(row[3]);
			themeData.furnitureCurrencyType = row[4];
			themeData.bedCost = int.Parse(row[5]);
			themeData.chairCost = int.Parse(row[6]);
			themeData.lampCost = int.Parse(row[7]);
			themeData.miscCost = int.Parse(row[8]);
			themeData.wallCost = int.Parse(row[9]);
			themeData.style = row[10];
			themeData.thirdBedCost = int.Parse(row[11]);
			themeData.thirdChairCost = int.Parse(row[12]);
			themeData.thirdLampCost = int.Parse(row[13]);
			themeData.thirdMiscCost = int.Parse(row[14]);
			themeData.thirdWallCost = int.Parse(row[15]);
		}
		return true;
	}
}
