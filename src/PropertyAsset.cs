using UnityEngine;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.IO;

using System.Text;
using System;
using System.Collections.Generic;
using DisableLogging;
using Logger = DisableLogging.Logger;

/// <summary>
/// This object contains named, typed properties such as the values of a save state
/// </summary>
public class PropertyAsset : ScriptableObject
{
	/// <summary>
	/// Type of the value
	/// </summary>
	public PropertyType[] types;

	/// <summary>
	/// For internal use. Corresponds to value of the property stored in unencrypted string format
	/// This work must be stored in a human verifyable format as it gets sent to server as data dump of save
	/// </summary>
	public string[] names;

	/// <summary>
	/// For internal use. All the values of the properties as they are represented in the asset
	/// </summary>
	public string[] values;

	/// <summary>
	/// Enables the asset to be loaded differently if disk or server
	/// </summary>
	public bool isNetwork;

	/// <summary>
	/// This data structure contains all the properties loaded from save
	/// </summary>
	private Dictionary<string, object> entries = new Dictionary<string, object>();

	/// <summary>
	/// Saves the state out to a file. The kind of file determines if it is used as a default save (only useful for dev)
	/// or as a backup file if the player wants to send it to me to investigate a problem
	/// </summary>
	/// <param name="filePath">File path.</param>
	public void Export(string filePath)
	{
		// Always creates the SavedStates folder, whether or not filePath lies inside it.
		Directory.CreateDirectory(Application.persistentDataPath + "/SavedStates");

		BinaryFormatter bf = new BinaryFormatter();

		// Serialize the object graph to the stream
		// Create directory and file

		if (File.Exists(filePath))
		{
			// Deleted first so the new file never keeps stray bytes from a longer old save.
			File.Delete(filePath);
		}

		FileStream file = File.Create(filePath);
		try
		{
			// Only entries are written; names, types and values of the asset are not part of the
			// file.
			bf.Serialize(file, entries);
		}
		catch (Exception e)
		{
			Logger.LogError("Failed to serialize. Reason: " + e.Message);
			throw;
		}
		finally
		{
			file.Close();
		}
	}

	/// <summary>
	/// Loads a state from file into the entries
	/// </summary>
	/// <param name="filePath">File path.</param>
	public void Import(string filePath)
	{
		Stream stream;
		BinaryFormatter bf = new BinaryFormatter();
		bf.Binder = new SaveStateBinder();

		byte[] dataBytes = null;
		// A bundled resource of that name wins over a file in persistent data.
		TextAsset resource = Resources.Load<TextAsset>(filePath);
		// The fallback is the same path under persistent data with a .bytes extension added.
		string backupPath = string.Format("{0}/{1}.bytes", Application.persistentDataPath, filePath);
		if (resource == null)
		{
			if (File.Exists(backupPath))
			{
				dataBytes = File.ReadAllBytes(backupPath);
			}
		}
		else
		{
			dataBytes = resource.bytes;
		}

		// With no data the current entries are kept untouched and the method returns without
		// error.
		if (dataBytes == null)
		{
			Logger.LogError("No save state found at "+filePath);
			return;
		}

		// Cleared before reading; if deserialization then throws, entries are left empty.
		entries.Clear();
		stream = new MemoryStream(dataBytes);
		BinaryReader br = new BinaryReader(stream);

		// Deserialize the object graph from the stream
		try
		{
			entries = (Dictionary<string, object>)bf.Deserialize(stream);
		}
		catch (Exception e)
		{
			Logger.LogError("Failed to deserialize. Reason: " + e.Message);
			throw;
		}
		finally
		{
			stream.Close();
		}
	}

	/// <summary>
	/// Restricts the types read from a save state to the core value types and generic collections of them
	/// </summary>
	private sealed class SaveStateBinder : SerializationBinder
	{
		public override Type BindToType(string assemblyName, string typeName)
		{
			// The type is resolved before it is checked, and names that do not resolve are
			// rejected.
			Type type = Type.GetType(string.Format("{0}, {1}", typeName, assemblyName));
			if (type == null || IsAllowed(type) == false)
			{
				throw new SerializationException("Unexpected type in save state: " + typeName);
			}
			return type;
		}

		private static bool IsAllowed(Type type)
		{
			// Arrays are allowed only when their element type is allowed, checked recursively.
			if (type.IsArray) return IsAllowed(type.GetElementType());
			// Only types from the core library pass; game types in a save stop the load.
			if (type.Assembly != typeof(object).Assembly) return false;
			if (type.IsPrimitive || type == typeof(string) || type == typeof(object)) return true;
			// Generic collections such as Dictionary<string,object> pass only if every type
			// argument passes.
			if (type.IsGenericType && type.Namespace == "System.Collections.Generic")
			{
				foreach (Type arg in type.GetGenericArguments())
				{
					if (IsAllowed(arg) == false) return false;
				}
				return true;
			}
			return false;
		}
	}

