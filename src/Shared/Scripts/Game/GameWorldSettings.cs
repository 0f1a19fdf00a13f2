/*
 * Stores a world's id and size, and maps each size to map width and height. The world generator
 * uses these dimensions for its terrain arrays.
 */
using UnityEngine;

[System.Serializable]
public class GameWorldSettings
{
    public int Id;
    public GameWorldSize WorldSize;

    public Point GetDimensions()
    {
        return GetWorldDimensions(WorldSize);
    }

    public static Point GetWorldDimensions(GameWorldSize worldSize)
    {
        switch(worldSize)
        {
            case GameWorldSize.Tiny:
                return new Point(21, 39);
            // Any size without its own case gets the Small map of 33 by 63.
            default:
            case GameWorldSize.Small:
                return new Point(33, 63);
            case GameWorldSize.Normal:
                return new Point(63, 127);
            case GameWorldSize.Large:
                return new Point(127, 255);
            case GameWorldSize.Huge:
                return new Point(255, 511);
            case GameWorldSize.Enormous:
                return new Point(511, 1023);
        }
    }
}
