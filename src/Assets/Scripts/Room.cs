using System.Collections;
using System.Collections.Generic;
using DungeonGenerator;

/// <summary>
/// Specifies a predefined room structure
/// </summary>
/// 
namespace DungeonGenerator {
    public class Room {
        public Point Location;
        public int Width {
            get;
            private set;
        }

        public int Height {
            get;
            private set;
        }

        private readonly Cell[,] m_cells;

        /// <summary>
        /// The indexers take room-local coordinates. Contains and CellLocations translate by
        /// Location.
        /// </summary>
        public Cell this[Point i] {
            get { return m_cells[i.X, i.Y]; }
            set { m_cells[i.X, i.Y] = value; }
        }
        public Cell this[int x, int y] {
            get { return m_cells[x, y]; }
            set { m_cells[x, y] = value; }
        }

        public Room(int width, int height) {
            Width = width;
            Height = height;
            m_cells = new Cell[width, height];

            //create the bounds of the room depending on the provided dimensions
            //usually (width,height) -> [0, width) x [0, height) corridor is provided after.
            for (int h = 0; h < Height; h++) {
                for (int w = 0; w < Width; w++) {
                    Cell c = new Cell();
                    // Walls are cleared and only the outer edges set, so the interior is open. A
                    // room one cell wide gives each cell both West and East walls.
                    c.Walls = 0; //clear the walls
                    if (w == 0) {
                        c.SetWall(Direction.West);
                    }
                    if (w == Width - 1) {
                        c.SetWall(Direction.East);
                    }
                    if (h == 0) {
                        c.SetWall(Direction.North);
                    }
                    if (h == Height - 1) {
                        c.SetWall(Direction.South);
                    }
                    this[w, h] = c;
                }
            }
        }

        /// <summary>
        /// Determines whether this instance contains the specified point.
        /// </summary>
        /// <returns><c>true</c> if this instance contains the specified point; otherwise, <c>false</c>.</returns>
        public bool Contains(Point p) {
            // The right and bottom edges are exclusive. With Location.X 2 and Width 4, x from 2 to
            // 5 is inside and 6 is outside.
            Point local = new Point(p.X - Location.X, p.Y - Location.Y);
            return local.X >= 0 && local.X < Width
                                && local.Y >= 0 && local.Y < Height;
        }

        public IEnumerable<Point> CellLocations {
            get {
                // Yields map coordinates row by row, offset from Location.
                for (int i = 0; i < Height; i++) {
                    for (int j = 0; j < Width; j++) {
                        yield return Location.GetOffset(new Point(j, i));
                    }
                }
            }
        }

        /// <summary>
        /// Determines if the room overlaps with another room
        /// </summary>
        /// <returns><c>true</c>, if the rooms overlap, <c>false</c> otherwise.</returns>
        /// <param name="rm0">Rm0.</param>
        /// <param name="rm1">Rm1.</param>
        public static bool Overlaps(Room rm0, Room rm1) {
            int x00 = rm0.Location.X;
            // The far edges are inclusive. A room at x 0 with width 3 covers 0 to 2, so a room
            // starting at x 3 only touches it and does not overlap.
            int x01 = x00 + rm0.Width - 1;
            int x10 = rm1.Location.X;
            int x11 = x10 + rm1.Width - 1;

            if (x10 <= x01 && x11 >= x00) {
                int y00 = rm0.Location.Y;
                int y01 = y00 + rm0.Height - 1;
                int y10 = rm1.Location.Y;
                int y11 = y10 + rm1.Height - 1;

                if (y10 <= y01 && y11 >= y00) {
                    return true;
                }
            }

            return false;
        }
    }
}
