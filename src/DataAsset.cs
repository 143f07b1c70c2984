/*
 * Defines BaseData, which gives each entry an index and a key, and DatabaseAsset<T>, a component
 * that keeps parallel keys and values lists plus a key-to-entry dictionary. Each entry type has
 * one shared instance. It is set either in OnEnable during play or lazily by Load, and both paths
 * run Refresh and then Init. Refresh rebuilds the dictionary from the lists and, when playing with
 * a csv attached, lets the subclass's ParseServer overwrite fields from CSV text. Static lookups
 * all go through Instance, while the Editor* methods edit only the lists.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Linq;
using Logger = DisableLogging.Logger;

[Serializable]
public abstract class BaseData
{
	public int index;
	public string key;
}
[Serializable]
public abstract class DatabaseAsset<T> : MonoBehaviour where T : BaseData
{
	public TextAsset csv;
	public string dataTableName;
	public string requestMessage;
	[SerializeField]
	public List<string> keys;
	[SerializeField]
	public List<T> values;
	private Dictionary<string, T> entries = new Dictionary<string, T>();
	/// <summary>
	/// Static inside a generic class, so each closed DatabaseAsset&lt;T&gt; gets its own separate
	/// instance.
	/// </summary>
	protected static DatabaseAsset<T> instance;
	public IEnumerable<string> Keys
	{
		get
		{
			return keys;
		}
	}
	public IEnumerable<T> Values
	{
		get
		{
			return entries.Values;
		}
	}
	public string[] KeyArray
	{
		get
		{
			// Leaves out bracketed keys such as the "[New Entry]" placeholder.
			return Keys.Where(k => !k.Contains("[")).ToArray();
		}
	}
	public static int Size
	{
		get
		{
			return Instance.entries.Count;
		}
	}
	public static IEnumerable<T> All
	{
		get
		{
			return Instance.Values;
		}
	}
	public static DatabaseAsset<T> Instance
	{
		get
		{
			if (instance == null)
			{
				instance = Load();
			}
			return instance;
		}
	}
	public abstract T DefaultEntry();
	private void OnEnable()
	{
		if (Application.isPlaying)
		{ //Not Editor
			// During play, only the first asset enabled for a type becomes the instance and runs
			// Refresh, the listener registration and Init; later ones do nothing.
			if (instance == null)
			{
				Logger.Log("OnEnable Load " + typeof(T).Name);
				instance = this;
				instance.Refresh();
				Messenger.AddListener<T, string>(requestMessage, GetLocal);
				Init();
			}
		}
		else
		{
			// In the editor, every enable rebuilds the dictionary so lookups reflect the edited
			// lists.
			Refresh();
		}
	}
	protected virtual void Init()
	{
	}

	protected static DatabaseAsset<T> Load()
	{
		DatabaseAsset<T>[] assets = Resources.LoadAll<DatabaseAsset<T>>("Databases");
		Logger.Log("Databases of type " + typeof(T).Name + " found: " + assets.Length);
		// Uses only the first asset found and returns right after it; returns null when none
		// exists.
		foreach (var asset in assets)
		{
			instance = asset;
			asset.Refresh();
			asset.Init();
			return asset;
		}
		return null;
	}
	public void Refresh()
	{
		// Guarantees slot 0 exists. The play-mode offset below and GetLocal(int) both assume that
		// slot holds a placeholder.
		if (keys == null || keys.Count == 0)
		{
			keys = new List<string>() { "[New Entry]" };
		}
		if (values == null || values.Count == 0)
		{
			values = new List<T>() { DefaultEntry() };
		}
		// During play, slot 0 is skipped and indices start at 0 from slot 1. For example, keys
		// ["[New Entry]","a","b"] give a index 0 and b index 1. In the editor, the placeholder is
		// included and a gets index 1. The values list must be at least as long as keys.
		int offset = Application.isPlaying ? 1 : 0;
		entries.Clear();
		Logger.Log("DatabaseAsset id: " + gameObject.GetInstanceID());
		Logger.Log("KeyCount: " + keys.Count + ", Values: " + values.Count);
		for (int i = offset; i < keys.Count; i++)
		{
			values[i].key = keys[i];
			Set(keys[i], values[i]);
			values[i].index = i - offset;
		}
		// CSV parsing only happens in play mode with a csv set. A Server load reads the data
		// fetched under the csv's name, Local uses the asset text, and any other load type parses
		// nothing.
		if (Application.isPlaying && csv != null)
		{
			switch (GameInitialization.Instance.loadType)
			{
				case GameInitialization.LoadType.Server:
					ParseServer(GameInitialization.GetData(csv.name));
					break;
				case GameInitialization.LoadType.Local:
					ParseServer(csv.text);
					break;
			}
		}
	}
	public static T Get(string key)
	{
		return Instance.GetLocal(key);
	}
	public static T Get(int index)
	{
		return Instance.GetLocal(index);
	}
	public static IEnumerable<T> Where(Func<T, bool> predicate)
	{
		return Instance.Values.Where(predicate);
	}
	public static T GetRandom()
	{
		if (instance)
		{
			return Instance.GetRandom(instance);
		}
		instance = Load();
		return GetRandom();
	}
	public static List<T> GetShuffled()
	{
		return Instance.GetShuffled(Instance);
	}
	public T GetLocal(string key)
	{
		T local;
		if (entries.TryGetValue(key, out local))
		{
			return local;
		}
		return null;
	}
	//This one is used internally for some of the databases
	//Since the main asset is supposed to retrieve some cloud data
	public T GetLocal(int index)
	{
		// Adds 1 to skip the placeholder in slot 0, matching the play-mode indices that Refresh
		// assigns: index 0 reads values[1].
		return values[index + 1];
	}
	public void Set(string key, T val)
	{
		// Replaces the entry for a duplicate key instead of adding a second one.
		if (entries.ContainsKey(key))
		{
			entries[key] = val;
		}
		else
		{
			entries.Add(key, val);
		}
	}
	public T GetRandom(DatabaseAsset<T> instance)
	{
		List<T> list = instance.entries.Values.ToList();
		// The integer Random.Range excludes its upper bound, so any position from 0 to Count-1 can
		// be picked.
		return list[UnityEngine.Random.Range(0, list.Count)];
	}
	public List<T> GetShuffled(DatabaseAsset<T> instance)
	{
		List<T> ls = instance.Values.ToList();
		Utils.Shuffle(ls);
		return ls;
	}

	/// <summary>
	/// The Editor methods work on the keys and values lists only; the dictionary used by Get is
	/// unchanged until Refresh runs.
	/// </summary>
	public T EditorGet(string key)
	{
		if (keys.Contains(key))
		{
			int index = keys.IndexOf(key);
			return values[index];
		}
		return null;
	}
	public void EditorSet(string key, T val)
	{
		if (keys.Contains(key))
		{
			int index = keys.IndexOf(key);
			values[index] = val;
		}
		else
		{
			keys.Add(key);
			values.Add(val);
		}
	}
	public void EditorRemove(string key)
	{
		if (keys.Contains(key))
		{
			int index = keys.IndexOf(key);
			keys.RemoveAt(index);
			values.RemoveAt(index);
		}
	}
	public void ParseEditor()
	{
		ParseLocal();
	}
	public virtual void ParseLocal()
	{
		if (csv != null)
		{
			ParseServer(csv.text);
		}
	}
	/// <summary>
	/// The base version parses nothing and returns false; databases with CSV data override it.
	/// </summary>
	public virtual bool ParseServer(params string[] serverData)
	{
		return false;
	}
}
