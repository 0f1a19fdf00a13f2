/*
 * Assets describing a dungeon style: generation settings, default mission, fog and light values,
 * object counts, monster set, music and clutter prefabs. Looking up a part by name searches the
 * clutter first, then the part set.
 */
using UnityEngine;
using System;

[Serializable]
public class DungeonEnvironment
{
	public float AmbientLight;
	public Color FogColor;
	public float FogStart;
	public float FogEnd;
}

[Serializable]
public class DungeonObjectDistribution
{
	public int Treasure;
	public int QualityTreasure;
	public int SpecialTreasure;
	public int TrapCount;
	public int MonsterCount;
	public int MiscItemMin;
	public int MiscItemMax = 3;
	public float SecretDoorChance;
}

[Serializable]
public class DungeonStyle : ScriptableObject
{
	public DungeonGenerationSettings Settings;
	public DungeonMission DefaultMission;
	public DungeonEnvironment Environment;
	public DungeonPartSet Parts;
	public DungeonObjectDistribution Distribution;
	public DungeonMonsterSet MonsterSet;
	
	public AudioClip Music;
	public AudioClip[] MusicList;
	public Transform[] Clutter;
	
	public Transform FindPartByName(string name)
	{
		Transform part = Array.Find(Clutter, t=>t.name == name);
		
		// Clutter wins over a part with the same name, and Parts must be assigned for the
		// fallback.
		if(null == part)
			part = Parts.FindPartByName(name);
		
		return part;
	}
}
