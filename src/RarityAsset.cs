using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Used to denote a custom colour set for a rarity
/// </summary>
[Serializable]
public class RarityData : BaseData
{
	/// <summary>
	/// Nice readable name used in other databases to denote rarity. Ranges from 0-4
	/// </summary>
	public string title;

	/// <summary>
	/// Relative value used to compare
	/// </summary>
	public int rank;

	/// <summary>
	/// Used to denote the colour for the monster, VIP and portrait outlines like 'getRarityPortraitCol
	/// </summary>
	public int mainColour;

	/// <summary>
	/// Sprite used to denote the rarity
	/// </summary>
	public string icon;

	public string rateIcon;

	public int happiness;

	/// <summary>
	/// percentChance values are added in rank order as cumulative thresholds when choosing a random
	/// rarity.
	/// </summary>
	public int rate;

	public int vipUnlockLevel;

	public int minNights;

	public float percentChance;

	public int matchingXp;

	public int mealCost;

	public int intensityMultiplier;

	public int mealThirdReward;

	/// <summary>
	/// Colours to apply to intensity techniques to show visuall which rarity they belong to
	/// </summary>
	public Color[] colour = new Color[4];

	/// <summary>
	/// Colour used by ui elements to show this rarity
	/// </summary>
	public Color Colour
	{
		get
		{
			// mainColour indexes colour, so it must be 0 to 3 for the default array of four.
			return colour[mainColour];
		}
	}
}

/// <summary>
/// Database of different rarity levels
/// </summary>
public class RarityAsset : DatabaseAsset<RarityData>
{
	/// <summary>
	/// Static quick access to all the possible rarity keys available
	/// </summary>
	private static string[] rarities;

	/// <summary>
	/// Static quick access to all the possible rarity keys available
	/// </summary>
	public static string[] Rarities
	{
		get
		{
			// Loaded once and cached; a changed rarity database is not picked up later in the run.
			if (rarities == null)
			{
				RarityAsset asset = Resources.Load<RarityAsset>("Databases/Rarities");
				rarities = asset.KeyArray;
			}
			return rarities;
		}
	}

	public override RarityData DefaultEntry ()
	{
		return new RarityData();
	}

	public static RarityData GetRandomWeighted ()
	{
		float randomValue = UnityEngine.Random.value;
		// Sorted by rank so thresholds build from the lowest rank up.
		RarityData[] rarities = DatabaseAsset<RarityData>.All.OrderBy(delegate(RarityData d) { return d.rank; } ).ToArray();
		for (int i=0; i<rarities.Length; i++)
		{
			float threshold = 0;
			// Adds all chances up to i, e.g. 0.6, 0.3, 0.1 give thresholds 0.6, 0.9 and 1.0.
			for (int j=0; j<=i; j++)
			{
				threshold += rarities[j].percentChance;
			}
			if (randomValue <= threshold)
			{
				return rarities[i];
			}
		}

		// If the chances add up to less than the random value, the lowest ranked rarity is
		// returned.
		return rarities[0];
	}

	public override bool ParseServer(params string[] serverData)
	{
		List<List<string>> lines = CSVParser.Parse(serverData[0]);

		// start at 1 to skip for csv header
		for (int i = 1; i < lines.Count; ++i)
		{
			List<string> bits = lines[i];
			string key = bits[0]; // 0 - row id
			// No null check, so an unknown row key throws.
			RarityData data = Get(key);
			data.title = bits[1];
			data.rank = int.Parse(bits[2]);
			data.mainColour = int.Parse(bits[3]);
			data.happiness = int.Parse(bits[4]);
			data.rate = int.Parse(bits[5]);
			data.vipUnlockLevel = int.Parse(bits[6]);
			data.minNights = int.Parse(bits[7]);
			data.percentChance = float.Parse(bits[8], System.Globalization.CultureInfo.InvariantCulture);
			data.matchingXp = int.Parse(bits[9]);
			data.mealCost = int.Parse(bits[10]);
			data.intensityMultiplier = int.Parse(bits[11]);
			data.mealThirdReward = int.Parse(bits[12]);
		}

		return true;
	}
}
