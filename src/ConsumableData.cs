/*
 * Stores a consumable's count, unlock flag and price fields. Setting Quantity stores the value and
 * then calls callback with this entry, so a callback must be attached before any assignment.
 */
using UnityEngine;

public abstract class ConsumableData : UnlockableData
{
	public int quantity;
	public ConsumeDelegate callback;
	public bool unlocked;
	public int cost;
	public string currencyType;
	public int packSize;
	public virtual int Quantity
	{
		get
		{
			return quantity;
		}
		set
		{
			quantity = value;
			callback(this);
		}
	}
	public virtual int Cost
	{
		get
		{
			return cost;
		}
	}
	public int ModifyQuantity(int delta)
	{
		int index;
		// Goes through the Quantity setter so the callback fires; for example, quantity 3 with
		// delta -1 stores 2, notifies, and returns 2.
		return Quantity = index = Quantity + delta;
	}
	public virtual string CurrencyType
	{
		get
		{
			return currencyType;
		}
	}
}
