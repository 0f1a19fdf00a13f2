/*
 * A store building that holds a list of items. It saves the list to XML after the base Building
 * data by turning each item into a serialized string, and restores it by the reverse conversion.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Xml;

public class BuildingStore : Building
{
    public List<Item> Inventory;

    public BuildingStore()
    {
    }

    public BuildingStore( Town town, StoreBuildingType type )
        : base( town, type )
    {
        // Only this constructor creates the list; the parameterless one leaves it null until
        // ReadXml fills it.
        Inventory = new List<Item>();
    }


    StoreBuildingType StoreType { get { return Type as StoreBuildingType; } }

    public override void ReadXml(System.Xml.XmlReader reader)
    {
        base.ReadXml(reader);

        var list = reader.Read<List<string>>();
        // Must read in the same order WriteXml writes: base fields first, then the item string
        // list.
        Inventory = list.ConvertAll( item =>
            {
                return ItemGenerator.DeserializeItem(item);
            });
    }

    public override void WriteXml(System.Xml.XmlWriter writer)
    {
        base.WriteXml(writer);

        var list = Inventory.ConvertAll(item =>
        {
            return ItemGenerator.SerializeItem(item);
        });

        writer.Write( list );
    }
}
