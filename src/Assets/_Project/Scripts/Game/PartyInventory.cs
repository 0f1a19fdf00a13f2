using System.Collections;
using System.Collections.Generic;

/// <summary>
/// The items that all parties share. Stackable items of the same name share one entry whose
/// StackCount counts the extra copies (saved as "|#count" by ItemGenerator.SerializeItem).
/// </summary>
public class PartyInventory : ItemList, IEnumerable<Item>
{
	public Item this[int index]
	{
		get { return Items[index]; }
		set { Items[index] = value; }
	}

	public void Add(Item item)
	{
		Item stack = item.Stackable ? Items.Find(i => i.Stackable && i.BaseName == item.BaseName) : null;
		if (stack == item) // a copy that Remove took out of this entry comes back
			stack.StackCount++;
		else if (stack != null)
			stack.StackCount += item.StackCount + 1;
		else
			Items.Add(item);
	}

	public void AddRange(IEnumerable<Item> items)
	{
		foreach (Item item in items)
			Add(item);
	}

	// Takes one copy of the item out: a stack loses a copy, anything else leaves the inventory
	public bool Remove(Item item)
	{
		if (item.Stackable && item.StackCount > 0 && Items.Contains(item))
		{
			item.StackCount--;
			return true;
		}
		return Items.Remove(item);
	}

	public void RemoveAt(int index)
	{
		Remove(Items[index]);
	}

	public int IndexOf(Item item)
	{
		return Items.IndexOf(item);
	}

	public List<string> Serialize()
	{
		return Items.ConvertAll(item => ItemGenerator.SerializeItem(item));
	}

	public void Deserialize(List<string> items)
	{
		Items = items.ConvertAll(item => ItemGenerator.DeserializeItem(item));
		Items.RemoveAll(item => item == null);
	}

	public IEnumerator<Item> GetEnumerator()
	{
		return Items.GetEnumerator();
	}

	IEnumerator IEnumerable.GetEnumerator()
	{
		return GetEnumerator();
	}
}
