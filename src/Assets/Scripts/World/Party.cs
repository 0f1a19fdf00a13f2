using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

/// <summary>
/// A group of creatures (heroes or a monster group) in fixed slots. The slot order is the
/// formation: two per row, even slots on the left, odd ones on the right. Empty slots are null.
/// </summary>
public class Party : IXmlSerializable
{
	public List<Creature> Members;

	// Battle slots a summoned monster may take, in the order monster groups are filled
	private static readonly BattleSlot[] s_slots = {
		new BattleSlot { Row = BattleRow.Front, Position = BattlePosition.Left },
		new BattleSlot { Row = BattleRow.Front, Position = BattlePosition.Right },
		new BattleSlot { Row = BattleRow.Rear, Position = BattlePosition.Left },
		new BattleSlot { Row = BattleRow.Rear, Position = BattlePosition.Right },
	};

	// Required for Serialization; monster groups start empty and grow as monsters join
	public Party()
		: this(0)
	{
	}

	public Party(int size)
	{
		Members = new List<Creature>(new Creature[size]);
	}

	public int NumMembers { get { return Members.Count; } }
	public IEnumerable<Creature> ActiveMembers { get { return Members.Where(c => c != null); } }
	public IEnumerable<Creature> LivingMembers { get { return ActiveMembers.Where(c => c.Status == CreatureStatus.Alive); } }
	public int NumActiveMembers { get { return ActiveMembers.Count(); } }
	public int NumLivingMembers { get { return LivingMembers.Count(); } }
	public bool IsEmpty { get { return NumActiveMembers == 0; } }
	public Creature Leader { get { return ActiveMembers.FirstOrDefault(); } }

	// Puts the creature in the first empty slot, or a new one when all are taken
	public void AddToParty(Creature c)
	{
		int index = Members.IndexOf(null);
		if (index == -1)
		{
			index = Members.Count;
			Members.Add(null);
		}
		AddToParty(c, index);
	}

	public void AddToParty(Creature c, int index)
	{
		Members[index] = c;
		if (c != null)
			c.Party = this;
	}

	public void RemoveFromParty(Creature c)
	{
		int index = Members.IndexOf(c);
		if (c == null || index == -1)
			return;
		Members[index] = null;
		c.Party = null;
	}

	// First battle slot that no living member stands in; Row None when the formation is full
	public BattleSlot FindEmptySlot()
	{
		foreach (BattleSlot slot in s_slots)
		{
			if (!LivingMembers.Any(c => c.BattleRow == slot.Row && ((int)c.BattlePosition & (int)slot.Position) != 0))
				return slot;
		}
		return new BattleSlot { Row = BattleRow.None, Position = BattlePosition.None };
	}

	public XmlSchema GetSchema()
	{
		return null;
	}

	// One Character element a slot, nil for an empty slot
	public void ReadXml(XmlReader reader)
	{
		reader.MoveToContent();
		bool empty = reader.IsEmptyElement;
		reader.ReadStartElement();
		Members = new List<Creature>();
		if (empty)
			return;

		reader.MoveToContent();
		while (reader.NodeType != XmlNodeType.EndElement)
		{
			if (reader.GetAttribute("nil", XmlSchema.InstanceNamespace) == "true")
			{
				Members.Add(null);
				reader.Skip();
			}
			else
			{
				Members.Add(reader.Read<Character>());
			}
			reader.MoveToContent();
		}
		reader.ReadEndElement();
	}

	public void WriteXml(XmlWriter writer)
	{
		foreach (Creature c in Members)
			writer.Write(c as Character);
	}
}
