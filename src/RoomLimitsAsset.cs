/*
 * Gives the per-room limit for each player level. A singleton asset, found under Resources
 * "Databases", holds one RoomLimitData per room, and these are indexed by RoomData.index. Each
 * RoomLimitData keeps a list indexed by player level and reads the current level through a
 * Messenger request. ParseServer rebuilds these lists from CSV rows on the singleton instance.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class RoomLimitData
{
	/// <summary>
	/// Index is player level; levels past the end reuse the last value. The constructor's single
	/// entry gives limit 1 at level 0 and at every later level.
	/// </summary>
	public List<int> levelLimits;

	public RoomLimitData()
	{
		levelLimits = new List<int> { 1 };
	}

	public int GetCurrentLimit()
	{
		int level = Messenger.Request<int>("Get_Level");
		return GetLevelLimit(level);
	}

	public bool HasIncreasedFromLastLevel()
	{
		int level = Messenger.Request<int>("Get_Level");
		// True only when the limit rose since the previous level and the previous limit was not 0.
		return GetLevelLimit(level) > GetLevelLimit(level - 1) && GetLevelLimit(level - 1) != 0;
	}

	public int GetNextIncrease()
	{
		int level = Messenger.Request<int>("Get_Level");
		// Returns the first later level whose limit is above the current one, or -1 when none is.
		for (int i = level + 1; i < levelLimits.Count; i++)
		{
			if (levelLimits[i] > levelLimits[level])
			{
				return i;
			}
		}
		return -1;
	}

	private int GetLevelLimit(int level)
	{
		if (level < levelLimits.Count)
		{
			return levelLimits[level];
		}
		return levelLimits[levelLimits.Count - 1];
	}
}
public class RoomLimitsAsset : ScriptableObject
{
	public TextAsset csv;

	private static RoomLimitsAsset instance;

	public List<RoomLimitData> limits;

	public static RoomLimitsAsset Instance
	{
		get
		{
			if (instance == null)
			{
				instance = Load();
			}
			return instance;
		}
	}

	public static RoomLimitData Get(RoomData data)
	{
		return Instance.limits[data.index];
	}

	public static RoomLimitData Get(string key)
	{
		return Get(DatabaseAsset<RoomData>.Get(key));
	}

	public static int GetCurrentLimit(RoomData data)
	{
		return Instance.limits[data.index].GetCurrentLimit();
	}

	public static int GetNextLimit(RoomData data)
	{
		List<int> levelLimits = Instance.limits[data.index].levelLimits;
		// Looks one level ahead, clamped to the last entry in the list.
		int level = Messenger.Request<int>("Get_Level") + 1;
		return levelLimits[Mathf.Min(level, levelLimits.Count - 1)];
	}

	public static RoomLimitsAsset Load()
	{
		// Takes the first asset found and caches it; returns null when there is none.
		RoomLimitsAsset[] array = Resources.LoadAll<RoomLimitsAsset>("Databases");
		foreach (RoomLimitsAsset roomLimitsAsset in array)
		{
			instance = roomLimitsAsset;
			return roomLimitsAsset;
		}
		return null;
	}

	public void ParseServer(string serverData)
	{
		List<List<string>> rows = CSVParser.Parse(serverData);
		for (int i = 1; i < rows.Count; i++)
		{
			List<string> row = rows[i];
			string key = row[0];
			RoomData data = DatabaseAsset<RoomData>.Get(key);
			RoomLimitData roomLimitData = Instance.limits[data.index];
			// Each cell becomes one level entry, starting at level 0. A blank cell repeats the
			// last value, which starts at 0. For example, cells 1, blank, 3 give [1, 1, 3].
			roomLimitData.levelLimits = new List<int>();
			int limit = 0;
			for (int j = 1; j < row.Count; j++)
			{
				if (!string.IsNullOrEmpty(row[j]))
				{
					limit = int.Parse(row[j]);
				}
				roomLimitData.levelLimits.Add(limit);
			}
		}
	}
}
