using UnityEngine;
using System.Collections.Generic;
using System;

/// <summary>
/// A monster has a request profile that contains weights that influence what requests it makes
/// </summary>
[Serializable]
public class RequestWeightData : ScriptableObject
{
	public int hungryWeight;
	public int cleanWeight;
	public int amenityWeight;

	/// <summary>
	/// Populates the asset with data from the server
	/// </summary>
	/// <param name="lines">Lines.</param>
	public void ParseServer (List<List<string>> lines)
	{
		// The sheet is matched by the asset's own name; if no row matches, the weights stay
		// unchanged.
		for (int i=0; i<lines.Count; ++i)
		{
			List<string> bits = lines[i];
			if (bits[0] == this.name)
			{
				hungryWeight = int.Parse(bits[1]);
				cleanWeight = int.Parse(bits[2]);
				amenityWeight = int.Parse(bits[3]);
				// Only the first row with this name is used.
				break;
			}
		}
	}
}
