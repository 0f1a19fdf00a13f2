/*
 * A void object that counts down once per turn from 10, so it fires on the eleventh NextTurn. When
 * it fires, it sends every party on its tile to the first town, spawns another void, turns its
 * tile into void terrain, marks itself dead and posts an alert.
 */
using System;
using System.Xml;
using System.Linq;
using UnityEngine;

public class VoidWorldObject : WorldObject
{
	private int m_counter;

	public VoidWorldObject() { }

	public VoidWorldObject(WorldObjectType type, Point pos)
		: base(type, pos)
	{
		m_counter = 10;
	}

	public override void NextTurn()
	{
		base.NextTurn();

		m_counter--;

		if (m_counter < 0)
		{
			bool disassembled = false;

			// The scan restarts after each disassembly, because changing Parties inside the
			// foreach would invalidate the enumerator.
			do
			{
				disassembled = false;

				foreach (WorldParty party in Game.World.Parties)
				{
					if (party.Position == Position)
					{
						Game.World.DisassembleParty(party, Game.World.Towns.First());
						disassembled = true;
						break;
					}
				}
			}
			while (disassembled);

			Game.World.SpawnVoid();
			Game.World.Terrain[Position] = (byte)TerrainType.Void;
			// The tile value is overwritten along with the terrain.
			Game.World.Tiles[Position] = 0xff;

			Alive = false;
			Game.World.Events.Add(new NotificationWorldEvent(Position, WorldNotificationType.Alert, "This land has been claimed by the void."));
		}
	}

	public override void Draw(HexTileRenderer renderer)
	{
		base.Draw(renderer);
	}

	public override void ReadXml(XmlReader reader)
	{
		base.ReadXml(reader);
		m_counter = reader.Read<int>();
	}

	public override void WriteXml(XmlWriter writer)
	{
		base.WriteXml(writer);
		writer.Write(m_counter);
	}
}
