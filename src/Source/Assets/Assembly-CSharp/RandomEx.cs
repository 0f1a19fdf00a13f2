using System;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Random picks over collections and dice, drawn from MyRandom so that seeded generation repeats.
/// </summary>
public static class RandomEx
{
    /// <summary>
    /// A random element, or the default value when there is none.
    /// </summary>
    public static T FromArray<T>(this IEnumerable<T> items)
    {
        IList<T> list = items as IList<T> ?? items.ToList();
        return list.Count == 0 ? default(T) : list[MyRandom.Range(0, list.Count)];
    }

    /// <summary>
    /// A random element, each one as likely as its weight.
    /// </summary>
    public static T FromWeightedArray<T>(this IList<T> items, int[] weights)
    {
        int roll = MyRandom.Range(0, weights.Sum());
        for (int i = 0; i < items.Count; i++)
        {
            roll -= weights[i];
            if (roll < 0)
                return items[i];
        }
        return default(T);
    }

    /// <summary>
    /// The sum of count rolls of a die with the given number of sides.
    /// </summary>
    public static int RollDie(int count, int sides)
    {
        int total = 0;
        for (int i = 0; i < count; i++)
            total += MyRandom.Range(1, sides + 1);
        return total;
    }

    public static void Shuffle<T>(this IList<T> list)
    {
        ShuffleWith(list, n => MyRandom.Range(0, n));
    }

    public static void Shuffle<T>(System.Random random, IList<T> list)
    {
        ShuffleWith(list, random.Next);
    }

    // Fisher-Yates shuffle; next(n) draws a number in [0, n)
    private static void ShuffleWith<T>(IList<T> list, Func<int, int> next)
    {
        for (int i = list.Count - 1; i > 0; i--)
        {
            int j = next(i + 1);
            T t = list[i];
            list[i] = list[j];
            list[j] = t;
        }
    }
}
