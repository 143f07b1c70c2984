/*
 * Rewards and XP needed for one level, plus its goal keys; requiredXp defaults to 100.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class LevelUpData
{
	public int softCurrency;
	public int hardCurrency;
	public int requiredXp = 100;
    public List<string> goalList;
}
