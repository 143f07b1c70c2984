/*
 * Stores paint colours as shop consumables, each with a title, a colour and named indexed
 * swatches, and keeps them in a database asset. ParseServer updates entries that already exist,
 * matched by key, from server CSV rows.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Data for paint colours
/// </summary>
[Serializable]
public class PaintColourData : ConsumableData
{
	public string title;
	public Color colour;
	[Serializable]
	public class Swatch
	{
		public string name;
		public int index;
	}
	public List<Swatch> swatches;

	public override string Title { get { return title; } }

	public override string Thumbnail { get { return null; } }
}

/// <summary>
/// Database of paint colours
/// </summary>
public class PaintColourAsset : ConsumableAsset<PaintColourData>
{
	public override PaintColourData DefaultEntry ()
	{
		return new PaintColourData();
	}

	/// <summary>
	/// Only shop fields from columns 1-6 are overwritten; colour and swatches keep their asset
	/// values. Returns true once every row is read.
	/// </summary>
	public override bool ParseServer(params string[] serverData)
	{
		List<List<string>> lines = CSVParser.Parse(serverData[0]);

		// start at 1 to skip for csv header
		for (int i = 1; i < lines.Count; ++i)
		{
			List<string> bits = lines[i];
			string key = bits[0]; // 0 - row id
			PaintColourData data = Get(key);
			data.quantity = int.Parse(bits[1]);
			data.currencyType = bits[2];
			data.cost = int.Parse(bits[3]);
			data.packSize = int.Parse(bits[4]);
			data.levelUnlocked = int.Parse(bits[5]);
			data.title = bits[6];
		}

		return true;
	}
}
