/*
 * Directions listed clockwise, and a wall at a location facing one of them, optionally holding a
 * door.
 */
namespace DungeonGenerator
{
	public enum Direction
	{
		North,
		East,
		South,
		West
	}

	public struct Wall
	{
		public Point Location;
		public Direction Orientation;
		public bool Door;
	}
}
