/*
 * Finds least-cost routes on a tile grid with Dijkstra's algorithm, storing each tile at index X +
 * Y * Width in flat distance and predecessor arrays. ExtractBest repeatedly takes the cheapest
 * unvisited tile, neighbours and step costs come from the ITileMap, and the route is rebuilt by
 * walking predecessors back from the target. GetPath allocates its arrays on every call. GetPath2
 * reuses member arrays and, on maps at least 127 wide, first walks straight toward a distant
 * target so the search starts no further than 20 from it.
 */
using System;
using System.Collections.Generic;
using System.Collections;


public class PathFinder
{
	private ITileMap m_map;
	/// <summary>
	/// Reused by GetPath2 across calls, together with m_prevs; both are sized from the map on first
	/// use and reset at the start of each search.
	/// </summary>
	private int[] m_distances;
	private int[] m_prevs;
	
	public PathFinder(ITileMap map)
	{
		m_map = map;
	}

	/// <summary>
	/// Row-major flattening: on a map 10 wide, (3, 2) becomes 3 + 2 * 10 = 23; IndexToPoint
	/// reverses it, turning 23 into (23 % 10, 23 / 10) = (3, 2).
	/// </summary>
	private int PointToIndex(Point p)
	{
		return p.X + p.Y * m_map.Width;
	}

	private Point IndexToPoint(int i)
	{
		return new Point(i % m_map.Width, i / m_map.Width);
	}
	
	/// <summary>
	/// Scans the open list for the index with the smallest distance, with ties going to the
	/// earliest entry. It marks that index closed and removes it, so it is never relaxed again.
	/// open must not be empty.
	/// </summary>
	private int ExtractBest(List<int> open, BitArray closed, int[] dist)
	{
		int ind = 0;
		int val1 = open[ind];
		int best = dist[val1];
		
		for (int i = 1; i < open.Count; ++i)
		{
			int val2 = open[i];
			if (best > dist[val2])
			{
				ind = i;
				val1 = val2;
				best = dist[val2];
			}
		}
		
		closed.Set(val1, true);
		open.RemoveAt(ind);
		
		return val1;
	}
	
	/// <summary>
	/// Manhattan distance: (1, 1) to (4, 3) gives 3 + 2 = 5.
	/// </summary>
	public int GetTileDistance(Point from, Point to)
	{
		return Math.Abs(from.X - to.X) + Math.Abs(from.Y - to.Y);
	}
	
	public WorldPath GetPath(Point from, Point to, byte[] costs)
	{
		int indFrom = PointToIndex(from);
		int indTo = PointToIndex(to);
		
		int[] dist = new int[m_map.Width * m_map.Height];
		int[] prev = new int[m_map.Width * m_map.Height];
		
		List<int> open = new List<int>(m_map.Width * m_map.Height);
		BitArray closed = new BitArray(m_map.Width * m_map.Height, false);
		
		// Every tile starts unreached and in the open list; int.MinValue in prev means no
		// predecessor, which ends the walk back when the path is rebuilt.
		for (int i = 0; i < dist.Length; i++)
		{
			dist[i] = int.MaxValue;
			prev[i] = int.MinValue;
			open.Add(i);
		}
		
		dist[indFrom] = 0;
		
		int best = indFrom;
		
		while (open.Count > 0)
		{
			best = ExtractBest(open, closed, dist);
			Point p = IndexToPoint(best);
		
			if (indTo == best)
			{
				break;
			}
		
			// The smallest remaining distance is still infinite, so nothing left is reachable;
			// stopping here also keeps int.MaxValue from being added to below.
			if (dist[best] == int.MaxValue)
			{
				break;
			}
		
			foreach (Point n in m_map.Neighbours(p)) 
			{
				int indNei = PointToIndex(n);
				if (!closed.Get(indNei))
				{
					int newDist = dist[best] + m_map.GetCost(costs, p, n);
					if (newDist < dist[indNei])
					{
						dist[indNei] = newDist;
						prev[indNei] = best;
					}
				}
			}
		}
		
		// best is the target if it was reached; otherwise the search stopped on an unreachable
		// tile and null means there is no path.
		if (dist[best] == int.MaxValue)
		{
			return null;
		}
		
		List<Point> path = new List<Point>();
		
		// Walks predecessors from the target back to the start, whose prev is never set because it
		// is closed first, then reverses the list into start-to-target order.
		int p2 = indTo;
		while (p2 != int.MinValue)
		{
			path.Add(IndexToPoint(p2));
			p2 = prev[p2];
		}
		
		path.Reverse();
		
		return new WorldPath() { Path = path };
	}
	
