/*
 * Holds the prefabs a dungeon is built from: geometry arrays, doors, switches, entrances, stairs,
 * traps and misc items. Name lookup returns the first match. It tries the single parts in field
 * order, then traps, then misc, and finally the geometry arrays.
 */
using UnityEngine;
using System;

public class DungeonPartSet : ScriptableObject
{
	public Transform[] Walls;
	public Transform[] Corners;
	public Transform[] Caps;
	public Transform[] Floors;
	public Transform[] Ceilings;
	
	public Transform PartDoor;
	public Transform LockedDoor;
	public Transform SecretDoor;
	public Transform Archway;
	
	public Transform FloorSwitch;
	public Transform WallSwitch;
	
	public Transform PartEntrance;
	public Transform PartExit;
	public Transform StairsUp;
	public Transform StairsDown;
	
	public Transform[] Traps;
	public Transform[] Misc;
	
	public Transform FindPartByName(string name)
	{
		if(PartDoor && PartDoor.name == name)
			return PartDoor;
		
		if(LockedDoor && LockedDoor.name == name)
			return LockedDoor;
		
		if(SecretDoor && SecretDoor.name == name)
			return SecretDoor;
		
		if(Archway && Archway.name == name)
			return Archway;
		
		if(FloorSwitch && FloorSwitch.name == name)
			return FloorSwitch;
		
		if(WallSwitch && WallSwitch.name == name)
			return WallSwitch;
		
		if(PartEntrance && PartEntrance.name == name)
			return PartEntrance;
		
		if(PartExit && PartExit.name == name)
			return PartExit;
		
		if(StairsUp && StairsUp.name == name)
			return StairsUp;
		
		if(StairsDown && StairsDown.name == name)
			return StairsDown;
		
		// Array.Find throws on a null array, so Traps, Misc and the geometry arrays must be
		// assigned, unlike the single parts checked above.
		Transform part = Array.Find(Traps, t=>t.name == name);
		if(null != part)
			return part;
			
		part = Array.Find(Misc, t=>t.name == name);
		if(null != part)
			return part;
			
		// Walls are searched before Corners, Caps, Floors and Ceilings; the result is null if no
		// array holds the name.
		part = 
			Array.Find(Walls, t=>t.name == name) 
			?? Array.Find(Corners, t=>t.name == name)
			?? Array.Find(Caps, t=>t.name == name) 
			?? Array.Find(Floors, t=>t.name == name)
			?? Array.Find(Ceilings, t=>t.name == name)
			;
		
		return part;
	}
}
