using System;
using UnityEngine;

/// <summary>
/// Distances between map tiles, also callable as members of Point.
/// </summary>
public static class PointEx
{
	/// <summary>
	/// Steps between two tiles of the hexagonal world map, whose odd rows are shifted right (see TileMap's neighbours).
	/// </summary>
	public static int Distance(this Point a, Point b)
	{
		// Turns the offset column into an axial one. Subtracting Y & 1 first makes the halving
		// round down for negative rows too. For example, (0, 0) to (1, 1) gives dq 1 and dr 1, so
		// (1 + 1 + 2) / 2 = 2 steps.
		int dq = (b.X - (b.Y - (b.Y & 1)) / 2) - (a.X - (a.Y - (a.Y & 1)) / 2);
		int dr = b.Y - a.Y;
		return (Math.Abs(dq) + Math.Abs(dr) + Math.Abs(dq + dr)) / 2;
	}

	/// <summary>
	/// The square of the straight distance between the two points.
	/// </summary>
	public static int DistanceSqr(this Point a, Point b)
	{
		int dx = b.X - a.X;
		int dy = b.Y - a.Y;
		return dx * dx + dy * dy;
	}

	public static Vector2 ToVector2(this Point p)
	{
		return new Vector2(p.X, p.Y);
	}
}
