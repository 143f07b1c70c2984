/*
 * Prices each room by how many rooms with the same key are already built, in two currencies (soft
 * and third). A singleton asset, found under Resources "Databases", holds one RoomPricesData per
 * key. The static lookups search that list and return -1 with a logged error when a key is
 * missing. ParseServer replaces the whole list from CSV rows.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class RoomPricesData
{
	public string key;

	public int[] soft;

	public int[] third;

	public int GetSoftPrice()
	{
		// The built count comes from HotelManager.hotelRooms, matched by room key. With soft =
		// [100, 200, 300], 2 built gives 300, and 5 built also gives 300 because counts past the
		// table use the last price.
		int builtCount = HotelManager.hotelRooms.Where((HotelRoom r) => r.roomData.key == key).Count();
		if (builtCount >= soft.Length)
		{
			return soft.Last();
		}
		return soft[builtCount];
	}

	public int GetThirdPrice()
	{
		int builtCount = HotelManager.hotelRooms.Where((HotelRoom r) => r.roomData.key == key).Count();
		if (builtCount >= third.Length)
		{
			return third.Last();
		}
		return third[builtCount];
	}
}
public class RoomPricesAsset : ScriptableObject
{
	public TextAsset csv;

	private static RoomPricesAsset instance;

	public List<RoomPricesData> prices;

	public static RoomPricesAsset Instance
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

	public static RoomPricesData Get(string key)
	{
		// Returns the first entry with this key, or null.
		IEnumerable<RoomPricesData> source = Instance.prices.Where((RoomPricesData p) => p.key == key);
		if (source.Any())
		{
			return source.ElementAt(0);
		}
		return null;
	}

	public static int GetSoftPrice(string key)
	{
		RoomPricesData roomPricesData = Get(key);
		if (roomPricesData != null)
		{
			return roomPricesData.GetSoftPrice();
		}
		DisableLogging.Logger.LogError(string.Format("Could not get next room price - {0} is not in RoomPrices", key));
		return -1;
	}

	public static int GetThirdPrice(string key)
	{
		RoomPricesData roomPricesData = Get(key);
		if (roomPricesData != null)
		{
			return roomPricesData.GetThirdPrice();
		}
		DisableLogging.Logger.LogError(string.Format("Could not get next room price - {0} is not in RoomPrices", key));
		return -1;
	}

	public static RoomPricesAsset Load()
	{
		RoomPricesAsset[] array = Resources.LoadAll<RoomPricesAsset>("Databases");
		foreach (RoomPricesAsset roomPricesAsset in array)
		{
			instance = roomPricesAsset;
			return roomPricesAsset;
		}
		return null;
	}

	public void ParseServer(string serverData)
	{
		prices = new List<RoomPricesData>();
		List<List<string>> rows = CSVParser.Parse(serverData);
		// Reading stops at the first empty row, as well as at the end of the rows.
		for (int i = 1; i < rows.Count && rows[i].Count > 0; i++)
		{
			List<string> row = rows[i];
			RoomPricesData roomPricesData = new RoomPricesData();
			roomPricesData.key = row[0];
			roomPricesData.soft = new int[6];
			roomPricesData.third = new int[6];
			int result = 0;
			// Columns 1 to 6 fill soft and columns 7 to 12 fill third, so each row needs at least
			// 13 cells. An unparsable cell leaves that price at 0.
			for (int j = 1; j < 7; j++)
			{
				if (int.TryParse(row[j], out result))
				{
					roomPricesData.soft[j - 1] = result;
				}
				if (int.TryParse(row[j + 6], out result))
				{
					roomPricesData.third[j - 1] = result;
				}
			}
			prices.Add(roomPricesData);
		}
	}
}
