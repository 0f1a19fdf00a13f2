/*
 * Serializes a list of items to XML by converting each item to a string with ItemGenerator and
 * writing the strings as a list. Reading does the reverse, deserializing each string back into an
 * item.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using UnityEngine;

[Serializable]
public class ItemList : IXmlSerializable {
    public List<Item> Items = new List<Item>();

    public XmlSchema GetSchema() {
        return null;
    }

    public void ReadXml(XmlReader reader) {
        reader.MoveToContent();
        // Consumes the wrapper element that the serializer writes around WriteXml output, matching
        // the ReadEndElement below.
        reader.ReadStartElement();

        {
            List<string> itemStrings = reader.Read<List<string>>();

            Items = itemStrings.ConvertAll<Item>(item => ItemGenerator.DeserializeItem(item));
        }
        reader.ReadEndElement();
    }

    public void WriteXml(XmlWriter writer) {
        List<string> itemList = Items.ConvertAll<string>(item => ItemGenerator.SerializeItem(item));
        writer.Write(itemList);
    }
}
