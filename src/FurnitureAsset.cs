/*
 * A consumable database of FurnitureData that also keeps two static collections shared by all
 * callers: the themes offered to the player and the slot tags the player owns. A slot tag is added
 * for each unlocked entry at Init, for each AddFurniture call, and for each "ReceivedFurniture"
 * message. ParseServer fills existing entries from CSV the same way as the facade database, except
 * column 8 holds the theme.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class FurnitureAsset : ConsumableAsset<FurnitureData>
{
	private static List<ThemeData> availableThemes;
	private static HashSet<string> availableSlots = new HashSet<string>();
	public static List<ThemeData> AvailableThemes
	{
		get
		{
			// The list is created once and never cleared here, so each read only appends themes
			// that are newly eligible.
			if (availableThemes == null)
			{ //New Campaign
				availableThemes = new List<ThemeData>();
			}
			int playerLevel = Messenger.Request<int>("Get_Level");
			// A theme is added when its unlock level is at or below the current player level, its
			// key has no bracket, it is not temp, its rarity is not "legendary", and it is not
			// already listed.
			availableThemes.AddRange(DatabaseAsset<ThemeData>.Where((t) => t.UnlockLevel <= playerLevel && !t.key.Contains("[") && !t.temp && t.rarity != "legendary" && !availableThemes.Contains(t)));
			// Legendary-excluded themes can still enter the list through the mythical theme of
			// each CaseData whose IsSet is true.
			foreach (var c in DatabaseAsset<CaseData>.Where(c => c.IsSet))
			{
				availableThemes.AddRange(DatabaseAsset<ThemeData>.Where(t => t.key == c.mythicalTheme && !availableThemes.Contains(t)));
			}
			return availableThemes;
		}
	}
	public static List<string> AvailableSlots
	{
		get
		{
			// Returns a new list copied from the set, so callers cannot change the set through it.
			return availableSlots.ToList(); ;
		}
	}
	public static bool HasTheme(string theme)
	{
		return AvailableThemes.Contains(DatabaseAsset<ThemeData>.Get(theme));
	}
	public static void AddFurniture(FurnitureData data, bool modifyQuantity = true)
	{
		if (modifyQuantity)
		{
			// Passing through ModifyQuantity fires the consumable callback, which updates and
			// broadcasts the save string.
			data.ModifyQuantity(1); //receiveQuantity
		}
		availableSlots.Add(data.tag);
	}
	public override FurnitureData DefaultEntry()
	{
		return new FurnitureData();
	}
	protected override void Init()
	{
		base.Init();
		foreach (var scroll in instance.Values)
		{
			if (scroll.unlocked)
			{
				availableSlots.Add(scroll.tag);
			}
		}
	}
	protected override void OnLevelWasLoaded(int LoadedLevel)
	{
		base.OnLevelWasLoaded(LoadedLevel);
		Messenger.AddListener<FurnitureData>("ReceivedFurniture", OnFurniture);
		foreach (var furn in instance.Values)
		{
			// Each furniture's rarity comes from its theme entry, so every furniture theme must
			// exist in the ThemeData database.
			furn.rarity = DatabaseAsset<ThemeData>.Get(furn.theme).rarity;
		}
	}
	private void OnFurniture(FurnitureData data)
	{
		// Only records the slot tag; the quantity is left as it is.
		AddFurniture(data, false);
	}
	public override bool ParseServer(params string[] serverData)
	{
		List<List<string>> list = CSVParser.Parse(serverData[0]);
		for (int i = 1; i < list.Count; i++)
		{
			List<string> ls = list[i];
			string entry = ls[0];
			FurnitureData furn = Get(entry);
			furn.quantity = int.Parse(ls[1]);
			furn.currencyType = ls[2];
			furn.cost = int.Parse(ls[3]);
			furn.packSize = int.Parse(ls[4]);
			furn.levelUnlocked = int.Parse(ls[5]);
			furn.title = ls[6];
			furn.description = ls[7];
			furn.theme = ls[8];
			furn.tag = ls[9];
		}
		return true;
	}
}
