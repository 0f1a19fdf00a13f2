using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using System.Xml.Serialization;

/// <summary>
/// Efficient 2D byte tile map.
/// </summary>
public class TileMap : ITileMap
{
	/// <summary>
	/// The tiles.
	/// </summary>
	public byte[] Tiles;

	/// <summary>
	/// Width of each isometric tile.
	/// </summary>
	public int TileW = 24;
	
	/// <summary>
	/// Height of each isometric tile.
	/// </summary>
	public int TileH = 26;

	/// <summary>
	/// The first six offsets are for even rows and the next six for odd rows, because odd rows sit
	/// half a tile to the right.
	/// </summary>
	[XmlIgnore]
	private static Point[] NeighbourOffsets = {
		// even
		new Point(-1, -1),
		new Point(-1, 0),
		new Point(-1, 1),
		new Point(0, 1),
		new Point(1, 0),
		new Point(0, -1),
		
		// odd
		new Point(0, -1),
		new Point(-1, 0),
		new Point(0, 1),
		new Point(1, 1),
		new Point(1, 0),
		new Point(1, -1)
	};
	
	public int Width
	{
		get; set;
	}
	
	public int Height
	{
		get; set;
	}
	
	public TileMap()
	{
	}

	/// <summary>
	/// Initializes a new instance of the <see cref="TileMap"/> class.
	/// </summary>
	/// <param name='width'>
	/// Width of the map (number of tiles).
	/// </param>
	/// <param name='height'>
	/// Height of the map (number of tiles).
	/// </param>
	public TileMap(int width, int height)
	{
		Width = width;
		Height = height;
		// Stored row-major at index x + y * Width; for example, Width 10 puts (3,2) at 23.
		Tiles = new byte[Width * Height];
	}
	
	/// <summary>
	/// Sets the specified tile at (x,y)
	/// </summary>
	/// <param name='x'>
	/// The tile X coordinate.
	/// </param>
	/// <param name='y'>
	/// The tile Y coordinate.
	/// </param>
	/// <param name='tile'>
	/// Tile.
	/// </param>
	public void SetTile(int x, int y, byte tile)
	{
		// There is no bounds check, so an X past Width lands in the next row instead of throwing.
		Tiles[x + y * Width] = tile;
	}
	
	/// <summary>
	/// Gets the tile at (x,y).
	/// </summary>
	/// <returns>
	/// The tile.
	/// </returns>
	/// <param name='x'>
	/// X coordinates.
	/// </param>
	/// <param name='y'>
	/// Y coordinates.
	/// </param>
	public byte GetTile(int x, int y)
	{
		return Tiles[x + y * Width];
	}
	
	/// <summary>
	/// Gets the cost of the tile based on the cost array.
	/// </summary>
	/// <returns>
	/// The cost.
	/// </returns>
	/// <param name='costs'>
	/// Array of costs, index starts from 0 to 255. The index represents the tile value.
	/// </param>
	/// <param name='from'>
	/// Starting tile coordinates.
	/// </param>
	/// <param name='to'>
	/// Ending tile coordinates.
	/// </param>
	public byte GetCost(byte[] costs, Point from, Point to)
	{
		// Only the destination tile sets the cost, and costs needs an entry for every tile value
		// present.
		return costs[this[to]];
	}

	/// <summary>
	/// Indexer for setting and getting tiles at (x,y)
	/// </summary>
	/// <param name='x'>
	/// X coordinate.
	/// </param>
	/// <param name='y'>
	/// Y coordinate.
	/// </param>
	public byte this[int x, int y]
	{
		get {
			return GetTile(x, y);
		}
	
		set {
			SetTile(x, y, value);
		}		
	}
	
	/// <summary>
	/// Indexer for setting and getting tiles at point p
	/// </summary>
	/// <param name='p'>
	/// The tile point (x,y).
	/// </param>
	public byte this[Point p]
	{
		get {
			return GetTile(p.X, p.Y);
		}
	
		set {
			SetTile(p.X, p.Y, value);
		}
	}

	[XmlIgnore]
	public IEnumerable<Point> TileLocations
	{
		get {
			// Yields row by row in the same order the tiles are stored.
			for(int y = 0; y < Height; ++y) {
				for(int x = 0; x < Width; ++x) {
					yield return new Point(x, y);
				}
			}
		}
	}
	
	public bool IsPointValid(Point p)
	{
		return p.X >= 0 && p.X < Width && p.Y >= 0 && p.Y < Height;
	}
	
	/// <summary>
	/// Gets the neighbour for the specified point and neighbour id.
	/// </summary>
	/// <returns>
	/// The neighbour's point.
	/// </returns>
	/// <param name='p'>
	/// Starting point.
	/// </param>
	/// <param name='n'>
	/// Neighbour id.
	/// </param>
	public Point GetNeighbour(Point p, int n)
	{
		// n must be 0..5. In C#, a negative odd Y gives -1 here, so Y must be non-negative. For
		// example, Y 3 and n 2 select offset 8, which is (0,1).
		int offsetID = (p.Y % 2) * 6 + n;
		return p + NeighbourOffsets[offsetID];
	}
	
	/// <summary>
	/// Determines if a neighbour id of a point is valid.
	/// </summary>
	/// <returns>
	/// <c>true</c> if the neighbour is valid; else returns <c>false</c>
	/// </returns>
	/// <param name='p'>
	/// The starting point.
	/// </param>
	/// <param name='n'>
	/// The neighbour id.
	/// </param>
	public bool IsNeighbourValid(Point p, int n)
	{
		return IsPointValid(GetNeighbour(p, n));
	}

