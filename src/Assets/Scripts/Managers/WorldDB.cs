/*
 * A scene singleton holding named integer world values. Its static methods go through Instance,
 * and it saves and loads the values under a "WorldDB" element.
 */
using System.Collections.Generic;
using System.Linq;

using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

using UnityEngine;

public class WorldDB : MonoBehaviour
{
    public static WorldDB Instance;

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
	public static int AdjustValue(string name, int value)
	{
		// Example: with Instance null, AdjustValue("x", 5) returns 5 but stores nothing, because
		// SetValue drops the write.
		int val = GetValue(name) + value;
		SetValue(name, val);
		return val;
	}
    public static void SetValue(string name, int value)
    {
        // Writes are dropped while no instance exists.
        if (null != Instance)
        {
            Instance.State[name] = value;
        }
    }
    public static int GetValue(string name)
    {
        // Reads 0 both for a missing name and when no instance exists.
        int value = 0;
        if (null != Instance)
        {
            if (!Instance.State.TryGetValue(name, out value))
            {
                value = 0;
            }
        }

        return value;
    }

    /// <summary>
    /// The first instance keeps the slot; later duplicates destroy their GameObject.
    /// </summary>
    void Awake()
    {
        // Ensure there is only one world database in the game
        if (null != Instance)
            Destroy(gameObject);
        else
            Instance = this;
    }

    public void Save(XmlWriter writer)
    {
        List<string> names = State.Keys.ToList();
        List<int> values = State.Values.ToList();

        writer.WriteStartElement("WorldDB");
        // Names then values, as parallel lists in matching Dictionary order.
        writer.Write(names);
        writer.Write(values);
        writer.WriteEndElement();
    }
    public void Load(XmlReader reader)
    {
        // Replacing the dictionary drops every earlier value, even when nothing is read.
        State = new Dictionary<string, int>();
        // Saves older than version 12 hold no WorldDB element, so State stays empty.
        if (SaveLoadXml.CurrentLoadingVersion >= 12)
        {
            reader.MoveToContent();

            reader.ReadStartElement("WorldDB");
            List<string> names = reader.Read<List<string>>();
            List<int> values = reader.Read<List<int>>();
            for (int current = 0; current < names.Count; current++)
            {
                // Pairs entries by index; a repeated name makes Add throw.
                State.Add(names[current], values[current]);
            }
            reader.ReadEndElement();
        }
    }    
}
