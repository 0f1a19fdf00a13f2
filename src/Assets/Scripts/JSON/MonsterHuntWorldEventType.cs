/*
 * Serializable town event data holding an integer array named NumMonstersSpawned, a monster object
 * type and a location string.
 */
using UnityEngine;
using System;

using System.Xml.Schema;
using System.Xml.Serialization;

#region Misc Quest / Event Support Sub-System
[System.Serializable]
public class MonsterHuntWorldEventType : TownWorldEventType
{
    public int[] NumMonstersSpawned;
    public WorldObjectType MonsterType;
    
    public string Location;
}
#endregion
