using System;
using UnityEngine;

/// <summary>
/// The game's random numbers. They are seeded: the same seed gives the same draws, so a dungeon can be rebuilt from its seed.
/// </summary>
public static class MyRandom
{
    private static int s_seed = (int)Time.realtimeSinceStartup;
    private static System.Random s_random = new System.Random(s_seed);
    private static int s_draws;

    /// <summary>
    /// Setting the seed restarts the draws from it.
    /// </summary>
    public static int Seed
    {
        get { return s_seed; }
        set
        {
            s_seed = value;
            Reset();
        }
    }

    /// <summary>
    /// Restarts the draws from the current seed.
    /// </summary>
    public static void Reset()
    {
        s_random = new System.Random(s_seed);
        s_draws = 0;
    }

    /// <summary>
    /// Logs the seed and how many numbers were drawn since the last reset, to check that a generation repeats.
    /// </summary>
    public static void Report(string label = null)
    {
        Debug.Log(string.Format("MyRandom {0}: seed {1}, {2} draws", label, s_seed, s_draws));
    }

    /// <summary>
    /// A number in [0, 1).
    /// </summary>
    public static float Value
    {
        get
        {
            s_draws++;
            return (float)s_random.NextDouble();
        }
    }

    /// <summary>
    /// A number in [min, max); as in Unity, min when both are equal and one in (max, min] when max is below min.
    /// </summary>
    public static int Range(int min, int max)
    {
        s_draws++;
        return min < max ? s_random.Next(min, max) : min > max ? s_random.Next(max, min) + 1 : min;
    }

    /// <summary>
    /// A number between min and max.
    /// </summary>
    public static float Range(float min, float max)
    {
        s_draws++;
        return min + (max - min) * (float)s_random.NextDouble();
    }
}
