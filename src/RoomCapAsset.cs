/*
 * Maps player level to a room cap using a list of level thresholds, which must be in ascending
 * level order and non-empty. Both lookups walk the list from the start and stop at the first
 * threshold above the given level.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class RoomCapAsset : ScriptableObject
{
	[Serializable]
	public class Data
	{
		public int level;

		public int roomCap;
	}

	public List<Data> data;

	public int GetCurrentCap()
	{
		int level = Messenger.Request<int>("Get_Level");
		return GetCurrentCap(level);
	}

	/// <summary>
	/// Returns the cap of the last entry whose level is at or below the given level. With levels 1,
	/// 5, 10 and caps 2, 4, 6, level 7 gives 4. A level below the first threshold still gets the
	/// first cap.
	/// </summary>
	public int GetCurrentCap(int level)
	{
		Data data = this.data[0];
		for (int i = 1; i < this.data.Count; i++)
		{
			if (this.data[i].level > level)
			{
				return data.roomCap;
			}
			data = this.data[i];
		}
		return data.roomCap;
	}

	/// <summary>
	/// Returns the first threshold above current, or the last threshold when none is higher.
	/// </summary>
	public int GetNextLevel(int current)
	{
		Data data = this.data[0];
		for (int i = 1; i < this.data.Count; i++)
		{
			if (this.data[i].level > current)
			{
				return this.data[i].level;
			}
			data = this.data[i];
		}
		return data.level;
	}
}
