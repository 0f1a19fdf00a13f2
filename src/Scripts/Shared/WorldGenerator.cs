using System;
using System.Collections.Generic;
using System.Linq;
using Noise;
using UnityEngine;

public class WorldIsland
{
    public int X { get; set; }
    public int Y { get; set; }
    public int Radius { get; set; }
}

public class WorldGeneratorSettings
{

    /// <summary>
    /// FrequencyScale is all zero here, so the noise adds nothing to island elevation and only the
    /// island falloff shapes the land.
    /// </summary>
    public WorldGeneratorSettings(int w, int h)
    {
        Width = w;
        Height = h;
        Frequency = new float[3] { 2, 4, 8 };
        FrequencyScale = new float[3] { 0, 0, 0 };
        RadiusModifier = 1;
        ElevationFrequence = 4;
        ElevationScale = 0.3f;
        MoistureFrequency = 8;
        MoistureScale = 1;
        NumIslands = 1;
    }

    /// <summary>
    /// Islands start at one, and one more is added for each size threshold the given size meets. A
    /// size at or above Large but below Huge gets 3.
    /// </summary>
    public WorldGeneratorSettings(GameWorldSize worldSize)
    {
        Point p = GameWorldSettings.GetWorldDimensions(worldSize);
        Width = p.X;
        Height = p.Y;
        FrequencyScale = new float[3] { 0.3f, 0.2f, 0.3f };
        RadiusModifier = 1;
        MoistureScale = 1;
        ElevationScale = 0.5f;
        NumIslands = 1;
        if (worldSize >= GameWorldSize.Enormous) NumIslands++;
        if (worldSize >= GameWorldSize.Huge) NumIslands++;
        if (worldSize >= GameWorldSize.Large) NumIslands++;
        if (worldSize >= GameWorldSize.Normal) NumIslands++;
        // Only the six listed sizes set Frequency, MoistureFrequency and ElevationFrequence. Any
        // other value leaves Frequency null for GenerateHeight.
        switch (worldSize)
        {
            case GameWorldSize.Tiny:
                Frequency = new float[3] { 1.5f, 3, 4 };
                MoistureFrequency = 7;
                ElevationFrequence = 4;
                break;
            case GameWorldSize.Small:
                Frequency = new float[3] { 1.5f, 3, 4};
                MoistureFrequency = 8;
                ElevationFrequence = 5;
                break;
            case GameWorldSize.Normal:
                Frequency = new float[3] { 2, 3, 7 };
                MoistureFrequency = 11;
                ElevationFrequence = 6.5f;
                break;
            case GameWorldSize.Large:
                Frequency = new float[3] { 3.5f, 4.5f, 9.5f };
                MoistureFrequency = 14;
                ElevationFrequence = 11;
                break;
            case GameWorldSize.Huge:
                Frequency = new float[3] { 7.9f ,9.9f, 14.2f };
                MoistureFrequency = 24;
                ElevationFrequence = 31;
                break;
            case GameWorldSize.Enormous:
                Frequency = new float[3] { 9.7f, 11.3f, 17.4f };
                MoistureFrequency = 45;
                ElevationFrequence = 90;
                break;
        }
    }

    public int Seed { get; set; }
    public int Width { get; set; }
    public int Height { get; set; }

    public float[] Frequency { get; set; } // The scale of the noise to use when generating the islands
    public float[] FrequencyScale { get; set; } // The amount each frequency effects the elevation
    public float RadiusModifier { get; set; } // Modifies the radius of the islands
    public float ElevationFrequence { get; set; } // The scale of the noise to use when generating terrain
    public float ElevationScale { get; set; } // The amount by which to modify elevation by the terrian noise
    public float MoistureFrequency { get; set; } // The scale of the noise to use when generating terrain
    public float MoistureScale { get; set; } // The amount by which to modify moisture by the terrian noise

    public int NumIslands { get; set; }
}

