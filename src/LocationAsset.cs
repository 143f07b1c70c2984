using System;
using System.Collections.Generic;
using DisableLogging;
using UnityEngine;

/// <summary>
/// Data for Countries (which are referred to as locations in some places)
/// </summary>
[Serializable]
public class LocationData : BaseData
{
	public string title;
	public string subTitle;
	public string description;
	public string flag;
}

/// <summary>
/// Database of country data
/// </summary>
public class LocationAsset : DatabaseAsset<LocationData>
{
	public override LocationData DefaultEntry ()
	{
		return new LocationData();
	}

	public override bool ParseServer(params string[] serverData)
	{
		// Only the first string of serverData is used; extra arguments are ignored.
		List<List<string>> lines = CSVParser.Parse(serverData[0]);

		// start at 1 to skip for csv header
		for (int i = 1; i < lines.Count; ++i)
		{
			List<string> bits = lines[i];

			string key = bits[0]; // 0 - row id
			// Rows only update entries that already exist in the asset; the server cannot add new
			// countries this way, and flag is never overwritten.
			LocationData data = Get(key);
			if (data != null)
			{
				data.title = bits[1];
				data.subTitle = bits[2];
				data.description = bits[3];
			}
			else
			{
				// An unknown key is logged and skipped so one bad row does not stop the rest of
				// the sheet.
				DisableLogging.Logger.LogError("LocationAsset::ParseServer did not find entry for key "+key);
			}
		}

		return true;
	}
}
