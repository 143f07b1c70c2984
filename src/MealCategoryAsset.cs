using System;
using UnityEngine;

/// <summary>
/// MealCategory data. Used in MealData
/// </summary>
[Serializable]
public class MealCategoryData : ConsumableData
{
	public string title;
	public string icon;

	public override string Title { get { return title; } }

	public override string Thumbnail { get { return icon; } }
}

/// <summary>
/// Database of MealCategoryData
/// </summary>
public class MealCategoryAsset : ConsumableAsset<MealCategoryData>
{
	/// <summary>
	/// Categories have no ParseServer override here, so their data comes only from the asset
	/// itself.
	/// </summary>
	public override MealCategoryData DefaultEntry ()
	{
		return new MealCategoryData();
	}
}