	/// <summary>
	/// Returns a list of valid point neighbours.
	/// </summary>
	/// <returns>
	/// The <see cref="List"/> of valid neighbours.
	/// </returns>
	/// <param name='p'>
	/// The starting point.
	/// </param>
	public List<Point> Neighbours(Point p)
	{
		List<Point> neighbours = new List<Point>();
	
		for(int n = 0; n < 6; ++n) {
			Point temp = GetNeighbour(p, n);
			if(IsPointValid(temp)) { 
				neighbours.Add(temp);
			}
		}
	
		return neighbours;
	}

	/// <summary>
	/// Determines whether point 'n' is a neighbour of point 'p'
	/// </summary>
	/// <returns>
	/// <c>true</c> if is neighbour; else, <c>false</c>.
	/// </returns>
	/// <param name='p'>
	/// Point 'p'
	/// </param>
	/// <param name='n'>
	/// Point 'n'
	/// </param>
	public bool IsNeighbour(Point p, Point n)
	{
		// Builds a fresh list on every call.
		return Neighbours(p).Contains(n);
	}
	
	/// <summary>
	/// Convert a tile point to a world point
	/// </summary>
	/// <returns>
	/// World point
	/// </returns>
	/// <param name='p'>
	/// Tile point.
	/// </param>
	public Point TileToWorld(Point p)
	{
		return TileToWorld(p.X, p.Y);
	}
	
	/// <summary>
	/// Convert a tile point (x,y) to a world point
	/// </summary>
	/// <returns>
	/// World point.
	/// </returns>
	/// <param name='x'>
	/// Tile x.
	/// </param>
	/// <param name='y'>
	/// Tile y.
	/// </param>
	public Point TileToWorld(int x, int y)
	{
		// Odd rows shift right by half a tile and rows step by half a tile height. With the
		// defaults, (2,3) gives (48 + 12, 39) = (60,39).
		return new Point(
			x * TileW + (y % 2) * TileW / 2,
			y * TileH / 2);
	}
	
	/// <summary>
	/// Converts a tile center to world, using x and y coordinates
	/// </summary>
	/// <returns>
	/// World point.
	/// </returns>
	/// <param name='x'>
	/// Tile x.
	/// </param>
	/// <param name='y'>
	/// Tile y.
	/// </param>
	public Point TileCenterToWorld(int x, int y)
	{
		// With the defaults, (2,3) gives (60 + 12, 39 + 13) = (72,52).
		return TileToWorld(x, y) + new Point(TileW / 2, TileH / 2);
	}
	
	/// <summary>
	/// Converts a tile point to world, using the tile center
	/// </summary>
	/// <returns>
	/// World point.
	/// </returns>
	/// <param name='p'>
	/// Tile point.
	/// </param>
	public Point TileCenterToWorld(Point p)
	{
		return TileCenterToWorld(p.X, p.Y);
	}
	
	/// <summary>
	/// Convert a world point to a tile point
	/// </summary>
	/// <returns>
	/// Tile point.
	/// </returns>
	/// <param name='world'>
	/// World point.
	/// </param>
	public Point WorldToTile(Point world)
	{
		// Finds the even-row cell first, then checks which diamond edge the point lies beyond to
		// move into an odd row. The result is clamped to the map.
		int wW = TileW;
		int wH = TileH;

		int tx = world.X / wW;
		// ty is always even here; for example, world Y 60 with TileH 26 gives 2 * 2 = 4.
		int ty = world.Y / wH * 2;

		int cPosX = tx * wW + wW / 2;
		int cPosY = (ty / 2) * wH + wH / 2;

		int relX = world.X - cPosX;
		// Inverted so that positive means above the cell centre.
		int relY = cPosY - world.Y;

		// Slope of the diamond edges, half height over half width, which is 26 / 24 with the
		// defaults.
		float m = (float)wH / (float)wW;

		if(relX < 0) {
			if(relY > 0) {
				// A negative value means the point lies outside the upper-left edge, so it belongs
				// to the odd row above and to the left.
				float inY = m * relX + wH / 2 - relY;
				if(inY < 0.0f) {
					tx -= 1;
					ty -= 1;

				}
			} else {
				float inY = -m * relX - wH / 2 - relY;
				if(inY > 0.0f) {
					tx -= 1;
					ty += 1;
				}
			}
		} else {
			if(relY > 0) {
				float inY = -m * relX + wH / 2 - relY;
				if(inY < 0.0f) {
					ty -= 1;
				}
			} else {
				float inY = m * relX - wH / 2 - relY;
				if(inY > 0.0f) {
					ty += 1;
				}
			}
		}
		// Points outside the map come back as the nearest edge tile rather than failing.
		Point p = new Point(Math.Max(0, Math.Min(Width - 1, tx)),
		              Math.Max(0, Math.Min(Height - 1, ty)));
	
		return p;
	}

	/// <summary>
	/// Remaps the tile values of the tilemap from one array index to another.
	/// </summary>
	/// <returns>
	/// Remapped tilemap.
	/// </returns>
	/// <param name='map'>
	/// The source tilemap.
	/// </param>
	/// <param name='mapping'>
	/// Mapping array, containing 255 indices.
	/// </param>
	public static TileMap RemapTiles(TileMap map, byte[] mapping)
	{
		// mapping is indexed by tile value, so it must cover every value in use. A new map is
		// returned and the source is left unchanged.
		TileMap mapRemapped = new TileMap(map.Width, map.Height);
		
		for(int y = 0; y < map.Height; ++y) {
			for(int x = 0; x < map.Width; ++x) {
				mapRemapped[x, y] = mapping[map[x, y]];
			}
		}
		
		return mapRemapped;
	}
}
