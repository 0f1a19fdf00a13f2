/*
 * Checks that PartyInventory merges stackable items with the same name into one entry that counts
 * its copies, while each non-stackable item keeps its own entry.
 */
using UnityEngine;
using Xunit;

public class InventoryTests
{
	static Item MakeItem(string name, bool stackable)
	{
		// Both the Unity object name and BaseName are set, so the test does not depend on which of
		// them the inventory compares.
		var item = ScriptableObject.CreateInstance<Item>();
		item.name = name;
		item.BaseName = name;
		item.Stackable = stackable;
		return item;
	}

	[Fact]
	public void StackableItemsShareOneEntryAndLeaveOneCopyAtATime()
	{
		var inventory = new PartyInventory();
		var vial = MakeItem("Healing Vial", true);
		inventory.Add(vial);
		inventory.Add(MakeItem("Healing Vial", true));
		inventory.Add(MakeItem("Sword", false));
		inventory.Add(MakeItem("Sword", false));
		// Four adds give three entries: one vial entry with two copies and two separate swords.
		Assert.Equal(3, inventory.Items.Count);
		Assert.Equal("Healing Vial (2)", inventory[0].Name);

		Assert.True(inventory.Remove(vial));
		Assert.Equal("Healing Vial (1)", inventory[0].Name);
		// Removing the last copy drops the whole entry, so three entries become two and a third
		// removal finds nothing.
		Assert.True(inventory.Remove(vial));
		Assert.Equal(2, inventory.Items.Count);
		Assert.False(inventory.Remove(vial));
	}
}
