/*
 * Holds the room database: per-room level numbers, a bitmask of flagged rooms, and room stats read
 * from server CSV rows. On each scene load it loads the saved level string once and points every
 * RoomData's level getter and setter at it. Each SetLevel call writes the whole string back under
 * levelSaveKey. The mask is re-requested through Messenger on every load. Set and IsSet read and
 * write that mask on the database instance, not necessarily this object.
 */
using System.Collections.Generic;
using UnityEngine;

public class RoomAsset : UnlockableAsset<RoomData>
{
	public int mask;

	public string roomsMaskKey;

	public string levelSaveKey;

	private QuantityString levelData;

	public override RoomData DefaultEntry()
	{
		return new RoomData();
	}

	protected override void OnLevelWasLoaded(int a)
	{
		base.OnLevelWasLoaded(a);
		Messenger.AddListener("SceneFadingOut", OnLeaving);
		// The level string is built, and the callbacks are wired, only on the first load; later
		// loads reuse it.
		if (levelData == null)
		{
			string text = MonoSingleton<SaveManager>.Instance.Get<string>(levelSaveKey);
			if (string.IsNullOrEmpty(text))
			{
				// With no saved text, a fresh string gets one slot per database entry.
				levelData = new QuantityString(DatabaseAsset<RoomData>.Size);
			}
			else
			{
				levelData = new QuantityString(text);
			}
			foreach (RoomData allEntry in DatabaseAsset<RoomData>.All)
			{
				allEntry.getLevelCallback = GetLevel;
				allEntry.setLevelCallback = SetLevel;
			}
		}
		RoomAsset roomAsset = DatabaseAsset<RoomData>.Instance as RoomAsset;
		roomAsset.mask = Messenger.Request<int, string>("GetInt", roomAsset.roomsMaskKey);
	}

	private void OnLeaving()
	{
	}

	private void SetLevel(int index, int amount)
	{
		// Set returns the full updated text, so the whole string is saved again on every level
		// change.
		string value = levelData.Set(index, amount);
		MonoSingleton<SaveManager>.Instance.Set(levelSaveKey, value);
	}

	private int GetLevel(int index)
	{
		return levelData.GetQuantity(index);
	}

	public static void Set(RoomData data)
	{
		RoomAsset roomAsset = DatabaseAsset<RoomData>.Instance as RoomAsset;
		// Masking the index with 0x1F keeps the shift within 0 to 31; for example, index 33 gives
		// 33 & 31 = 1, so bit value 2.
		roomAsset.mask |= 1 << (data.index & 0x1F);
		// The mask is stored through SetInt, and SaveData is then broadcast so the change is
		// persisted.
		Messenger.Broadcast("SetInt", roomAsset.roomsMaskKey, roomAsset.mask);
		Messenger.Broadcast("SaveData");
	}

	public static bool IsSet(RoomData data)
	{
		RoomAsset roomAsset = DatabaseAsset<RoomData>.Instance as RoomAsset;
		return (roomAsset.mask & (1 << (data.index & 0x1F))) != 0;
	}

	public override bool ParseServer(params string[] serverData)
	{
		// Row 0 is skipped as a header, and each column is read by fixed position. int.Parse
		// throws on a blank or non-numeric cell.
		List<List<string>> rows = CSVParser.Parse(serverData[0]);
		for (int i = 1; i < rows.Count; i++)
		{
			List<string> row = rows[i];
			string key = row[0];
			RoomData roomData = DatabaseAsset<RoomData>.Get(key);
			roomData.levelUnlocked = int.Parse(row[1]);
			roomData.title = row[2];
			roomData.description = row[3];
			roomData.cost = int.Parse(row[4]);
			roomData.soap = int.Parse(row[5]);
			// The percent column becomes a factor, so 150 becomes 1.5.
			roomData.scalePercent = int.Parse(row[6]) / 100f;
			roomData.xp = int.Parse(row[7]);
			roomData.checkoutXp = int.Parse(row[8]);
			roomData.happiness = int.Parse(row[9]);
			roomData.cleanXp = int.Parse(row[10]);
			roomData.buildTime = int.Parse(row[11]);
			roomData.stayTime = int.Parse(row[12]);
			roomData.maxRequests = int.Parse(row[13]);
			roomData.rateMultiplier = int.Parse(row[14]);
			roomData.intensity = new Intensity
			{
				baseIntensity = int.Parse(row[15]),
				awaitingClean = int.Parse(row[16]),
				awaitingUnwrap = int.Parse(row[17])
			};
			roomData.thirdPerDirt = int.Parse(row[18]);
			roomData.paintNeeded = int.Parse(row[19]);
		}
		return true;
	}
}