/// <summary>
/// Generates a new world
/// </summary>
class WorldGenerator
{
    // Helper function to clamp all entries of an array
    private static float[,] Clamp(float[,] array, float min, float max)
    {
        // Returns a new array and leaves the input untouched.
        var array2 = new float[array.GetUpperBound(0) + 1, array.GetUpperBound(1) + 1];
        for (int x = 0; x <= array.GetUpperBound(0); x++)
            for (int y = 0; y <= array.GetUpperBound(1); y++)
                array2[x, y] = Math.Max(min, Math.Min(max, array[x, y]));

        return array2;
    }

    // Helper function to normalize all entries of an array
    private static float[,] Normalize(float[,] array)
    {
        // Rescales into 0..1, for example 0, 1, 4 becomes 0, 0.25, 1. If every entry is equal, max
        // - min is zero and every result is NaN.
        float max = array[0, 0];
        float min = max;

        // determine max/min
        for (int x = 0; x <= array.GetUpperBound(0); x++)
            for (int y = 0; y <= array.GetUpperBound(1); y++)
            {
                max = Math.Max(max, array[x, y]);
                min = Math.Min(min, array[x, y]);
            }

        var array2 = new float[array.GetUpperBound(0) + 1, array.GetUpperBound(1) + 1];
        for (int x = 0; x <= array.GetUpperBound(0); x++)
            for (int y = 0; y <= array.GetUpperBound(1); y++)
                array2[x, y] = (array[x, y] - min) / (max - min);

        return array2;
    }

    /// <summary>
    /// The random number generator for the world generator
    /// </summary>
    static System.Random Rng = null;

    /// <summary>
    /// Generates a complete world with terrain
    /// </summary>
    /// <returns></returns>
    public static TileMap Generate2(WorldGeneratorSettings settings)
    {
        // GenerateHeight runs first because it seeds Rng, which GenerateTerrain then draws from.
        return GenerateTerrain(settings, GenerateHeight(settings));
    }

    /// <summary>
    /// Generates a world of land and water only
    /// </summary>
    /// <returns></returns>
    public static TileMap Generate3(WorldGeneratorSettings settings)
    {
        return GenerateLand(settings, GenerateHeight(settings));
    }

    /// <summary>
    /// Generates an array of elevation values
    /// </summary>
    /// <returns></returns>
    public static float[,] GenerateHeight(WorldGeneratorSettings settings)
    {
        Rng = new System.Random(settings.Seed);

        float[,] elevation = new float[settings.Width, settings.Height];

        int maxDistance = settings.Width / 2;

        WorldIsland[] islands = new WorldIsland[settings.NumIslands];

        // Island centres may drift up to (n-1)/(2n) of each dimension from the map centre. With
        // one island the range is 0, so it sits at the centre. With 3 islands and Width 127 the X
        // offset is drawn from -42..41, since Next excludes the upper bound.
        int maxOffsetX = (settings.NumIslands - 1) * settings.Width / (2 * settings.NumIslands);
        int maxOffsetY = (settings.NumIslands - 1) * settings.Height / (2 * settings.NumIslands);
        for (int i = 0; i < settings.NumIslands; i++)
        {
            int x = settings.Width / 2 + Rng.Next(-maxOffsetX, maxOffsetX);
            int y = settings.Height / 2 + Rng.Next(-maxOffsetY, maxOffsetY);
            WorldIsland wi = new WorldIsland()
            {
                X = x,
                Y = y,
                Radius = i == 0 ? settings.Width / 2 : settings.Width / 3
            };
            islands[i] = wi;
        }

        float offsetX = (float)Rng.NextDouble();
        float offsetY = (float)Rng.NextDouble();

        // Noise coordinates run from 0 at the first row or column to 1 at the last, whatever the
        // map size.
        float increaseEachRowBy = 1.0f / (settings.Height - 1);
        float increaseEachColBy = 1.0f / (settings.Width - 1);

        float noiseY = 0.0f;
        for (int y = 0; y < settings.Height; ++y)
        {
            float noiseX = 0.0f;
            for (int x = 0; x < settings.Width; ++x)
            {
                // A little jump to reduce noise near island centers.
                // value of 0.5 will have no effect on noise, as 0.5-0.5 = 0
                float islandElevation = -0.25f;
                foreach (var island in islands)
                {
                    int distanceX = x - island.X;
                    int distanceY = y - island.Y;
                    int dSquared = distanceX * distanceX + distanceY * distanceY;
                    float distance = (float)Math.Sqrt(dSquared);

                    // Every island uses the same radius here, half the width times RadiusModifier.
                    float radius = maxDistance * settings.RadiusModifier;
                    if (distance <= maxDistance * 2)
                    {
                        distance /= radius;
                        // Each island adds 0.5 at its centre, falling to 0 at d = r * sqrt(0.5),
                        // about 0.707r. With r = 31 and d = 15.5 it adds 0.5 - 0.25 = 0.25.
                        islandElevation += Math.Max(0f, 0.5f - Math.Min(1f, distance * distance));
                    }
                }


                // "1 * noise" generates our basic land and sea, "0.5d * noise" modifies the terrain by adding
                // smaller islands and inlets, while "0.25 * noise" adds again smaller, detailed fractures and islands.
                for (int i = 0; i < settings.Frequency.Length; ++i)
                {
                    // FrequencyScale needs at least as many entries as Frequency.
                    float scale = settings.FrequencyScale[i];
                    float noiseResult = scale * SimplexNoise.Generate((noiseX + offsetX) * settings.Frequency[i], (noiseY + offsetY) * settings.Frequency[i]);
                    islandElevation += noiseResult;
                }

                elevation[x, y] = islandElevation;
                noiseX += increaseEachColBy;
            }
            noiseY += increaseEachRowBy;
        }

        // Negative cells clamp to 0 and stay at the minimum after normalizing, so only cells that
        // were above 0 come out above 0. For example -0.3, 0.1, 0.5 becomes 0, 0.1, 0.5, then 0,
        // 0.2, 1.
        float[,] clamped = Normalize(Clamp(elevation, 0f, 4f));

        return clamped;
    }

