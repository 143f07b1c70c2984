/*
 * A vehicle unlockable whose Title and Thumbnail return its title and icon fields. It also stores
 * speed, cost, capacity, rarity and destination limits, and base xp. VehicleAsset is its database.
 */
using System;
using UnityEngine;

[Serializable]
public class VehicleData : UnlockableData
{
	public string title;

	public int speed;

	public string icon;

	public Color colour;

	public int cost;

	public int suitcaseCapacity;

	public string maxRarity;

	public int maxDestinations;

	public int baseXp;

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
}
public class VehicleAsset : UnlockableAsset<VehicleData>
{
	public override VehicleData DefaultEntry()
	{
		return new VehicleData();
	}
}
