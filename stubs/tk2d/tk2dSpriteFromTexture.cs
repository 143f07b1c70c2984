// Stand-in for 2D Toolkit's tk2dSpriteFromTexture: builds a one-sprite collection named after the texture and puts it on the object's sprite.
using UnityEngine;

public class tk2dSpriteFromTexture : MonoBehaviour
{
	public Texture texture;

	public void ForceBuild()
	{
		tk2dBaseSprite sprite = GetComponent<tk2dBaseSprite>();
		if (sprite == null)
			sprite = gameObject.AddComponent<tk2dSprite>();
		if (texture == null)
			return;
		tk2dSpriteCollectionData data = GetComponent<tk2dSpriteCollectionData>();
		if (data == null)
			data = gameObject.AddComponent<tk2dSpriteCollectionData>();
		data.spriteDefinitions = new tk2dSpriteDefinition[] { new tk2dSpriteDefinition { name = texture.name } };
		sprite.SetSprite(data, 0);
	}
}
