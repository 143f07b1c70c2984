/*
 * A furniture entry whose discovery, level, cost and currency come from its tag and theme entry
 * rather than from the cost and currency fields it inherits. Its encyclopedia data and reward icon
 * reuse the title, description and icon fields.
 */
using UnityEngine;

[System.Serializable]
public class FurnitureData : ConsumableData, IEncyclopediaEntry
{
	public string title;
	public string description;
	public string theme;
	public string rarity;
	public string icon;
	public string tag;
	public ArtifactType artifact;
	public string artifactParameter;

	public bool Discovered(int level)
	{
		// The level argument is not used; discovery depends only on the unlock flag.
		return unlocked;
	}
	public int LevelFound
	{
		get
		{
			// Maps the tag to a room key and returns that room's unlock level. Bed and lamp share
			// room1x1, and any unlisted tag returns 0.
			if (tag == "bed")
			{
				return DatabaseAsset<RoomData>.Get("room1x1").levelUnlocked;
			}
			if (tag == "chair")
			{
				return DatabaseAsset<RoomData>.Get("room2x1").levelUnlocked;
			}
			if (tag == "lamp")
			{
				return DatabaseAsset<RoomData>.Get("room1x1").levelUnlocked;
			}
			if (tag == "misc")
			{
				return DatabaseAsset<RoomData>.Get("room3x1").levelUnlocked;
			}
			if (tag == "wall")
			{
				return DatabaseAsset<RoomData>.Get("room3x2").levelUnlocked;
			}
			return 0;
		}
	}
	public override int Cost
	{
		get
		{
			// Any tag other than bed, chair, lamp or misc, including "wall", falls through to the
			// theme's wall cost; ThirdCost follows the same mapping.
			ThemeData theme = DatabaseAsset<ThemeData>.Get(this.theme);
			if (tag == "bed")
			{
				return theme.bedCost;
			}
			if (tag == "chair")
			{
				return theme.chairCost;
			}
			if (tag == "lamp")
			{
				return theme.lampCost;
			}
			if (tag == "misc")
			{
				return theme.miscCost;
			}
			return theme.wallCost;
		}
	}
	public int ThirdCost
	{
		get
		{
			ThemeData theme = DatabaseAsset<ThemeData>.Get(this.theme);
			if (tag == "bed")
			{
				return theme.thirdBedCost;
			}
			if (tag == "chair")
			{
				return theme.thirdChairCost;
			}
			if (tag == "lamp")
			{
				return theme.thirdLampCost;
			}
			if (tag == "misc")
			{
				return theme.thirdMiscCost;
			}
			return theme.thirdWallCost;
		}
	}
	public override string Title
	{
		get
		{
			return title;
		}
	}
	public override string Thumbnail
	{
		get
		{
			return icon;
		}
	}
	public override string RewardTypeIcon
	{
		get
		{
			return icon;
		}
	}
	public string Description
	{
		get
		{
			return description;
		}
	}
	public override string CurrencyType
	{
		get
		{
			ThemeData theme = DatabaseAsset<ThemeData>.Get(this.theme);
			// Returns "third" whenever the tag's third cost is positive; otherwise returns the
			// theme's furniture currency.
			if (ThirdCost > 0)
			{
				return "third";
			}
			return theme.furnitureCurrencyType;
		}
	}
	public int Rate
	{
		get
		{
			// Adds the rarity's rate and the theme's offset; for example, a rate of 10 and an
			// offset of -2 give 8.
			return DatabaseAsset<RarityData>.Get(rarity).rate + DatabaseAsset<ThemeData>.Get(theme).rateOffset;
		}
	}
}
