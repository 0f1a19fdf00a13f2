/*
 * A party on the world map with movement points, a display index and a planned path, which
 * WorldPath wraps as a point list. SetIcons picks textures by Index and uses the winged set for
 * both land and boat once pegasus stables exist. VisionRadius starts at 1 and adds one for each
 * active member who has a Scouting skill. ReadXml restores the fields in WriteXml's order, links
 * each active member back to the loaded party, and then rebuilds the icons.
 */
using System;
using System.Xml;
using System.Xml.Serialization;
using System.Collections.Generic;
using UnityEngine;

public class WorldPath
{
	public List<Point> Path = new List<Point>();
}

public class WorldParty : WorldEntity
{
	public Party Party;
	public int MovementPoints;
	public int MaxMovementPoints;
	public int Index;

	[XmlIgnore]
	public TextureAtlasEntry BackgroundImage;

	[XmlIgnore]
	public TextureAtlasEntry Icon;
	[XmlIgnore]
	public TextureAtlasEntry BoatIcon;

	public WorldPath Path;

	public WorldParty()
	{
	}

	public WorldParty(Point position, Party party)
		: base(position)
	{
		Party = party;
	}

	public void SetIcons()
	{
		if (BuildingStables.HasPegasusStables)
		{
			Icon = FlowController.Instance.WorldTextures.FindEntry("partyw_" + Index);
			BoatIcon = Icon;
		}
		else
		{
			Icon = FlowController.Instance.WorldTextures.FindEntry("party_" + Index);
			// The icon name is a fixed prefix followed by Index; for example, Index 1 gives
			// player_boat_0001.
			BoatIcon = FlowController.Instance.WorldTextures.FindEntry("player_boat_000" + Index);
		}

		BackgroundImage = GameUI.Icons.FindEntry("bg_" + Index);
	}

	[XmlIgnore]
	public int VisionRadius
	{
		get
		{
			int visionRadius = 1;

			foreach (Creature creature in Party.ActiveMembers)
			{
				// For example, two scouts among the active members give a radius of 3.
				if (null != creature.Skills.Find(s => s.Name == "Scouting"))
				{
					visionRadius++;
				}
			}

			return visionRadius;
		}
	}

	public override void ReadXml(XmlReader reader)
	{
		base.ReadXml(reader);

		Party = reader.Read<Party>();
		MovementPoints = reader.Read<int>();
		MaxMovementPoints = reader.Read<int>();
		Index = reader.Read<int>();
		Path = reader.Read<WorldPath>();

		// HACK
		foreach (Creature c in Party.ActiveMembers)
		{
			c.Party = Party;
		}

		// Icons are not saved, so they must be rebuilt after Index is read.
		SetIcons();
	}

	public override void WriteXml(XmlWriter writer)
	{
		base.WriteXml(writer);

		writer.Write(Party);
		writer.Write(MovementPoints);
		writer.Write(MaxMovementPoints);
		writer.Write(Index);
		writer.Write(Path);
	}
}
