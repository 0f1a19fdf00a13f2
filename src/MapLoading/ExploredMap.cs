/*
 * Builds a pathfinding view of one dungeon floor that only allows movement through explored tiles.
 * The constructor converts teleporter and closed-door positions from dungeon grid coordinates into
 * this map's coordinate space. It then records teleporter links and blocked door crossings, the
 * latter in both directions. Neighbours applies these rules on top of the floor's own adjacency,
 * and FindPath hands the result to a PathFinder built over this map.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class ExploredMap : ITileMap {
	DungeonGenerator.Map Map;
	/// <summary>
	/// Stored by reference, so points added to the caller's list later also count as explored.
	/// </summary>
	List<Point> ExploredPoints;
	PathFinder PathFinder;

	public Dictionary<Point, Point> TeleporterPoints;
	public Dictionary<Point, Teleporter> Teleporters;
	/// <summary>
	/// The value is unused; only the presence of a key marks a blocked step.
	/// </summary>
	Dictionary<PointPair, bool> ClosedDoors;
	public int Width { get { return Map.Width; } }
	public int Height { get { return Map.Height; } }

	public IEnumerable<Point> TileLocations { get { return this.ExploredPoints; } }

	struct PointPair {
		public Point From;
		public Point To;
	}

	public ExploredMap(int floor, int tower, List<Point> exploredPoints) {
		Map = Dungeon.Instance.GetFloor(tower, floor);
		ExploredPoints = exploredPoints;
		int w = Map.Width;
		int h = Map.Height;

		TeleporterPoints = new Dictionary<Point, Point>();
		Teleporters = new Dictionary<Point, Teleporter>();
		foreach (var teleporter in Dungeon.Instance.GetFloorTransform(tower, floor).GetComponentsInChildren<Teleporter>()) {
			var destination = new Point((int)teleporter.Destination.x, (int)teleporter.Destination.z);
			var position = teleporter.GetComponent<GridTransform>().Position;
			Debug.LogWarning("TELEPORTER " + position + " -> " + destination);
			// Converts to map space by wrapping X by width+1 and flipping Y within this floor's
			// band. For example, w=h=10, floor 1 and position (25,3) give (3,17).
			destination = new Point(destination.X % (w + 1), floor * (h + 1) + (h) - destination.Y - 1);
			position = new Point(position.X % (w + 1), floor * (h + 1) + (h) - position.Y - 1);
			Debug.LogWarning("TELEPORTER " + position + " -> " + destination);
			// Teleporters sharing one converted position overwrite each other, so the last one
			// wins.
			Teleporters[position] = teleporter;
			TeleporterPoints[position] = destination;
		}

		ClosedDoors = new Dictionary<PointPair, bool>();
		foreach (var door in Dungeon.Instance.Doors) {
			// Only closed doors on this exact floor and tower are kept.
			if (door.GetComponent<MovingDoor>().IsOpen) continue;
			if (Dungeon.Instance.GetFloor(door.Position) != Map) continue;
			if (Dungeon.Instance.GetTowerIndex(door.Position) != tower) continue;
			if (Dungeon.Instance.GetFloorIndex(door.Position) != floor) continue;
			Point from = door.Position;
			GridDirection off;
			switch (door.Direction) {
				case GridDirection.East:
				default:
					// The step from the door tile is the door direction rotated one step forward,
					// or for North and South one step back, in GridDirection order modulo 4.
					off = (GridDirection)(((int)door.Direction + 1) % 4);
					break;
				case GridDirection.North:
				case GridDirection.South:
					off = (GridDirection)(((int)door.Direction + 3) % 4);
					break;
			}
			Point to = GridTransform.DirectionToPoint(off) + from;
			from = new Point(from.X % (w + 1), floor * (h + 1) + (h) - from.Y - 1);
			to = new Point(to.X % (w + 1), floor * (h + 1) + (h) - to.Y - 1);
			var p1 = new PointPair { From = from, To = to };
			var p2 = new PointPair { From = to, To = from };
			// Both orderings are stored so the door blocks movement either way.
			ClosedDoors[p1] = true;
			ClosedDoors[p2] = true;
		}
		this.PathFinder = new PathFinder(this);
	}

	public byte GetCost(byte[] costs, Point fromPoint, Point toPoint) {
		// Every step costs the same, so paths minimize step count, and teleporter jumps count as
		// one step.
		return 1;
	}

	public List<Point> DirectNeighbours(Point p) {
		return Map.Neighbours(p);
	}
	public List<Point> Neighbours(Point p) {
		List<Point> neighbours = Map.Neighbours(p);
		// Removes steps that cross a closed door before the teleporter link is added.
		neighbours.RemoveAll(np => ClosedDoors.ContainsKey(new PointPair { From = p, To = np }));
		Point otherSide;
		if (TeleporterPoints.TryGetValue(p, out otherSide)) {
			neighbours.Add(otherSide);
		}
		// Filtering last also drops teleporter destinations that are not yet explored. Contains is
		// a linear scan for each neighbour.
		neighbours.RemoveAll(np => !ExploredPoints.Contains(np));
		return neighbours;
	}

	public WorldPath FindPath(Point from, Point to) {
		// Targets that are unexplored or out of bounds return null without running the path
		// search.
		if (ExploredPoints.Contains(to) && Map.InBounds(to)) {
			return this.PathFinder.GetPath(from, to, null);
		}
		return null;
	}
}
