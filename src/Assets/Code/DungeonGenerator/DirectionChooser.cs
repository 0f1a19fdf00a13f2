/*
 * Picks a walk direction for dungeon generation: with probability randomness it draws a random
 * one, otherwise it keeps prevDir. A 4-bit mask records every direction already tried, so
 * GetNextDirection can offer each untried one until none remain.
 */
using UnityEngine;

namespace DungeonGenerator
{
    public class DirectionChooser
    {
        private int m_visited = 0;

        public DirectionChooser(Direction prevDir, double randomness)
        {
            if (RNG.Instance.NextDouble() <= randomness)
            {
                GetNextDirection();
            }
            else
            {
                Direction = prevDir;
            }

            m_visited |= 1 << ((int)Direction & 31);
        }

        public Direction Direction
        {
            get;
            private set;
        }

        public bool GetNextDirection()
        {
            // 15 sets bits 0 to 3, so all four directions (the only values Next(0, 4) yields) have
            // been tried and false is returned.
            if (m_visited == 15)
            {
                return false;
            }

            do
            {
                Direction = (Direction)RNG.Instance.Next(0, 4);
            } while ((m_visited & (1 << (int)Direction)) != 0);

            m_visited |= 1 << ((int)Direction & 31);
            return true;
        }
    }
}
