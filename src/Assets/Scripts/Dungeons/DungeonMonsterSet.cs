/*
 * Asset listing a dungeon's ordinary monster classes, its boss class and a level adjustment.
 */
using System;
using System.Xml.Schema;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class DungeonMonsterSet : ScriptableObject
{
	public int LevelAdjustment;
	public MonsterClass Boss;
	public List<MonsterClass> Monsters;
}
