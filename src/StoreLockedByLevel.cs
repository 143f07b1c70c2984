/*
 * Base for store entries locked by player level. Init stores the meta string; Refresh shows the
 * lock while the player is below level, e.g. level 5 stays locked at player level 4. Subclasses
 * set level before calling base Init.
 */
using UnityEngine;

public abstract class StoreLockedByLevel : MonoBehaviour
{
	public UISprite icon;
	public GameObject lockSprite;

	public string metaData;
	public int level;

	public virtual void Init(string meta, int playerLevel)
	{
		metaData = meta;
		Refresh(playerLevel);
	}

	public void Refresh(int playerLevel)
	{
		lockSprite.SetActive(playerLevel < level);
	}
}
