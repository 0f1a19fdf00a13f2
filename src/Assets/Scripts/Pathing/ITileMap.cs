/*
 * Tile map contract for pathing: its size, all tile locations, each tile's neighbours and step
 * costs.
 */
using System.Collections.Generic;

public interface ITileMap
{
	int Width { get; }
	int Height { get; }

	IEnumerable<Point> TileLocations { get; }

	List<Point> Neighbours(Point p);
	byte GetCost(byte[] costs, Point fromPoint, Point toPoint);
}