    public static TileMap GenerateLand(WorldGeneratorSettings settings, float[,] elevation)
    {
        // Only cells with elevation above 0 are written. All others keep the TileMap default.
        TileMap map = new TileMap(settings.Width, settings.Height);

        for (int y = 0; y < settings.Height; ++y)
        {
            for (int x = 0; x < settings.Width; ++x)
            {
                // Get the current elevation of this tile
                if (elevation[x, y] > 0)
                {
                    //Set the tile to be base terrain
                    map[x, y] = 1;
                }
            }
        }
        return map;
    }

    /// <summary>
    /// Takes an array of elevation values and generates a map of terrain types for each spot.
    /// </summary>
    /// <param name="settings"></param>
    /// <param name="elevation"></param>
    /// <returns></returns>
    public static TileMap GenerateTerrain(WorldGeneratorSettings settings, float[,] elevation)
    {
        TileMap map = new TileMap(settings.Width, settings.Height);

        // Terrain variance control
        float scale = (float)Rng.NextDouble() * 2 + 0.5f;
        scale += Math.Max(settings.Width, settings.Height) / 127.0f;
        // The seeded offsets shift the sampled noise window so terrain differs per seed.
        float offsetX = (float)Rng.NextDouble() * 2;
        float offsetY = (float)Rng.NextDouble() * 2;

        float increaseEachRowBy = 1.0f / (settings.Height - 1);
        float increaseEachColBy = 1.0f / (settings.Width - 1);

        float noiseY = 0.0f;
        // The outer ring of rows and columns is never written and keeps the TileMap default.
        for (int y = 1; y < settings.Height - 1; ++y)
        {
            float noiseX = 0.0f;
            for (int x = 1; x < settings.Width - 1; ++x)
            {
                // Get the current elevation of this tile
                float currentElevation = elevation[x, y];
                // Only land cells get a terrain type. Water cells keep the default.
                if (currentElevation > 0)
                {
                    currentElevation = elevation[x, y];
                    // Noise can pull a land cell down to 0 or below. It then fails every branch
                    // and stays Grass, so land never turns back into water.
                    currentElevation += SimplexNoise.Generate((noiseX + offsetX) * settings.ElevationFrequence, (noiseY + offsetY) * settings.ElevationFrequence) * settings.ElevationScale;

                    //Lets determine the elevation type
                    TerrainType type = TerrainType.Grass;

					if (currentElevation > 0.8f) //Mountains are very near the "peak" islands
					{
						type = TerrainType.Mountains;
					}
					else if (currentElevation > 0.6f)
					{
						type = TerrainType.Hills;
					}
					else if (currentElevation > 0f)
					{
						// noise * 0.5 + 0.5 maps -1..1 onto 0..1 before scaling. Moisture from 0.2
						// to 0.6 leaves the tile as Grass.
						float moisture = (SimplexNoise.Generate((noiseX + offsetX) * settings.MoistureFrequency, (noiseY + offsetY) * settings.MoistureFrequency) * 0.5f + 0.5f) * settings.MoistureScale;

						if (moisture < 0.2f)
						{
							type = TerrainType.Sand;
						}
						else if (moisture > 0.85f) //Swamps tend to be located near water, have high moisture
						{
							type = TerrainType.Swamp;
						}
						else if (moisture > 0.6f)
						{
							type = TerrainType.Forest;
						}

						//Set the tile to this terrain type
						map[x, y] = (byte)type;
					}

					//Set the tile to this terrain type
					map[x, y] = (byte)type;
                }
                noiseX += increaseEachColBy;
            }
            noiseY += increaseEachRowBy;
        }

        return map;
    }

