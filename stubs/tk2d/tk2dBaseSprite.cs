// Stand-in for 2D Toolkit's tk2dBaseSprite: keeps the sprite id (and so its name), colour, scale and sorting order.
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(MeshRenderer))]
public abstract class tk2dBaseSprite : MonoBehaviour
{
	// Sprites with no collection share this list: any name asked for gets the next id, so names survive without the art.
	static readonly List<tk2dSpriteDefinition> s_PlaceholderSprites = new List<tk2dSpriteDefinition>();

	[SerializeField] tk2dSpriteCollectionData collection;
	[SerializeField] protected int _spriteId;
	[SerializeField] Color _color = Color.white;
	[SerializeField] Vector3 _scale = Vector3.one;

	/// <summary>
	/// In this stub, setting the id, colour or scale only stores the value, whereas in 2D Toolkit a
	/// change rebuilds the sprite's mesh so it shows at once.
	/// </summary>
	public int spriteId
	{
		get { return _spriteId; }
		set { _spriteId = value; }
	}

	public Color color
	{
		get { return _color; }
		set { _color = value; }
	}

	public Vector3 scale
	{
		get { return _scale; }
		set { _scale = value; }
	}

	public bool FlipX
	{
		get { return _scale.x < 0f; }
		set { _scale.x = value ? -Mathf.Abs(_scale.x) : Mathf.Abs(_scale.x); }
	}

	public int SortingOrder
	{
		get { return GetComponent<Renderer>().sortingOrder; }
		set { GetComponent<Renderer>().sortingOrder = value; }
	}

	public tk2dSpriteDefinition CurrentSprite
	{
		get { return Definition(_spriteId); }
	}

	public tk2dSpriteDefinition GetCurrentSpriteDef()
	{
		return CurrentSprite;
	}

	public int GetSpriteIdByName(string name)
	{
		return IdOf(name, 0);
	}

	public void SetSprite(int newSpriteId)
	{
		spriteId = newSpriteId;
	}

	public bool SetSprite(string spriteName)
	{
		int id = IdOf(spriteName, -1);
		if (id < 0)
		{
			Debug.LogError("SetSprite - Sprite not found in collection: " + spriteName);
			return false;
		}
		spriteId = id;
		return true;
	}

	public void SetSprite(tk2dSpriteCollectionData newCollection, int newSpriteId)
	{
		collection = newCollection;
		spriteId = newSpriteId;
	}

	// The sprite's bounds in local space: the definition's box (center, size) times the scale.
	public Bounds GetBounds()
	{
		tk2dSpriteDefinition def = CurrentSprite;
		if (def == null || def.boundsData == null || def.boundsData.Length < 2)
			return new Bounds(Vector3.zero, Vector3.zero);
		Vector3 size = Vector3.Scale(def.boundsData[1], _scale);
		return new Bounds(Vector3.Scale(def.boundsData[0], _scale), new Vector3(Mathf.Abs(size.x), Mathf.Abs(size.y), Mathf.Abs(size.z)));
	}

	int IdOf(string name, int notFound)
	{
		if (collection != null)
			return collection.GetSpriteIdByName(name, notFound);
		for (int i = 0; i < s_PlaceholderSprites.Count; i++)
		{
			if (s_PlaceholderSprites[i].name == name)
				return i;
		}
		s_PlaceholderSprites.Add(new tk2dSpriteDefinition { name = name });
		return s_PlaceholderSprites.Count - 1;
	}

	tk2dSpriteDefinition Definition(int id)
	{
		if (collection != null)
			return collection.spriteDefinitions != null && id >= 0 && id < collection.spriteDefinitions.Length ? collection.spriteDefinitions[id] : null;
		return id >= 0 && id < s_PlaceholderSprites.Count ? s_PlaceholderSprites[id] : null;
	}
}
