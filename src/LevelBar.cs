/*
 * Runs the level XP bar. On scene load it subscribes to cheat, fade, window-closed and XP-toggle
 * messages and shows the saved level. Each level-up locks the dialogue manager while the level-up
 * message goes out. The label is then re-read from the save for a while, and the cheat path
 * empties XP and broadcasts the new level and a save.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class LevelBar : BarFill
{
	public GameObject goalIndicator;
	public LevelUpAsset levelUpAsset;
	public GameObject levelNumber;
	public UILabel levelLabel;

	protected override void OnLevelWasLoaded()
	{
		Messenger.AddListener<int>("CheatLevel", CheatLevel);
		Messenger.AddListener("SceneFadingOut", OnLeaving);
		Messenger.AddListener("ClosedLevelUpWindow", LevelUpClosed);
        Messenger.AddListener("ToggleShowXPValue", ToggleShowXPValue);

        int level = SaveManager.Instance.Get<int>(levelKey);
		levelLabel.text = level.ToString();
		levelNumber.SetActive(true);
		base.OnLevelWasLoaded();
	}

	protected override void OnLevelUp()
	{
		// Locks the dialogue manager; it is unlocked again when the level up window closes, or at once when no window opens
		Messenger.Request<bool, MonoBehaviour, EventDelegate.Callback>("LockDialogueManager", this, delegate{
			int level = SaveManager.Instance.Get<int>(levelKey);
			if(level <= 50)
			{
				Messenger.Broadcast<int>("LevelUp", level);
				levelLabel.text = level.ToString();
			}
			else
			{
				LevelUpClosed();
			}});

		StartCoroutine(RefreshLevel());
	}

	IEnumerator RefreshLevel()
	{
		// Re-reads the saved level five times, two seconds apart, so for about ten seconds the
		// label follows a level written after the coroutine starts.
		for(int i = 0; i < 5; i++)
		{
			int level = SaveManager.Instance.Get<int>(levelKey);
			levelLabel.text = level.ToString();
			yield return new WaitForSeconds(2f);
		}
	}

	void OnLeaving()
	{
		levelNumber.SetActive(false);
	}

	protected override int AmountToNextLevel(int level)
	{
		// Indexes the table by the level itself, so level 3 takes its requirement from list[3],
		// one row past the list[2] row the level-up window pays level 3's reward from.
		int requiredXp = levelUpAsset.list[level].requiredXp;
		print("xp to next " + requiredXp + " " + level);
		return requiredXp;
	}

	void LevelUpClosed()
	{
		Messenger.Broadcast<MonoBehaviour>("UnLockDialogueManager", this);
	}

	void CheatLevel(int lvl)
	{
		// XP is zeroed here and in the save before the level is announced, so label, slider and
		// stored XP all start the new level empty.
		current = 0;
		NextLevel(lvl);
		label.text = string.Format("0/{0}", xpToNext);
		slider.value = 0f;

		SaveManager.Instance.Set<int>("XP", 0);
		Messenger.Broadcast<int>("Set_Level", lvl);
		Messenger.Broadcast<int>("LevelUp", lvl);
		Messenger.Broadcast("SaveData");
		StartCoroutine(RefreshLevel());
	}

    void ToggleShowXPValue()
    {
        label.gameObject.SetActive(!label.gameObject.activeInHierarchy);

        Messenger.Broadcast("PopUILayer");
    }
}
