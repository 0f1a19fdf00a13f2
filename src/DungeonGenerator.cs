/*
 * Builds grid dungeons. Each cell stores per-side wall and door flags. Generate first carves a
 * random maze and prunes its dead ends. It then opens some loops, stamps rooms over the corridors
 * and adds doors. Next it builds TilePaths and a MapGraph, which it uses to pick the entrance and
 * exit, to replace some bridging doors with teleporter pairs and to lock doors behind keys.
 * Treasure, traps, monsters, archways and misc items go in by weighted random choice. Shared state
 * is the cell grid, the room list, the locked-door list and the special-cell list, whose first
 * entry is read as the entrance. Reachability depends on that entry and on Paths, so the call
 * order in Generate matters. Wall, corner and cap lists, ASCII printing and two fixed layouts
 * serve rendering and special floors.
 */
using System;
using System.Xml.Serialization;
using System.Collections.Generic;
using System.Text;
using System.Linq;

namespace DungeonGenerator
{
    /// <summary>
    /// The grid of cells behind the dungeon generator. All randomness goes through RNG.Instance, so
    /// a map is repeatable only when the same calls are made after the same seed.
    /// </summary>
    public class Map : ITileMap
    {
        /// <summary>
        /// Bit flags for the four sides. They are tested directly against Cell.Walls and Cell.Doors
        /// in this file, so they must match the bit layout Cell uses.
        /// </summary>
        private const int WallNorth = 1;
        private const int WallEast = 2;
        private const int WallSouth = 4;
        private const int WallWest = 8;
        /// <summary>
        /// All four sides set, value 15. A cell whose Walls equals this is closed on every side and
        /// prints as '#'.
        /// </summary>
        private const int WallAll = WallNorth | WallEast | WallSouth | WallWest;

        /// <summary>
        /// Indexed [x, y], with x in 0..Width-1 and y in 0..Height-1. The indexers below do no
        /// bounds checks, so off-grid points throw.
        /// </summary>
        private readonly Cell[,] m_cells;
        private DungeonObjectDistribution m_objectDistribution;
        private DungeonGenerationSettings m_generationSettings;
        private DungeonMissionSettings m_missionSettings;
        private DungeonFloorSettings m_floorSettings;
        private MapGraph m_graph;
        private TilePaths m_path;

        /// <summary>
        /// Fills every cell with a new Cell and keeps the settings that the Generate pipeline reads
        /// later, such as entranceIsDoor, teleportPercent, hallwayDoorPercent and the object
        /// counts.
        /// </summary>
        public Map(int width, int height, DungeonGenerationSettings settings, DungeonFloorSettings floorSettings, DungeonObjectDistribution distribution)
        {
            this.Width = width;
            this.Height = height;
            m_generationSettings = settings;
            m_floorSettings = floorSettings;
            m_objectDistribution = distribution;

            m_cells = new Cell[width, height];

            for (int y = 0; y < this.Height; y++)
                for (int x = 0; x < this.Width; x++)
                    this[x, y] = new Cell();
        }

        /// <summary>
        /// Leaves the generation, floor and object settings null. Any method that reads them, such
        /// as GetPotentialStartEndPoints or the Place methods, throws a NullReferenceException on a
        /// map built this way.
        /// </summary>
        public Map(int width, int height) {
            this.Width = width;
            this.Height = height;

            m_cells = new Cell[width, height];

            for (int y = 0; y < this.Height; y++)
                for (int x = 0; x < this.Width; x++)
                    this[x, y] = new Cell();
        }


        public Cell this[Point i]
        {
            get { return m_cells[i.X, i.Y]; }
            set { m_cells[i.X, i.Y] = value; }
        }

        public Cell this[int x, int y]
        {
            get { return m_cells[x, y]; }
            set { m_cells[x, y] = value; }
        }

        /// <summary>
        /// Returns a uniform cost of 1 for any move. The costs array and both points are never
        /// consulted.
        /// </summary>
        public byte GetCost(byte[] costs, Point from, Point to)
        {
            return 1;
        }

        /// <summary>
        /// X is compared before Y, so a diagonal pair such as (2,2) to (3,5) gives East. Equal
        /// points fall through to North.
        /// </summary>
        public static Direction GetDirection(Point from, Point to)
        {
            if (from.X < to.X)
                return Direction.East;
            if (from.X > to.X)
                return Direction.West;
            if (from.Y < to.Y)
                return Direction.South;

            return Direction.North;
        }

        /// <summary>
        /// Relies on Direction casting to 0..3 clockwise (North, East, South, West), the same order
        /// as the Directions table. East (1) plus 2 gives 3, West, and West (3) plus 2 wraps to 1,
        /// East.
        /// </summary>
        public static Direction GetOppositeDirection(Direction dir)
        {
            return (Direction)(((int)dir + 2) % 4);
        }

        /// <summary>
        /// Enumerates every cell in row-major order, y outer and x inner. CellLocations below
        /// yields the same sequence.
        /// </summary>
        public IEnumerable<Point> TileLocations
        {
            get
            {
                for (int y = 0; y < Height; y++)
                    for (int x = 0; x < Width; x++)
                        yield return new Point(x, y);
            }
        }

        public int Width
        {
            get;
            private set;
        }

        public int Height
        {
            get;
            private set;
        }


        #region Maze Generation

        /// <summary>
        /// Holds each cell passed to VisitCell, in visit order. AllVisited counts its entries, so
        /// visiting a cell twice would also raise the count.
        /// </summary>
        private List<Point> m_visited = new List<Point>();

        /// <summary>
        /// Marks the cell and records it. This is the only way a location enters the pool that
        /// GetRandomVisitedLocation draws from.
        /// </summary>
        public void VisitCell(Point l)
        {
            this[l].Visited = true;
            m_visited.Add(l);
        }

        /// <summary>
        /// Compares the visit count with the cell count. It is true once as many visits as cells
        /// have been recorded.
        /// </summary>
        public bool AllVisited
        {
            get { return m_visited.Count == Width * Height; }
        }

        /// <summary>
        /// The offset for each Direction value: index 0 moves up (y - 1), 1 right, 2 down and 3
        /// left.
        /// </summary>
        private Point[] Directions = new Point[]{
            new Point(0,-1),
            new Point(1,0),
            new Point(0, 1),
            new Point(-1, 0)
        };

        /// <summary>
        /// Adds the offset for dir without a bounds check. The result may lie off the grid, so
        /// callers test it with InBounds or IsValidDirection.
        /// </summary>
        public Point MoveTo(Point l, Direction dir)
        {
            return l.GetOffset(Directions[(int)dir]);
        }

        public bool InBounds(Point l)
        {
            if (l.X < 0 || l.X >= Width
                || l.Y < 0 || l.Y >= Height)
                return false;
            return true;
        }

        /// <summary>
        /// Indexes the neighbour directly, so the caller must first make sure the step stays on the
        /// grid. Generate does this through the short-circuit || in its loop condition.
        /// </summary>
        public bool IsVisitedDirection(Point l, Direction dir)
        {
            return this[MoveTo(l, dir)].Visited;
        }

