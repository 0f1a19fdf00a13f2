using System;
using System.Linq;
using System.Xml.Serialization;
using UnityEngine;
// Implement basic control of what resources you get from any dungeon

[Serializable]
public class DungeonTreasure
{
	public int Xp;
	public TownResources Resources = new TownResources();
	public ItemList Items = new ItemList();
}
