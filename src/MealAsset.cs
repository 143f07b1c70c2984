using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Data for MEAL entries
/// </summary>
[Serializable]
public class MealData : ConsumableData, IEncyclopediaEntry
{
	public UnlockReason unlockReason;

	public bool include;

	public string title;

	public string description;

	/// <summary>
	/// Key to the rarity of the item. The key relates to RarityData
	/// </summary>
	public string rarity;

	public int ingredients;

	public int minutes;

	/// <summary>
	/// Looks up the rarity on every read; an unknown rarity key gives a null lookup and the
	/// property throws.
	/// </summary>
	public int ThirdReward { get { return DatabaseAsset<RarityData>.Get(rarity).mealThirdReward; } }

	/// <summary>
	/// The image filename used to represent the meal
	/// </summary>
	public string icon;

	public string category;
	public int refillQuantity;
	public int refillCost;
	public int happiness;
	public int xp;
	public int softCurrency;

	public int LevelUnlocked { get { return levelUnlocked; } }
	public string RewardTypeIcon { get { return "Icon_kitchen"; } }

	public override string Title { get { return title; } }

	public override string Thumbnail { get { return icon; } }
	public string Description { get { return description; } }
	/// <summary>
	/// The mask argument is ignored; discovery depends only on the unlocked flag.
	/// </summary>
	public bool Discovered(int mask)
	{
		return unlocked;
	}
}

/// <summary>
/// Database of MealData
/// </summary>
public class MealAsset : ConsumableAsset<MealData>
{
	public RarityAsset rarities;

	public override MealData DefaultEntry ()
	{
		return new MealData();
	}

	public override bool ParseServer(params string[] serverData)
	{
		List<List<string>> lines = CSVParser.Parse(serverData[0]);

		// start at 1 to skip for csv header
		for (int i = 1; i < lines.Count; ++i)
		{
			List<string> bits = lines[i];
			string key = bits[0]; // 0 - row id
			// Unlike LocationAsset there is no null check, so a row whose key is not already in
			// the database throws here.
			MealData data = Get(key);
			data.quantity = int.Parse(bits[1]);
			data.currencyType = bits[2];
			data.cost = int.Parse(bits[3]);
			data.packSize = int.Parse(bits[4]);
			data.levelUnlocked = int.Parse(bits[5]);
			// Enum.Parse is case sensitive and throws if the cell does not name an UnlockReason
			// member.
			data.unlockReason = (UnlockReason)Enum.Parse(typeof(UnlockReason), bits[6]);
			data.title = bits[7];
			data.description = bits[8];
			data.rarity = bits[9];
			data.ingredients = int.Parse(bits[10]);
			data.minutes = int.Parse(bits[11]);
			data.refillQuantity = int.Parse(bits[12]);
			data.refillCost = int.Parse(bits[13]);
			data.category = bits [14];
			data.happiness = int.Parse(bits[15]);
			data.xp = int.Parse(bits [16]);
			data.softCurrency = int.Parse(bits [17]);
			// Only an exact uppercase "Y" includes the meal; any other value, including "y",
			// excludes it.
			data.include = bits[18] == "Y";
		}

		return true;
	}
}
