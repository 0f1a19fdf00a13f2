using System;

namespace Noise
{
    /// <summary>
    /// 2D simplex noise (Ken Perlin's simplex grid, as in Stefan Gustavson's reference code); values lie in [-1, 1].
    /// </summary>
    public static class SimplexNoise
    {
        private const float F2 = 0.366025404f; // (sqrt(3) - 1) / 2: skews the plane onto the simplex grid
        private const float G2 = 0.211324865f; // (3 - sqrt(3)) / 6: unskews it

        // The 12 gradient directions
        private static readonly int[] s_gradX = { 1, -1, 1, -1, 1, -1, 1, -1, 0, 0, 0, 0 };
        private static readonly int[] s_gradY = { 1, 1, -1, -1, 0, 0, 0, 0, 1, -1, 1, -1 };

        // A fixed shuffle of 0..255, doubled so that lookups need no wrapping
        private static readonly int[] s_perm = CreatePermutation();

        private static int[] CreatePermutation()
        {
            int[] perm = new int[512];
            System.Random random = new System.Random(0);
            for (int i = 0; i < 256; i++)
                perm[i] = i;
            for (int i = 255; i > 0; i--)
            {
                int j = random.Next(i + 1);
                int t = perm[i];
                perm[i] = perm[j];
                perm[j] = t;
            }
            Array.Copy(perm, 0, perm, 256, 256);
            return perm;
        }

        public static float Generate(float x, float y)
        {
            // The simplex cell that holds the point, and the point's offset from its first corner
            float s = (x + y) * F2;
            int i = (int)Math.Floor(x + s);
            int j = (int)Math.Floor(y + s);
            float t = (i + j) * G2;
            float x0 = x - (i - t);
            float y0 = y - (j - t);

            // The middle corner: the lower triangle when x0 > y0, else the upper one
            int i1 = x0 > y0 ? 1 : 0;
            int j1 = 1 - i1;

            int ii = i & 255;
            int jj = j & 255;
            float n = Corner(s_perm[ii + s_perm[jj]], x0, y0)
                + Corner(s_perm[ii + i1 + s_perm[jj + j1]], x0 - i1 + G2, y0 - j1 + G2)
                + Corner(s_perm[ii + 1 + s_perm[jj + 1]], x0 - 1 + 2 * G2, y0 - 1 + 2 * G2);

            // Scales the sum to [-1, 1]
            return 70f * n;
        }

        // One corner's share: its gradient along the offset, fading out with distance
        private static float Corner(int hash, float x, float y)
        {
            float t = 0.5f - x * x - y * y;
            if (t < 0)
                return 0;

            int g = hash % 12;
            t *= t;
            return t * t * (s_gradX[g] * x + s_gradY[g] * y);
        }
    }
}
