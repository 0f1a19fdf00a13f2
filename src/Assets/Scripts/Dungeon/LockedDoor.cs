/*
 * A locked door between two points, with its key location, trigger and an optional wall switch.
 */
namespace DungeonGenerator
{
	public struct LockedDoor
	{
		public Point P0;
		public Point P1;

		public Point Key;
		public int Trigger;

		public bool WallSwitch;
		public Direction WallOrientation;
	}
}