	public WorldPath GetPath2(Point from, Point to, byte[] costs)
	{
		List<Point> pathHead = new List<Point>();
		if (m_map.Width >= 127)
		{
			int distance = PointEx.Distance(from, to);
			
			// Greedy pre-walk: steps one tile along the axis with the larger gap (X on ties) and
			// records each tile it leaves. From (0, 0) to (50, 10) it moves along X until the
			// distance is within 20, and the search then covers only the rest.
			for (; distance > 20; distance = PointEx.Distance(from, to))
			{
				int deltaX = Math.Abs(to.X - from.X);
				int deltaY = Math.Abs(to.Y - from.Y);
				if (deltaX >= deltaY)
				{
					if (to.X > from.X)
					{
						Point newFrom = new Point(from.X + 1, from.Y);
						pathHead.Add(from);
						from = newFrom;
						continue;
					}
					else if (to.X < from.X)
					{
						Point newFrom = new Point(from.X - 1, from.Y);
						pathHead.Add(from);
						from = newFrom;
						continue;
					}			
				}
				
				if (to.Y > from.Y)
				{
					Point newFrom = new Point(from.X, from.Y + 1);
					pathHead.Add(from);
					from = newFrom;
					continue;
				}
				else if (to.Y < from.Y)
				{
					Point newFrom = new Point(from.X, from.Y - 1);
					pathHead.Add(from);
					from = newFrom;
					continue;
				}			
			}
		}
		
		int indFrom = PointToIndex(from);
		int indTo = PointToIndex(to);
		
		if (m_prevs == null)
		{
			m_prevs = new int[m_map.Width * m_map.Height];
		}
		if (m_distances == null)
		{
			m_distances = new int[m_map.Width * m_map.Height];
		}
		
		int[] dist = m_distances;
		int[] prev = m_prevs;
		
		List<int> open = new List<int>(m_map.Width * m_map.Height);
		BitArray closed = new BitArray(m_map.Width * m_map.Height, false);
		
		for (int i = 0; i < dist.Length; i++)
		{
			dist[i] = int.MaxValue;
			prev[i] = int.MinValue;
			open.Add(i);
		}
		
		dist[indFrom] = 0;
		
		int best = indFrom;
		
		while (open.Count > 0)
		{
			best = ExtractBest(open, closed, dist);
			Point p = IndexToPoint(best);

			if (indTo == best)
			{
				break;
			}

			if (dist[best] == int.MaxValue)
			{
				break;
			}

			foreach (Point n in m_map.Neighbours(p)) 
			{
				int indNei = PointToIndex(n);
				if (!closed.Get(indNei))
				{
					int newDist = dist[best] + m_map.GetCost(costs, p, n);
					if (newDist < dist[indNei])
					{
						dist[indNei] = newDist;
						prev[indNei] = best;
					}
				}
			}
		}

		if (dist[best] == int.MaxValue)
		{
			return null;
		}
		
		List<Point> path = new List<Point>();
		
		int p2 = indTo;
		while (p2 != int.MinValue)
		{
			path.Add(IndexToPoint(p2));
			p2 = prev[p2];
		}

		path.Reverse();
		
		// The walked tiles go before the searched route; the last tile reached is not repeated,
		// because the searched route begins at the updated from.
		path.InsertRange(0, pathHead);
		
		return new WorldPath() { Path = path };
	}
}
