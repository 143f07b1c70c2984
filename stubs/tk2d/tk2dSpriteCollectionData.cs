// Stand-in for 2D Toolkit's tk2dSpriteCollectionData: the list of sprite definitions; a sprite id is the index of its name.
using UnityEngine;

public class tk2dSpriteCollectionData : MonoBehaviour
{
	public tk2dSpriteDefinition[] spriteDefinitions = new tk2dSpriteDefinition[0];

	public int GetSpriteIdByName(string name, int defaultValue)
	{
		for (int i = 0; i < spriteDefinitions.Length; i++)
		{
			if (spriteDefinitions[i] != null && spriteDefinitions[i].name == name)
				return i;
		}
		return defaultValue;
	}

	// The stand-in loads no textures, so there is nothing to unload.
	public void UnloadTextures()
	{
	}
}
