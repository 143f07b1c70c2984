/*
 * An entry whose quantity lives in saved data under saveKey. Reads go through SaveManager and
 * writes through a Messenger SetInt broadcast.
 */
using UnityEngine;

public abstract class SaveableData : UnlockableData
{
	public string saveKey;

	public virtual int Quantity
	{
		get
		{
			return MonoSingleton<SaveManager>.Instance.Get<int>(saveKey);
		}
		set
		{
			Messenger.Broadcast("SetInt", saveKey, value);
		}
	}

	public int ModifyQuantity(int delta)
	{
		int quantity = Quantity;
		// A stored negative quantity is replaced outright by a positive delta; stored -1 with
		// delta 3 gives 3. Otherwise the result is clamped at 0, so 2 with delta -5 gives 0.
		if (delta > 0 && quantity < 0)
		{
			Quantity = delta;
			return delta;
		}
		return Quantity = Mathf.Max(0, quantity + delta);
	}
}
