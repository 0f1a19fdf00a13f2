/*
 * Keeps named integer statistics in a dictionary, where a name that was never set reads as zero.
 * AdjustValue builds on GetValue and SetValue, so adding to a missing name starts from zero. The
 * statistics are saved through IXmlSerializable as two parallel lists, one of names and one of
 * values.
 */
using System.Collections.Generic;
using System.Linq;

using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

public class StatsDB : IXmlSerializable
{
    //////////////////////////////////////////////////////////////////////////
    /// DATA STORE
    /// For something unique to the game
    /// 
    public Dictionary<string, int> State = new Dictionary<string, int>();

    /// <summary>
    /// Change the value of the statistic by value
    /// 
    /// This can accumulate valuese over time
    /// </summary>
    public int AdjustValue(string name, int value)
    {
        // Example: "Kills" unset, AdjustValue("Kills", 3) reads 0, stores 3 and returns 3; a
        // second call with 2 stores and returns 5.
        int val = GetValue(name) + value;
        SetValue(name, val);
        return val;
    }
    public void SetValue(string name, int value)
    {
        State[name] = value;
    }
    public int GetValue(string name)
    {
        int value = 0;
        if (!State.TryGetValue(name, out value))
        {
            value = 0;
        }

        return value;
    }

    #region IXmlSerializable
    public System.Xml.Schema.XmlSchema GetSchema()
    {
        // No schema is provided, which IXmlSerializable allows.
        return null;
    }
    public virtual void ReadXml(System.Xml.XmlReader reader)
    {
        reader.MoveToContent();
        // The serializer hands over the wrapper element, so ReadXml must step into it here and
        // leave it with ReadEndElement.
        reader.ReadStartElement();

        List<string> names = reader.Read<List<string>>();
        List<int> values = reader.Read<List<int>>();

        for (int current = 0; current < names.Count; current++)
        {
            // Names and values are paired by index, so both lists must come back in matching
            // order; Add throws on a repeated name or when State already holds that name.
            State.Add(names[current], values[current]);
        }
        reader.ReadEndElement();
    }
    public virtual void WriteXml(System.Xml.XmlWriter writer)
    {
        // A Dictionary enumerates Keys and Values in the same order, so index i of both lists
        // describes the same entry.
        List<string> names = State.Keys.ToList();
        List<int> values = State.Values.ToList();

        writer.Write(names);
        writer.Write(values);
    }
    #endregion
}
