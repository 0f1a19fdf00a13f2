/*
 * Treasure on the world map that holds resources and items and hands them to the game when a party
 * accepts it. One constructor draws random gold, and maybe an item, scaled by distance from the
 * first town; the other scales them by a given quality. BeginInteraction opens the world object
 * dialog, and on "Ok" adds the contents to the world and inventory and removes the object. Until
 * then, Interact returns false and keeps the world UI disabled. Items are saved as strings, and
 * any that fail to deserialize are dropped on load.
 */
using System;
using System.Xml;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class TreasureWorldObject : WorldObject
{
	private bool m_interacting;
	private TownResources m_contents;
	private List<Item> m_items;

	public TreasureWorldObject() { }

	public TreasureWorldObject(WorldObjectType type, Point pos)
		: base(type, pos)
	{
		m_contents = ((WorldTreasureType)Type).Contents.FromArray();
		m_items = new List<Item>();

		// Only gold-bearing types are rerolled, and the reroll replaces all listed contents with
		// gold alone.
		if (m_contents.Gold != 0)
		{
			Vector2 dv = Game.World.Towns.First().Position.ToVector2() - pos.ToVector2();
			float distance = dv.magnitude;

			// For example, a distance of 10 gives level 3 and qty 600, so gold is drawn from 300
			// up to 900.
			int level = 1 + (int)(distance / 4);
			int qty = level * 200;
			int gold = MyRandom.Range(qty / 2, qty * 3 / 2);
			m_contents = new TownResources { Gold = gold };

			// Half the time an item is added, with item level level/2 and a chance that grows by
			// 1/25 per level.
			if (MyRandom.Value < 0.5f)
			{
				float chance = 1 + level / 25f;
				Item newItem = ItemGenerator.GenerateRandomItem(level / 2, chance);
				m_items.Add(newItem);
			}
		}

		// The difficulty adjustment applies here to rolled and unrolled contents alike, but not in
		// the quality constructor.
		m_contents = Game.Difficulty.AdjustResources(m_contents);
	}

	public TreasureWorldObject(WorldObjectType type, Point pos, int quality)
		: base(type, pos)
	{
		m_items = new List<Item>();

		int qty = quality * 200;
		int gold = MyRandom.Range(qty / 2, qty * 3 / 2);
		m_contents = new TownResources { Gold = gold };

		// Quality 0 never gets an item; for example, quality 5 gives item level 2 and chance 2.
		if (quality > 0 && MyRandom.Value < 0.5f)
		{
			float chance = 1 + quality / 5f;
			Item newItem = ItemGenerator.GenerateRandomItem(quality / 2, chance);
			m_items.Add(newItem);
		}
	}

	public override string Description
	{
		get
		{
			return m_items.Count == 0 && m_contents.Crystal == 0 && m_contents.Gold == 0
				? "Empty!"
				: GameUIEx.GetTreasureDescription(m_contents, m_items, 0);
		}
	}

	public override bool WantInteraction(WorldParty party)
	{
		return party != null;
	}

	public override void BeginInteraction(WorldParty party)
	{
		base.BeginInteraction(party);

		WorldObjectUI wobjectUi = UIManager.ShowDialog(WorldUI.Instance.WorldObjectUI) as WorldObjectUI;
		wobjectUi.WorldObject = this;

		wobjectUi.OnChoice = (result) =>
		{
			if ("Ok" == result)
			{
				// The interaction flag clears only on "Ok", so any other result leaves Interact
				// returning false.
				m_interacting = false;
				Game.World.Resources += m_contents;
				Game.Inventory.AddRange(m_items);
				Game.TreasureFound();
				Game.World.RemoveObject(this);
			}
		};

		m_interacting = true;
	}

	public override bool Interact()
	{
		WorldUI.Instance.enabled = !m_interacting;
		return !m_interacting;
	}

	public override bool AutoInteraction(WorldParty party)
	{
		return true;
	}

	public override void ReadXml(XmlReader reader)
	{
		base.ReadXml(reader);

		m_contents = reader.Read<TownResources>();
		List<string> items = reader.Read<List<string>>();
		m_items = items.ConvertAll(item => ItemGenerator.DeserializeItem(item));
		// Items whose strings no longer deserialize come back null and are removed.
		m_items.RemoveAll(item => item == null);
	}

	public override void WriteXml(XmlWriter writer)
	{
		base.WriteXml(writer);

		writer.Write(m_contents);
		List<string> items = m_items.ConvertAll(item => ItemGenerator.SerializeItem(item));
		writer.Write(items);
	}
}
