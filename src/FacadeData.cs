/*
 * A facade entry that adds display text, texture names, rarity and an offset to ConsumableData.
 * Title and Thumbnail return its own title and thumbnail fields.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class FacadeData : ConsumableData
{
	public string title;
	public string description;
	public string tag;
	public List<string> textures;
	public string thumbnail;
	public string rarity;
	public Vector2 offset;
	public string RewardTypeIcon {
		// Exposes the inherited rewardTypeIcon field unchanged.
		get {
			return rewardTypeIcon;
		}
	}
	public override string Title
	{
		get
		{
			return title;
		}
	}
	public override string Thumbnail
	{
		get
		{
			return thumbnail;
		}
	}
}
