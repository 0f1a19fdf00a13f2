/*
 * A wall piece at a grid point, given by location and corner index.
 */
namespace DungeonGenerator
{
	public struct CornerWall
	{
		public Point Location;
		public int Corner;
	}
}
