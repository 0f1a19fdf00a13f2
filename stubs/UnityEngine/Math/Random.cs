// Stand-in for Unity's Random (UnityEngine): a seeded generator so that runs repeat.
namespace UnityEngine
{
    public static class Random
    {
        static int s_seed;
        static System.Random s_rng = new System.Random(0);

        // Setting the seed restarts the sequence.
        public static int seed { get => s_seed; set { s_seed = value; s_rng = new System.Random(value); } }

        // A float in [0, 1], both ends included.
        public static float value => s_rng.Next(0, (1 << 24) + 1) / (float)(1 << 24);

        // min inclusive, max exclusive; min when they are equal; (max, min] when max < min.
        public static int Range(int min, int max)
        {
            if (min < max) return (int)(min + s_rng.NextInt64((long)max - min));
            if (min > max) return (int)(min - s_rng.NextInt64((long)min - max));
            return min;
        }

        // Both ends included.
        public static float Range(float min, float max) => min + (max - min) * value;
    }
}