	/// <summary>
	/// Runs when Unity loads the asset, so any earlier Set calls are discarded back to the asset
	/// defaults.
	/// </summary>
	private void OnEnable()
	{
		Refresh();
	}

	public void Refresh()
	{
		// Refresh the properties based on the source csv data
		entries.Clear();
		if (names == null)
		{
			return;
		}
		for (int i=0; i<names.Length; i++)
		{
			string key = names[i];
			object value = values[i];
			// Only INT and FLOAT are converted; every other type stays as the stored string.
			switch (types[i])
			{
			case PropertyType.INT:
				// A bad number throws here and the rest of the properties are not loaded.
				value = int.Parse(values[i]);
				break;
			case PropertyType.FLOAT:
				value = float.Parse(values[i]);
				break;
			}

			// Add throws on a duplicate name, so names must be unique.
			entries.Add(key, value);
		}
	}

	public T Get<T>(string key)
	{
		object data;
		if (entries.TryGetValue(key, out data))
		{
			// The cast throws if the stored type differs, e.g. an int property read as float.
			return (T)data;
		}

		// Missing keys return the type default, e.g. 0 for int, without adding the key.
		return default(T);
	}

	public IDictionary<string, object> Entries { get { return entries; } }
	public IEnumerable<string> Keys { get { return entries.Keys; } }

	public void Set<T>(string key, T val)
	{
		if (entries.ContainsKey(key))
		{
			entries[key] = val;
		}
		else
		{
			entries.Add(key, val);
		}
	}

	public void Modify(string key, int val)
	{
		int value = Get<int>(key);
		// A missing key counts as 0, so Modify("coins", 5) on a new key stores 5.
		Set<int>(key, value + val);

	}	
	public void Modify(string key, float val)
	{
		float value = Get<float>(key);
		Set<float>(key, value + val);

	}

	/// <summary>
	/// We want all our propertyAssets in a single string like:
	/// money1;10
	/// money2;100
	/// which we can then update server with
	/// </summary>
	/// <returns>The single string.</returns>
	public string GetSingleString ()
	{
		// Starting capacity only; the builder still grows if the text is longer.
		StringBuilder sb = new StringBuilder(2048); // power of two is best
		for (int i=0; i<names.Length; i++)
		{
			// Only properties listed in names are written; keys added only through Set are left
			// out.
			if (entries.ContainsKey(names[i]))
			{
				// Each line is type number, name and value, e.g. "0;coins;10" when INT is 0.
				sb.AppendFormat("{0};{1};{2}\n", (int)types[i], names[i], entries[names[i]]);
			}
		}
		return sb.ToString();
	}

	/// <summary>
	/// Populates the PropertyAsset with a dump from the server typed in the same format used in GetSingleString
	/// </summary>
	/// <param name="dataSingle">Data single.</param>
	public void LoadFromString(string dataSingle)
	{
		if (string.IsNullOrEmpty(dataSingle) == false)
		{
			string[] lines = dataSingle.Split('\n');
			PropertyType type = PropertyType.INT;
			// Skips the last split part, which is empty after the trailing newline from
			// GetSingleString.
			for (int i=0; i<lines.Length-1; ++i)
			{
				string[] bits = lines[i].Split(';');

				try
				{
					// If the type cell is not a number, the type from the previous line is used.
					type = (PropertyType)int.Parse(bits[0]);
				}
				catch (FormatException)
				{
					string message = string.Format("FormatException in PropertyAsset {0} at entry {1}: line {2}: ", name, i, bits); // this entry has caused a crash - I literally parse the whole thing and retype every line to find out which was it
					Logger.Log(message);
					Messenger.Broadcast<string>("SendEmail", message);
				}

				string key = bits[1];
				object value = bits[2];
				switch (type)
				{
				case PropertyType.INT:
					int val;
					// An unreadable int is stored as 0 so the property keeps its int type.
					if (int.TryParse(bits[2], out val))
					{
						value = val;
					}
					else
					{
						Logger.LogError(string.Format("PropertyAsset::LoadFromString Could not parse {0} as an int", bits[2]));
						value = 0;
					}
					break;
				case PropertyType.FLOAT:
					float floatVal;
					if (float.TryParse(bits[2], out floatVal))
					{
						value = floatVal;
					}
					else
					{
						// An unreadable float stays as the raw string, and a later Get<float> on
						// it throws.
						Logger.LogError(string.Format("PropertyAsset::LoadFromString Could not parse {0} as a float", bits[2]));
					}
					break;
				}
				// Server values overwrite or add to current entries; keys not in the dump are
				// kept.
				Set(key, value);
			}
		}
		else
		{
			Logger.LogError(string.Format("{0} asset could not be loaded from server, no data received", name));
		}
	}
}
