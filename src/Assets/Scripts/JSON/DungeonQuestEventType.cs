/*
 * Serializable data for a world event that names dungeon types, offers quest choices and carries
 * one dungeon mission.
 */
using UnityEngine;
using System;

using System.Xml.Schema;
using System.Xml.Serialization;

#region Misc Quest / Event Support Sub-System
[System.Serializable]
public class DungeonQuestEventType : WorldEventType
{ 
    public WorldDungeonType[] DungeonTypes;

    public QuestType[] QuestChoices;

    public DungeonMission Mission;
}
#endregion
