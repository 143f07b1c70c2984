using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Room data
/// </summary>
[Serializable]
public class RoomData : UnlockableData
{
	public string title;

	public string description;

	// When buying in soft currency
	public int cost;

	// Receive xp upon purchase
	public int xp;

	// Receive xp upon an object being checked out of this room
	public int checkoutXp;

	public string icon;
	public string thumbnail;

	// Name of prefab asset to represent the room
	public string prefabName;

	// What are the rooms tagged as?
	public string tag;

	// Key used to deserialise save state
	public string saveKey;

	// Delay in seconds for room to be built
	public float buildTime;

	// How long till an occupied room cleans itself?
	public int stayTime;

	// How many pending requests can be in the room?
	public int maxRequests;

	// Resources are earned/generated multiplied by by this value. e.g. the longer a monster is in the room the more resources you get
	public float rateMultiplier;

	// Resources are earned/generated in these resources and also used to facitiliate some room functions. e.g. a room might give you soap after
	// a monster stays in it but the monster can't leave the room until it has enough surface cleaner to wipe off the generated dirt
	public int soap;
	public int thirdPerDirt;
	public int happiness;

	// Used by the Amenity room monitor in the control room as a filter
	public bool isamenity;

	public bool isplaceholder;
	public float scalePercent;

	public string amenityResourceKey;

	public GetQuantityDelegate getLevelCallback = null;
	public SetQuantityDelegate setLevelCallback = null;
	public int owned;

	public string template;

	public Intensity intensity;

	public List<string> comments = new List<string>();

	public int cleanXp;
	public int paintNeeded;

	/// <summary>
	/// The actual GameObject used to represent the room
	/// </summary>
	public GameObject Prefab { get { return Resources.Load<GameObject>(prefabName); } }

	/// <summary>
	/// Represents the current level of this room that the player owns
	/// </summary>
	public int Level { get { return getLevelCallback(index); } set { setLevelCallback(index, value); } }

	/// <summary>
	/// Represents the maximum allowed number of this room to be built
	/// </summary>
	public int Limit
	{
		get
		{
			return RoomLimitsAsset.GetCurrentLimit(this);
		}
	}

	public int Count
	{
		get
		{
			// Counts every built room that shares this exact RoomData object, by reference rather
			// than key.
			List<BuildableRoom> rooms = Messenger.Request<List<BuildableRoom>>("GetAllRooms");
			rooms = rooms.Where(delegate(BuildableRoom r) { return r.roomData == this; }).ToList<BuildableRoom>();

			return rooms.Count;
		}
	}

	public int SoftCost
	{
		get
		{
			// The price comes from RoomPricesAsset by key, not from the cost field above.
			return RoomPricesAsset.GetSoftPrice(key);
		}
	}

	public int ThirdCost
	{
		get
		{
			return RoomPricesAsset.GetThirdPrice(key);
		}
	}

	public override string Title { get { return title; } }

	public override string Thumbnail { get { return thumbnail; } }
}
