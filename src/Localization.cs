using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// NGUI's Localization, changed for the game: besides the global table (Resources/Localization,
/// header "KEY,English,...") each scene has its own table (Resources/Localization/&lt;Scene&gt;),
/// loaded by LoadSceneCSV before the scene and looked up first.
/// </summary>
public static class Localization
{
	private const string GLOBAL_CSV = "Localization";
	private const string SCENE_CSV_FOLDER = "Localization/";

	private static Dictionary<string, string[]> mDictionary;
	private static Dictionary<string, string[]> mSceneDictionary = new Dictionary<string, string[]>();

	/// <summary>
	/// Column of the language in use; the first language column is English.
	/// </summary>
	private static int languageIndex = 0;

	/// <summary>
	/// Key to values, one per language.
	/// </summary>
	public static Dictionary<string, string[]> dictionary
	{
		get
		{
			if (mDictionary == null)
			{
				mDictionary = new Dictionary<string, string[]>();
				LoadCSV(GLOBAL_CSV, mDictionary);
			}
			return mDictionary;
		}
	}

	public static Dictionary<string, string[]> sceneDictionary
	{
		get { return mSceneDictionary; }
	}

	/// <summary>
	/// Replaces the scene table with the one for this scene; a scene without a table has none.
	/// </summary>
	public static void LoadSceneCSV(string scene)
	{
		mSceneDictionary = new Dictionary<string, string[]>();
		if (!string.IsNullOrEmpty(scene))
		{
			LoadCSV(SCENE_CSV_FOLDER + scene, mSceneDictionary);
		}
	}

	/// <summary>
	/// The text for a key, from the scene table first, then the global one; a key with no entry
	/// reads as itself.
	/// </summary>
	public static string Get(string key)
	{
		if (string.IsNullOrEmpty(key))
		{
			return key;
		}

		string[] values;
		if (mSceneDictionary.TryGetValue(key, out values) || dictionary.TryGetValue(key, out values))
		{
			if (languageIndex < values.Length && !string.IsNullOrEmpty(values[languageIndex]))
			{
				return values[languageIndex];
			}
		}
		return key;
	}

	private static void LoadCSV(string path, Dictionary<string, string[]> target)
	{
		TextAsset asset = Resources.Load<TextAsset>(path);
		if (asset == null)
		{
			return;
		}

		List<List<string>> rows = CSVParser.Parse(asset.text);
		// Row 0 is the header: KEY, then one column per language.
		for (int i = 1; i < rows.Count; ++i)
		{
			List<string> row = rows[i];
			if (row.Count < 2)
			{
				continue;
			}

			string[] values = new string[row.Count - 1];
			for (int j = 1; j < row.Count; ++j)
			{
				values[j - 1] = row[j].Replace("\\n", "\n");
			}
			target[row[0]] = values;
		}
	}
}
