using System;
using UnityEngine;

/// <summary>
/// Defines a requirement that exists in a request and how to check to see if it is validated
/// </summary>
[Serializable]
public class RequirementData : BaseData
{
	/// <summary>
	/// -1 means no parameter, so the requirement picks its own value in Generate.
	/// </summary>
	public const int NO_PARAM = -1;

	public int priority;

	/// <summary>
	/// Denotes whether the request is about a thing or a room check-in data or whether it is about owning animals
	/// </summary>
	public RequirementCategory category;

	/// <summary>
	/// The sprite filename used to represent the thing required
	/// </summary>
	public string icon;

	/// <summary>
	/// Used for resolving dynamic text in the description
	/// </summary>
	public string descriptionKey;

	/// <summary>
	/// Type name. Example "[RoomRequirements.MusicQuantity]"
	/// </summary>
	public string typeName;
	private RoomRequirements.Base BaseCreate()
	{
		// typeName must resolve with Type.GetType; otherwise t is null and CreateInstance throws.
		Type t = Type.GetType(typeName);
		// If the type does not derive from RoomRequirements.Base, component is null and the next
		// line throws.
		RoomRequirements.Base component = System.Activator.CreateInstance(t) as RoomRequirements.Base;
		component.data = this;
		component.icon = icon;
		return component;
	}

	public RoomRequirements.Base Create(int param = NO_PARAM)
	{
		RoomRequirements.Base component = BaseCreate();
		if (param == NO_PARAM)
		{
			// Generate must set parameter before Init uses it.
			component.Generate();
			component.Init(component.parameter);
		}
		else
		{
			component.Init(param);
		}

		return component;
	}

	public RoomRequirements.Base Create(string param)
	{
		RoomRequirements.Base component = BaseCreate();
		component.Init(param);

		return component;
	}
}

/// <summary>
/// Database of requirements
/// </summary>
public class RequirementAsset : DatabaseAsset<RequirementData>
{
	public override RequirementData DefaultEntry ()
	{
		return new RequirementData();
	}
}
