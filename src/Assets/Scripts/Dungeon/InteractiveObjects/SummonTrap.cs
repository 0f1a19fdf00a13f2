/*
 * Runs a trap that summons a monster group instead of dealing damage. Start sets the trap's level
 * one above the dungeon level and applies the materials for the current state. SpringTrap collects
 * free tiles around the trap on its floor map, falling back to a wider search if none are open. It
 * picks one at random and spawns two or more monsters there, with levels centred on the trap level
 * and a random facing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class SummonTrap : Trap
{
	public Material ActiveMaterial;
	public Material InactiveMaterial;

	protected void Start()
	{
		base.Start();

		Dungeon dungeon = FindDungeon();

		// Scale the min and max damage of the trap by the given dungeon level
		Level = dungeon.Level + 1;

		// Called again here so that the renderer materials match the loaded Sprung and Disarmed
		// flags.
		SetState(Sprung, Disarmed);
	}

	protected override void SetState(bool sprung, bool disarmed)
	{
		base.SetState(sprung, disarmed);

		// If sprung, use the inactive mesh
		if (Sprung || Disarmed)
		{
			foreach (Transform t in transform)
				if (null != t.renderer)
					t.renderer.material = InactiveMaterial;
		}
		else  // Otherwise, use the active mesh
		{
			foreach (Transform t in transform)
				if (null != t.renderer)
					t.renderer.material = ActiveMaterial;
		}
	}

	protected override void SpringTrap(Party party, bool disarmFailure)
	{
		Dungeon dungeon = FindDungeon();

		List<Point> potentialSpawns = new List<Point>();

		Point tile = Dungeon.Instance.WorldToFloor(m_gridTransform.Position);
		// The map's Y axis runs the other way from the floor coordinates. For example, with Height
		// 20 a floor Y of 3 becomes map Y 16, and the same flip converts neighbours back below.
		Point openTile = new Point(tile.X, dungeon.Height - 1 - tile.Y);

		Debug.Log("SUMMON At : " + openTile + " (" + m_gridTransform.Position + ")");

		int floorIndex = Dungeon.Instance.GetFloorIndex(m_gridTransform.Position);
		int towerIndex = Dungeon.Instance.GetTowerIndex(m_gridTransform.Position);
		
		DungeonGenerator.Map map = dungeon.GetFloor(m_gridTransform.Position);

		// Get the open neighbours
		var v = map.OpenNeighbours(openTile);

		// After a failed disarm, the trap's own tile is also a candidate, so monsters may appear
		// where the party stands.
		if (disarmFailure)
			v.Add(openTile);

		foreach (Point neighbour in v)
		{
			Point pos = Dungeon.Instance.FloorToWorld(towerIndex, floorIndex, new Point(neighbour.X, dungeon.Height - 1 - neighbour.Y));
            
			Debug.Log("SUMMON Neighbour: " + pos);
			// Dont spawn something on top of something else
			var existingObjs = m_grid.FindObjects(pos);
			// A tile counts as free when it is empty or holds only this trap.
			if (existingObjs.Count == 0 ||(existingObjs.Count == 1 && existingObjs[0] == this.gameObject))
			{
				potentialSpawns.Add(pos);
				Debug.Log("SUMMON Potential: " + pos );
			}
		}

		// Fallback when no open neighbour is free: it tries every neighbour, open or not, then
		// their neighbours, excluding the trap tile. A tile found more than once is added once per
		// find, which raises its chance of being picked.
		if (potentialSpawns.Count == 0)
		{
			v = map.Neighbours(openTile);

			foreach (Point neighbour in v)
			{
				Point pos = Dungeon.Instance.FloorToWorld(towerIndex, floorIndex, new Point(neighbour.X, dungeon.Height - 1 - neighbour.Y));
				if (m_grid.FindObjects(pos).Count == 0)
					potentialSpawns.Add(pos);
			}
			foreach (Point n1 in v)
			{
				var v2 = map.Neighbours(n1);
				foreach (Point n in v2)
				{
					Point pos = Dungeon.Instance.FloorToWorld(towerIndex, floorIndex, new Point(n.X, dungeon.Height - 1 - n.Y));

					if (pos != m_gridTransform.Position && m_grid.FindObjects(pos).Count == 0)
						potentialSpawns.Add(pos);
				}
			}
		}

		Debug.Log("SUMMON Potential: " + potentialSpawns.Count);
		if (potentialSpawns.Count == 0)
			return;

		Point p = RandomEx.FromArray(potentialSpawns);
		// The chosen grid point is used directly as the world x and z for the spawn.
		Vector3 position = new Vector3(p.X, 0.0f, p.Y);

		Debug.Log("SUMMON Position: " + position + " (" + p + ")");
		// The amount of monsters is random
		int count = MyRandom.Range(2, 5);

		// The level-range of the summoned monster, given a trap level and number of monsters we choose the max level.
		List<int> monsterLevels = new List<int>();

		// The level range runs from two below the trap level (at least 1) to one above. For Level
		// 5 that is 3 to 6, passed as Range(3, 7); for Level 1 it is 1 to 2.
		int minLevel = Mathf.Max(1, Level - 2);
		int maxLevel = Level + 1;
		
		for (int i = 0; i < count; i++)
		{
			monsterLevels.Add(MyRandom.Range(minLevel, maxLevel+1));
		}

		Debug.Log("SUMMON : " + monsterLevels.Count + " monsters");
		MessageLog.AddMessage("Trap Sprung, Monsters!", Color.red);

		// Range(0, 4) is cast straight to a Direction to give the group a random facing.
		var direction = (DungeonGenerator.Direction)MyRandom.Range(0, 4);

		dungeon.SpawnMonsterGroup(position, dungeon.DirectionToRotation(direction), monsterLevels);	

		audio.PlayOneShot(SoundSprung, FlowController.SoundVolume);
	}
}
