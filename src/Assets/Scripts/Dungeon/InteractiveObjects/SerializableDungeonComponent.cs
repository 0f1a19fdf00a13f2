/*
 * Base for saveable dungeon objects. FindDungeon walks up the parent transforms recursively until
 * it finds a Dungeon component. WriteXml writes the runtime type name first and ReadXml consumes
 * it, so subclasses then read or write their own fields.
 */
using UnityEngine;

using System.Xml;

public class SerializableDungeonComponent : MonoBehaviour
{		
	public SerializableDungeonComponent()
	{
	}

	protected Dungeon FindDungeon()
	{
		return FindDungeon(transform.parent);
	}

	private Dungeon FindDungeon(Transform t)
	{
		var dungeon = t.GetComponent<Dungeon>();
		if (dungeon == null)
			dungeon = FindDungeon(t.parent);
		return dungeon;
	}

	public virtual void ReadXml(XmlReader reader)
	{
		reader.MoveToContent();
		// box, coin, etc
		var typeName = reader.Read<string>(); 
	}

	public virtual void WriteXml(XmlWriter writer)
	{
		writer.Write<string>(this.GetType().ToString());
	}
}
