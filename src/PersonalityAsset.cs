using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Holds a string by reference so it can be shared and changed in place; the default is empty, not
/// null.
/// </summary>
public class StringWrapper
{
	public string value;

	public StringWrapper() { value = string.Empty; }
	public StringWrapper(string _value) { value = _value; }
}

/// <summary>
/// Database of Personalities used to controle dialogue
/// </summary>
[Serializable]
public class PersonalityData : BaseData
{
	/// <summary>
	/// levelLow and levelHigh give the level range in which this personality applies.
	/// </summary>
	public int levelLow;
	public int levelHigh;
	public string tutorial;
	/// <summary>
	/// Lists start empty so entries can be added without a null check.
	/// </summary>
	public List<string> dayStrings = new List<string>();
	public List<string> nightStrings = new List<string>();
}

/// <summary>
/// Database for the PersonalityData
/// </summary>
public class PersonalityAsset : DatabaseAsset<PersonalityData>
{
	public override PersonalityData DefaultEntry ()
	{
		return new PersonalityData();
	}
}
