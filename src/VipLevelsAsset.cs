/*
 * Describes VIP levels and how they are parsed from a transposed CSV, where column 0 names the
 * rows and each later column is one level. ParseServer walks a row counter down each column
 * through fixed blocks in this order: check-ins, room boost, tier, three xp rows, level-up cost
 * and its currency, three low|high rows, and three requirement blocks of three rows each. Tips
 * follow until a blank cell. It links each level to the next as it goes. Lookups then use the
 * check-in thresholds and per-rarity info.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class VipLevel
{
	public int index;

	public int checkins;

	public float roomBoost;

	public string tier;

	public List<int> tips;

	public VipLevel nextLevel;

	public int levelUpCost;

	public CurrencyType levelUpCostType;

	public Dictionary<string, VipRarityInfo> rarityInfo;

	public int GetTipForPlayerLevel(int playerLevel)
	{
		// Tips are indexed from player level 1, and levels past the end use the last tip; with
		// tips [10, 20, 30], level 5 gives 30.
		int num = playerLevel - 1;
		if (num < tips.Count)
		{
			return tips[num];
		}
		return tips[tips.Count - 1];
	}

	public VipRarityInfo GetRarityInfo(string rarity)
	{
		return rarityInfo[rarity];
	}

	public bool IsMaxLevel(string rarity)
	{
		// An xp of 0 for a rarity marks the top level for that rarity. An unknown rarity throws
		// KeyNotFoundException.
		return rarityInfo[rarity].xp == 0;
	}
}
[Serializable]
public class VipRarityInfo
{
	public int xp;

	public int low;

	public int high;

	public List<string> roomRequirements;

	public List<string> thirdRequirements;

	public List<string> fourthRequirements;
}
public class VipLevelsAsset : ScriptableObject
{
	private delegate void RequirementDelegate(VipRarityInfo info, string val);

	public List<VipLevel> levels;

	public TextAsset csv;

	public VipLevel GetLevelForCheckins(int checkins)
	{
		// Scans from the highest level down, so check-in thresholds must ascend. With thresholds
		// 0, 10, 25, a count of 12 gives the level at 10; a count below the first threshold gives
		// null.
		for (int num = levels.Count - 1; num >= 0; num--)
		{
			if (checkins >= levels[num].checkins)
			{
				return levels[num];
			}
		}
		return null;
	}

	public void ParseServer(string serverData)
	{
		List<List<string>> list = CSVParser.Parse(serverData);
		levels = new List<VipLevel>();
		for (int i = 1; i < list[0].Count; i++)
		{
			int row = 0;
			VipLevel vipLevel = new VipLevel();
			vipLevel.index = i - 1;
			vipLevel.checkins = int.Parse(list[row][i]);
			if (i > 1)
			{
				// Links the previous level to this one, so nextLevel stays null on the last level.
				levels[vipLevel.index - 1].nextLevel = vipLevel;
			}
			levels.Add(vipLevel);
			row++;
			vipLevel.roomBoost = float.Parse(list[row][i], System.Globalization.CultureInfo.InvariantCulture);
			row++;
			vipLevel.tier = list[row][i];
			row++;
			vipLevel.rarityInfo = new Dictionary<string, VipRarityInfo>();
			for (int j = 0; j < 3; j++)
			{
				// The rarity keys come from column 0 of the three xp rows. Later lookups by name
				// need these keys to be "basic", "deluxe" and "rare".
				string key = list[row][0];
				vipLevel.rarityInfo.Add(key, new VipRarityInfo
				{
					xp = int.Parse(list[row][i]),
					roomRequirements = new List<string>(),
					thirdRequirements = new List<string>(),
					fourthRequirements = new List<string>()
				});
				row++;
			}
			vipLevel.levelUpCost = int.Parse(list[row][i]);
			row++;
			vipLevel.levelUpCostType = (CurrencyType)Enum.Parse(typeof(CurrencyType), list[row][i]);
			row++;
			for (int k = 0; k < 3; k++)
			{
				// A short row or an empty cell leaves low and high at 0, but still moves to the
				// next row.
				if (i >= list[row].Count || list[row][i].Length == 0)
				{
					row++;
					continue;
				}
				string rarityKey = list[row][0];
				VipRarityInfo vipRarityInfo = vipLevel.rarityInfo[rarityKey];
				// A low|high cell such as "2|5" gives low 2 and high 5.
				string[] lowHigh = list[row][i].Split('|');
				vipRarityInfo.low = int.Parse(lowHigh[0]);
				vipRarityInfo.high = int.Parse(lowHigh[1]);
				row++;
			}
			row = ParseRequirements(vipLevel, list, i, row, delegate(VipRarityInfo info, string val)
			{
				info.roomRequirements.Add(val);
			});
			row = ParseRequirements(vipLevel, list, i, row, delegate(VipRarityInfo info, string val)
			{
				info.thirdRequirements.Add(val);
			});
			row = ParseRequirements(vipLevel, list, i, row, delegate(VipRarityInfo info, string val)
			{
				info.fourthRequirements.Add(val);
			});
			vipLevel.tips = new List<int>();
			// Tips run from the current row until the first blank cell or the end of the rows.
			for (; row < list.Count; row++)
			{
				string text = list[row][i];
				if (!string.IsNullOrEmpty(text))
				{
					vipLevel.tips.Add(int.Parse(text));
				}
				else
				{
					break;
				}
			}
		}
	}

	private int ParseRequirements(VipLevel level, List<List<string>> lines, int i, int row, RequirementDelegate del)
	{
		// Each block of three rows maps to basic, deluxe and rare in that fixed order. A cell
		// starting with "-" adds nothing, and any other cell adds each '|' separated value. The
		// return value is the row after the block.
		string[] rarities = new string[3] { "basic", "deluxe", "rare" };
		for (int j = 0; j < 3; j++)
		{
			string text = lines[row][i];
			if (!text.StartsWith("-"))
			{
				VipRarityInfo info = level.rarityInfo[rarities[j]];
				foreach (string val in text.Split('|'))
				{
					del(info, val);
				}
			}
			row++;
		}
		return row;
	}
}
/// <summary>
/// Unity serializes a list of wrapper objects but not a list of lists, so each story list sits in a
/// ListWrapper.
/// </summary>
[Serializable]
public class ListWrapper
{
	public List<string> list;
}
public class VipStory : ScriptableObject
{
	public List<ListWrapper> stories;
}
