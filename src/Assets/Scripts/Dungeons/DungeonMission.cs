/*
 * Mission assets pair a MissionType with settings. The full set is loaded from the "Dungeon
 * Missions" resources folder on first request and then cached statically.
 */
using System;
using UnityEngine;

[Serializable]
public class DungeonMission : ScriptableObject
{
	public MissionType Mission;
	public DungeonMissionSettings Settings;
	
	static DungeonMission[] s_missions;
	
	public Transform FindPartByName(string name)
	{
		if(null != Settings.Artifact && Settings.Artifact.name == name)
			return Settings.Artifact;
		return null;
	}
	
	public static DungeonMission[] DungeonMissions()
	{
		if(s_missions == null)
		{
			var missions = Array.ConvertAll(Resources.LoadAll("Dungeon Missions", typeof(DungeonMission)), o=>(DungeonMission)o);
			s_missions = missions;
		}
		return s_missions;
	}
	
	public static DungeonMission FindDungeonMission(string name)
	{
		// Yields null when no loaded mission has a matching name.
		return Array.Find(DungeonMissions(), dm=>dm.name == name);
	}
}
