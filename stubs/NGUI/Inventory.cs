// Stand-in for NGUI's inventory example classes (InvBaseItem, InvGameItem, InvDatabase, InvEquipment, UIItemStorage, UIItemSlot): item data, equipment and storage, and slots that show them.
using System.Collections.Generic;
using UnityEngine;

public class InvBaseItem
{
	public enum Slot
	{
		None,
		Weapon,
		Shield,
		Body,
		Shoulders,
		Bracers,
		Boots,
		Trinket,
		_LastDoNotUse,
	}

	public int id16;
	public string name;
	public string description;
	public Slot slot = Slot.None;
	public int minItemLevel = 1;
	public int maxItemLevel = 50;
	public GameObject attachment;
	public Color color = Color.white;
	public UIAtlas iconAtlas;
	public string iconName = "";
}

public class InvGameItem
{
	public enum Quality
	{
		Broken,
		Cursed,
		Damaged,
		Worn,
		Sturdy,
		Polished,
		Improved,
		Crafted,
		Superior,
		Enchanted,
		Epic,
		Legendary,
		_LastDoNotUse,
	}

	[SerializeField] int mBaseItemID = 0;
	public Quality quality = Quality.Sturdy;
	public int itemLevel = 1;

	InvBaseItem mBaseItem;

	public InvGameItem(int id)
	{
		mBaseItemID = id;
	}

	public InvGameItem(int id, InvBaseItem bi)
	{
		mBaseItemID = id;
		mBaseItem = bi;
	}

	public int baseItemID
	{
		get { return mBaseItemID; }
	}

	public InvBaseItem baseItem
	{
		get
		{
			if (mBaseItem == null) mBaseItem = InvDatabase.FindByID(mBaseItemID);
			return mBaseItem;
		}
	}

	public string name
	{
		get
		{
			InvBaseItem bi = baseItem;
			return bi == null ? null : quality.ToString() + " " + bi.name;
		}
	}
}

public class InvDatabase : MonoBehaviour
{
	public static List<InvDatabase> list = new List<InvDatabase>();

	// An item's full ID is the database ID in the high 16 bits and the item's id16 in the low 16 bits.
	public int databaseID = 0;
	public List<InvBaseItem> items = new List<InvBaseItem>();

	protected virtual void OnEnable()
	{
		list.Add(this);
	}

	protected virtual void OnDisable()
	{
		list.Remove(this);
	}

	public static InvBaseItem FindByID(int id32)
	{
		int dbID = (id32 >> 16);
		int id16 = (id32 & 0xFFFF);
		foreach (InvDatabase db in list)
		{
			if (db.databaseID != dbID) continue;
			foreach (InvBaseItem item in db.items)
			{
				if (item.id16 == id16) return item;
			}
		}
		return null;
	}
}

public class InvEquipment : MonoBehaviour
{
	InvGameItem[] mItems;

	public InvGameItem[] equippedItems
	{
		get { return mItems; }
	}

	// Puts the item in its slot and returns what was there (or the item itself when it fits no slot).
	public InvGameItem Replace(InvBaseItem.Slot slot, InvGameItem item)
	{
		// Unlike NGUI's InvEquipment, this stub attaches nothing to InvAttachmentPoint children
		// and logs no warning for an item with no slot.
		if (item != null && item.baseItem != null && item.baseItem.slot != slot) return item;
		if (slot == InvBaseItem.Slot.None || slot == InvBaseItem.Slot._LastDoNotUse) return item;
		int index = (int)slot - 1;
		if (mItems == null) mItems = new InvGameItem[(int)InvBaseItem.Slot._LastDoNotUse - 1];
		InvGameItem prev = mItems[index];
		mItems[index] = item;
		return prev;
	}

	public InvGameItem Equip(InvGameItem item)
	{
		if (item == null || item.baseItem == null) return item;
		return Replace(item.baseItem.slot, item);
	}

	public InvGameItem Unequip(InvBaseItem.Slot slot)
	{
		return Replace(slot, null);
	}

	public InvGameItem GetItem(InvBaseItem.Slot slot)
	{
		if (slot == InvBaseItem.Slot.None || slot == InvBaseItem.Slot._LastDoNotUse || mItems == null) return null;
		return mItems[(int)slot - 1];
	}
}

/// <summary>
/// Unlike NGUI's UIItemStorage, which builds its slots from a template at start, this stub creates
/// no slot objects.
/// </summary>
public class UIItemStorage : MonoBehaviour
{
	public int maxItemCount = 8;

	List<InvGameItem> mItems = new List<InvGameItem>();

	public List<InvGameItem> items
	{
		get
		{
			while (mItems.Count < maxItemCount) mItems.Add(null);
			return mItems;
		}
	}

	public InvGameItem GetItem(int slot)
	{
		return (slot >= 0 && slot < items.Count) ? mItems[slot] : null;
	}

	public InvGameItem Replace(int slot, InvGameItem item)
	{
		if (slot < 0 || slot >= items.Count) return item;
		InvGameItem prev = mItems[slot];
		mItems[slot] = item;
		return prev;
	}
}

public abstract class UIItemSlot : MonoBehaviour
{
	public UISprite icon;
	public UIWidget background;
	public UILabel label;

	// The item picked up by a click and carried to another slot.
	static InvGameItem mDraggedItem;

	protected abstract InvGameItem observedItem { get; }

	protected abstract InvGameItem Replace(InvGameItem item);

	protected virtual void OnClick()
	{
		if (mDraggedItem != null)
		{
			OnDrop(null);
		}
		else if (observedItem != null)
		{
			// NGUI also plays a grab sound and shows the item on UICursor here; this stub does
			// neither.
			mDraggedItem = Replace(null);
			UpdateView();
		}
	}

	protected virtual void OnDrop(GameObject go)
	{
		InvGameItem item = Replace(mDraggedItem);
		if (item != mDraggedItem) mDraggedItem = item;
		UpdateView();
	}

	protected virtual void Update()
	{
		UpdateView();
	}

	void UpdateView()
	{
		InvGameItem item = observedItem;
		InvBaseItem bi = item != null ? item.baseItem : null;
		if (label != null) label.text = bi != null ? item.name : "";
		if (icon != null)
		{
			if (bi == null || bi.iconAtlas == null)
			{
				icon.enabled = false;
			}
			else
			{
				icon.atlas = bi.iconAtlas;
				icon.spriteName = bi.iconName;
				icon.enabled = true;
				icon.MakePixelPerfect();
			}
		}
		if (background != null) background.color = bi != null ? bi.color : Color.white;
	}
}
