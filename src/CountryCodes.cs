/*
 * An editor context-menu tool that rebuilds the countries list from a text asset. Each line holds
 * a country name and a code separated by a comma, and both are trimmed.
 */
using DisableLogging;
using System;
using System.Collections.Generic;
using UnityEngine;
using Logger = DisableLogging.Logger;

public class CountryCodes : ScriptableObject
{
	[Serializable]
	public struct Country
	{
		public string name;
		public string code;
	}
	public TextAsset asset;
	public List<Country> countries;
	[ContextMenu("Execute")]
	public void Execute()
	{
		if (asset == null)
		{
			Logger.LogError("TextAsset is null");
			return;
		}
		countries = new List<Country>();
		// The text is split on each newline character separately, so a "\r\n" ending leaves empty
		// strings between lines; the field-count check below drops them.
		string[] lines = asset.text.Split(Environment.NewLine.ToCharArray());
		foreach (string line in lines)
		{
			string[] split = line.Split(',');
			// Blank or comma-less lines are skipped; any fields after the second are ignored.
			if (split.Length < 2)
			{
				continue;
			}
			var name = split[0].Trim();
			var code = split[1].Trim();
			countries.Add(new Country()
			{
				name = name,
				code = code
			});
		}
	}
}
