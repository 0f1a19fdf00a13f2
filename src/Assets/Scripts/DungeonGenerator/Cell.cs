/*
 * One dungeon grid cell, stored as two 4-bit masks with one bit per Direction for walls and doors,
 * plus a Visited flag. A new cell is solid, with all walls and no doors. Carving clears wall bits,
 * and SetDoor also sets the matching wall bit, so a door stands in a wall. The properties classify
 * the cell from these masks.
 */
using UnityEngine;

namespace DungeonGenerator
{
    public class Cell
    {
        /// <summary>
        /// Bits 0 to 3 set, one for each of the four sides.
        /// </summary>
        private const int AllWalls = 15;

        public bool Visited;
        public int Walls;
        public int Doors;

        public Cell()
        {
            Visited = false;
            Walls = AllWalls;
            Doors = 0;
        }

        public bool HasAnyDoor
        {
            get { return Doors != 0; }
        }

        public bool HasAnyWall
        {
            get { return Walls != 0; }
        }

        public bool HasDoor(Direction dir)
        {
            int flag = 1 << (int)dir;
            return (flag == (Doors & flag));
        }

        public bool HasWall(Direction dir)
        {
            int flag = 1 << (int)dir;
            return (flag == (Walls & flag));
        }

        public void SetDoor(Direction dir)
        {
            SetWall(dir);
            Doors |= 1 << ((int)dir & 31);
        }

        public void ClearDoor(Direction dir)
        {
            // Only the door bit is cleared; the wall on that side stays.
            Doors &= ~(1 << ((int)dir & 31));
        }

        public void SetWall(Direction dir)
        {
            Walls |= 1 << ((int)dir & 31);
        }

        public void ClearWall(Direction dir)
        {
            Walls &= ~(1 << ((int)dir & 31));
        }

        public bool IsSolid
        {
            get { return Doors == 0 && Walls == AllWalls; }
        }

        public bool IsEmpty
        {
            get { return Doors == 0 && Walls == 0; }
        }

        public bool IsCorridor
        {
            // Any missing wall makes the cell count as a corridor, including a fully open room
            // cell.
            get { return Walls != AllWalls; }
        }

        public bool IsDeadEnd
        {
            get { return (GetDeadEnd() != -1) && Doors == 0; }
        }

        /// <summary>
        /// Returns the one open side when exactly one wall is missing, else -1; e.g. Walls 13
        /// (binary 1101) returns 1.
        /// </summary>
        public int GetDeadEnd()
        {
            for (int dir = 0; dir < 4; ++dir)
            {
                if (Walls == (~(1 << dir) & AllWalls))
                {
                    return dir;
                }
            }
            return -1;
        }
    }
}
