// Stand-in for 2D Toolkit's tk2dSpriteDefinition and tk2dSpriteColliderDefinition: a sprite's name, box and custom colliders.
using System;
using UnityEngine;

[Serializable]
public class tk2dSpriteDefinition
{
	public string name;
	// center, size
	public Vector3[] boundsData = new Vector3[0];
	public tk2dSpriteColliderDefinition[] customColliders = new tk2dSpriteColliderDefinition[0];
}

[Serializable]
public class tk2dSpriteColliderDefinition
{
	public Vector3 origin;
	public float Radius;
}
