using System.Xml.Serialization;
using System.Xml.Schema;
using System.Xml;

/// <summary>
/// Base object for all world entities (outposts, mines, quests, world events, etc)
/// </summary>
public class WorldEntity : IXmlSerializable
{
    public Point Position;

    public WorldEntity()
    {
    }

    protected WorldEntity(Point position)
    {
        Position = position;
    }

    public XmlSchema GetSchema()
    {
        return null;
    }

    public virtual void ReadXml(XmlReader reader)
    {
        // MoveToContent skips whitespace and declarations so that ReadStartElement lands on the
        // wrapper element.
        reader.MoveToContent();
        reader.ReadStartElement();
        // Position is read only when the next element has content. Otherwise it keeps the value it
        // already had.
        if (!reader.IsEmptyElement)
        {
            Position = reader.Read<Point>();
        }
    }

    // Unity's XmlSerializer read the end tag that ReadXml (and the overrides after it) leave
    void IXmlSerializable.ReadXml(XmlReader reader)
    {
        ReadXml(reader);
        reader.ReadEndElement();
    }

    public virtual void WriteXml(XmlWriter writer)
    {
        writer.Write(Position);
    }
}
