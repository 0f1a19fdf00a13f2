/*
 * All-pairs shortest paths over a tile map, computed once in the constructor with Floyd–Warshall.
 * Tiles are indexed as X plus Y times map width, and two size-by-size matrices hold each pair's
 * distance and an intermediate tile, where int.MaxValue means unreachable and -1 means no
 * intermediate. Queries read distances, reachability, a sum of reachable distances, or a point
 * path rebuilt recursively from the intermediate matrix. Memory grows with the square of the tile
 * count and setup time with its cube.
 */
using System.Collections.Generic;

public class TilePaths
{
    private ITileMap m_map;
    private int[,] m_dist;      // Distance matrix
    private int[,] m_next;      // Next point on the path
    private byte[] m_transitionCosts;

    public TilePaths( ITileMap map )
    {
        m_map = map;

        // No costs, assume uniform map
        m_transitionCosts = null;
        CalculatePaths();
    }

    public TilePaths( ITileMap map, byte[] costs )
    {
        m_map = map;
        m_transitionCosts = costs;
        CalculatePaths();
    }

    public int ConnectedArea( Point p )
    {
        return ConnectedArea( PointToIndex( p ) );
    }

    /// <summary>
    /// Sums finite distances from p to every tile, itself counting zero and unreachable tiles
    /// adding nothing. Example: two neighbours at cost 1 and one tile beyond at 2 give 1+1+2 = 4.
    /// </summary>
    public int ConnectedArea( int p )
    {
        int tot = 0;
        for ( int i = 0; i < m_map.Width * m_map.Height; i++ )
        {
            int d = m_dist[ p, i ];
            if ( d != int.MaxValue )
                tot += d;
        }

        return tot;
    }

    public int Distance( Point p0, Point p1 )
    {
        return Distance( PointToIndex( p0 ), PointToIndex( p1 ) );
    }

    public int Distance( int p0, int p1 )
    {
        // Returns int.MaxValue for unreachable pairs.
        return m_dist[p0, p1];
    }

    public bool HasPath( Point from, Point to )
    {
        int i = PointToIndex( from );
        int j = PointToIndex( to );
        return ( int.MaxValue != m_dist[i, j] );
    }

    private int PointToIndex( Point p )
    {
        return p.X + p.Y * m_map.Width;
    }

    private Point IndexToPoint( int i )
    {
        return new Point( i % m_map.Width, i / m_map.Width );
    }

    /// <summary>
    /// Splits the route from i to j at its intermediate k and adds the points strictly between them
    /// in order; -1 means the pair is linked directly or is the same tile.
    /// </summary>
    private void BuildPath( List<Point> path, int i, int j )
    {
        int k = m_next[i, j];
        if ( -1 == k )
            return;

        BuildPath( path, i, k );
        path.Add( IndexToPoint( k ) );
        BuildPath( path, k, j );
    }

    public List<Point> GetPath( Point from, Point to )
    {
        if ( HasPath( from, to ) )
        {
            List<Point> path = new List<Point>();
            int i = PointToIndex( from );
            int j = PointToIndex( to );
            // Endpoints are added here because BuildPath emits only interior points; when from
            // equals to, the path holds that point twice.
            path.Add( from );
            BuildPath( path, i, j );
            path.Add( to );
            return path;
        }

        return null;        // Invalid path
    }


    private void CalculatePaths()
    {
        // Initialize matrix with all infinities except self-paths
        int size = m_map.Width * m_map.Height;

        // Completely disconnected so far
        m_dist = new int[ size, size ];
        m_next = new int[ size, size ];

        // Initialize disconnected state
        for ( int i = 0; i < size; i++ )
            for ( int j = 0; j < size; j++ )
            {
                m_dist[ i, j ] = int.MaxValue;
                m_next[ i, j ] = -1;
            }

        // Self path is zero distance
        for ( int i = 0; i < size; i++ )
            m_dist[ i, i ] = 0;

        // Only direct neighbour edges get a cost, and only the p-to-q entry is set, so an edge
        // listed in one direction stays one-way.
        foreach ( Point p in m_map.TileLocations )
            foreach( Point q in m_map.Neighbours(p) )
            {
                int i = p.X + p.Y * m_map.Width;
                int j = q.X + q.Y * m_map.Width;
                m_dist[ i, j ] = m_map.GetCost( m_transitionCosts, p, q );
            }

        // Floyd warshall
        for ( int k = 0; k < size; k++ )
            for ( int i = 0; i < size; i++ )
                for ( int j = 0; j < size; j++ )
                {
                    // The MaxValue checks keep the sum from overflowing into a negative number
                    // that would look shorter.
                    if ( ( int.MaxValue != m_dist[ i, k ] ) && ( int.MaxValue != m_dist[ k , j ] ) && 
                         ( ( m_dist[ i, k ] + m_dist[ k , j ] ) < m_dist[ i, j ] ) )
                    {
                        m_dist[ i , j ] = m_dist[ i, k ] + m_dist[ k , j ];
                        // Recording k lets BuildPath split the route later; a later k overwrites
                        // an earlier one whenever it gives a shorter route.
                        m_next[ i, j ] = k;
                    }
                }
    }
}
