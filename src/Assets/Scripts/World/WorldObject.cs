/*
 * Base class for objects placed on the world hex map. CreateObject picks a subclass from the
 * type's BaseType, and logs an error and returns null when a crystal tower, dungeon, mine or
 * treasure base type comes with the wrong type class. Interaction runs through virtual hooks:
 * WantInteraction and AutoInteraction default to false, BeginInteraction records the party,
 * Interact returns true, and EndInteraction fires OnEndInteraction and then clears the party. Draw
 * animates the icon from the renderer's tile set, and ReadXml and WriteXml must keep the same
 * field order after the base entity's fields.
 */
using System;
using System.Xml;
using System.Xml.Serialization;
using System.Linq;
using UnityEngine;

public class WorldObject : WorldEntity
{
	/// <summary>
	/// Not saved as an object; WriteXml stores Type.Name and ReadXml looks the type up again by
	/// that name.
	/// </summary>
	[XmlIgnore]
	public WorldObjectType Type;

	public String Name;
	public WorldParty InteractingParty;
	public bool Alive = true;

	[XmlIgnore]
	public int Icon;

	public System.Action OnEndInteraction;

	/// <summary>
	/// Leaves Type null and Name unset, so Description and Draw fail until ReadXml or a caller
	/// fills them.
	/// </summary>
	public WorldObject()
	{
	}

	/// <summary>
	/// These give subclasses Unity's Instantiate and Destroy as plain static calls.
	/// </summary>
	protected static UnityEngine.Object Instantiate(UnityEngine.Object original) { return UnityEngine.Object.Instantiate(original); }
	protected static void Destroy(UnityEngine.Object obj) { UnityEngine.Object.Destroy(obj); }

	protected WorldObject(WorldObjectType type, Point position)
		: base(position)
	{
		Type = type;
		InteractingParty = null;
		Name = NameGenerator.GenerateName(type);
	}

	[XmlIgnore]
	public virtual string Description
	{
		get { return Type.Description; }
	}

	public static WorldObject CreateObject(WorldObjectType type, Point position)
	{
		switch (type.BaseType)
		{
			case WorldObjectBaseType.Town: return new Town((WorldTownType)type, position);
			case WorldObjectBaseType.Outpost: return new CapturableTown((WorldTownType)type, position);
			case WorldObjectBaseType.TownProxy:
				{
					// The proxy is tied to whichever town is last in the world's list, so its town
					// must be created just before it.
					return new TownProxy(type, position, Game.World.Towns.Last());
				}

			case WorldObjectBaseType.CrystalTower:
				// Base type and type class must agree; on a mismatch this logs and returns null,
				// so callers must handle null.
				if (type is WorldDungeonType)
				{
					return new CrystalTowerWorldObject(type, position);
				}
				else
				{
					Debug.LogError("Not valid dungeon " + type);
					return null;
				}

			case WorldObjectBaseType.Dungeon:
				if (type is WorldDungeonType)
				{
					return new DungeonWorldObject(type, position);
				}
				else
				{
					Debug.LogError("Not valid dungeon " + type);
					return null;
				}

			case WorldObjectBaseType.Mine:
				if (type is WorldMineType)
				{
					return new MineWorldObject(type, position);
				}
				else
				{
					Debug.LogError("Not valid mine " + type);
					return null;
				}

			case WorldObjectBaseType.Treasure:
				if (type is WorldTreasureType)
				{
					return new TreasureWorldObject(type, position);
				}
				else
				{
					Debug.LogError("Not valid dungeon " + type);
					return null;
				}

			case WorldObjectBaseType.Quest: return new QuestWorldObject(type, position);
			case WorldObjectBaseType.Void: return new VoidWorldObject(type, position);
			case WorldObjectBaseType.Monster: return new MonsterWorldObject(type, position);
			case WorldObjectBaseType.ThievesGuild: return new ThievesGuildWorldObject(type, position);
			case WorldObjectBaseType.Trainer: return new TrainerWorldObject(type, position);
			case WorldObjectBaseType.Interactive: return new InteractiveWorldObject(type, position);
			// Default, and any base type not listed above, gets a plain WorldObject.
			default: return new WorldObject(type, position);
		}
	}

	public virtual void NextTurn()
	{
	}

	public virtual bool WantInteraction(WorldParty party)
	{
		return false;
	}

	public virtual bool AutoInteraction(WorldParty party)
	{
		return false;
	}

	public virtual void BeginInteraction(WorldParty party)
	{
		InteractingParty = party;
	}

	public virtual bool ShowPartyUI()
	{
		return false;
	}

	public virtual void EndInteraction()
	{
		// The callback runs before InteractingParty is cleared, so it can still read the party.
		if (OnEndInteraction != null)
		{
			OnEndInteraction();
		}

		InteractingParty = null;
	}

	public virtual bool Interact()
	{
		return true;
	}

	public virtual void QuestBegun(Quest q)
	{
	}

	public virtual void QuestComplete(Quest q)
	{
	}

	public virtual void QuestFailed(Quest q)
	{
	}

	public virtual void Draw(HexTileRenderer renderer)
	{
		// The cast throws if the renderer's tile set is not an AnimatedTextureAtlas; Icon indexes
		// the type's IconAnimations, whose entry selects the atlas animation.
		AnimatedTextureAtlas animAtlas = (AnimatedTextureAtlas)renderer.TileSet;
		TextureAnimationEntry icon = animAtlas.Animations[Type.IconAnimations[Icon]];

		// X+Y shifts the phase per tile. For example, position (2,3), FrameRate 0.25 and time 1.1
		// s give 5 + 4 = 9, and with 4 frames that is frame 1.
		int frame = (Position.X + Position.Y + Mathf.FloorToInt(Time.time / icon.FrameRate)) % icon.NumFrames;
		renderer.DrawTile(Position.X, Position.Y, icon.Frames[frame]);
	}

	public override void ReadXml(XmlReader reader)
	{
		base.ReadXml(reader);

		// Reads in the order WriteXml writes: type name, Alive, Name, Icon.
		string typeName = reader.Read<string>();
		Type = WorldObjectType.FindType(typeName);
		Alive = reader.Read<bool>();
		Name = reader.Read<string>();
		Icon = reader.Read<int>();
	}

	public override void WriteXml(XmlWriter writer)
	{
		base.WriteXml(writer);

		writer.Write(Type.Name);
		writer.Write(Alive);
		writer.Write(Name);
		writer.Write(Icon);
	}
}
