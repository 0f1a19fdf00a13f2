/*
 * Marks dungeon cells of special kinds, such as entrance, exit, treasure or teleporter, with a
 * location, a second location, an orientation and a quality.
 */
using System;

namespace DungeonGenerator
{
	public enum SpecialCellType
	{
		Entrance,
		Exit,
		Treasure,
		Trap,
		Monster,
		Boss,
		Misc,
		Archway,
		Artifact,
		Teleporter,
	}

	public struct SpecialCell
	{
		public Point Location;
		public Point Location2;
		public Direction Orientation;
		public int Quality;
		public SpecialCellType Type;
	}
}