        /// <summary>
        /// False for an off-grid starting point. Otherwise true only when one step in dir stays
        /// inside the map, so (0, y) cannot go West and (x, Height-1) cannot go South.
        /// </summary>
        public bool IsValidDirection(Point l, Direction dir)
        {
            if (!InBounds(l))
                return false;
            switch (dir)
            {
                case Direction.North:
                    return l.Y > 0;
                case Direction.South:
                    return l.Y < Height - 1;

                case Direction.East:
                    return l.X < Width - 1;
                case Direction.West:
                    return l.X > 0;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Collects neighbours reachable in one step: the side has no wall, or the wall carries a
        /// door. Only the flag on p's side is read, so it depends on the two cells' flags agreeing.
        /// </summary>
        public List<Point> Neighbours(Point p)
        {
            var n = new List<Point>();

            for (int i = 0; i < 4; i++)
            {
                Direction dir = (Direction)i;

                Point ni = MoveTo(p, dir);
                if (InBounds(ni))
                {
                    Cell c = this[p];
                    if (!c.HasWall(dir) || c.HasDoor(dir))
                        n.Add(ni);
                }
            }

            return n;
        }

        /// <summary>
        /// Like Neighbours but without the door exception. A doorway, which always also sets a wall
        /// here, blocks movement.
        /// </summary>
        public List<Point> OpenNeighbours(Point p)
        {
            var n = new List<Point>();

            for (int i = 0; i < 4; i++)
            {
                Direction dir = (Direction)i;

                Point ni = MoveTo(p, dir);
                if (InBounds(ni))
                {
                    Cell c = this[p];
                    if (!c.HasWall(dir))
                        n.Add(ni);
                }
            }

            return n;
        }

        #endregion

        #region Improvements

        /**
         * Choose a random location on the map, mark it as visited
         * and return it
         */
        public Point VisitRandomLocation()
        {
            var l = new Point(RNG.Instance.Next(Width), RNG.Instance.Next(Height));
            VisitCell(l);
            return l;
        }

        /// <summary>
        /// Needs at least one visited cell, or there is nothing to index.
        /// </summary>
        public Point GetRandomVisitedLocation()
        {
            int index = RNG.Instance.Next(m_visited.Count);
            return m_visited[index];
        }

        /**
         * Find all dead end cells and close their open side,
         * pruning the length of a path
         */
        public void MakeSparse()
        {
            // DeadEnds is evaluated lazily while walls change. A cell that becomes a dead end
            // after its neighbour is sealed is still caught in this pass if it lies later in
            // row-major order. Cells earlier in that order wait for the next pass, which is why
            // Generate repeats this call sparseness times.
            foreach (var l in DeadEnds)
            {
                int deadEndDir = this[l].GetDeadEnd();
                if (deadEndDir != -1)
                    DeleteCorridor(l, (Direction)deadEndDir);
            }
        }

        /// <summary>
        /// Clears the wall on both sides of the shared edge so the two cells stay symmetric, then
        /// returns the neighbour. The caller must ensure the step stays on the grid.
        /// </summary>
        public Point CreateCorridor(Point loc, Direction dir)
        {
            var newLoc = MoveTo(loc, dir);

            switch (dir)
            {
                case Direction.North:
                    this[loc].ClearWall(Direction.North);
                    this[newLoc].ClearWall(Direction.South);
                    break;
                case Direction.South:
                    this[loc].ClearWall(Direction.South);
                    this[newLoc].ClearWall(Direction.North);
                    break;
                case Direction.East:
                    this[loc].ClearWall(Direction.East);
                    this[newLoc].ClearWall(Direction.West);
                    break;
                case Direction.West:
                    this[loc].ClearWall(Direction.West);
                    this[newLoc].ClearWall(Direction.East);
                    break;
            }
            return newLoc;
        }

        /// <summary>
        /// Mirror of CreateCorridor. It sets the wall on both sides of the edge and returns the
        /// neighbour, again with no bounds check.
        /// </summary>
        public Point DeleteCorridor(Point loc, Direction dir)
        {
            var newLoc = MoveTo(loc, dir);

            switch (dir)
            {
                case Direction.North:
                    this[loc].SetWall(Direction.North);
                    this[newLoc].SetWall(Direction.South);
                    break;
                case Direction.South:
                    this[loc].SetWall(Direction.South);
                    this[newLoc].SetWall(Direction.North);
                    break;
                case Direction.East:
                    this[loc].SetWall(Direction.East);
                    this[newLoc].SetWall(Direction.West);
                    break;
                case Direction.West:
                    this[loc].SetWall(Direction.West);
                    this[newLoc].SetWall(Direction.East);
                    break;
            }
            return newLoc;
        }

        public IEnumerable<Point> CellLocations
        {
            get
            {
                for (int y = 0; y < Height; y++)
                    for (int x = 0; x < Width; x++)
                        yield return new Point(x, y);
            }
        }

        /// <summary>
        /// Filters cells by IsPointReachable, so it needs Paths and an entrance at SpecialCells[0]
        /// before it is enumerated.
        /// </summary>
        public IEnumerable<Point> ReachableLocations
        {
            get
            {
                for (int y = 0; y < Height; y++)
                    for (int x = 0; x < Width; x++)
                    {
                        Point p = new Point(x, y);
                        if (IsPointReachable(p))
                            yield return p;
                    }
            }
        }


        /// <summary>
        /// Skips the outer ring of cells. A map narrower or shorter than 3 yields nothing.
        /// </summary>
        public IEnumerable<Point> InternalCellLocations
        {
            get
            {
                for (int y = 1; y < Height - 1; y++)
                    for (int x = 1; x < Width - 1; x++)
                        yield return new Point(x, y);
            }
        }

        /// <summary>
        /// Evaluated lazily on each pass. Each cell's IsDeadEnd is read at the moment it is
        /// reached, not once up front.
        /// </summary>
        public IEnumerable<Point> DeadEnds
        {
            get
            {
                for (int y = 0; y < Height; y++)
                    for (int x = 0; x < Width; x++)
                        if (this[x, y].IsDeadEnd)
                            yield return new Point(x, y);
            }
        }

        public IEnumerable<Point> Corridors
        {
            get
            {
                for (int y = 0; y < Height; y++)
                    for (int x = 0; x < Width; x++)
                        if (this[x, y].IsCorridor)
                            yield return new Point(x, y);
            }
        }

        /// <summary>
        /// Returns false at the map edge instead of stepping off the grid. Otherwise it reports
        /// whether the neighbour in dir is a corridor cell.
        /// </summary>
        public bool IsAdjacentCorridor(Point loc, Direction dir)
        {
            if (!IsValidDirection(loc, dir))
                return false;
            return this[MoveTo(loc, dir)].IsCorridor;
        }

        private List<Room> m_rooms = new List<Room>();
        public List<Room> Rooms
        {
            get
            {
                return m_rooms;
            }
        }

        /// <summary>
        /// Stamps the room's wall layout onto the grid at loc, with the room's cell (0,0) at loc.
        /// It then adjusts each neighbour's facing wall to match and adds the room to m_rooms. The
        /// room must fit, because the indexers do not check bounds.
        /// </summary>
        public void PlaceRoom(Point loc, Room room)
        {
            room.Location = loc;

            for (int y = 0; y < room.Height; y++)
            {
                for (int x = 0; x < room.Width; x++)
                {
                    Point rl = new Point(x, y);
                    Point l = loc.GetOffset(rl);

                    // Copies the room template's wall mask into the map cell, replacing whatever
                    // corridor walls were there.
                    this[l].Walls = room[rl].Walls;

                    // On the room's top row, the cell above is outside the room and gets a wall
                    // facing it. Inside the room, the neighbour's facing wall is cleared. The same
                    // rule is applied below for the bottom, west and east sides.
                    if (y == 0)
                    {
                        if (IsValidDirection(l, Direction.North))
                            this[MoveTo(l, Direction.North)].SetWall(Direction.South);
                    }
                    else
                    {
                        if (IsValidDirection(l, Direction.North))
                            this[MoveTo(l, Direction.North)].ClearWall(Direction.South);
                    }
                    if (y == room.Height - 1)
                    {
                        if (IsValidDirection(l, Direction.South))
                            this[MoveTo(l, Direction.South)].SetWall(Direction.North);
                    }
                    else
                    {
                        if (IsValidDirection(l, Direction.South))
                            this[MoveTo(l, Direction.South)].ClearWall(Direction.North);
                    }

                    if (x == 0)
                    {
                        if (IsValidDirection(l, Direction.West))
                            this[MoveTo(l, Direction.West)].SetWall(Direction.East);
                    }
                    else
                    {
                        if (IsValidDirection(l, Direction.West))
                            this[MoveTo(l, Direction.West)].ClearWall(Direction.East);
                    }
                    if (x == room.Width - 1)
                    {
                        if (IsValidDirection(l, Direction.East))
                            this[MoveTo(l, Direction.East)].SetWall(Direction.West);
                    }
                    else
                    {
                        if (IsValidDirection(l, Direction.East))
                            this[MoveTo(l, Direction.East)].ClearWall(Direction.West);
                    }
                }
            }

            m_rooms.Add(room);
        }

        /// <summary>
        /// Lower scores are better. A room that would cross the right or bottom edge scores
        /// int.MaxValue, so PlaceRooms never chooses it. For example, a 1x1 room on a corridor cell
        /// with corridors north and south scores 1 + 1 + 3 = 5.
        /// </summary>
        public int ScoreRoom(Point loc, Room room, bool apart)
        {
            if (loc.X + room.Width > this.Width || loc.Y + room.Height > this.Height)
                return int.MaxValue;

            // With apart set, the candidate location is stored on the room before the overlap
            // test, so Room.Overlaps measures overlap at loc.
            if (apart)
                room.Location = loc;

            int score = 0;

            for (int y = 0; y < room.Height; y++)
            {
                for (int x = 0; x < room.Width; x++)
                {
                    Point l = loc.GetOffset(x, y);

                    if (IsAdjacentCorridor(l, Direction.North))
                        score++;

                    if (IsAdjacentCorridor(l, Direction.East))
                        score++;

                    if (IsAdjacentCorridor(l, Direction.South))
                        score++;

                    if (IsAdjacentCorridor(l, Direction.West))
                        score++;

                    if (this[l].IsCorridor)
                        score += 3;

                    // Runs once per room cell. An overlapping room therefore adds 100 times the
                    // candidate's area, which outweighs the corridor terms.
                    foreach (var r in m_rooms)
                    {
                        if (Room.Overlaps(room, r))
                            score += 100;
                    }
                }
            }

            return score;
        }


        /// <summary>
        /// For each dead end, with probability removalChance, carves a corridor out of it and keeps
        /// carving while the reached cell is still a dead end. This joins the dead end onto the
        /// maze and creates loops.
        /// </summary>
        public void RemoveDeadEnds(double removalChance)
        {
            foreach (Point l in this.DeadEnds)
            {
                if (RNG.Instance.NextDouble() <= removalChance)
                {
                    var dir = (Direction)this[l].GetDeadEnd();
                    // The chooser starts from the dead end's open direction and is advanced once.
                    // The first carving attempt therefore uses whatever direction DirectionChooser
                    // gives next, not the already-open side.
                    var dirChooser = new DirectionChooser(dir, 0);

                    dirChooser.GetNextDirection();

                    dir = dirChooser.Direction;

                    Point loc = l;

                    // dir carries over between steps. It changes only when the step in that
                    // direction would leave the map.
                    do
                    {
                        bool fail = false;

                        while(!IsValidDirection(loc, dir)) {
                            if (dirChooser.GetNextDirection()) {
                                dir = dirChooser.Direction;
                            } else {
                                fail = true;
                                break;
                            }
                        }

                        // Every direction the chooser could offer leads off the grid, so this dead
                        // end is left as it is.
                        if (fail)
                            break;

                        loc = CreateCorridor(loc, dir);

                    } while (this[loc].IsDeadEnd);
                }
            }
        }

        /// <summary>
        /// For each room, tries every corridor cell as its top-left corner and places it at the
        /// first lowest-scoring spot. Ties keep the earlier row-major location because the
        /// comparison is strict.
        /// </summary>
        public void PlaceRooms(int numRooms, int minW, int maxW, int minH, int maxH, float minWidthHeightRatio, bool apart)
        {
            for (int i = 0; i < numRooms; i++)
            {
                int w = RNG.Instance.Next(minW, maxW + 1);
                int h = RNG.Instance.Next(minH, maxH + 1);

                var room = new Room(w, h);

                int lowestScore = int.MaxValue;
                Point? lowestPoint = null;

                // Only corridor cells are tried as corners. The Corridors enumeration finishes
                // before PlaceRoom edits the grid.
                foreach (Point loc in Corridors)
                {
                    int score = ScoreRoom(loc, room, apart);
                    if (score < lowestScore)
                    {
                        lowestScore = score;
                        lowestPoint = loc;
                    }
                }

                // Stays null when every candidate scored int.MaxValue, meaning the room fits
                // nowhere. That room is skipped and the loop goes on.
                if (lowestPoint != null)
                {
                    PlaceRoom((Point)lowestPoint, room);
                }
            }
        }

        /// <summary>
        /// Gives each room at most one door per side, placed on a border cell that faces a corridor
        /// cell outside.
        /// </summary>
        public void PlaceDoors()
        {
            foreach (Room r in m_rooms)
            {
                // Four candidate lists indexed by the integer value of Direction, which is the
                // same indexing GetOppositeDirection and MoveTo rely on.
                var adj = new List<Point>[] {
                        new List<Point>(), new List<Point>(), 
                        new List<Point>(), new List<Point>()
                    };

                for (int y = 0; y < r.Height; y++)
                {
                    for (int x = 0; x < r.Width; x++)
                    {
                        var rel = new Point(x, y);
                        var loc = rel.GetOffset(r.Location);
                        if (rel.X == 0 && IsAdjacentCorridor(loc, Direction.West))
                            adj[(int)Direction.West].Add(loc);

                        if (rel.X == r.Width - 1 && IsAdjacentCorridor(loc, Direction.East))
                            adj[(int)Direction.East].Add(loc);

                        if (rel.Y == 0 && IsAdjacentCorridor(loc, Direction.North))
                            adj[(int)Direction.North].Add(loc);

                        if (rel.Y == r.Height - 1 && IsAdjacentCorridor(loc, Direction.South))
                            adj[(int)Direction.South].Add(loc);
                    }
                }

                for (int i = 0; i < 4; i++)
                {
                    var a = adj[i];

                    if (a.Count > 0)
                    {
                        var dir = (Direction)i;
                        var op = GetOppositeDirection((Direction)i);

                        // One random candidate per side is tried. If that cell has no wall on this
                        // side, no door is added on this side, even when another candidate had
                        // one.
                        var l = a[RNG.Instance.Next(0, a.Count)];

                        // A door is set only where a wall already exists, and it is mirrored on
                        // the neighbour. This keeps the rule that a door implies a wall, which
                        // Validate checks.
                        if (this[l].HasWall(dir))
                        {
                            this[l].SetDoor(dir);
                            this[MoveTo(l, dir)].SetDoor(op);
                        }
                    }
                }
            }
        }

        #endregion

        #region Debug

        /// <summary>
        /// Throws a plain Exception on failure. Validate relies on this to stop generation at the
        /// first broken rule.
        /// </summary>
        public void Assert(bool test)
        {
            if (!test)
                throw new Exception();
        }

        /// <summary>
        /// Checks cells from (1,1) up to Width-3 and Height-3. Across each edge, wall and door
        /// flags must agree on both sides, and a door must sit on a wall. Callers in this file
        /// ignore the return value; a failure surfaces as the exception from Assert.
        /// </summary>
        public bool Validate()
        {
            for (int y = 1; y < Height - 2; y++)
                for (int x = 1; x < Width - 2; x++)
                    for (int i = 0; i < 4; i++)
                    {
                        Direction dir = (Direction)i;
                        Direction opdir = GetOppositeDirection((Direction)i);

                        Point c = new Point(x, y);
                        Point n = MoveTo(c, dir);

                        Assert(this[c].HasWall(dir) == this[n].HasWall(opdir));
                        Assert(this[c].HasDoor(dir) == this[n].HasDoor(opdir));
                        Assert(!this[c].HasDoor(dir) || (this[c].HasDoor(dir) == this[c].HasWall(dir)));
                    }

            return false;
        }

        public override string ToString()
        {
            return ToStringMarked(null, null);
        }

        /// <summary>
        /// Draws each cell as a 3x3 block of characters. The centre shows a marker, or '#' for a
        /// fully walled cell. The border characters show the walls on their side, with each corner
        /// drawn if either of its two walls exists. For example, a cell with Walls = North|West
        /// prints "###" on top, then "#" and two spaces, then "#" and two spaces.
        /// </summary>
        public string ToStringMarked(List<Point> markedCells, List<char> markedSymbol)
        {
            var sb = new StringBuilder();


            for (int y = 0; y < this.Height * 3; y++)
            {
                for (int x = 0; x < this.Width * 3; x++)
                {

                    int yy = y / 3;
                    int xx = x / 3;
                    var c = this[xx, yy];
                    // Only the centre character of the 3x3 block, row 1 and column 1, takes a
                    // marker or the filled-cell symbol.
                    int middle = (x % 3) == 1 && (y % 3) == 1 ? WallAll : 0;
                    int row = y % 3;
                    int col = x % 3;
                    int b = (row == 0) ? WallNorth : 0;
                    int r = (col == 2) ? WallEast : 0;
                    int bo = (row == 2) ? WallSouth : 0;
                    int l = (col == 0) ? WallWest : 0;
                    // The side flags that this character position can show: one side on an edge,
                    // two at a corner, none at the centre.
                    int e = b | r | bo | l;
                    // 'D' may appear only at the four edge midpoints, never at corners. A door
                    // therefore shows as one 'D' flanked by '#'.
                    bool allowDoor = ((col == 1 && row == 0) || (col == 2 && row == 1) || (col == 1 && row == 2) || (col == 0 && row == 1));
                    if (middle != 0)
                    {
                        int pos = -1;
                        // The first entry in markedCells for this location wins. Its symbol is
                        // taken from the same index in markedSymbol, so the two lists must line
                        // up.
                        if (markedCells != null)
                            pos = markedCells.IndexOf(new Point(xx, yy));
                        if (pos != -1)
                        {
                            sb.Append(markedSymbol[pos]);
                        }
                        else if (c.Walls == WallAll)
                            sb.Append('#');
                        else
                            sb.Append(' ');
                    }
                    else if (e != 0)
                    {
                        if ((c.Walls & e) != 0)
                        {
                            if (((c.Doors & e) != 0) && allowDoor)
                                sb.Append('D');
                            else
                                sb.Append('#');
                        }
                        else
                            sb.Append(' ');
                    }
                    else
                        sb.Append(' ');
                }
                sb.AppendLine();
            }

            sb.AppendLine();
            return sb.ToString();
        }

        public void PrintSimple()
        {
            Console.WriteLine(this.ToString());
        }

        /// <summary>
        /// Turns each special cell into a one-character marker by type and prints the map. Types
        /// without their own symbol, including the default, use '*'.
        /// </summary>
        public void Print()
        {
            List<Point> markedCells = new List<Point>();
            List<char> markedSymbol = new List<char>();
            foreach (SpecialCell sc in m_special)
            {
                markedCells.Add(sc.Location);
                switch (sc.Type)
                {
                    case SpecialCellType.Entrance:
                        markedSymbol.Add('*');
                        break;
                    case SpecialCellType.Exit:
                        markedSymbol.Add('X');
                        break;
                    case SpecialCellType.Monster:
                        markedSymbol.Add('M');
                        break;
                    case SpecialCellType.Trap:
                        markedSymbol.Add('t');
                        break;
                    case SpecialCellType.Treasure:
                        markedSymbol.Add('g');
                        break;
                    default:
                        markedSymbol.Add('*');
                        break;
                }
            }

            Console.WriteLine(this.ToStringMarked(markedCells, markedSymbol));
        }

        #endregion

        #region Object Placement

        /// <summary>
        /// Adds a wall record only if the cell actually has that wall, and copies whether it
        /// carries a door.
        /// </summary>
        private void AddWall(List<Wall> walls, Point loc, Direction dir)
        {
            Cell c = this[loc];
            if (c.HasWall(dir))
            {
                Wall n = new Wall
                {
                    Location = loc,
                    Orientation = dir,
                    Door = c.HasDoor(dir),
                };
                walls.Add(n);
            }
        }

        /// <summary>
        /// Reports inside corners. A cell has both walls of a corner, while its diagonal neighbour
        /// across that corner has neither of the two walls facing it. Corner index i is 0 for the
        /// (-1,-1) diagonal, 1 for (-1,1), 2 for (1,-1) and 3 for (1,1).
        /// </summary>
        public List<CornerWall> GetCorners()
        {
            var corners = new List<CornerWall>();
            foreach (var loc in this.CellLocations)
            {
                Cell c = this[loc];
                var corner = new Point[]{loc + new Point(-1, -1),
                    loc + new Point(-1, 1),
                    loc + new Point(1, -1),
                    loc + new Point(1, 1),
                };
                var corDir = new int[]{
                    WallNorth | WallWest,
                    WallSouth | WallWest,
                    WallNorth | WallEast,
                    WallSouth | WallEast
                };

                for (int i = 0; i < 4; i++)
                {
                    if (InBounds(corner[i]))
                    {
                        if (corDir[i] == (c.Walls & corDir[i]))
                        {
                            // XOR with WallAll gives the two other sides. For the North|West
                            // corner that is South|East, the sides of the up-left diagonal that
                            // touch this corner.
                            int opDir = corDir[i] ^ WallAll;
                            try
                            {
                                Cell n = this[corner[i]];
                                if ((n.Walls & opDir) == 0)
                                {
                                    corners.Add(new CornerWall
                                    {
                                        Location = loc,
                                        Corner = i
                                    });
                                }
                            }
                            catch (Exception e)
                            {
                                throw (e);
                            }
                        }
                    }
                }
            }
            return corners;
        }

        /// <summary>
        /// Same rule GetWalls uses to decide whether to emit a cell's north and west walls: the
        /// cell itself, or the cell across one of those walls, is reachable from the entrance.
        /// </summary>
        private bool ReachableCell(Point p)
        {
            Point l = p;
            bool reachable = false;
            if (IsPointReachable(l))
                reachable = true;
            else
            {
                Point n = MoveTo(l, Direction.North);
                if (InBounds(n) && IsPointReachable(n))
                    reachable = true;

                Point w = MoveTo(l, Direction.West);
                if (InBounds(w) && IsPointReachable(w))
                    reachable = true;
            }

            return reachable;
        }

        /// <summary>
        /// Finds the free ends of wall runs along each cell's north and east walls. At each end of
        /// such a wall, the cell has no perpendicular wall. The diagonal cell must also lack both
        /// walls that meet that point, one continuing the run and one perpendicular to it. The
        /// corner index stored comes from the fixed corner table for that end.
        /// </summary>
        public List<CornerWall> GetCaps()
        {
            List<CornerWall> caps = new List<CornerWall>();

            foreach (Point loc in CellLocations)
            {
                Cell c = this[loc];

                Point[][] corners = new Point[][]{
                    new Point[]{
                        loc + new Point(-1, -1),
                        loc + new Point(1, -1)
                    },
                    new Point[]
                    {
                        loc + new Point(1, -1),
                        loc + new Point(1, 1)
                    }
                };

                int[] dir = new int[]{
                        WallNorth,
                        WallEast
                    };
                int[][] cornerDir = new int[][]{
                        new int[]{
                            WallWest,
                            WallEast
                        },
                        new int[]{
                            WallNorth,
                            WallSouth
                        }
                    };

                int[][] corner = new int[][]{
                        new int[]
                        {
                            3,
                            1
                        },
                        new int[]{
                            0,
                            2
                        }
                    };

                int[][] oppDir = new int[][]{
                        new int[]{
                            WallEast | WallSouth,
                            WallSouth | WallWest

                        },
                        new int[]{
                            WallSouth | WallWest,
                            WallNorth | WallWest
                        }
                    };


                for (int i = 0; i < 2; i++)
                {
                    // i = 0 looks at the north wall, whose ends lie toward the up-left and
                    // up-right diagonals. i = 1 looks at the east wall, whose ends lie toward the
                    // up-right and down-right diagonals.
                    if ((c.Walls & dir[i]) != 0)
                    {
                        for (int j = 0; j < 2; j++)
                        {
                            if (InBounds(corners[i][j]))
                            {
                                Cell n = this[corners[i][j]];
                                if ((c.Walls & cornerDir[i][j]) == 0 &&
                                    (n.Walls & oppDir[i][j]) == 0)
                                {
                                    caps.Add(new CornerWall
                                    {
                                        Location = loc,
                                        Corner = corner[i][j]
                                    });
                                }
                            }
                        }
                    }
                }

            }

            return caps;
        }

        public List<Point> GetClutterLocations()
        {
            return GetEmptyLocations();
        }

        /// <summary>
        /// Builds wall records for reachable space without duplicates. Each cell emits only its own
        /// north and west walls, and the far east and south borders are added separately as records
        /// just off the grid. On floor 0 the entrance wall is left out, so it needs SpecialCells[0]
        /// to exist.
        /// </summary>
        public List<Wall> GetWalls(int floor)
        {
            // Clears the entrance cell's wall in its orientation, and the mirrored wall if the
            // neighbour is on the grid, so the loop below emits no wall there. The same wall is
            // set again at the end.
            if (floor == 0)
            {
                var sc = SpecialCells[0];
                Cell c = this[sc.Location];
                c.ClearWall(sc.Orientation);
                if (IsValidDirection(sc.Location, sc.Orientation))
                {
                    Point n = MoveTo(sc.Location, sc.Orientation);
                    this[n].ClearWall(GetOppositeDirection(sc.Orientation));
                }
            }

            var walls = new List<Wall>();
            for (int y = 0; y < Height; y++)
            {
                for (int x = 0; x < Width; x++)
                {
                    var l = new Point(x, y);

                    // A wall is emitted if either cell beside it is reachable. The reachable cell
                    // emits its own north and west walls, and an unreachable cell emits one only
                    // when the cell across it is reachable.
                    if (IsPointReachable(l))
                    {
                        AddWall(walls, l, Direction.North);
                        AddWall(walls, l, Direction.West);
                    }
                    else
                    {
                        Point n = MoveTo(l, Direction.North);
                        if (InBounds(n) && IsPointReachable(n))
                            AddWall(walls, l, Direction.North);

                        Point w = MoveTo(l, Direction.West);
                        if (InBounds(w) && IsPointReachable(w))
                            AddWall(walls, l, Direction.West);
                    }
                }
            }

            // Right border: for each reachable cell in the last column, a record at x = Width
            // facing West. These points are only record locations and are never used to index the
            // grid.
            for (int y = 0; y < Height; y++)
            {
                Point l = new Point(Width, y);
                Point p = new Point(Width - 1, y);
                if (IsPointReachable(p))
                    walls.Add(new Wall { Location = l, Orientation = Direction.West });
            }

            // Bottom border: for each reachable cell in the last row, a record at y = Height.
            // Orientation is left unset on these entries.
            for (int x = 0; x < Width; x++)
            {
                Point l = new Point(x, Height);
                Point p = new Point(x, Height - 1);
                if (IsPointReachable(p))
                    walls.Add(new Wall { Location = l });
            }

            // When the entrance opens outward through the right or bottom edge, the matching
            // border record is found by location and removed. The entrance wall is then restored
            // on the grid, so the map itself is unchanged after the call.
            if (floor == 0)
            {
                var sc = SpecialCells[0];
                Cell c = this[sc.Location];
                bool rightEdge = (sc.Location.X == Width - 1) && sc.Orientation == Direction.East;
                bool bottomEdge = (sc.Location.Y == Height - 1) && sc.Orientation == Direction.South;
                if (rightEdge || bottomEdge)
                {
                    var loc = sc.Location;
                    if (sc.Location.X == Width - 1)
                        loc.X = Width;
                    else if (sc.Location.Y == Height - 1)
                        loc.Y = Height;

                    int index = walls.FindIndex(wall => wall.Location == loc);
                    walls.RemoveAt(index);
                }

                c.SetWall(sc.Orientation);
                if (IsValidDirection(sc.Location, sc.Orientation))
                {
                    Point n = MoveTo(sc.Location, sc.Orientation);
                    this[n].SetWall(GetOppositeDirection(sc.Orientation));
                }
            }

            return walls;
        }

        /// <summary>
        /// Checks directions in North, East, South, West order. It returns true for the first
        /// on-grid neighbour that is solid. At the first direction that leaves the map, it returns
        /// whether the cell itself is not fully walled, and later directions are not checked. On
        /// the top row, for example, only that test is made.
        /// </summary>
        public bool HasSolidNeighbour(Point p)
        {
            for (int i = 0; i < 4; i++)
            {
                Point n = MoveTo(p, (Direction)i);
                if (InBounds(n))
                {
                    if (this[n].IsSolid)
                        return true;
                }
                else
                {
                    return !(this[p].Walls == WallAll);
                }
            }
            return false;
        }

        /// <summary>
        /// Returns the first direction whose neighbour is solid or off the map, or North if none
        /// is. CreateStartPoint uses this to face a door entrance toward solid rock or the outside.
        /// </summary>
        public Direction GetSolidNeighbour(Point p)
        {
            for (int i = 0; i < 4; i++)
            {
                Point n = MoveTo(p, (Direction)i);
                if ((InBounds(n) && this[n].IsSolid) || !InBounds(n))
                    return (Direction)i;
            }

            return Direction.North;
        }

        /// <summary>
        /// Candidates for the entrance and exit are dead ends plus cells inside rooms. With
        /// entranceIsDoor, each also needs a solid neighbour. A room cell must additionally have at
        /// least one wall that is not a door.
        /// </summary>
        private List<Point> GetPotentialStartEndPoints()
        {
            var l = new List<Point>();
            foreach (var L in this.CellLocations)
            {
                if (this[L].IsDeadEnd)
                {
                    if (m_floorSettings.entranceIsDoor)
                    {
                        if (HasSolidNeighbour(L))
                            l.Add(L);
                    }
                    else
                        l.Add(L);
                }
                else
                {
                    foreach (var r in m_rooms)
                    {
                        if (r.Contains(L))
                        {
                            if (m_floorSettings.entranceIsDoor)
                            {
                                if (this[L].Walls != 0 && (this[L].Doors & this[L].Walls) != this[L].Walls && HasSolidNeighbour(L))
                                {
                                    l.Add(L);
                                    // Stops the room loop so that a cell lying inside several
                                    // rooms is listed only once.
                                    break;
                                }
                            }
                            else
                            {
                                l.Add(L);
                            }
                        }
                    }
                }
            }
            l.Sort();
            return l;
        }

        /// <summary>
        /// The first entry is treated as the entrance by IsPointReachable, DistanceToEntrance,
        /// GetWalls and LockDoors. ChooseStartEnd must add the start before anything else is added.
        /// </summary>
        private List<SpecialCell> m_special = new List<SpecialCell>();
        public List<SpecialCell> SpecialCells
        {
            get
            {
                return m_special;
            }
        }

        /// <summary>
        /// Adds the entrance with the default type. Its facing is random unless entranceIsDoor is
        /// set, in which case it faces a solid neighbour or the map edge.
        /// </summary>
        private void CreateStartPoint(Point start)
        {
            var dir = (Direction)RNG.Instance.Next(0, 4);
            if (m_floorSettings.entranceIsDoor)
                dir = GetSolidNeighbour(start);
            m_special.Add(new SpecialCell
            {
                Location = start,
                Orientation = dir
            });
        }

        /// <summary>
        /// Uses a fixed start. If that cell is solid, it falls back to the random overload. Paths
        /// must already exist, because exit distances come from m_path.
        /// </summary>
        public void ChooseStartEnd(Point start)
        {
            if (this[start].IsSolid)
            {
                ChooseStartEnd();
                return;
            }

            List<Point> l = GetPotentialStartEndPoints();

            // A single-exit floor needs only the entrance, so it returns before checking the
            // candidate list and before any exit search.
            if (m_floorSettings.singleExit)
            {
                CreateStartPoint(start);
                return;
            }

            if (l.Count == 0)
                throw new GenerationException("No valid start point");

            bool found = false;

            // The required start-to-exit path length starts at max(W,H) squared: 900 on a 20x30
            // map. Every 10th failed try halves it, but never below 2·max(W,H). On a 20x30 map
            // that gives 900, 450, 225, 112 and then 60. More than 100 tries throws a
            // GenerationException.
            int minDistance = Math.Max(this.Width, Height) * Math.Max(Width, Height);
            int tries = 0;
            do
            {
                if (++tries > 100)
                    throw new GenerationException("Could not find valid exit");

                found = false;

                // Exit candidates must differ from the start, be reachable (distance not
                // int.MaxValue) and lie at least minDistance path steps away.
                var points = l.Where(p => p != start && m_path.Distance(start, p) >= minDistance && m_path.Distance(start, p) != int.MaxValue);
                int count = points.Count();
                if (count > 0)
                {
                    Point exit = points.ToArray()[RNG.Instance.Next(count)];

                    CreateStartPoint(start);
                    m_special.Add(new SpecialCell
                    {
                        Location = exit,
                        Type = SpecialCellType.Exit
                    });

                    found = true;
                }
                else if (tries % 10 == 0) // Need to lower our distance threshold
                {
                    minDistance = minDistance / 2;
                    minDistance = Math.Max(minDistance, Math.Max(Width, Height) * 2);
                }

            } while (!found);

        }

        // L is a list of points that are valid start or end locations
        public void ChooseStartEnd()
        {
            // Picks both ends at random. The start must have a connected area of at least Width +
            // 2·Height cells, which is 80 on a 20x30 map. The exit must be reachable and more than
            // minDistance steps away. minDistance starts at max(W,H) squared and is cut to two
            // thirds, with integer division and no floor, every 10th outer failure.
            List<Point> l = GetPotentialStartEndPoints();
            if (l.Count == 0)
                throw new GenerationException("No valid start point");

            int tries = 0;
            int minArea = Width + Height*2;

            if (m_floorSettings.singleExit)
            {
                Point start;
                // tries counts start draws across the whole method, including every pass of the
                // outer loop. At most 100 starts are drawn in total before a GenerationException.
                do
                {
                    if (++tries > 100)
                        throw new GenerationException("Could not find valid start");
                    start = l[RNG.Instance.Next(l.Count)];
                } while (Paths.ConnectedArea(start) < minArea);
                CreateStartPoint(start);
                return;
            }

            bool found = false;

            int minDistance = Math.Max(this.Width, Height) * Math.Max(Width, Height);
            int tries2 = 0;
            do
            {
                if (++tries2 > 100)
                    throw new GenerationException("Could not find valid exit");

                // A new start is drawn on every outer attempt, so a start with no exit far enough
                // away is not kept.
                Point start;
                do
                {
                    if (++tries > 100)
                        throw new GenerationException("Could not find valid start");
                    start = l[RNG.Instance.Next(l.Count)];
                } while (Paths.ConnectedArea(start) < minArea);

                found = false;

                var points = l.Where(p => p != start && m_path.Distance(start, p) > minDistance && m_path.Distance(start, p) != int.MaxValue);
                int count = points.Count();
                if (count > 0)
                {
                    Point exit = points.ToArray()[RNG.Instance.Next(count)];

                    CreateStartPoint(start);
                    m_special.Add(new SpecialCell
                    {
                        Location = exit,
                        Type = SpecialCellType.Exit
                    });

                    found = true;
                }
                else if (tries2 % 10 == 0)
                    minDistance = minDistance * 2 / 3;

            } while (!found);
        }

        /// <summary>
        /// Builds the room and door graph from the current grid and prunes it in this order. Later
        /// steps read its CollapsedNodes and their Distance, Type and Edges, so it must run after
        /// ChooseStartEnd and before teleporters, locks and objects.
        /// </summary>
        private void GenerateAndPruneGraph()
        {
            Graph = new MapGraph(this);
            Graph.BuildGraph();
            Graph.CollapseGraph();
            Graph.RemoveDeadDoorNodes();
            Graph.RemoveExtraDoors();
            Graph.EvaluateGraph();
        }

        private List<LockedDoor> m_lockedDoors = new List<LockedDoor>();
        public List<LockedDoor> LockedDoors
        {
            get
            {
                return m_lockedDoors;
            }
        }

        /// <summary>
        /// True if p belongs to any node directly linked to node. ChooseKeyLocation uses this to
        /// keep a key out of the rooms on either side of its own lock.
        /// </summary>
        private bool IsSharedPoint(MapGraph.MapNode node, Point p)
        {
            foreach (var n in node.Edges)
            {
                if (n.Points.Contains(p))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Draws random nodes whose Distance lies in [minDistance, maxDistance) and that are not
        /// doors, dropping each from the pool after it is tried. The first node with a suitable
        /// cell supplies a random such cell. (-1,-1) means no node had one.
        /// </summary>
        public Point ChooseKeyLocation(int minDistance, int maxDistance, MapGraph.MapNode lockNode, List<Point> exclude)
        {
            // Valid keys would be in a separate room than the lock, not a door, not near a lock from above
            var possibleNodes = Graph.CollapsedNodes.Where(p => p.Distance < maxDistance && p.Distance >= minDistance && p.Type != MapGraph.MapNodeType.Door).ToList();
            while (possibleNodes.Count > 0)
            {
                var n = RandomEx.FromArray<MapGraph.MapNode>(possibleNodes);
                possibleNodes.Remove(n);

                // A key cell must hold no special cell, have a wall and no door, not touch the
                // lock's adjacent nodes, not already be another lock's key, and not be in the
                // exclude list.
                var points = n.Points.Where(p => IsEmpty(p) && this[p].HasAnyWall && !this[p].HasAnyDoor && (lockNode == null || !IsSharedPoint(lockNode, p)) && m_lockedDoors.FindIndex(ld => ld.Key == p) == -1 && (exclude == null || !exclude.Contains(p)));
                if (points.Count() > 0)
                {
                    Point key = RandomEx.FromArray<Point>(points);
                    return key;
                }

            }
            return new Point(-1, -1);
        }

        /// <summary>
        /// A hall qualifies for a teleporter only if it contains a dead-end cell that no special
        /// cell occupies.
        /// </summary>
        public bool IsValidHall(MapGraph.MapNode node)
        {
            if (node.Type != MapGraph.MapNodeType.Hall)
                return false;

            foreach (var p in node.Points)
            {
                if (this[p].IsDeadEnd && !SpecialCells.Exists(sc => sc.Location == p))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// For halls, it picks among dead-end cells. For other nodes, it picks among doorless
        /// cells. If any such cell already holds a special cell or is a teleporter's destination,
        /// the whole node is rejected with (-1,-1), not just that cell.
        /// </summary>
        public Point ChooseTeleporterPoint(MapGraph.MapNode node)
        {
            if (node.Type == MapGraph.MapNodeType.Hall)
            {
                var points = node.Points.Where(p => this[p].IsDeadEnd);
                foreach (var p in points)
                {
                    foreach (var sc in SpecialCells)
                    {
                        if (sc.Location == p || (sc.Type == SpecialCellType.Teleporter && sc.Location2 == p))
                            return new Point(-1,-1);
                    }

                }
                if (points.Count() == 0)
                    return new Point(-1, -1);
                
                return RandomEx.FromArray(points);
            }

            var pointsInside = node.Points.Where(p=> !this[p].HasAnyDoor);
            foreach (var p in pointsInside)
            {
                foreach (var sc in SpecialCells)
                {
                    if (sc.Location == p || (sc.Type == SpecialCellType.Teleporter && sc.Location2 == p))
                        return new Point(-1, -1);
                }
            }
            if (pointsInside.Count() > 0)
                return RandomEx.FromArray(pointsInside);

            return new Point(-1,-1);
        }

        /// <summary>
        /// Works through every bridge door once. Each call to AddTeleporter removes at least the
        /// bridge it picked, so the loop ends. Distances are then re-evaluated, because removed
        /// doors and added teleporters change the graph.
        /// </summary>
        private void AddTeleporters()
        {
            var bridgeDoors = Graph.FindBridges();
            var outsideRooms = Graph.FindConnections(Graph.CollapsedNodes[0]);
            outsideRooms.RemoveAll(n => !(n.Type == MapGraph.MapNodeType.Room || IsValidHall(n)));
            while (bridgeDoors.Count > 0)
            {
                AddTeleporter(bridgeDoors, outsideRooms);
            }
            Graph.EvaluateGraph();
        }

        /// <summary>
        /// Tries to replace one bridge door with a teleporter pair. One end is in a room or valid
        /// hall cut off by removing the door, and the other is in a node still connected to the
        /// first collapsed node. The door is put back whenever no pair can be placed.
        /// </summary>
        private void AddTeleporter(List<MapGraph.MapNode> bridgeDoors, List<MapGraph.MapNode> outsideRooms)
        {
            var bridge = RandomEx.FromArray<MapGraph.MapNode>(bridgeDoors);
            bridgeDoors.Remove(bridge);
            // The bridge is skipped when the draw exceeds teleportPercent, so a setting of 0.3
            // converts about 30 percent of the bridges tried.
            float teleportPercent = (float)RNG.Instance.NextDouble();
            if (m_generationSettings.teleportPercent < teleportPercent)
                return;

            // The door is removed first so that FindConnections below sees only what lies beyond
            // it.
            Graph.RemoveDoor(bridge);
            MapGraph.MapNode outside;
            // Takes the side of the door with the greater Distance. Ties go to Edges[0].
            if (bridge.Edges[0].Distance < bridge.Edges[1].Distance)
                outside = bridge.Edges[1];
            else
                outside = bridge.Edges[0];

            // Nodes reached from the far side once the door is gone. They are dropped from both
            // pools, so no later bridge pairs a teleporter with this area and no later teleporter
            // lands inside it from the near side.
            var internalNodes = Graph.FindConnections(outside);
            bridgeDoors.RemoveAll(n => internalNodes.Contains(n));
            outsideRooms.RemoveAll(n => internalNodes.Contains(n));
            internalNodes.RemoveAll(n => !(n.Type == MapGraph.MapNodeType.Room || IsValidHall(n)));
            if (outsideRooms.Count == 0 || internalNodes.Count == 0)
            {
                Graph.AddDoor(bridge);
            }
            else
            {
                MapGraph.MapNode internalNode = RandomEx.FromArray<MapGraph.MapNode>(internalNodes);
                MapGraph.MapNode outsideNode = RandomEx.FromArray<MapGraph.MapNode>(outsideRooms);
                Point internalPoint = ChooseTeleporterPoint(internalNode);
                Point outsidePoint = ChooseTeleporterPoint(outsideNode);
                if (outsidePoint.X == -1 || internalPoint.X == -1)
                {
                    Graph.AddDoor(bridge);
                }
                else
                {
                    UnityEngine.Debug.Log("Teleporter " + internalPoint + " to " + outsidePoint);
                    Graph.AddTeleporter(internalNode, internalPoint, outsideNode, outsidePoint);
                    // Two linked entries, each pointing at the other through Location2. Both carry
                    // the replaced door's Id in Quality, tying the pair to that door.
                    this.SpecialCells.Add(new SpecialCell()
                    {
                        Location = internalPoint,
                        Location2 = outsidePoint,
                        Type = SpecialCellType.Teleporter,
                        Quality = bridge.Id
                    });
                    this.SpecialCells.Add(new SpecialCell()
                    {
                        Location = outsidePoint,
                        Location2 = internalPoint,
                        Type = SpecialCellType.Teleporter,
                        Quality = bridge.Id
                    });
                }
            }
        }

        /// <summary>
        /// Locks bridge doors up to max(W,H)/2 of them, which is 15 on a 20x30 map. Each lock gets
        /// a key placed in a node closer to the entrance, with Distance from 1 up to but not
        /// including the door's own.
        /// </summary>
        private void LockDoors()
        {
            var doorsNodes = Graph.FindBridges();
         
            UnityEngine.Debug.LogWarning("LOCKING DOORS " + doorsNodes.Count);
            int numDoors = doorsNodes.Count;

            int maxLockedDoors = Math.Max(this.Width, Height) / 2;

            if (numDoors > maxLockedDoors)
            {
                UnityEngine.Debug.LogWarning("TOO MANY DOORS: " + doorsNodes.Count);
                numDoors = maxLockedDoors;
            }
            for (int i = 0; i < numDoors && doorsNodes.Count > 0; i++)
            {
                var node = RandomEx.FromArray<MapGraph.MapNode>(doorsNodes);
                doorsNodes.Remove(node);

                var key = ChooseKeyLocation(1, node.Distance, node, null);
                if (!InBounds(key))
                {
                    // The door is already out of the pool, so a failed key search does not use up
                    // a lock. The loop moves on to another door and ends when the pool is empty.
                    i--;
                    continue;
                }

                UnityEngine.Debug.LogWarning("LOCKING DOORS KEY:" + key);
                // P0 and P1 are the door node's first two points. Triggers are numbered
                // consecutively from baseTriggerId + 1, in the order locks are added.
                LockedDoor lockedDoor = new LockedDoor
                {
                    P0 = node.Points[0],
                    P1 = node.Points[1],
                    Key = key,
                    Trigger = m_lockedDoors.Count + 1 + m_floorSettings.baseTriggerId,
                };

                Cell keyCell = this[key];

                // Unless the key sits on the entrance, the first wall without a door, checked in
                // North, East, South, West order, becomes a wall-mounted switch. Otherwise none is
                // set and an error is logged.
                if (m_special[0].Location != key)
                {
                    for (int j = 0; j < 4; j++)
                    {
                        Direction dir = (Direction)j;
                        if (keyCell.HasWall(dir) && !keyCell.HasDoor(dir))
                        {
                            lockedDoor.WallSwitch = true;
                            lockedDoor.WallOrientation = dir;
                            break;
                        }
                    }

                    if (!lockedDoor.WallSwitch)
                    {
                        UnityEngine.Debug.LogError("FLOOR SWITCH " + key);
                    }

                }

                UnityEngine.Debug.LogWarning("ADDED DOOR");
                m_lockedDoors.Add(lockedDoor);
            }
        }

        /// <summary>
        /// True when no special cell of any type is at p.
        /// </summary>
        private bool IsEmpty(Point p)
        {
            return (-1 == SpecialCells.FindIndex(sc => sc.Location == p));
        }
        /// <summary>
        /// Also counts treasure and exit cells as empty. Any other special cell makes p occupied.
        /// </summary>
        private bool IsEmptyOrTreasure(Point p)
        {
            int i = SpecialCells.FindIndex(sc => sc.Location == p);
            if (i != -1)
            {
                if (SpecialCells[i].Type == SpecialCellType.Treasure || SpecialCells[i].Type == SpecialCellType.Exit)
                    return true;
                return false;
            }
            return true;
        }

        /// <summary>
        /// TilePaths reports int.MaxValue for unreachable pairs, so any other distance means a path
        /// exists.
        /// </summary>
        public bool IsPointReachable(Point from, Point to)
        {
            return !(Paths.Distance(from, to) == int.MaxValue);
        }

        /// <summary>
        /// Measures from SpecialCells[0], so it needs both Paths and the entrance in place.
        /// </summary>
        public bool IsPointReachable(Point p)
        {
            return IsPointReachable(SpecialCells[0].Location, p);
        }
        
        private int DistanceToEntrance(Point p)
        {
            return Paths.Distance(SpecialCells[0].Location, p);
        }

        /// <summary>
        /// Reachable cells with no special cell. Treasure, trap and misc placement, and the clutter
        /// list, all draw from this.
        /// </summary>
        private List<Point> GetEmptyLocations()
        {
            List<Point> empty = new List<Point>();

            foreach (Point p in CellLocations)
            {
                if (IsEmpty(p) && IsPointReachable(p))
                    empty.Add(p);
            }
            return empty;
        }

        private List<Point> GetEmptyLocationsMonsters()
        {
            var l = from c in CellLocations
                        where IsPointReachable(c) && SpecialCells[0].Location != c && IsEmpty(c)
                        select c;
            return l.ToList<Point>();
        }

        /// <summary>
        /// Scores every point with the given evaluator. The result lines up index for index with
        /// points.
        /// </summary>
        private int[] ScorePoints(Point[] points, Converter<Point, int> scorer)
        {
            return Array.ConvertAll<Point, int>(points, scorer);
        }

        /// <summary>
        /// Weighted draw. positions are expected sorted with scores, and totalScore must equal the
        /// sum of scores. Starting from the last index, it subtracts scores until the draw is
        /// smaller than the current score. With scores [0, 2, 5], a draw of 4 returns index 2, and
        /// a draw of 6 goes 6 - 5 = 1, then returns index 1. Zero scores are never chosen. -1 means
        /// the draw exceeded every score.
        /// </summary>
        private int ChooseWeightedLocation(Point[] positions, int[] scores, int totalScore)
        {
            int iScore = RNG.Instance.Next(0, totalScore);

            int i = positions.Length - 1;
            while (i >= 0 && iScore >= scores[i])
            {
                iScore -= scores[i];
                --i;
            }
            return i;
        }


        /// <summary>
        /// Misc items favour dead ends, room cells and distance from the entrance, and avoid
        /// doorways. A dead end outside rooms 10 steps away scores -100 + 400 + 20 = 320. A doorway
        /// scores 0 unless it is more than 250 steps away, so it is almost never picked.
        /// </summary>
        private int EvaluateMiscLocation(Point p)
        {
            var c = this[p];

            int score = -100;

            if (c.IsDeadEnd)
                score += 400;
            if (c.HasAnyDoor)
                score -= 400;

            foreach (Room r in this.m_rooms)
            {
                if (r.Contains(p))
                    score += 100;
            }

            score += DistanceToEntrance(p) * 2;

            return Math.Max(0, score);
        }

        /// <summary>
        /// Treasure favours dead ends, deep nodes and teleporter nodes, and most of all leaf nodes
        /// beyond distance 1. A dead end in a leaf node at distance 4 scores -100 + 300 + 100 +
        /// 1500 = 1800. The floor of 1 keeps every empty cell possible.
        /// </summary>
        private int EvaluateTreasureLocation(Point p)
        {
            var c = this[p];

            int score = -100;

            if (c.IsDeadEnd)
                score += 300;
            if (c.HasAnyDoor)
                score -= 200;

            foreach (MapGraph.MapNode n in Graph.CollapsedNodes)
            {
                if (n.Points.Contains(p))
                {
                    score += n.Distance * 25;
                    if (n.TeleportLocation)
                        score += 500;
                    if (n.Edges.Count == 1 && n.Distance > 1)
                    {
                        score += 1500;
                        break;
                    }
                }
            }

            foreach (Room r in this.m_rooms)
            {
                if (r.Contains(p))
                    score += 50;
            }

            return Math.Max(1, score);
        }

        /// <summary>
        /// Places a random number of misc items between MiscItemMin and MiscItemMax. Each chosen
        /// cell's score is zeroed and subtracted from the total, so it cannot be drawn again.
        /// Placement stops early once only zero-scored cells remain.
        /// </summary>
        private void PlaceMisc()
        {
            Point[] l = GetEmptyLocations().ToArray();
            int[] lScores = ScorePoints(l, EvaluateMiscLocation);
            // Sorts the scores ascending and reorders the points with them, so indexes still
            // match. ChooseWeightedLocation then starts at the highest score.
            Array.Sort(lScores, l);
            int totalScores = lScores.Sum();

            int miscItems = RNG.Instance.Next(m_objectDistribution.MiscItemMin, m_objectDistribution.MiscItemMax + 1);

            for (int i = 0; i < miscItems; i++)
            {
                int index = ChooseWeightedLocation(l, lScores, totalScores);
                if (index == -1 || lScores[index] == 0)
                    break;
                var ml = l[index];
                totalScores -= lScores[index];
                lScores[index] = 0;
                m_special.Add(new SpecialCell
                {
                    Location = ml,
                    Type = SpecialCellType.Misc,
                });
            }

        }

        /// <summary>
        /// Places plain, quality and special treasure in that order, capped at the number of empty
        /// cells. With Treasure = 3 and QualityTreasure = 2, picks 0 to 2 get quality 0, picks 3
        /// and 4 get quality 1, and later picks get quality 2.
        /// </summary>
        private void PlaceTreasure()
        {
            Point[] l = GetEmptyLocations().ToArray();
            int[] lScores = ScorePoints(l, EvaluateTreasureLocation);
            Array.Sort(lScores, l);
            int totalScores = lScores.Sum();

            int nTreasure = m_objectDistribution.Treasure + m_objectDistribution.QualityTreasure + m_objectDistribution.SpecialTreasure;
            nTreasure = Math.Min(nTreasure, l.Length);
            for (int t = 0; t < nTreasure; t++)
            {
                int tpoint = ChooseWeightedLocation(l, lScores, totalScores);
                var tl = l[tpoint];
                totalScores -= lScores[tpoint];
                lScores[tpoint] = 0;
                int quality = 0;

                // quality 1 for quality treasure, 0 for plain treasure
                if (t >= m_objectDistribution.Treasure)
                {
                    quality++;
                    // quality 2 for special treasure
                    if (t >= m_objectDistribution.Treasure + m_objectDistribution.QualityTreasure)
                        quality++;
                }

                m_special.Add(new SpecialCell
                {
                    Location = tl,
                    Type = SpecialCellType.Treasure,
                    Quality = quality
                });
            }

        }

        /// <summary>
        /// Unlike GetDirection, equal points give South. It is only called here for cells one step
        /// apart, where that case does not arise.
        /// </summary>
        private Direction DirectionTo(Point from,  Point to)
        {
        	if (from.X < to.X)
        		return Direction.East;
        	if (from.X > to.X)
        		return Direction.West;
        	if (from.Y > to.Y)
        		return Direction.North;
        	return Direction.South;
        }
        
        /// <summary>
        /// Traps favour doorways and cells next to treasure, and avoid dead ends and rooms. Each
        /// treasure one step away (DistanceSqr of 1) adds 200, unless p has a wall toward it.
        /// Treasure must already be placed for this term to count.
        /// </summary>
        private int EvaluateTrapLocation(Point p)
        {
            int score = 0;
            var c = this[p];
            if (c.IsDeadEnd)
                score -= 200;
            if (c.HasAnyDoor)
                score += 200;

            foreach (Room r in this.m_rooms)
            {
                if (r.Contains(p))
                    score -= 20;
            }

            // heavily bias traps towards placement near treasures
            var treasureCount = SpecialCells.Where(sc=>sc.Type == SpecialCellType.Treasure && sc.Location.DistanceSqr(p)==1 && !this[p].HasWall(DirectionTo(p, sc.Location))).Count();
            if (treasureCount > 0)
            {
            	score += treasureCount * 200;
            }
            
            return Math.Max(1, score);
        }

        /// <summary>
        /// Same weighted draw as treasure. The count is TrapCount capped at the number of empty
        /// cells, and each chosen cell is zeroed so it is not reused.
        /// </summary>
        private void PlaceTraps()
        {
            Point[] l = GetEmptyLocations().ToArray();

            int[] lScores = ScorePoints(l, EvaluateTrapLocation);
            Array.Sort(lScores, l);
            int totalScores = lScores.Sum();

            // add traps
            int numTraps = Math.Min(m_objectDistribution.TrapCount, l.Length);

            for (int i = 0; i < numTraps; i++)
            {
                int tpoint = ChooseWeightedLocation(l, lScores, totalScores);
                var tl = l[tpoint];
                totalScores -= lScores[tpoint];
                lScores[tpoint] = 0;

                m_special.Add(new SpecialCell
                {
                    Location = tl,
                    Type = SpecialCellType.Trap,
                });
            }
        }



        /// <summary>
        /// Scores 1 for cells more than 2 steps from the entrance, plus 5 inside a door node with a
        /// single edge. Cells near the entrance and outside such doors score 0 and are not drawn.
        /// </summary>
        private int EvaluateMonsterLocation(Point p)
        {
            int score = 0;
            if (DistanceToEntrance(p) > 2)
                score += 1;

            foreach (MapGraph.MapNode n in Graph.CollapsedNodes)
            {
                if (n.Type == MapGraph.MapNodeType.Door && n.Edges.Count == 1)
                    if (n.Points.Contains(p))
                    {
                        score += 5;
                        break;
                    }
            }
            return score;
        }

        /// <summary>
        /// Candidates exclude the entrance and every occupied cell. Too few candidates for
        /// MonsterCount throws a GenerationException instead of placing fewer.
        /// </summary>
        private void PlaceMonsters()
        {
            Point[] l = GetEmptyLocationsMonsters().ToArray();
            if (l.Length < m_objectDistribution.MonsterCount) 
                throw new GenerationException("Too few monster locations");

            int[] lScores = ScorePoints(l, EvaluateMonsterLocation);
            Array.Sort(lScores, l);
            int totalScores = lScores.Sum();

            int numMonsters = Math.Min(m_objectDistribution.MonsterCount, l.Length);
            for (int i = 0; i < numMonsters; i++)
            {
                int index = ChooseWeightedLocation(l, lScores, totalScores);
                // The draw found no positive score. After logging, index 0 is used unless the
                // total has reached 0, in which case placement ends.
                if (index < 0)
                {
                    UnityEngine.Debug.LogError("Error placing monsters! " + index);
                    index = 0;
                    if (index >= l.Count() || totalScores == 0)
                        break;
                }
                Point p = l[index];
                // A cell already holding a monster is skipped, and i is stepped back so the skip
                // does not use up a placement.
                if (SpecialCells.FindIndex(sc => (sc.Location == p) && (sc.Type == SpecialCellType.Monster)) != -1)
                {
                    // don't lower monster count, we want strongest monsters placed, no monster will be placed here however
                    --i;
                    continue;
                }

                totalScores -= lScores[index];
                lScores[index] = 0;

                m_special.Add(new SpecialCell
                {
                    Location = p,
                    Type = SpecialCellType.Monster,
                });
            }
        }

        /// <summary>
        /// Straight corridor cells with no doors may get a door. A cell walled North and South gets
        /// it on its West side, and a cell walled East and West gets it on its North side. Each
        /// side gets both a wall and a door, and the neighbour gets the mirrored pair.
        /// </summary>
        private void PlaceDoorsInHallway()
        {
            foreach(var p in this.CellLocations) {
                var c = this[p];
                if (c.Doors == 0) {  
                    int dir1 = WallNorth | WallSouth;
                    int dir2 = WallEast | WallWest;

                    if (c.Walls == dir1) {
                        if (RNG.Instance.NextDouble() < m_generationSettings.hallwayDoorPercent) {
                            var doorDir = Direction.West;
                            var doorOp = GetOppositeDirection(doorDir);
                            this[p].SetWall(doorDir);
                            this[p].SetDoor(doorDir);
                            this[MoveTo(p, doorDir)].SetWall(doorOp);
                            this[MoveTo(p, doorDir)].SetDoor(doorOp);
                        }
                    } else if (c.Walls == dir2) {
                        if (RNG.Instance.NextDouble() < m_generationSettings.hallwayDoorPercent) {
                            var doorDir = Direction.North;
                            var doorOp = GetOppositeDirection(doorDir);
                            this[p].SetWall(doorDir);
                            this[p].SetDoor(doorDir);
                            this[MoveTo(p, doorDir)].SetWall(doorOp);
                            this[MoveTo(p, doorDir)].SetDoor(doorOp);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Marks archways on reachable, doorless straight corridor cells whose west neighbour, or
        /// north neighbour for vertical runs, has the same two walls. The probability is
        /// archwayPercent, and Orientation records which neighbour matched.
        /// </summary>
        private void PlaceArches()
        {
            foreach (var p in this.CellLocations)
            {
                if (this.IsPointReachable(p))
                {
                    var c = this[p];
                    if (c.Doors == 0)
                    {
                        int dirHorz = WallNorth | WallSouth;
                        int dirVert = WallEast | WallWest;

                        if (c.Walls == dirHorz)
                        {
                            var dir = Direction.West;
                            var n = this[MoveTo(p, dir)];
                            if (n.Walls == dirHorz)
                            {
                                if (RNG.Instance.NextDouble() < m_generationSettings.archwayPercent)
                                    m_special.Add(new SpecialCell
                                    {
                                        Location = p,
                                        Type = SpecialCellType.Archway,
                                        Orientation = dir
                                    });
                            }
                        }
                        else if (c.Walls == dirVert)
                        {
                            var dir = Direction.North;
                            var n = this[MoveTo(p, dir)];
                            if (n.Walls == dirVert)
                            {
                                if (RNG.Instance.NextDouble() < m_generationSettings.archwayPercent)
                                    m_special.Add(new SpecialCell
                                    {
                                        Location = p,
                                        Type = SpecialCellType.Archway,
                                        Orientation = dir
                                    });
                            }
                        }
                    }

                }
            }
        }

        /// <summary>
        /// Treasure goes first because trap scoring looks for it. Misc goes last, so
        /// GetEmptyLocations skips cells already taken by archways and the other objects.
        /// </summary>
        public void AddObjects()
        {
            PlaceTreasure();
            PlaceTraps();
            PlaceMonsters();
            PlaceArches();
            PlaceMisc();
        }

        #endregion

        #region Paths

        public MapGraph Graph
        {
            get
            {
                return m_graph;
            }
            set
            {
                m_graph = value;
            }
        }

        public TilePaths Paths
        {
            get
            {
                return m_path;
            }
        }

        /// <summary>
        /// Must follow all wall and door edits and precede anything that reads reachability or
        /// distance. Generate calls it after door placement.
        /// </summary>
        public void GeneratePaths()
        {
            m_path = new TilePaths(this);
        }

        #endregion

        #region Generation Functions

        /// <summary>
        /// The full pipeline: maze, sparsening, loops, rooms, doors, paths, entrance and exit,
        /// graph, then teleporters when version &gt; 0, locks and objects. version &gt; 2 also
        /// keeps new rooms apart from existing ones.
        /// </summary>
        public static Map Generate(int mapWidth, int mapHeight, int seed, int version, DungeonGenerationSettings settings, DungeonMissionSettings missionSettings, DungeonFloorSettings floorSettings, DungeonObjectDistribution distribution, bool fixedStart, Point startLocation)
        {
            // Seeds the shared generator, so every random draw in this call follows from seed.
            RNG.CreateInstance(seed);

            Map map = new Map(mapWidth, mapHeight, settings, floorSettings, distribution);

            Point l = map.VisitRandomLocation();
            Direction dir = (Direction)RNG.Instance.Next(4);

            // Random-walk maze. Each step carves from the current cell into an unvisited neighbour
            // that DirectionChooser offers, biased by twistiness. Every carve joins one new cell
            // to the visited region, so the finished corridors form a tree touching every cell.
            while (!map.AllVisited)
            {
                var dirChooser = new DirectionChooser(dir, settings.twistiness);

                dir = dirChooser.Direction;

                while (!map.IsValidDirection(l, dir) || map.IsVisitedDirection(l, dir))
                {

                    if (dirChooser.GetNextDirection())
                    {
                        dir = dirChooser.Direction;
                    }
                    else
                    {
                        // No unvisited, in-bounds direction is left from here, so the walk
                        // restarts from a random visited cell with a fresh chooser.
                        l = map.GetRandomVisitedLocation();
                        dirChooser = new DirectionChooser(dir, settings.twistiness);
                        dir = dirChooser.Direction;
                    }
                }

                l = map.CreateCorridor(l, dir);
                map.VisitCell(l);
            }

            for (int i = 0; i < settings.sparseness; i++)
                map.MakeSparse();

            // loopiness is the chance that each remaining dead end is carved open into a loop.
            map.RemoveDeadEnds(settings.loopiness);

            // Rooms use the same min and max for width and height. Room count comes from the
            // minRooms and maxRooms range.
            map.PlaceRooms(RNG.Instance.Next(settings.rooms.minRooms, settings.rooms.maxRooms), 
                settings.rooms.minSize, settings.rooms.maxSize,
                settings.rooms.minSize, settings.rooms.maxSize,
                settings.rooms.squareness, version > 2);


            // Runs before and after door placement, so a broken wall or door pairing stops
            // generation with an exception.
            map.Validate();
            map.PlaceDoors();
            map.PlaceDoorsInHallway();
            map.Validate();
            map.GeneratePaths();
            if (fixedStart)
                map.ChooseStartEnd(startLocation);
            else
                map.ChooseStartEnd();
            // Needs the entrance and exit in place, because the graph is built and evaluated after
            // ChooseStartEnd.
            map.GenerateAndPruneGraph();
            if (version > 0)
                map.AddTeleporters();
            map.LockDoors();
            map.AddObjects();
            return map;
        }

        /// <summary>
        /// Fixed layout on a square map. Up to four straight arms, one per tower, run from edge
        /// midpoints toward the centre, then are cut off from it. Each arm has an entrance at its
        /// outer end and quality-3 treasure at its inner end. numTowers above 4 would index past
        /// the arrays.
        /// </summary>
        public static Map GenerateTreasureFloor(int numTowers, int mapSize)
        {
            Map map = new Map(mapSize, mapSize);

            Point[] towersStart = new Point[]{
                new Point(0, mapSize/2),
                new Point(mapSize-1, mapSize/2),
                new Point(mapSize/2, 0), 
                new Point(mapSize/2, mapSize-1)
            };

            Direction[] towersDirection = new Direction[]{
                Direction.East,
                Direction.West,
                Direction.South,
                Direction.North
            };

            int corridorLength = mapSize / 2;

            for (int i = 0; i < numTowers; i++)
            {
                var l = towersStart[i];
                var dir = towersDirection[i];

                // Each arm is mapSize/2 steps long. With mapSize 9, the west arm runs from (0,4)
                // to the centre (4,4).
                for (int j = 0; j < corridorLength; j++)
                {
                    l = map.CreateCorridor(l, dir);
                    map.VisitCell(l);
                }
            }

            // Paths are built while the arms still meet at the centre. The cuts made next are not
            // part of them.
            map.GeneratePaths();

            // Walls off the centre cell on all four sides, whatever the tower count, so each arm
            // ends one cell short of the centre.
            for (int i = 0; i < towersDirection.Length; i++)
                map.DeleteCorridor(new Point(mapSize / 2, mapSize / 2), towersDirection[i]);


            Point[] entranceLocations = new Point[]{
                new Point(0, mapSize/2),
                new Point(mapSize-1, mapSize/2),
                new Point(mapSize/2, 0), 
                new Point(mapSize/2, mapSize-1)
            };

            Point[] treasureLocations = new Point[]{
                new Point(mapSize/2-1, mapSize/2),
                new Point(mapSize/2+1, mapSize/2),
                new Point(mapSize/2, mapSize/2-1),
                new Point(mapSize/2, mapSize/2+1)
            };

            // Each tower adds an entrance with the default type, then its treasure.
            // SpecialCells[0] is therefore tower 0's entrance.
            for (int i = 0; i < numTowers; i++)
            {

                map.SpecialCells.Add(new SpecialCell
                {
                    Location = entranceLocations[i],
                });
                map.SpecialCells.Add(new SpecialCell
                {
                    Location = treasureLocations[i],
                    Type = SpecialCellType.Treasure,
                    Quality = 3
                });
            }
            return map;
        }

        /// <summary>
        /// Fixed layout on a square map. One corridor crosses the middle row and one the middle
        /// column, meeting at the centre. Up to four edge-midpoint entrances face outward, and the
        /// boss sits in the centre cell. numTowers above 4 would index past the arrays.
        /// </summary>
        public static Map GenerateBossFloor(int numTowers, int numFloors, int mapSize, SpecialCellType bossType)
        {
            Map map = new Map(mapSize, mapSize);

            Point[] towersStart = new Point[]{
                new Point(0, mapSize/2),
                new Point(mapSize/2, 0), 
            };

            Direction[] towersDirection = new Direction[]{
                Direction.East,
                Direction.South,
            };

            for (int i = 0; i < towersStart.Length; i++)
            {
                var l = towersStart[i];
                var dir = towersDirection[i];

                // Carves until the next step would leave the map, so each corridor spans the full
                // width or height.
                while (map.IsValidDirection(l, dir))
                {
                    l = map.CreateCorridor(l, dir);
                    map.VisitCell(l);
                }
            }

            map.GeneratePaths();

            Point[] treasureLocations = new Point[]{
                new Point(0, mapSize/2),
                new Point(mapSize-1, mapSize/2),
                new Point(mapSize/2, 0), 
                new Point(mapSize/2, mapSize-1)
            };

            Direction[] entranceDirections = new Direction[]{
                 Direction.West,
                 Direction.East,
                 Direction.North,
                 Direction.South, 
            };

            // Each tower's entrance sits at an edge midpoint, facing off the map.
            for (int i = 0; i < numTowers; i++)
            {
                map.SpecialCells.Add(new SpecialCell
                {
                    Location = treasureLocations[i],
                    Orientation = entranceDirections[i],
                });

                if (numFloors > 1)
                {
                    // With more than one floor, walks numTowers - 1 steps from the centre toward
                    // entrance i. At each step it sets a door pair on both cells and a keyless
                    // locked door, starting again from the centre for every tower.
                    Point towerLoc = new Point(mapSize / 2, mapSize / 2);
                    var dir = entranceDirections[i];
                    for (int j = 0; j < numTowers - 1; j++)
                    {

                        var c = map[towerLoc];
                        c.SetDoor(dir);

                        var p0 = towerLoc;
                        var p1 = map.MoveTo(towerLoc, dir);

                        towerLoc = p1;

                        c = map[towerLoc];
                        c.SetDoor(GetOppositeDirection(dir));

                        // Trigger ids cycle through the towers, offset by -100. With numTowers 4
                        // and i = 1, steps 0, 1 and 2 get triggers -98, -97 and -100.
                        int trigger = ((j + 1 + i) % numTowers);
                        var lockedDoor = new LockedDoor
                        {
                            P0 = p0,
                            P1 = p1,
                            Trigger = trigger - 100
                        };
                        map.LockedDoors.Add(lockedDoor);
                    }
                }

            }

            // The boss is added last, so it never becomes SpecialCells[0]. It has the default
            // orientation.
            map.SpecialCells.Add(new SpecialCell
            {
                Location = new Point(mapSize / 2, mapSize / 2),
                Type = bossType
            });

            return map;
        }
        #endregion

    }
}
