using System;
using System.Collections.Generic;
using Spine.Unity;
using Spine;
using UnityEngine;
using DisableLogging;

/// <summary>
/// A Monster I.E. a guest that lives in your hotel 
/// </summary>
[Serializable]
public class MonsterData : BitmaskData, IEncyclopediaEntry
{
	public string name;
	public string bio;
	public string country;
	public string skeletonName;
	public string rarity;
	public int spawnLevel;
	public float messChance = 0.2f;
	/// <summary>
	/// The custom flag is also set automatically for any row the server sends that is not already
	/// in the database.
	/// </summary>
	public bool custom;                          // whether the monster is from a normal level (E-D, C-A) or it is a special one like an eventbuddy
	public string skin;
	public string series;                        // for collections, determines what series the monster is in, which MW prize requirement they unlock, and can cross reference to their nightly exclamation. e.g. monsters with series: fiery, unlock slim doll (yanky, lantrune, meowser)
	public string vipKey;
	public string portrait;
	public bool special;                         // designates a monster as special, set to only show up if requested

	/// <summary>
	/// The profile of requests this monster choose from when deciding what to request. Controls how 
	/// hungry, messy or needy this monster is (but doesn't determine actual quantities)
	/// </summary>
	public RequestWeightData requestProfile;

	/// <summary>
	/// How intense the requests are from this monster when set to CRAZY mode
	/// </summary>
	public Intensity intensity;

	/// <summary>
	/// Used to create links that tie events to monsters (no link yet
	/// </summary>
	public string url;

	/// <summary>
	/// Loaded from Resources on every access; callers that use it repeatedly should keep the
	/// result.
	/// </summary>
	public SkeletonDataAsset skeleton { get { return Resources.Load<SkeletonDataAsset>(string.Format("HotelMonsters/{0}", skeletonName)); } }
	public bool Discovered(int mask)
	{
		// The mask argument is ignored; discovery is this entry's own bitmask bit.
		return IsSet;
	}

	/// <summary>
	/// Visits go through callbacks set by MonsterAsset; until they are assigned, reading or writing
	/// this throws.
	/// </summary>
	public int Visits
	{
		get { return getVisitsCallback(index); }
		set { setVisitsCallback(index, value); }
	}

	public GetQuantityDelegate getVisitsCallback = null;

	public SetQuantityDelegate setVisitsCallback = null;

	public string Title { get { return name; } }

	public string Thumbnail { get { return "Icon_buddy"; } }

	public string Description { get { return bio; } }
}

/// <summary>
/// Database of MonsterData
/// </summary>
public class MonsterAsset : BitmaskAsset<MonsterData>
{
	/// <summary>
	/// Database of Country data
	/// </summary>
	public LocationAsset countries;

	private QuantityString visitData;

	public string visitSaveKey;

	public override MonsterData DefaultEntry ()
	{
		return new MonsterData();
	}

	/// <summary>
	/// Called by UNITY after scene change
	/// </summary>
	/// <param name="level">Level.</param>
	private void OnLevelWasLoaded(int level)
	{
		// Runs once per asset lifetime; later scene loads reuse the loaded visit counts and
		// callbacks.
		if (visitData == null)
		{
			string visitDataString = MonoSingleton<SaveManager>.Instance.Get<string>(visitSaveKey);
			if (string.IsNullOrEmpty(visitDataString))
			{
				// No saved string yet, so start with one zero count per monster in the database.
				visitData = new QuantityString(DatabaseAsset<MonsterData>.Size);
			}
			else
			{
				visitData = new QuantityString(visitDataString);
			}

			// Only entries present now get the callbacks; monsters added later by ParseServer need
			// this to run after them.
			foreach (MonsterData monsterData in DatabaseAsset<MonsterData>.All)
			{
				monsterData.getVisitsCallback = GetVisits;
				monsterData.setVisitsCallback = SetVisits;
			}
		}
	}

	private void SetVisits(int index, int amount)
	{
		string value = visitData.Set(index, amount);
		// Every change is written straight back to the save so counts are not lost between
		// sessions.
		MonoSingleton<SaveManager>.Instance.Set<string>(visitSaveKey, value);	
	}

	private int GetVisits(int index)
	{
		return visitData.GetQuantity(index);
	}

	public override bool ParseServer (params string[] serverData)
	{
		List<List<string>> lines = CSVParser.Parse(serverData[0]);

		// start at 1 to skip for csv header
		for (int i = 1; i < lines.Count; ++i)
		{
			List<string> bits = lines[i];

			string key = bits[0]; // 0 - row id
			MonsterData data = Get(key);
			if (data == null)
			{
				// An unknown key creates a new custom monster, added to values and keys and the
				// lookup so its index stays in step.
				data = DefaultEntry();
				values.Add(data);
				keys.Add(key);
				Set(key, data);
				data.custom = true;
				// New custom monsters get a random skeleton from custom1 to custom9; Random.Range
				// with ints excludes the upper bound 10.
				data.skeletonName = string.Format("custom{0}", UnityEngine.Random.Range(1, 10));
				data.rarity = "basic";
			}

			data.name = bits[1];
			data.bio = bits[2];
			data.country = bits[3];
			// Blank optional cells keep the existing value instead of clearing it.
			if (string.IsNullOrEmpty(bits[4]) == false)
			{
				data.rarity = bits[4];
			}

			if (string.IsNullOrEmpty(bits[5]) == false)
			{
				data.messChance = float.Parse(bits[5], System.Globalization.CultureInfo.InvariantCulture);
			}

			if (string.IsNullOrEmpty(bits[6]) == false)
			{
				data.series = bits[6];
			}

			if (string.IsNullOrEmpty(bits[7]) == false)
			{
				data.vipKey = bits[7];
			}

			string profileKey = bits[8];
			// Reloads the request profile only when the key changed, to avoid a Resources load for
			// every row.
			if (data.requestProfile == null || data.requestProfile.name != profileKey)
			{
				data.requestProfile = Resources.Load<RequestWeightData>(string.Format("Request Profiles/{0}", profileKey));
			}

			// The url column is optional; shorter rows leave url unchanged.
			if (bits.Count > 9)
			{
				data.url = bits[9];
			}
	}

		return true;
	}
}
