/*
 * Drives inventory components through GameSession frames and UICamera clicks, then checks the
 * equipment, slot labels and storage that result. The first test follows one sword from being
 * equipped at start-up, through a weapon slot and a storage slot, and then lets a random-equip
 * button pick from the database. The second test checks that the button does nothing when its
 * equipment field is left unset.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class InventoryTests
{
	[Fact]
	public void EquipItemsEquipsAtStartSlotsMoveAndShowItemsAndEquipRandomItemEquipsOnClick()
	{
		GameSession.Fresh();
		InvDatabase db = new GameObject("Database").AddComponent<InvDatabase>();
		db.databaseID = 1;
		InvBaseItem sword = new InvBaseItem { id16 = 3, name = "Sword", slot = InvBaseItem.Slot.Weapon };
		db.items.Add(sword);
		db.items.Add(new InvBaseItem { id16 = 4, name = "Shield", slot = InvBaseItem.Slot.Shield });

		GameObject player = new GameObject("Player");
		EquipItems equip = player.AddComponent<EquipItems>();
		// The first ID puts database 1 in the bits above 16 and item 3 below them, so (1 << 16) |
		// 3 = 65539 resolves to the sword. 99 matches no item, so the asserts expect exactly one
		// equipped entry.
		equip.itemIDs = new[] { (1 << 16) | 3, 99 };
		UIEquipmentSlot weaponSlot = new GameObject("WeaponSlot").AddComponent<UIEquipmentSlot>();
		weaponSlot.slot = InvBaseItem.Slot.Weapon;
		weaponSlot.label = weaponSlot.gameObject.AddComponent<UILabel>();
		UIStorageSlot storageSlot = new GameObject("StorageSlot").AddComponent<UIStorageSlot>();
		storageSlot.storage = new GameObject("Storage").AddComponent<UIItemStorage>();
		storageSlot.label = storageSlot.gameObject.AddComponent<UILabel>();
		GameSession.Step(0.2f);

		InvEquipment eq = player.GetComponent<InvEquipment>();
		Assert.Same(sword, eq.GetItem(InvBaseItem.Slot.Weapon).baseItem);
		Assert.Single(eq.equippedItems, i => i != null);
		// EquipItems is expected to remove itself from the player once it has equipped the items.
		Assert.Null(player.GetComponent<EquipItems>());

		weaponSlot.equipment = eq;
		GameSession.Step(0.1f);
		Assert.EndsWith(" Sword", weaponSlot.label.text);

		// Clicking the weapon slot picks the sword up and clicking the storage slot drops it
		// there, which leaves the weapon slot's label empty.
		UICamera.Click(weaponSlot.gameObject);
		UICamera.Click(storageSlot.gameObject);
		GameSession.Step(0.1f);
		Assert.Null(eq.GetItem(InvBaseItem.Slot.Weapon));
		Assert.Equal("", weaponSlot.label.text);
		Assert.Same(sword, storageSlot.storage.GetItem(0).baseItem);
		Assert.EndsWith(" Sword", storageSlot.label.text);

		EquipRandomItem button = new GameObject("Random").AddComponent<EquipRandomItem>();
		button.equipment = eq;
		UICamera.Click(button.gameObject);
		Assert.Contains(eq.equippedItems.Single(i => i != null).baseItem, db.items);
	}

	[Fact]
	public void EquipRandomItemWithoutEquipmentDoesNothing()
	{
		GameSession.Fresh();
		new GameObject("Database").AddComponent<InvDatabase>().items.Add(new InvBaseItem { name = "Boots", slot = InvBaseItem.Slot.Boots });
		EquipRandomItem button = new GameObject("Random").AddComponent<EquipRandomItem>();
		// The InvEquipment sits on the button's own object, but button.equipment stays unset, so
		// the click must leave equippedItems null.
		InvEquipment eq = button.gameObject.AddComponent<InvEquipment>();
		UICamera.Click(button.gameObject);
		Assert.Null(eq.equippedItems);
	}
}
