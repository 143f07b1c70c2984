using UnityEngine;
using System.Text;
using System.Linq;

/// <summary>
/// Persists per-entry quantities plus an unlock bitmask under saveKey and rebroadcasts the whole
/// string on every change.
/// </summary>
public class ConsumableAsset<T> : UnlockableAsset<T> where T : ConsumableData, new()
{
	private StringBuilder saveData;
	private QuantityString quantityString;
	private BitmaskString unlockString;
	public string saveKey = string.Empty;
	public string hasAnyMessage = string.Empty;
	public string modifiedMessage = string.Empty;
    private bool hasAny;
    
    public override T DefaultEntry()
    {
        return new T();
    }
    
	protected override void Init()
	{
		base.Init();
		int index = 0;
		// Every entry reports quantity changes back here so the save string stays in step.
		foreach (var consumable in instance.Values)
		{
			consumable.callback += SetQuantity;
			index++;
		}
	}
	private void Awake()
	{
		// Dropping saveData on reconnect forces the next level load to rebuild state from the save
		// manager.
		Messenger.AddListener("Reconnecting", ClearSaveData);
		Messenger.MarkAsPermanent("Reconnecting");
	}
	private void ClearSaveData()
	{
		saveData = null;
	}
	/// <summary>
	/// Called when a level is loaded. LoadedLevel is the index of the new level
	/// </summary>
	/// <param name="LoadedLevel"></param>
	protected override void OnLevelWasLoaded(int LoadedLevel)
	{
		base.OnLevelWasLoaded(LoadedLevel);
		if (saveData != null)
		{ //The asset has not been reloaded, so no need to create a new BitmaskString
			return;
		}
		// Entry count sizes both the quantity section and the bitmask.
		int scrollCount = instance.Values.Count();
		//BEGIN LOADING SAVE DATA
		string saveString = SaveManager.Instance.Get<string>(saveKey);
		if (!string.IsNullOrEmpty(saveString))
		{
			saveData = new StringBuilder(saveString);
			//SAVE DATA 4 BYTES PER FURNITURE QUANTITY(3 bytes, 1 separator) + the unlock bitmask
			int quantityLength = scrollCount * 4 + 1;
			if (saveString.Length < quantityLength)
			{
				// A save shorter than the expected section is read as one character per entry
				// instead.
				quantityString = new QuantityString(saveString.Substring(0, scrollCount)); //Kinda hack. Just a failsafe in case the save stopped working at one point. Only for devs.
			}
			else
			{
				quantityString = new QuantityString(saveString.Substring(0, quantityLength));
			}
			int actualQuantityLength = quantityString.Text.Length;
			// The bitmask is read back from the save string after the quantities; a save without
			// one gets an empty bitmask sized from the quantity text length.
			unlockString = saveString.Length > actualQuantityLength ? new BitmaskString(saveString.Substring(actualQuantityLength)) : new BitmaskString(actualQuantityLength);
			//END LOADING SAVE DATA
			foreach (var consumable in instance.Values)
			{
				// Loaded values are written to the field directly so the setter does not re-save
				// during load.
				consumable.quantity = quantityString.GetQuantity(consumable.index);
				if (consumable.quantity > 0)
				{
					hasAny = true;
				}
				consumable.unlocked = unlockString.IsSet(consumable.index);
			}
		}
		else
		{
			// No save yet: seed from table defaults, marking any entry that starts with stock as
			// unlocked.
			quantityString = new QuantityString(scrollCount);
			unlockString = new BitmaskString(scrollCount);
			saveData = new StringBuilder(quantityString.Text.Length + unlockString.Text.Length);
			foreach (var consumable in instance.Values)
			{
                if (consumable.quantity > 0)
				{
					quantityString.Set(consumable.index, consumable.quantity);
					unlockString.Set(consumable.index, true);
				}
			}
            saveData.Append(quantityString.Text);
			saveData.Append(unlockString.Text);
			//Assign save data default
		}
		if (!string.IsNullOrEmpty(hasAnyMessage))
		{
			// Listener is added on every fresh load where saveData was empty.
			Messenger.AddListener<bool>(hasAnyMessage, HasAny);
			Messenger.MarkAsPermanent(hasAnyMessage);
		}
	}
    public bool HasAny()
    {
        return hasAny;
    }
	/// <summary>
	/// Any positive quantity unlocks the entry permanently; dropping back to zero never clears the
	/// unlock bit.
	/// </summary>
	void SetQuantity(ConsumableData data)
	{
		quantityString.Set(data.index, data.quantity);
		if (!data.unlocked && data.quantity > 0)
		{
			data.unlocked = true;
			unlockString.Set(data.index, true);
		}
		// The buffer is rebuilt from scratch so the saved string is exactly quantities followed by
		// the bitmask.
		saveData.Length = 0;
		saveData.Append(quantityString.Text);
		saveData.Append(unlockString.Text);
        Messenger.Broadcast("SetString", saveKey, saveData.ToString());
		if (!string.IsNullOrEmpty(modifiedMessage))
		{
			Messenger.Broadcast(modifiedMessage);
		}
	}
}