    static void AddWorldInterestPoint(List<WorldInterestPoint> points, bool[,] existingPoints, TileMap terrain, WorldInterestPointType type, Point p, int distance, bool neighbours)
    {
        // Marking the tile, and optionally its neighbours, as taken makes every later placement
        // loop avoid it.
        points.Add(new WorldInterestPoint() { Type = type, Location = p, Distance = distance });
        existingPoints[p.X, p.Y] = true;
        if (neighbours)
        {
            foreach (Point n in terrain.Neighbours(p))
                existingPoints[n.X, n.Y] = true;
        }
    }

    /// <summary>
    /// Placement statistics kept across calls: the largest number of attempts any PlaceTown needed,
    /// and the WorldId that needed it.
    /// </summary>
    public static int TownPlacementCount = 0;
    public static int SingleTownPlacementCount = 0;
    public static int WorldId;
    public static int MaxTownWorldId;

    /// <summary>
    /// A tile qualifies when it is not water and fewer than a third of the one- and two-step
    /// neighbour entries are water. Entries repeat, so shared tiles count more than once. With 6
    /// neighbours per tile that is 6 + 36 = 42 entries, so at most 13 may be water.
    /// </summary>
    static bool GoodTownLocation(TileMap terrain, Point townPos)
    {
        SingleTownPlacementCount++;
        
        if (terrain[townPos] != (byte)TerrainType.Water)
        {
            List<Point> neighbours = terrain.Neighbours(townPos);
            List<Point> neighbours2 = new List<Point>(neighbours);
            foreach (Point n in neighbours)
            {
                neighbours2.AddRange(terrain.Neighbours(n));
            }
            var sum = neighbours2.Sum(np => terrain[np] == (byte)TerrainType.Water ? 1 : 0);
            if (sum < (neighbours2.Count / 3))
            {
                return true;
            }
        }
        return false;
    }

	/// <summary>
	/// Places the town on the map at the center, or where ever it finds valid terrain
	/// </summary>
    public static Point PlaceTown(TileMap terrain)
    {
        SingleTownPlacementCount = 0;
        int computerWidth = terrain.Width;
        int computerHeight = terrain.Height;
        Point townPos = new Point(computerWidth / 2, computerHeight / 2);
        // Random walk from the centre in steps of -1..1 on each axis. Leaving the map restarts it
        // at the centre. IsPointValid is tested first, so the terrain is never read off-map.
        while (!terrain.IsPointValid(townPos) || !GoodTownLocation(terrain, townPos))
        {
            if (!terrain.IsPointValid(townPos))
            {
                townPos = new Point(computerWidth / 2, computerHeight / 2);
            }
            townPos = new Point(townPos.X + Rng.Next(-1, 2), townPos.Y + Rng.Next(-1, 2));
        }
        if (SingleTownPlacementCount > TownPlacementCount)
        {
            TownPlacementCount = SingleTownPlacementCount;
            MaxTownWorldId = WorldId;
        }
        return townPos;
    }

