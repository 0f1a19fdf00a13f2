/*
 * Holds a random loot pile that the player collects by clicking it from nearby or by standing on
 * its cell. On first start it rolls gold, crystal and at most one item scaled to the dungeon
 * level, unless ReadXml already restored them. Collecting shows the reward, counts a found
 * treasure and destroys the object.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class Clutter : ClickableObject
{
	public TownResources BaseResources;
	public float ResourcesPerLevel;
	public List<Item> Items;
	public int ItemLevelDivisor;

	private TownResources m_resources;
	private ItemList m_items;

	/// <summary>
	/// Walks up the parents recursively until one carries a Dungeon component.
	/// </summary>
	private Dungeon FindDungeon(Transform t)
	{
		var d = t.GetComponent<Dungeon>();
		if (d == null)
		{
			d = FindDungeon(t.parent);
		}
		return d;
	}

	protected void Start()
	{
		Dungeon dungeon = FindDungeon(transform.parent);
		// A loaded clutter already has its items from ReadXml, so only fresh ones roll treasure.
		if (m_items == null)
		{
			ChooseTreasure(dungeon.Level + 1);
		}
	}

	private void ChooseTreasure(int level)
	{
		//Choose Resources
		float variance = 1.0f / 3.0f;
		// Example: Gold 30, level 3, ResourcesPerLevel 0.5 gives 45, then a roll between 30 and 60
		// for a variance of one third.
		float baseGold = (float)BaseResources.Gold * level * ResourcesPerLevel;
        float gold = MyRandom.Range(baseGold * (1.0f - variance), baseGold * (1.0f + variance));

		// Crystal ignores level: Crystal 2 with ResourcesPerLevel 0.5 gives ceil(3) = 3.
		m_resources = new TownResources() { Gold = (int)gold, Crystal = Mathf.CeilToInt(BaseResources.Crystal + BaseResources.Crystal * ResourcesPerLevel) };
		m_resources = Game.Difficulty.AdjustResources(m_resources); 

		m_items = new ItemList();
		//Choose Items
		if (Items.Count > 0)
		{
			// Integer division: level 5 with ItemLevelDivisor 2 allows items up to level 2; the
			// divisor must be nonzero.
			var newList = Items.Where((i) => i.Level <= level / ItemLevelDivisor);
			Item item;
			if (newList.Count() > 0)
			{
				item = ItemGenerator.Instantiate(newList.FromArray());
			}
			else
			{
				// Falls back to the first listed item when none is low enough.
				item = ItemGenerator.Instantiate(Items[0]);
			}
			m_items.Items.Add(item);
		}
	}

	private void OnMouseUpAsButton()
	{
		//Look at the object... look for resources and items
		if (TurnManager.CanInteract)
		{
			Transform player = Dungeon.Instance.GetActivePlayer();

			Vector3 position = player.position;
			// Measures against the clutter's position flattened to height 0, allowing up to 1.9
			// units.
			float distance = Vector3.Distance(position, new Vector3(transform.position.x, 0.0f, transform.position.z));
			Debug.Log("Distance " + distance);
			if (distance <= 1.9f)
			{
				TurnManager.Instance.UserActed();

                CollectClutter();
			}
			else
			{
				Debug.Log("Clutter too far to open " + transform.position);
			}
		}
	}

    public void PlayerCollectClutter()
    {
        Transform player = Dungeon.Instance.GetActivePlayer();

        // Adding 0.5 before the int cast rounds positive coordinates to the nearest cell.
        var clutterPosition = new Point((int)(transform.position.x + 0.5f), (int)(transform.position.z + 0.5f));
        Point playerPosition = player.GetComponent<GridTransform>().Position;
        var distance = clutterPosition.Distance(playerPosition);

        if (distance == 0)
        {
            CollectClutter();
        }
    }

    public void CollectClutter()
    {
        TurnManager.Instance.ShowRewardSimple(string.Empty, m_resources, m_items.Items);

        Game.TreasureFound();
        Destroy(gameObject);
    }

	public override void ReadXml(System.Xml.XmlReader reader)
	{
		base.ReadXml(reader);
		m_resources = reader.Read<TownResources>();
		m_items = reader.Read<ItemList>();
	}

	public override void WriteXml(System.Xml.XmlWriter writer)
	{
		base.WriteXml(writer);
		writer.Write(m_resources);
		writer.Write(m_items);
	}
}
