using System;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

/// <summary>
/// Mission data
/// </summary>
[Serializable]
public class MissionData : BaseData
{
	public string description;
	public string thought;

	/// <summary>
	/// Key into the country database LocationAsset
	/// </summary>
	public string country;
	public bool randomCountry;

	/// <summary>
	/// Object containing all the rewards this mission can offer
	/// </summary>
	public DropTable dropTable;

	/// <summary>
	/// A mission is a mission that _could_ happen at any time
	/// A request is a mission that has been activated and CAN be completed right now
	/// </summary>
	public bool requesting;

	public string Description { get { return Utils.Localize(description); } }

	/// <summary>
	/// Select a new random country
	/// </summary>
	public void AssignRandomCountry()
	{
		List<string> invalidCountries = new List<string>();

		// Home country
		invalidCountries.Add(Messenger.Request<string, string>("GetString", "Home"));

		// Not allow following countries
		// meaning if currently 2 of the 4 travel monsters haven't been catered too
		// then these countries are off the list
		for (int i = 0; i < 4; ++i)
		{
			// Each TravelMonster value is a comma list whose second and third fields are country
			// keys; those countries are excluded while set.
			string value = Messenger.Request<string, string>("GetString", string.Format("TravelMonster{0}", i));
			if (string.IsNullOrEmpty(value) == false && value != "locked")
			{
				string[] bits = value.Split(',');
				// A value with fewer than three fields throws an index error here.
				if (string.IsNullOrEmpty(bits[1]) == false) invalidCountries.Add(bits[1]);
				if (string.IsNullOrEmpty(bits[2]) == false) invalidCountries.Add(bits[2]);
			}
		}

		// Missions is stored as alternating mission key, country key pairs, e.g. "m1,fr,m2,jp"
		// excludes fr and jp.
		string[] ongoing = Messenger.Request<string, string>("GetString", "Missions").Split(',');
		// A single field means the older format without country keys, so nothing is excluded from
		// it.
		if (ongoing.Length > 1)
		{
			// New format with country key
			for (int i = 0; i < ongoing.Length; i += 2)
			{
				// An odd number of fields makes the last pair incomplete and this index goes out
				// of range.
				invalidCountries.Add(ongoing[i + 1]);
			}
		}

		// Filer out the invalid countries
		List<LocationData> countries = DatabaseAsset<LocationData>.Where(delegate(LocationData c) { return invalidCountries.Contains(c.key) == false; }).ToList<LocationData>();
		// If every country is excluded the filtered list is empty; the result then depends on
		// Utils.GetRandom with no items.
		country = Utils.GetRandom<LocationData>(countries).key;
	}
}

/// <summary>
/// Database of mission/request data
/// </summary>
public class MissionsAsset : DatabaseAsset<MissionData>
{
	/// <summary>
	/// Database of Country data
	/// </summary>
	public LocationAsset countries;

	static public MissionData GetAvailable ()
	{
		List<string> unavailable = new List<string>();

		// Reads the same alternating pairs as AssignRandomCountry, but takes the even positions,
		// the mission keys.
		string[] ongoing = Messenger.Request<string,string>("GetString", "Missions").Split(',');
		if (ongoing.Length > 1)
		{
			// New format with country key
			for (int i = 0; i < ongoing.Length; i += 2)
			{
				unavailable.Add(ongoing[i]);
			}
		}

		// Filer out the unavailable missions
		List<MissionData> missions = DatabaseAsset<MissionData>.Where(delegate(MissionData m) { return unavailable.Contains(m.key) == false; }).ToList<MissionData>();
		// Missions already in progress are skipped so the same mission is not offered twice at
		// once.
		return Utils.GetRandom<MissionData>(missions);
	}

	public override MissionData DefaultEntry ()
	{
		return new MissionData();
	}
}
