/*
 * Base types for entries that can be flagged as new. Init hooks each entry's unlockCallback to
 * SetNew. From then on, setting IsNew stores the flag in a BitmaskString and broadcasts its text
 * under isNewSaveKey. The bitmask is loaded lazily on scene load, or on first use, in one of three
 * ways: from a saved string ending in 'G', from another saved string holding 16 flags per
 * character, or fresh with flags taken from the unlock level.
 */
using System;
using System.Linq;

public abstract class UnlockableData : BaseData, IUnlockable
{
	public string rewardTypeIcon;

	public bool isNew;

	public UnlockableDelegate unlockCallback;

	public int levelUnlocked = 1;

	public abstract string Title
	{
		get;
	}

	public abstract string Thumbnail
	{
		get;
	}

	public bool IsNew
	{
		get
		{
			return isNew;
		}
		set
		{
			isNew = value;
			// The callback must already be set by the owning asset's Init, or this call has no
			// target.
			unlockCallback(this);
		}
	}

	public virtual int LevelUnlocked
	{
		get
		{
			return levelUnlocked;
		}
	}

	public virtual string RewardTypeIcon
	{
		get
		{
			return rewardTypeIcon;
		}
	}
}
public class UnlockableAsset<T> : DatabaseAsset<T> where T : UnlockableData, new()
{
	public string isNewSaveKey;

	private BitmaskString isNewSaveData;

	protected override void Init()
	{
		foreach (T allEntry in DatabaseAsset<T>.All)
		{
			allEntry.unlockCallback += SetNew;
		}
	}

	protected virtual void OnLevelWasLoaded(int a)
	{
		// Skips loading when the data is already loaded, or when no save key is configured.
		if (isNewSaveData != null || string.IsNullOrEmpty(isNewSaveKey))
		{
			return;
		}
		isNewSaveData = IsNewSaveData;
	}

	private BitmaskString IsNewSaveData
	{
		get
		{
			if (isNewSaveData != null)
			{
				return isNewSaveData;
			}
			int entryCount = DatabaseAsset<T>.instance.Values.Count();
			string text = MonoSingleton<SaveManager>.Instance.Get<string>(isNewSaveKey);
			if (!string.IsNullOrEmpty(text))
			{
				char c = text[text.Length - 1];
				// Saved text ending in 'G' is handed to BitmaskString unchanged.
				if (c == 'G')
				{
					isNewSaveData = new BitmaskString(text);
					return isNewSaveData;
				}
				isNewSaveData = new BitmaskString(entryCount);
				foreach (T entry in DatabaseAsset<T>.All)
				{
					// Other saved text holds 16 flags per character; index 20 reads bit 4 of
					// character 1. Missing characters count as all clear.
					int charIndex = entry.index / 16;
					int packedBits = (charIndex < text.Length) ? text[charIndex] : 0;
					int bit = entry.index % 16;
					entry.isNew = (packedBits & (1 << bit)) != 0;
					isNewSaveData.Set(entry.index, entry.isNew);
				}
				return isNewSaveData;
			}
			// With nothing saved, entries unlocked at level 1 are flagged new on the entry only;
			// the bitmask stays as constructed.
			isNewSaveData = new BitmaskString(entryCount);
			foreach (T entry in DatabaseAsset<T>.All)
			{
				if (entry.levelUnlocked == 1)
				{
					entry.isNew = true;
				}
				else
				{
					entry.isNew = false;
				}
			}
			return isNewSaveData;
		}
	}

	private void SetNew(UnlockableData data)
	{
		// Writes one bit and then broadcasts the whole bitmask text.
		IsNewSaveData.Set(data.index, data.IsNew);
		Messenger.Broadcast("SetString", isNewSaveKey, IsNewSaveData.Text);
	}

	public override T DefaultEntry()
	{
		return new T();
	}
}
