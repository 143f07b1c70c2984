/*
 * A serializable list of spawn rows, each pairing a short and a long minute count with a player
 * level.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class SpawnLevel
{
	public int shortMinutes;

	public int longMinutes;

	public int playerLevel;
}
public class SpawnLevelAsset : ScriptableObject
{
	public List<SpawnLevel> spawnLevels;
}