    /// <summary>
    /// Mutates the caller's existingPoints, which must cover Width x Height. Placement order sets
    /// precedence: outposts, towers, pillars, forge, mines, interest points, then treasure.
    /// </summary>
    public static List<WorldInterestPoint> GenerateInterestPoints(GameWorldSize worldSize, TileMap terrain, PathFinder pather, Point townPos, bool[,] existingPoints)
    {
        List<WorldInterestPoint> points = new List<WorldInterestPoint>();

        int computerWidth = terrain.Width;
        int computerHeight = terrain.Height;

        int numOutposts = 0;

        // Too many interest points on small worlds results in a confined map
        switch (worldSize)
        {
            case GameWorldSize.Tiny:
                numOutposts = 1;
                break;
            case GameWorldSize.Small:
                numOutposts = 2;
                break;
            case GameWorldSize.Normal:
                numOutposts = 4;
                break;
            case GameWorldSize.Large:
                numOutposts = 6;
                break;
            case GameWorldSize.Huge:
                numOutposts = 9;
                break;
            case GameWorldSize.Enormous:
                numOutposts = 20;
                break;
        }

        //Outposts
        List<Point> outposts = new List<Point>();
        // Adding the town here keeps outposts at spacing distance from it, though the town is not
        // marked in existingPoints by this method.
        outposts.Add(townPos);
        for (int i = 0; i < numOutposts; ++i)
        {
            // num is always even and at least 2, and rings grow by one every two outposts. For
            // Normal (4 outposts, 63x127), ring 1 is at 11x27 and ring 2 at 27x59. With 9
            // outposts, ring 5 exceeds num/2 and reaches past the edge, which the clamp below
            // absorbs.
            int num = 2 * Math.Max(1, numOutposts / 2);
            int numInRing = i / 2 + 1; // generates 1,1,2,2,3,3,4,4,.. which fills up the "rings" surrounding the town.
            int x = numInRing * computerWidth / num - 4; // divide the space into rings and max off the edges a little
            int y = numInRing * computerHeight / num - 4;

            // Pick a random vertical angle to place this outpost on
            float angle = (float)(Math.PI * 2 * Rng.NextDouble());
            // Sine for X and cosine for Y trace an ellipse that matches the map's aspect ratio.
            float offsetX = (float)Math.Sin(angle) * x;
            float offsetY = (float)Math.Cos(angle) * y;
            Point p = new Point(computerWidth / 2 + (int)offsetX, computerHeight / 2 + (int)offsetY);

            // Make sure we are inside the world
            p.X = Mathf.Clamp(p.X, 0, computerWidth - 1);
            p.Y = Mathf.Clamp(p.Y, 0, computerHeight - 1);

            // Make sure the point is on land, not taken and not neighbouring a taken point and not too close to another outpost
            while (terrain[p] == (byte)TerrainType.Water || existingPoints[p.X, p.Y] || terrain.Neighbours(p).Exists(n => existingPoints[n.X, n.Y]) || outposts.FindIndex(mp => PointEx.DistanceSqr(mp, p) < 6) != -1)
            {
                // When the walk leaves the map, it restarts at a new angle on the same ring.
                p += new Point(Rng.Next(-1, 2), Rng.Next(-1, 2));
                if (!terrain.IsPointValid(p))
                {
                    angle = (float)(Math.PI * 2 * Rng.NextDouble());
                    offsetX = (float)Math.Sin(angle) * x;
                    offsetY = (float)Math.Cos(angle) * y;
                    p = new Point(computerWidth / 2 + (int)offsetX, computerHeight / 2 + (int)offsetY);
                    p.X = Mathf.Clamp(p.X, 0, computerWidth - 1);
                    p.Y = Mathf.Clamp(p.Y, 0, computerHeight - 1);
                }
            }
            outposts.Add(p);
            // Outposts also reserve their neighbours, so later points never sit right beside them.
            AddWorldInterestPoint(points, existingPoints, terrain, WorldInterestPointType.Outpost, p, pather.GetTileDistance(townPos, p), true);
        }

        {//scope " p " variable
            for (int i = 0; i < 4; ++i)
            {
                // Scatter towers around the map
                Point p = new Point((i % 2) * (computerWidth * 6 / 8) + computerWidth / 8, (i / 2) * (computerHeight * 6 / 8) + computerHeight / 8);
                // Towers only avoid water and taken tiles, and reserve no neighbours.
                while (terrain[p] == (byte)TerrainType.Water || existingPoints[p.X, p.Y])
                {
                    p += new Point(Rng.Next(-1, 2), Rng.Next(-1, 2));
                    if (!terrain.IsPointValid(p))
                        p = new Point((i % 2) * (computerWidth * 6 / 8) + computerWidth / 8, (i / 2) * (computerHeight * 6 / 8) + computerHeight / 8);
                }
                AddWorldInterestPoint(points, existingPoints, terrain, WorldInterestPointType.Tower, p, pather.GetTileDistance(townPos, p), false);
            }
        }//end scope

        //Generate pillars
        {//scope " p "
            // Scatter pillars around the map
            Point[] dirs = new Point[]{
                new Point(computerWidth / 2, computerHeight * 4 / 5),
                new Point(computerWidth / 2, computerHeight * 1 / 5),
                new Point(computerWidth * 4 / 5, computerHeight / 2),
                new Point(computerWidth * 1 / 5, computerHeight / 2)
            };
            for (int i = 0; i < 4; ++i)
            {
                Point p = dirs[i];
                // Pillars only need a valid, untaken tile. Water is allowed.
                while (!terrain.IsPointValid(p) || existingPoints[p.X, p.Y])
                {
                    p += new Point(Rng.Next(-1, 2), Rng.Next(-1, 2));
                    if (!terrain.IsPointValid(p))
                        p = dirs[i];
                }
                    AddWorldInterestPoint(points, existingPoints, terrain, WorldInterestPointType.Pillar, p, pather.GetTileDistance(townPos, p), false);
            }
        }//end scope

        //One forge!!!
        {
            // Pick a random vertical angle to place the forge on (think of a circle, rotating around the center)
            int x = computerWidth / 2;
            int y = computerHeight / 2;
            float angle = (float)(Math.PI * 2 * Rng.NextDouble());
            float offsetX = (float)Math.Sin(angle) * x;
            float offsetY = (float)Math.Cos(angle) * y;
            Point p = new Point(computerWidth / 2 + (int)offsetX, computerHeight / 2 + (int)offsetY);

            //Make sure the point is on land and not taken
            while (!terrain.IsPointValid(p) || terrain[p] == (byte)TerrainType.Water || existingPoints[p.X, p.Y])
            {
                p += new Point(Rng.Next(-1, 2), Rng.Next(-1, 2));
                if (!terrain.IsPointValid(p))
                {
                    angle = (float)(Math.PI * 2 * Rng.NextDouble());
                    offsetX = (float)Math.Sin(angle) * x;
                    offsetY = (float)Math.Cos(angle) * y;
                    p = new Point(computerWidth / 2 + (int)offsetX, computerHeight / 2 + (int)offsetY);
                }
            }
            AddWorldInterestPoint(points, existingPoints, terrain, WorldInterestPointType.Forge, p, pather.GetTileDistance(townPos, p), false);
        }

        // Area / 500, kept between 1 and 10. Tiny 21x39 gives 1, Small 33x63 gives 4, and Normal
        // 63x127 gives 16, capped to 10.
        int numMines =System.Math.Max(System.Math.Min((computerWidth * computerHeight) / 500, 10), 1);
        List<Point> mines = new List<Point>();
        for (int i = 0; i < numMines; ++i)
        {
            //Similar to above
            int num = System.Math.Max(1, numMines / 2);
            // With 10 mines, num is 5: mines 0-4 use ring 1 (a quarter width in, minus 4) and
            // mines 5-9 use ring 2. With 3 mines, num is 1, so ring 3 lies past the edge and is
            // clamped.
            int numInRing = i / num + 1;
            int x = numInRing * computerWidth / 4 - 4;
            int y = numInRing * computerHeight / 4 - 4;

            // Pick a random vertical angle to place mines on (think of a circle, rotating around the center)
            float angle = (float)(Math.PI * 2 * Rng.NextDouble());
            float offsetX = (float)Math.Sin(angle) * x;
            float offsetY = (float)Math.Cos(angle) * y;
            Point p = new Point(computerWidth / 2 + (int)offsetX, computerHeight / 2 + (int)offsetY);
            p.X = Mathf.Clamp(p.X, 0, computerWidth - 1);
            p.Y = Mathf.Clamp(p.Y, 0, computerHeight - 1);

            //Make sure the point is on land, not taken and not too close to another mine
            while (terrain[p] == (byte)TerrainType.Water || existingPoints[p.X, p.Y] || mines.FindIndex(mp => PointEx.DistanceSqr(mp, p) < 4) != -1)
            {
                p += new Point(Rng.Next(-1, 2), Rng.Next(-1, 2));
                if (!terrain.IsPointValid(p))
                {
                    angle = (float)(Math.PI * 2 * Rng.NextDouble());
                    offsetX = (float)Math.Sin(angle) * x;
                    offsetY = (float)Math.Cos(angle) * y;
                    p = new Point(computerWidth / 2 + (int)offsetX, computerHeight / 2 + (int)offsetY);
                    p.X = Mathf.Clamp(p.X, 0, computerWidth - 1);
                    p.Y = Mathf.Clamp(p.Y, 0, computerHeight - 1);
                }
            }
            mines.Add(p);
            AddWorldInterestPoint(points, existingPoints, terrain, WorldInterestPointType.Mine, p, pather.GetTileDistance(townPos, p), false);
        }

        //Minor points of interest strewn in a grid
        int numMyst = worldSize == GameWorldSize.Huge ? 8 : (worldSize == GameWorldSize.Enormous ? 9 : (worldSize == GameWorldSize.Large ? 7 : 6));
        int variance = 2;
        int myX = Rng.Next(numMyst);
        // myX walks rows (bounded by Height, used as p.Y) and myY walks columns (bounded by Width,
        // used as p.X).
        while (myX < computerHeight)
        {
            int myY = Rng.Next(numMyst);
            while (myY < computerWidth)
            {
                int tries = 3;
                while (tries > 0)
                {
                    // Jitter is -2..2 inclusive because Next excludes the upper bound. After 3
                    // failed tries the grid cell gets nothing.
                    Point p = new Point(myY + Rng.Next(-variance, variance + 1), myX + Rng.Next(-variance, variance + 1));

                    // The validity check runs first, so terrain and existingPoints are never
                    // indexed off-map.
                    bool fail = !terrain.IsPointValid(p) || terrain[p] == (byte)TerrainType.Water || existingPoints[p.X, p.Y];
                    if (!fail)
                    {
                        AddWorldInterestPoint(points, existingPoints, terrain, WorldInterestPointType.Interest, p, pather.GetTileDistance(townPos, p), false);
                        break;
                    }
                    --tries;
                }
                myY += numMyst;
            }
            myX += numMyst;
        }

        //More minor points of interest strewn in a grid
        int numChests = worldSize == GameWorldSize.Huge ? 8 : (worldSize == GameWorldSize.Enormous ? 9 : (worldSize == GameWorldSize.Large ? 7 : 6));
        variance = 2;
        myX = Rng.Next(numChests);
        while (myX < computerHeight)
        {
            int myY = Rng.Next(numChests);
            while (myY < computerWidth)
            {
                // Each grid cell tries to place 1 to 3 treasures.
                int numChestsHere = Rng.Next(3) + 1;
                for (int i = 0; i < numChestsHere; i ++)
                {
                    int tries = 3;
                    while (tries > 0)
                    {
                        Point p = new Point(myY + Rng.Next(-variance, variance + 1), myX + Rng.Next(-variance, variance + 1));

                        bool fail = !terrain.IsPointValid(p) || terrain[p] == (byte)TerrainType.Water || existingPoints[p.X, p.Y];
                        if (!fail)
                        {
                            AddWorldInterestPoint(points, existingPoints, terrain, WorldInterestPointType.Treasure, p, pather.GetTileDistance(townPos, p), false);
                            break;
                        }
                        --tries;
                    }
                }
                myY += numChests;
            }
            myX += numChests;
        }

        return points;
    }
}
