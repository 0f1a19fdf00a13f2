/*
 * Stands on one of a town's lot tiles and refers to the town by position, resolving Town on each
 * access through Game.World.FindObject, which gives null if the object there is not a Town. Its
 * icon indexes the animated tile set and is set by the town when a building fills its slot; Draw
 * always shows the first frame.
 */
using System.Xml;
using UnityEngine;

// Auxilary class to Town
public class TownProxy : WorldObject
{
    public TownProxy()
        : base()
    { }

    public Town Town { get { return (Game.World.FindObject(TownPosition) as Town); } }

    public TownProxy(WorldObjectType type, Point pos, Town town)
        : base(type, pos)
    {
        TownPosition = town.Position;
        // Slots count from 1 because slot 0 is the town hall, matching Town's Proxies[slot - 1]
        // lookup.
        TownSlot = town.Proxies.Count + 1;
        town.Proxies.Add(this);
    }

    public Point TownPosition;
    public int TownSlot;

    public int WorldIcon
    {
        get { return Icon; }
        set { Icon = value; }
    }

    public override void Draw(HexTileRenderer renderer)
    {
        AnimatedTextureAtlas atlas = (AnimatedTextureAtlas)renderer.TileSet;

        var anim = atlas.Animations[Icon];

        int frame = 0;

        renderer.DrawTile(Position.X, Position.Y, anim.Frames[frame]);
    }

    public override void ReadXml(XmlReader reader)
    {
        base.ReadXml(reader);
        TownPosition = reader.Read<Point>();
        TownSlot = reader.Read<int>();
    }

    public override void WriteXml(XmlWriter writer)
    {
        base.WriteXml(writer);
        writer.Write(TownPosition);
        writer.Write(TownSlot);
    }
}
