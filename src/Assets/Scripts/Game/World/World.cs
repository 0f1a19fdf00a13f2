/*
 * Holds the whole overworld state and advances it turn by turn: terrain and its rendered tile map,
 * a per-cell object grid, fog of war, towns, parties, notifications and accumulated resources.
 * Generate builds a new world from settings (terrain, starting town and cave, interest points,
 * outposts, misc locations, the main quest), while PostLoadSetup rebuilds the non-serialised parts
 * after a load. One of the two must run before any map query, since Width and Height read Terrain.
 * Objects and ObjectLayer are kept in step by AddObject, SpawnObject and RemoveObject, and fog
 * lives both in the private Overlay map and in TileState, which RemoveShroud updates together.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using System.Xml.Serialization;
using System.Diagnostics;
using UnityEngine;
using Debug = UnityEngine.Debug;

#region World Class

public class World
{
    /// <summary>
    /// Rendering tile map: Terrain remapped through GetTileBinding to atlas indices, so Void cells
    /// hold 255; it is rebuilt only at the end of Generate.
    /// </summary>
    public TileMap Tiles;
    /// <summary>
    /// One TerrainType value per cell; it drives movement costs, pathfinding and per-tile income,
    /// and Width and Height come from it.
    /// </summary>
    public TileMap Terrain;

    /// <summary>
    /// Not serialised; PostLoadSetup rebuilds it by scanning Objects for Town instances. During
    /// Generate the starting town is element 0 and outposts follow in location order, which
    /// SelectOutposts relies on for EnemyIndex.
    /// </summary>
    [XmlIgnore]
    public List<Town> Towns;

    /// <summary>
    /// Flat per-cell WorldTileState array indexed x + Width * y. It has no Owned value, so owned
    /// cells are stored as Visible and PostLoadSetup restores Owned from the owned towns.
    /// </summary>
    public byte[] TileState;
    /// <summary>
    /// Holds at most one WorldObject per cell, indexed [x, y]; rebuilt from Objects on load.
    /// </summary>
    public WorldObject[,] ObjectLayer;

    /// <summary>
    /// The numeric order matters: RemoveShroud only upgrades cells below Visible, and income and
    /// border code treat every value from Owned upward as owned land.
    /// </summary>
    private enum OverlayTiles : int
    {
        Hidden = 0,
        Shrouded = 1,
        Visible = 2,
        Owned = 3,
    }
    private TileMap Overlay;
    /// <summary>
    /// Per-terrain step costs indexed by TerrainType: for land parties, for steps that start on
    /// water, and for any party once Pegasus stables exist; Void costs byte.MaxValue in each table.
    /// </summary>
    public byte[] TileCosts, TileCostsWater, TileCostsPegasus;
    public PathFinder Pather;

    /// <summary>
    /// Starts at -1 and is incremented in NextTurn, so the first NextTurn makes it 0.
    /// </summary>
    public int Turn = -1;

    /// <summary>
    /// Countdown in turns to the next random world event, decremented once per NextTurn.
    /// </summary>
    public int NextEvent;

    public GameWorldSettings GenerationSettings;

    /// <summary>
    /// Objects created by SpawnObject during a turn; they occupy ObjectLayer at once but join
    /// Objects only when NextTurn calls AddObject on them.
    /// </summary>
    private List<WorldObject> m_newObjects = new List<WorldObject>();
    public List<WorldObject> Objects = new List<WorldObject>();
    public List<WorldNotification> Events = new List<WorldNotification>();
    public List<WorldParty> Parties = new List<WorldParty>();
    public TownResources Resources;
    /// <summary>
    /// Income per owned tile, indexed by TerrainType and added to Resources for each owned cell
    /// every turn.
    /// </summary>
    public TownResources[] TerrainValues = new TownResources[8];

    /// <summary>
    /// Every terrain except Void gets its own fresh TownResources entry. Water is expensive to
    /// enter from land (6 versus 2 for grass) and land is expensive to enter from water, while the
    /// Pegasus table makes every real terrain cost 2.
    /// </summary>
    public World()
    {
        TerrainValues[(int)TerrainType.Mountains] = new TownResources();
        TerrainValues[(int)TerrainType.Hills] = new TownResources();
        TerrainValues[(int)TerrainType.Forest] = new TownResources();
        TerrainValues[(int)TerrainType.Swamp] = new TownResources();
        TerrainValues[(int)TerrainType.Sand] = new TownResources();
        TerrainValues[(int)TerrainType.Water] = new TownResources();
        TerrainValues[(int)TerrainType.Grass] = new TownResources();


        TileCosts = new byte[8];
        TileCosts[(int)TerrainType.Grass] = 2;
        TileCosts[(int)TerrainType.Water] = 6;
        TileCosts[(int)TerrainType.Mountains] = 4;
        TileCosts[(int)TerrainType.Forest] = 3;
        TileCosts[(int)TerrainType.Swamp] = 3;
        TileCosts[(int)TerrainType.Hills] = 3;
        TileCosts[(int)TerrainType.Sand] = 3;
        TileCosts[(int)TerrainType.Void] = byte.MaxValue;

        TileCostsWater = new byte[8];
        TileCostsWater[(int)TerrainType.Grass] = 6;
        TileCostsWater[(int)TerrainType.Water] = 2;
        TileCostsWater[(int)TerrainType.Mountains] = 6;
        TileCostsWater[(int)TerrainType.Forest] = 6;
        TileCostsWater[(int)TerrainType.Swamp] = 6;
        TileCostsWater[(int)TerrainType.Hills] = 6;
        TileCostsWater[(int)TerrainType.Sand] = 6;
        TileCostsWater[(int)TerrainType.Void] = byte.MaxValue;

        TileCostsPegasus = new byte[8];
        TileCostsPegasus[(int)TerrainType.Grass]    = 2;
        TileCostsPegasus[(int)TerrainType.Water]    = 2;
        TileCostsPegasus[(int)TerrainType.Mountains] = 2;
        TileCostsPegasus[(int)TerrainType.Forest]    = 2;
        TileCostsPegasus[(int)TerrainType.Swamp]     = 2;
        TileCostsPegasus[(int)TerrainType.Hills]     = 2;
        TileCostsPegasus[(int)TerrainType.Sand]    = 2;
        TileCostsPegasus[(int)TerrainType.Void]    = byte.MaxValue;

    }
    /// <summary>
    /// Valid only once Terrain exists, that is after Generate or a load.
    /// </summary>
    public int Width { get { return Terrain.Width; } }
    public int Height { get { return Terrain.Height; } }

    /// <summary>
    /// Pending Void spawns: incremented by SpawnVoid, consumed and reset to zero by UpdateVoid.
    /// </summary>
    private int m_numVoidsToSpawn;

    /// <summary>
    /// Both the generator seed and WorldGenerator.WorldId come from settings.Id, so the same Id
    /// gives the same terrain. The order matters: town and cave placement rewrite Terrain before
    /// the PathFinder is built, interest point placement needs that pathfinder, and Tiles is
    /// remapped last so it reflects terrain changed by outposts. The quest wiring reads Game.World,
    /// so this instance must already be Game.World.
    /// </summary>
    public void Generate(GameWorldSettings settings, TextureAtlas tileSet)
    {
        GenerationSettings = settings;
        NextEvent = MyRandom.Range(5, 10);
        Debug.LogWarning("World " + settings.Id + " " + settings.WorldSize);

        Stopwatch sw = new Stopwatch();
        sw.Start();
        WorldGeneratorSettings generatorSettings = new WorldGeneratorSettings(settings.WorldSize);
        generatorSettings.Seed = settings.Id;
        WorldGenerator.WorldId = settings.Id;
        Terrain = WorldGenerator.Generate2(generatorSettings);

        Debug.LogWarning("World Generate Terrain " + sw.ElapsedMilliseconds);
        ObjectLayer = new WorldObject[Width, Height];
        Overlay = new TileMap(Width, Height);
        TileState = new byte[Width * Height];
        Resources = new TownResources();
        // Starting resources come from the current difficulty, added to an empty TownResources.
        Resources += Game.Difficulty.StartingResources;
        Towns = new List<Town>();
        //Generate the starting location
        Point startingPoint = WorldGenerator.PlaceTown(Terrain);

        // The starting town is added first and so is Towns[0]; AddTown also converts its ring of
        // neighbours to the town's base terrain and fills it with proxies.
        Town town = AddTown(WorldObjectType.FindType("Town") as WorldTownType, startingPoint, false);
        //Place the initial cave
        town.Owned = true;
        WorldObject caveObject = null;
        // Cave candidates are cells two steps from the start: neighbours of the ring that are
        // neither the start nor in the ring and hold no object yet.
        List<Point> newOwnedTiles = Terrain.Neighbours(startingPoint);
        List<Point> initialCaveLocations = new List<Point>(newOwnedTiles);
        initialCaveLocations.Add(startingPoint);
        List<Point> potential = new List<Point>();
        foreach (Point p in newOwnedTiles)
        {
            foreach (Point pp in Terrain.Neighbours(p))
            {
                if (!initialCaveLocations.Contains(pp))
                {
                    if (ObjectLayer[pp.X, pp.Y] == null)
                        potential.Add(pp);
                }
            }
        }
        Point pot = potential.FromArray();
        // The chosen cell is forced to Grass before the cave is placed there.
        Terrain[pot] = (byte)TerrainType.Grass;

        if (ObjectLayer[pot.X, pot.Y] == null)
        {
            caveObject = WorldObject.CreateObject(WorldObjectType.FindType("Tutorial Cave"), pot);
            ((DungeonWorldObject)caveObject).Level = 0;
            AddObject(caveObject);
        }
        Pather = new PathFinder(Terrain);

        Debug.LogWarning("World Generate Paths " + sw.ElapsedMilliseconds);

        // Blocked-cell mask for interest point placement: every cell that already holds an object,
        // plus every cell within two steps of the starting town.
        bool[,] tempMap = new bool[Width, Height];
        for (int i = 0; i < Width; i++)
        {
            for (int j = 0; j < Height; j++)
            {
                tempMap[i, j] = ObjectLayer[i, j] != null;
            }
            List<Point> terrainNeighbours = Terrain.Neighbours(startingPoint);
            foreach (Point p in terrainNeighbours)
            {
                foreach (Point pp in Terrain.Neighbours(p))
                {
                    tempMap[pp.X, pp.Y] = true;
                }
            }
        }

        List<WorldInterestPoint> interestPoints = WorldGenerator.GenerateInterestPoints(GenerationSettings.WorldSize,Terrain, Pather, startingPoint, tempMap);
        // Treasure kinds alternate between the two names and are then shuffled; with 5 treasures
        // the list holds three 0s and two 1s in random order, and each Treasure point pops one
        // from the end.
        int numTreasures = interestPoints.Sum(ip => ip.Type == WorldInterestPointType.Treasure ? 1 : 0);
        List<int> treasureType = new List<int>(numTreasures);
        string[] treasureNames = new string[] { "Treasure", "Crystal" };
        for (int i = 0; i < numTreasures; i++)
        {
            treasureType.Add(i % treasureNames.Length);
        }
        treasureType.Shuffle();

        Debug.LogWarning("World Generate Interest " + sw.ElapsedMilliseconds);
        List<WorldInterestPoint> miscPlaces = new List<WorldInterestPoint>();
        List<WorldInterestPoint> outposts = new List<WorldInterestPoint>();
        // Each Pillar point takes the next name from a shuffled list of the four pillar names, so
        // each pillar type is placed at most once.
        string[] pillarNames = new string[] { "Pillar of Air", "Pillar of Earth", "Pillar of Fire", "Pillar of Water" };
        List<string> remainingPillars = new List<string>(pillarNames);
        remainingPillars.Shuffle();
        foreach (WorldInterestPoint ip in interestPoints)
        {
            switch (ip.Type)
            {
                // Town points create nothing here; Outpost and Interest points are collected and
                // placed after the loop.
                case (WorldInterestPointType.Town):
                    break;
                case (WorldInterestPointType.Outpost):
                    outposts.Add(ip);
                    break;
                case (WorldInterestPointType.Tower):
                    AddObject(WorldObject.CreateObject(WorldObjectType.FindType("Crystal Tower"), ip.Location));
                    break;
                case (WorldInterestPointType.Pillar):
                    AddObject(WorldObject.CreateObject(WorldObjectType.FindType(remainingPillars.First()), ip.Location));
                    remainingPillars.RemoveAt(0);
                    break;
                case (WorldInterestPointType.Forge):
                    AddObject(WorldObject.CreateObject(WorldObjectType.FindType("The Forge"), ip.Location));
                    break;
                case (WorldInterestPointType.Mine):
                    AddObject(WorldObject.CreateObject(WorldObjectType.FindType("Crystal Mine"), ip.Location));
                    break;
                case (WorldInterestPointType.Interest):
                    miscPlaces.Add(ip);
                    break;
                case (WorldInterestPointType.Treasure):
                    int treasure = treasureType[treasureType.Count - 1];
                    treasureType.RemoveAt(treasureType.Count - 1);
                    AddObject(WorldObject.CreateObject(WorldObjectType.FindType(treasureNames[treasure]), ip.Location));
                    break;
            }
        }
        // Outposts are placed before the misc locations because SelectOutposts indexes Towns
        // assuming only the starting town precedes them.
        SelectOutposts(outposts);
        SelectMiscLocations(miscPlaces);

        //Fill the shroud
        for (int x = 0; x < Height; x++)
        {
            for (int y = 0; y < Width; y++)
            {
                // Marks every cell Hidden; the index y + Width * x uses y as the column and x as
                // the row, matching x + Width * y elsewhere.
                this.TileState[y + this.Width * x] = 0;
            }
        }

        // These are lazy queries over Game.World.Objects, evaluated only where they are used
        // below.
        IEnumerable<WorldObject> ccrystalTowers = Game.World.Objects.Where(wo => wo is CrystalTowerWorldObject);
        IEnumerable<WorldObject> pillars = Game.World.Objects.Where(wo => wo.Type.name.StartsWith("Pillar"));

        QuestType mq = UnityEngine.Resources.Load("Quests/Main/Main Quest", typeof(QuestType)) as QuestType;
        Quest mainQuest = QuestType.CreateQuest(mq, startingPoint, startingPoint);

        MultiStageQuest stages = mainQuest as MultiStageQuest;

        MultiPhaseQuest firstQuest = stages.Stages[0] as MultiPhaseQuest;
        // Single throws unless exactly one object carries each pillar name, so generation needs
        // all four pillars.
        firstQuest.Phases[0].End = pillars.Single(p => p.Name == "Pillar of Air").Position;
        firstQuest.Phases[1].End = pillars.Single(p => p.Name == "Pillar of Earth").Position;
        firstQuest.Phases[2].End = pillars.Single(p => p.Name == "Pillar of Fire").Position;
        firstQuest.Phases[3].End = pillars.Single(p => p.Name == "Pillar of Water").Position;

        Quest second = stages.Stages[1];
        // The forge starts cleared with icon 1; PostLoadSetup repeats these two assignments for
        // older saves.
        DungeonWorldObject forge = Game.World.Objects.Find(wo => wo.Name == "The Forge") as DungeonWorldObject;
        second.End = forge.Position;
        forge.Cleared = true;
        forge.Icon = 1;

        MultiPhaseQuest crystalquest = (MultiPhaseQuest)stages.Stages[2];
        // The four crystal quest phases take the first four crystal towers in Objects order;
        // ElementAt throws if fewer than four were generated.
        crystalquest.Phases[0].End = ccrystalTowers.ElementAt(0).Position;
        crystalquest.Phases[1].End = ccrystalTowers.ElementAt(1).Position;
        crystalquest.Phases[2].End = ccrystalTowers.ElementAt(2).Position;
        crystalquest.Phases[3].End = ccrystalTowers.ElementAt(3).Position;

        QuestManager.CreateQuest(mainQuest);

        // Reveals around owned towns and parties once every object is in place.
        InitializeOverlay();

        Tiles = TileMap.RemapTiles(Terrain, GetTileBinding(tileSet));
        sw.Stop();
        Debug.LogWarning("World Generate End " + sw.ElapsedMilliseconds);
    }

    /// <summary>
    /// Maps each TerrainType to an atlas index for TileMap.RemapTiles. Void maps to byte.MaxValue,
    /// which is how UpdateVoid recognises Void cells in Tiles, and each atlas index is cast to
    /// byte.
    /// </summary>
    public byte[] GetTileBinding(TextureAtlas tileSet)
    {
        byte[] bindings = new byte[8];
        bindings[(int)TerrainType.Water] = (byte)tileSet.FindIndex("water3__0000");
        bindings[(int)TerrainType.Grass] = (byte)tileSet.FindIndex("grass");
        bindings[(int)TerrainType.Forest] = (byte)tileSet.FindIndex("forest");
        bindings[(int)TerrainType.Sand] = (byte)tileSet.FindIndex("sand");
        bindings[(int)TerrainType.Swamp] = (byte)tileSet.FindIndex("swamp");
        bindings[(int)TerrainType.Hills] = (byte)tileSet.FindIndex("hills");
        bindings[(int)TerrainType.Mountains] = (byte)tileSet.FindIndex("mountains");
        bindings[(int)TerrainType.Void] = byte.MaxValue;
        return bindings;
    }

    /// <summary>
    /// Assigns one of four outpost types to each collected location and places it. A location's
    /// score for a type is 2 if its own cell has the type's base terrain, plus 1 for every matching
    /// neighbour and every matching neighbour-of-neighbour, counted once per path, so a cell
    /// reachable through two neighbours counts twice. A type and a location are compatible whenever
    /// that score is above zero.
    /// </summary>
    private void SelectOutposts(List<WorldInterestPoint> locations)
    {
        string[] outpostNames = new string[] { "Outpost", "Swamp Outpost", "Fae Outpost", "Artificers Outpost" };
        WorldOutpostType[] outposts = new WorldOutpostType[outpostNames.Length];
        for (int t = 0; t < outposts.Length; t++)
        {
            outposts[t] = WorldObjectType.FindType(outpostNames[t]) as WorldOutpostType;
        }
        int[,] score = new int[outpostNames.Length, locations.Count];

        for (int locIndex = 0; locIndex < locations.Count; locIndex++)
        {

            WorldInterestPoint ip = locations[locIndex];
            for (int outpostIndex = 0; outpostIndex < outpostNames.Length; outpostIndex++)
            {
                if (Terrain[ip.Location] == (byte)outposts[outpostIndex].BaseTerrain)
                    score[outpostIndex, locIndex] += 2;
            }
            foreach (Point p in Terrain.Neighbours(ip.Location))
            {
                for (int outpostIndex = 0; outpostIndex < outpostNames.Length; outpostIndex++)
                {
                    if (Terrain[p] == (byte)outposts[outpostIndex].BaseTerrain)
                        score[outpostIndex, locIndex]++;
                    foreach (Point pp in Terrain.Neighbours(p))
                    {
                        if (Terrain[pp] == (byte)outposts[outpostIndex].BaseTerrain)
                            score[outpostIndex, locIndex]++;
                    }
                }
            }
        }
        int g1 = outpostNames.Count();
        int g2 = locations.Count();
        // Bipartite graph: vertices 0..g1-1 are outpost types and g1..g1+g2-1 are locations, with
        // edges only from type to location.
        int vertices = g1 + g2;
        bool[,] graph = new bool[vertices, vertices];
        for (int i = 0; i < outpostNames.Length; i++)
        {
            for (int j = 0; j < locations.Count; j++)
            {
                if (score[i, j] > 0)
                {
                    graph[i, j + g1] = true;
                }
            }
        }

        BipartiteMatching matching = new BipartiteMatching(graph, g1, g2);
        // Hopcroft-Karp finds a maximum matching, so as many distinct types as possible get a
        // compatible location; selection starts at 1 for each matched type and 0 otherwise,
        // counting uses per type.
        matching.HopcroftKarp();
        int[] selection = new int[outpostNames.Length];
        for (int i = 0; i < selection.Length; i++)
        {
            selection[i] = matching.PairG1[i] != matching.NIL ? 1 : 0;
        }
        // PairG2 is indexed by vertex number, hence the loop starts at g1; the array is modified
        // in place.
        int[] locationOutposts = matching.PairG2;
        for (int i = g1; i < locationOutposts.Length; i++)
        {
            // Unmatched locations take the least-used type, the lowest index on ties. Example:
            // with types 0, 1 and 3 matched (selection [1,1,0,1]), the first unmatched location
            // gets type 2 and the next type 0.
            if (locationOutposts[i] == matching.NIL)
            {
                int curr = Array.IndexOf(selection, selection.Min());
                selection[curr]++;
                locationOutposts[i] = curr;
            }

            int locIndex = i - g1;
            WorldInterestPoint ip = locations[locIndex];
            int outpostIndex = locationOutposts[i];
            WorldTownType outpostType = outposts[outpostIndex];

            // Locations are added in order, so location i becomes Towns[1 + i] behind the starting
            // town.
            AddTown(outpostType, ip.Location, true);
        }
        // Each outpost's EnemyIndex is the Towns index of the nearest other outpost by squared
        // distance; with fewer than two outposts this step is skipped.
        if (locations.Count > 1)
        {
            for (int i = 0; i < locations.Count; i++)
            {
                WorldInterestPoint ip = locations[i];
                int d = int.MaxValue;
                int id = -1;
                for (int j = 0; j < locations.Count; j++)
                {
                    if (j == i)
                        continue;
                    int d1 = PointEx.DistanceSqr(ip.Location, locations[j].Location);
                    if (d1 < d)
                    {
                        d = d1;
                        id = j;
                    }
                }
                ((CapturableTown)this.Towns.ElementAt(1 + i)).EnemyIndex = 1 + id;
            }
        }
    }

    /// <summary>
    /// The shuffled locations cycle through the twelve-name list, so three in every twelve are
    /// Unique slots. Unique slots draw from a pool that holds every unique name ceil(Width * Height
    /// / 2000) times, at least once; a 100 x 100 map gives 5 copies, 50 entries. When the pool is
    /// empty a Unique slot is left without an object.
    /// </summary>
    private void SelectMiscLocations(List<WorldInterestPoint> miscPlaces)
    {
        string[] randomMiscPlaceNames = new string[] { "Cottage", "Crystal Camp", "Cave", "Dungeon", "Crypt", "Labyrinth", "Tower", "TwinTowers", "TripleTowers", "Unique", "Unique", "Unique" };
        string[] uniqueMiscPlaceNames = new string[] { "Thieves Guild", "Warrior Trainer", "School of Fire", "School of Water", "School of Stone", "School of Air", "Temple of Light", "Temple of Darkness", "Witch Hut", "Alchemist Hut" };
        List<string> remainingUniqueMiscPlaces = new List<string>();
        for (int i = Mathf.Max(1, Mathf.CeilToInt(Width * Height / 2000.0f)); i > 0; --i)
        {
            remainingUniqueMiscPlaces.AddRange(uniqueMiscPlaceNames);
        }
        miscPlaces.Shuffle();
        for (int i = 0; i < miscPlaces.Count; i++)
        {
            string miscPlaceName = randomMiscPlaceNames[i % randomMiscPlaceNames.Length];
            if (miscPlaceName == "Unique")
            {
                if (remainingUniqueMiscPlaces.Count == 0)
                {
                    continue;
                }
                miscPlaceName = remainingUniqueMiscPlaces.FromArray();
                // Remove takes out a single copy, so the same unique place can appear again while
                // copies remain.
                remainingUniqueMiscPlaces.Remove(miscPlaceName);
            }
            WorldInterestPoint ip = miscPlaces[i];
            WorldObjectType miscPlaceType = WorldObjectType.FindType(miscPlaceName);
            if (null == miscPlaceType)
            {
                // A missing type is logged and still passed to CreateObject.
                Debug.Log("!" + miscPlaceName);
            }
            AddObject(WorldObject.CreateObject(miscPlaceType, ip.Location));
        }
    }

    /// <summary>
    /// Makes sure the various attributes used in-game that are not serialised are intialised
    /// </summary>
	public void PostLoadSetup()
    {
        // The pathfinder and object grid are rebuilt from the loaded Terrain and Objects before
        // anything below queries them.
        this.Pather = new PathFinder(Terrain);
        ObjectLayer = new WorldObject[Width, Height];
        foreach (WorldObject wo in Objects)
        {
            ObjectLayer[wo.Position.X, wo.Position.Y] = wo;
        }

        // Overlay is restored from TileState; any other stored value falls through without an
        // assignment.
        Overlay = new TileMap(Width, Height);
        for (int i = 0; i < Height; i++)
        {
            for (int j = 0; j < Width; j++)
            {
                switch ((WorldTileState)TileState[j + i * Width])
                {
                    case (WorldTileState.Hidden):
                        Overlay[j, i] = (byte)OverlayTiles.Hidden;
                        break;
                    case (WorldTileState.Shrouded):
                        Overlay[j, i] = (byte)OverlayTiles.Shrouded;
                        break;
                    case (WorldTileState.Visible):
                        Overlay[j, i] = (byte)OverlayTiles.Visible;
                        break;
                }
            }
        }
        this.Towns = new List<Town>();
        foreach (WorldObject wo in Objects)
        {
            if (wo is Town)
            {
                Towns.Add((Town)wo);
            }
            else if (wo is TownProxy)
            {
                TownProxy tp = wo as TownProxy;
                // Proxies are re-linked into their town: Proxies is zero-based while TownSlot
                // starts at 1, matching the slot numbers AddTown passes to ConstructBuilding, and
                // the icon comes from the building in that slot.
                tp.Town.Proxies[tp.TownSlot - 1] = tp;
                var wot = FlowController.Instance.WorldTextures;
                int assetindex = wot.FindAnimationIndex(tp.Town.Buildings[tp.TownSlot].Type.WorldIconName);
                tp.WorldIcon = assetindex;
            }
        }

        // Owned state is not kept in TileState, so it is recomputed as each owned town's cell and
        // its neighbours.
        foreach (Town town in Towns)
        {
            if (town.Owned)
            {
                Overlay[town.Position] = (byte)OverlayTiles.Owned;
                foreach (Point p in Overlay.Neighbours(town.Position))
                {
                    Overlay[p] = (byte)OverlayTiles.Owned;
                }
            }
        }

        // The static Pegasus flag is recomputed: true when any owned town has stables at level 2
        // or above.
        BuildingStables.HasPegasusStables = false;
        foreach (Town town in Towns)
        {
            if (town.Owned)
            {
                foreach (Building b in town.Buildings)
                {
                    BuildingStables bt = b as BuildingStables;
                    if (bt != null && bt.Level >= 2)
                    {
                        BuildingStables.HasPegasusStables = true;
                    }
                }
            }
        }
        foreach (WorldParty party in (Game.World.Parties))
        {
            party.SetIcons();
        }

        if (SaveLoadXml.CurrentLoadingVersion < 17)
        {
            //Get crystal towers and empty forge quests functional again.
            DungeonWorldObject forge = Objects.Find(wo => wo.Name == "The Forge") as DungeonWorldObject;
            // Saves below format 17 get the forge marked cleared, and each already cleared pillar
            // is recorded in WorldDB and replayed through the forge's PostDungeonCompleted.
            forge.Cleared = true;
            forge.Icon = 1;
            string[] pillarNames = new string[] { "Pillar of Air", "Pillar of Earth", "Pillar of Fire", "Pillar of Water" };
            foreach (WorldObject wo in Objects)
            {
                if (pillarNames.Contains(wo.Name))
                {
                    DungeonWorldObject pillar = wo as DungeonWorldObject;
                    if (pillar.Cleared)
                    {
                        WorldDB.SetValue(pillar.Name, 1);
                        forge.PostDungeonCompleted(pillar);
                    }
                }
            }
        }
    }

    /// <summary>
    /// For the starting town every neighbour becomes base terrain and gets a proxy. For an outpost
    /// only non-water neighbours are converted first, then neighbours with Y &lt;= the town's Y are
    /// dropped, so proxies sit only on cells with larger Y. Each proxy cell is then set to base
    /// terrain even if it was water, and its empty lot is built in slot count + 1, starting at 1.
    /// </summary>
    private Town AddTown(WorldTownType townType, Point townPos, bool outpost)
    {
        Town t = WorldObject.CreateObject(townType, townPos) as Town;
        this.AddObject(t);

        Towns.Add(t);
        Terrain[townPos] = (byte)townType.BaseTerrain;
        List<Point> neighbours = Terrain.Neighbours(townPos);
        if (outpost)
        {
            foreach (Point p in neighbours)
            {
                if (Terrain[p] != (byte)TerrainType.Water)
                    Terrain[p] = (byte)townType.BaseTerrain;
            }
            neighbours.RemoveAll(p => p.Y <= townPos.Y);
        }
        else
        {
            foreach (Point p in neighbours)
            {
                Terrain[p] = (byte)townType.BaseTerrain;
            }
        }
        WorldObjectType proxyType = WorldObjectType.FindType("TownProxy");
        int count = 0;
        foreach (Point p in neighbours)
        {
            this.AddObject(WorldObject.CreateObject(proxyType, p));
            t.ConstructBuilding(townType.EmptyLotType, count + 1);
            Terrain[p] = (byte)townType.BaseTerrain;
            count++;
        }
        return t;
    }

    /// <summary>
    /// Starts a fresh overlay and reveals radius 1 as owned around each owned town, then each
    /// party's vision radius as visible. Towns go first so their cells become Owned; a later party
    /// pass cannot downgrade a cell already at Visible or above.
    /// </summary>
    private void InitializeOverlay()
    {
        Overlay = new TileMap(Width, Height);

        foreach (Town town in Towns)
        {
            if (town.Owned)
            {
                RemoveShroud(town.Position, 1, true);
            }
        }
        foreach (WorldParty party in Parties)
        {
            RemoveShroud(party.Position, party.VisionRadius, false);
        }

        CalculateOutline();
    }

    /// <summary>
    /// Shrouded cells count as visible; only Hidden returns false.
    /// </summary>
    public bool IsTileVisible(Point p)
    {
        return TileState[p.X + Width * p.Y] != (byte)WorldTileState.Hidden;
    }

    /// <summary>
    /// A cell below Visible becomes Owned or Visible in the overlay and Visible in TileState; cells
    /// already Visible are not upgraded to Owned. At radius 0 Hidden neighbours become Shrouded,
    /// giving a one-cell fringe; otherwise each neighbour is revisited with radius - 1. Example:
    /// radius 1 reveals the center and its neighbours and shrouds the ring beyond. Overlapping
    /// paths revisit cells, so cost grows quickly with radius.
    /// </summary>
    public void RemoveShroud(Point center, int radius, bool owned)
    {
        if (Overlay[center] < (byte)OverlayTiles.Visible)
        {
            Overlay[center] = owned ? (byte)OverlayTiles.Owned : (byte)OverlayTiles.Visible;

            TileState[center.X + Width * center.Y] = (byte)WorldTileState.Visible;
        }

        if (radius == 0)
        {
            foreach (Point p in Overlay.Neighbours(center))
            {
                if (Overlay[p] == 0)
                {
                    Overlay[p] = (byte)OverlayTiles.Shrouded;
                    TileState[p.X + Width * p.Y] = (byte)WorldTileState.Shrouded;
                }
            }
        }
        else
        {
            foreach (Point p in Overlay.Neighbours(center))
            {
                RemoveShroud(p, radius - 1, owned);
            }
        }
    }

    public void CalculateOutline()
    {
    }


    /// <summary>
    /// Uses the three-argument overload with water excluded.
    /// </summary>
    public Point FindEmptyTile(Point closeTo, int distance)
    {
        return FindEmptyTile(closeTo, distance, false);
    }
    /// <summary>
    /// Starts at a point on a circle of the given radius at a random angle, with components
    /// truncated toward zero, then random-walks until the cell is on the map, not water unless
    /// allowed, and not the position of any object in Objects. Whenever the walk leaves the map, a
    /// new start is taken on an ellipse whose radii come from MyRandom.Range(x / 2, x + count), and
    /// count rises on each restart so the range widens.
    /// </summary>
    public Point FindEmptyTile(Point closeTo, int distance, bool allowWater)
    {
        int x = distance;
        int a = x;
        int b = x;
        float angletoX = 2 * Mathf.PI * MyRandom.Value;
        float dx = Mathf.Sin(angletoX) * a;
        float dy = Mathf.Cos(angletoX) * b;
        Point newTile = closeTo + new Point((int)dx, (int)dy);
        Point finalTile = newTile;
        int count = 0;
        while (!Tiles.IsPointValid(finalTile) || ((!allowWater && Terrain[finalTile] == (byte)TerrainType.Water) ||
            Objects.FindIndex(o => o.Position == finalTile) != -1))
        {
            finalTile += new Point(MyRandom.Range(-1, 2), MyRandom.Range(-1, 2));
            if (!Tiles.IsPointValid(finalTile))
            {
                a = MyRandom.Range(x / 2, x + count);
                b = MyRandom.Range(x / 2, x + count);
                angletoX = 2 * Mathf.PI * MyRandom.Value;
                dx = Mathf.Sin(angletoX) * a;
                dy = Mathf.Cos(angletoX) * b;
                newTile = closeTo + new Point((int)dx, (int)dy);
                finalTile = newTile;
                count++;
            }
        }
        return finalTile;
    }

    /// <summary>
    /// Claims the ObjectLayer cell at once, but only rejects a position already used by another
    /// queued object, logging and returning null; a cell holding an older object is overwritten.
    /// AddObject later accepts it because the cell already holds this same object.
    /// </summary>
    public WorldObject SpawnObject(WorldObject wo)
    {
        if (m_newObjects.Find(w => w.Position == wo.Position) != null)
        {
            Debug.LogWarning("Spawning two objects at same point " + wo.Position + " : " + wo + " : " + ObjectLayer[wo.Position.X, wo.Position.Y]);
            return null;
        }
        else
        {
            ObjectLayer[wo.Position.X, wo.Position.Y] = wo;
            m_newObjects.Add(wo);
        }
        return wo;
    }
    /// <summary>
    /// Refuses, logs and returns null when the cell holds a different object; the same object
    /// already in the cell is accepted, which is how SpawnObject's queued objects are added.
    /// </summary>
    public WorldObject AddObject(WorldObject wo)
    {
        if (ObjectLayer[wo.Position.X, wo.Position.Y] != null && wo != ObjectLayer[wo.Position.X, wo.Position.Y])
        {
            Debug.LogError("Creating two objects at same point " + wo.Position + " : " + wo + " : " + ObjectLayer[wo.Position.X, wo.Position.Y]);
            return null;
        }
        else
        {
            ObjectLayer[wo.Position.X, wo.Position.Y] = wo;
            Objects.Add(wo);
        }
        return wo;
    }

    /// <summary>
    /// Clears the cell whatever it holds.
    /// </summary>
    public void RemoveObject(WorldObject wo)
    {
        ObjectLayer[wo.Position.X, wo.Position.Y] = null;
        Objects.Remove(wo);
    }

    /// <summary>
    /// Reveals around the new position with the party's vision radius and informs the quest system;
    /// movement points and path are left to the caller.
    /// </summary>
    public void MoveTo(WorldParty wp, Point position)
    {
        wp.Position = position;
        RemoveShroud(wp.Position, wp.VisionRadius, false);
        QuestManager.PartyMoved(wp, position);
    }


    /// <summary>
    /// The call sits before || so every party steps even after one has returned true; the result is
    /// true if any party moved and still has path left.
    /// </summary>
    public bool MoveParties()
    {
        bool itMoved = false;
        foreach (WorldParty wp in Parties)
        {
            itMoved = MoveParty(wp) || itMoved;
        }
        return itMoved;
    }

    /// <summary>
    /// The cost comes from the target terrain; the table is chosen first by Pegasus stables, then
    /// by whether the step starts on water. Example: grass to water costs 6, water to grass 6,
    /// water to water 2; with Pegasus stables any non-Void step costs 2.
    /// </summary>
    public int GetMovementCost(Point from, Point to)
    {
        TerrainType currtTerrain = (TerrainType)Terrain[from];
        TerrainType tgtTerrain = (TerrainType)Terrain[to];
        if (BuildingStables.HasPegasusStables)
        {
            return TileCostsPegasus[(int)tgtTerrain];
        }
        else if (currtTerrain == TerrainType.Water)
        {
            return TileCostsWater[(int)tgtTerrain];
        }
        return TileCosts[(int)tgtTerrain];
    }

    /// <summary>
    /// Path[0] is the current cell and Path[1] the next, so a one-point path has nothing left to
    /// do.
    /// </summary>
    public bool CanMoveThisTurn(WorldParty wp)
    {
        if (wp.Path != null && wp.Path.Path.Count > 1)
        {
            Point nextPoint = wp.Path.Path[1];
            int moveCost = GetMovementCost(wp.Position, nextPoint);
            if (wp.MovementPoints >= moveCost)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// When movement points cover the step, Path[0] is dropped and the party moves to the new first
    /// point. Reaching the last point clears the path and returns false, as does lacking points;
    /// true means it moved and has more path. It relies on a non-null path holding at least two
    /// points, which RoutePartyTo's direct case and this method's clearing keep.
    /// </summary>
    public bool MoveParty(WorldParty wp)
    {
        if (wp.Path != null)
        {
            // The tutorial flag is set whenever a path exists, even if no step is taken.
            TutorialManager.SetState("PartyMoved", true);

            Point nextPoint = wp.Path.Path[1];
            int moveCost = GetMovementCost(wp.Position, nextPoint);
            if (wp.MovementPoints >= moveCost)
            {
                wp.MovementPoints -= moveCost;
                wp.Path.Path.RemoveAt(0);
                MoveTo(wp, wp.Path.Path.First());
                if (wp.Path.Path.Count == 1)
                {
                    wp.Path = null;
                }
                else
                {
                    return true;
                }
            }
        }
        return false;
    }


    /// <summary>
    /// Runs in a fixed order: alerts are cleared, turn and idle counters advance, quests and
    /// objects update, dead objects leave the grid and list, notifications update and resolved ones
    /// go, queued spawns are added, then fog, parties, income and random events are processed.
    /// </summary>
    public void NextTurn()
    {
        TutorialManager.SetState("EndTurn", true);
        Game.World.Events.RemoveAll(e => e.Type == WorldNotificationType.Alert);

        // Checked before the increment, so analytics fire when the old turn value is 0, 10, 20 and
        // so on.
        if (Turn % 10 == 0)
        {
            GoogleAnalytics.LogEvent("turn", Turn.ToString());
        }
        Turn++;

        WorldDB.AdjustValue("Idle", 1);

        QuestManager.NextTurn();

        foreach (WorldObject wo in Objects)
        {
            wo.NextTurn();
            // Dead objects free their cell here; list removal waits until after the loop so
            // Objects is not changed while it is enumerated.
            if (!wo.Alive)
            {
                ObjectLayer[wo.Position.X, wo.Position.Y] = null;
            }
        }
        Objects.RemoveAll(wo => !wo.Alive);

        foreach (WorldNotification wn in this.Events)
        {
            wn.NextTurn();
        }
        Events.RemoveAll(e => e.State == WorldNotificationState.Resolved);

        // Objects spawned this turn join Objects now, after the dead ones are gone.
        foreach (WorldObject wo in this.m_newObjects)
        {
            AddObject(wo);
        }
        m_newObjects.Clear();

        #region Update Shroud
        // Visible cells drop to Shrouded while Owned cells stay; the party and town passes below
        // reveal again what is still in sight. TileState is not changed here.
        for (int i = 0; i < Height; i++)
        {
            for (int j = 0; j < Width; j++)
            {
                if (Overlay[j, i] == (byte)OverlayTiles.Visible)
                    Overlay[j, i] = (byte)OverlayTiles.Shrouded;
            }
        }
        foreach (WorldParty wp in Parties)
        {
            // Movement points refill, then passive world skills of active members and every
            // building of every owned town run for this party, so buildings act once per party.
            wp.MovementPoints = wp.MaxMovementPoints;

            foreach (Creature member in wp.Party.ActiveMembers)
            {
                foreach (Skill s in member.Skills)
                {
                    if (s is PassiveWorldSkill)
                    {
                        ((PassiveWorldSkill)s).NextWorldTurn(wp);
                    }
                }
            }
            foreach (Town t in Towns)
            {
                if (t.Owned)
                {
                    foreach (Building b in t.Buildings)
                    {
                        if (b != null)
                            b.NextWorldTurn(wp);
                    }
                }
            }
            // Heal divisor: starts at 8, every temple in any owned town multiplies it by 0.75, and
            // standing on an owned town's cell halves it. Example: one temple with the party in
            // that town gives 8 * 0.75 * 0.5 = 3, so members regain MaxHP / 3 and MaxMP / 3,
            // truncated and clamped to the maximum.
            float rate = 8f;
            int count = 0;
            foreach (Town t in Towns)
            {
                if (t.Owned)
                {
                    count = t.Buildings.Sum(b => b is BuildingTemple ? 1 : 0);
                    for (int i = 0; i < count; i++)
                    {
                        rate *= 0.75f;
                    }
                    if (t.Position == wp.Position)
                    {
                        rate *= 0.5f;
                    }
                }
            }
            foreach (Creature member in wp.Party.LivingMembers)
            {
                member.Stats.HP = Mathf.Clamp(member.Stats.HP + (int)(member.Stats.MaxHP / rate), 0, member.Stats.MaxHP);
                member.Stats.MP = Mathf.Clamp(member.Stats.MP + (int)(member.Stats.MaxMP / rate), 0, member.Stats.MaxMP);
            }
            RemoveShroud(wp.Position, wp.VisionRadius, false);
        }
        int count1 = 0;
        // Income: each cell with overlay Owned or higher adds its terrain's TerrainValues entry to
        // Resources; count1 tallies those cells.
        for (int i = 0; i < Tiles.Height; i++)
        {
            for (int j = 0; j < Tiles.Width; j++)
            {
                Point p = new Point(j, i);
                if (Overlay[p] >= (byte)OverlayTiles.Owned)
                {
                    this.Resources += TerrainValues[Terrain[p]];
                    count1++;
                }
            }
        }

        // Owned towns re-reveal their radius-1 ring after the parties.
        foreach (Town t in Towns)
        {
            if (t.Owned)
            {
                RemoveShroud(t.Position, 1, true);
            }
        }
        #endregion
        // When the countdown expires a new delay is drawn, and events that are non-random, have
        // any true anti-condition or any false condition are removed; if any High priority event
        // remains, only High ones stay. If creating the chosen event returns null the countdown
        // becomes 1 to try again next turn; if none qualifies the new delay still applies.
        NextEvent--;
        if (NextEvent <= 0)
        {
            NextEvent = MyRandom.Range(5, 10);
            List<WorldEventType> possibleEvents = new List<WorldEventType>(WorldEventType.WorldEventTypes());
            possibleEvents.RemoveAll(e => e.NonRandom);
            possibleEvents.RemoveAll(e => e.AntiConditions.Any(c => c.Evaluate()));
            possibleEvents.RemoveAll(e => e.Conditions.Any(c => !c.Evaluate()));
            if (possibleEvents.Any(e => e.Priority == WorldEventPriority.High))
            {
                possibleEvents.RemoveAll(e => e.Priority != WorldEventPriority.High);
            }
            if (possibleEvents.Count > 0)
            {
                WorldEventType et = possibleEvents.FromArray();

                if (null == WorldEventType.CreateEvent(et))
                {
                    NextEvent = 1;
                }
            }
        }
    }

    /// <summary>
    /// Queues a Void spawn whenever Turn is a multiple of 20, then places pending Voids. Candidates
    /// are cells whose Tiles value is not 255, the Void binding, and which hold no town or proxy.
    /// Another object on a chosen cell is marked dead and removed from the grid before the Void
    /// object is added; at most as many Voids as candidates are placed, and the counter resets to
    /// zero.
    /// </summary>
    private void UpdateVoid()
    {
        int n = 20;

        if (this.Turn % n == 0)
        {
            SpawnVoid();
        }
        if (m_numVoidsToSpawn > 0)
        {
            List<Point> tiles = new List<Point>();
            for (int i = 0; i < Tiles.Height; i++)
            {
                for (int j = 0; j < Tiles.Width; j++)
                {
                    Point p = new Point(j, i);
                    if (this.Tiles[p] != 255)
                    {
                        WorldObject wo = ObjectLayer[j, i];
                        if (wo is Town || wo is TownProxy)
                        {
                            continue;
                        }
                        else
                        {
                            tiles.Add(p);
                        }
                    }
                }
            }
            int count = Mathf.Min(m_numVoidsToSpawn, tiles.Count);
            WorldObjectType voidTownType = WorldObjectType.FindType("Void");
            for (int i = 0; i < count; i++)
            {
                Point pos = tiles.FromArray();
                WorldObject loc = ObjectLayer[pos.X, pos.Y];
                if (loc != null)
                {
                    loc.Alive = false;
                    ObjectLayer[pos.X, pos.Y] = null;
                }
                AddObject(WorldObject.CreateObject(voidTownType, pos));
            }
            m_numVoidsToSpawn = 0;
        }
    }

    /// <summary>
    /// The frontier is every neighbour of an owned cell that is not owned itself. Every sort key is
    /// 1, so all frontier cells are candidates; one is picked at random and passed to RemoveShroud
    /// with radius 0 as owned, which also shrouds its Hidden neighbours. Nothing happens when the
    /// whole map is owned or the frontier is empty.
    /// </summary>
    private void ExpandBorders()
    {
        HashSet<Point> owned = new HashSet<Point>(Tiles.TileLocations.Where(t => Overlay[t] >= (byte)OverlayTiles.Owned));
        HashSet<Point> search = new HashSet<Point>();
        if (owned.Count < this.Width * this.Height)
        {
            foreach (Point t in owned)
            {
                List<Point> neighbours = Tiles.Neighbours(t);
                foreach (Point p in neighbours)
                {
                    search.Add(p);
                }
            }
            search.RemoveWhere(p => owned.Contains(p));
            Point[] possible = search.ToArray();
            if (possible.Count() > 0)
            {
                int[] keys = Array.ConvertAll(possible, p => 1);
                Array.Sort(keys, possible);
                int index = 0;
                int count = 0;
                while (index < keys.Length && keys[index] <= keys[0])
                {
                    count++;
                    index++;
                }
                index = MyRandom.Range(0, count);
                RemoveShroud(possible[index], 0, true);
                CalculateOutline();
            }
        }
    }

    /// <summary>
    /// Returns the grid entry, which may be null; positions off the map throw from the array
    /// access.
    /// </summary>
    public WorldObject FindObject(Point pos)
    {
        return ObjectLayer[pos.X, pos.Y];
    }

    /// <summary>
    /// Returns the first party at pos, or null.
    /// </summary>
    public WorldParty FindParty(Point pos)
    {
        return this.Parties.Find(wp => wp.Position == pos); ;
    }

    /// <summary>
    /// Collects parties on the town's cell or on any of its proxy cells; null proxy slots are
    /// skipped.
    /// </summary>
    public List<WorldParty> FindPartiesInTown(Town town)
    {
        List<WorldParty> res = new List<WorldParty>();
        foreach (WorldParty wp in Parties)
        {
            if (wp.Position == town.Position)
            {
                res.Add(wp);
            }
            else
            {
                foreach (TownProxy tp in town.Proxies)
                {
                    if (tp != null && wp.Position == tp.Position)
                    {
                        res.Add(wp);
                    }
                }
            }
        }
        return res;
    }

    public List<WorldParty> FindParties(Point pos)
    {
        return Parties.Where(wp => wp.Position == pos).ToList();
    }

    /// <summary>
    /// Same-cell destinations give no path and false. A neighbouring destination gets a direct
    /// two-point path without a terrain cost check; otherwise the pathfinder runs with one cost
    /// table for the whole route, picked from the party's starting cell unless Pegasus stables
    /// override it, whereas GetMovementCost picks per step. Returns whether a path was set.
    /// </summary>
    public bool RoutePartyTo(WorldParty party, Point dest)
    {
        party.Path = null;
        if (party.Position != dest)
        {
            if (Tiles.IsNeighbour(party.Position, dest))
            {
                party.Path = new WorldPath();
                party.Path.Path.Add(party.Position);
                party.Path.Path.Add(dest);
            }
            else
            {
                byte[] costs = Terrain[party.Position] == (byte)TerrainType.Water ? TileCostsWater : TileCosts;
                if (BuildingStables.HasPegasusStables)
                {
                    costs = TileCostsPegasus;
                }
                Stopwatch s = new Stopwatch();
                s.Start();
                party.Path = Pather.GetPath2(party.Position, dest, costs);
                s.Stop();
                Debug.Log("PATH " + s.ElapsedMilliseconds);
            }
        }
        return party.Path != null;
    }

    /// <summary>
    /// Gives the new party the lowest Index no existing party uses, for example 1 when 0 and 2 are
    /// taken, and 8 movement points.
    /// </summary>
    public WorldParty AssembleParty(Party party, Point position)
    {
        WorldParty wp = new WorldParty(position, party);
        int index = 0;
        while (Parties.Find(p => p.Index == index) != null)
        {
            index++;
        }
        wp.Index = index;
        wp.SetIcons();
        wp.MovementPoints = 8;
        wp.MaxMovementPoints = 8;
        Parties.Add(wp);

        return wp;
    }

    /// <summary>
    /// The town takes the Party back before the link is cleared and the world party is dropped.
    /// </summary>
    public void DisassembleParty(WorldParty worldParty, Town town)
    {
        town.DisassembleParty(worldParty.Party);
        worldParty.Party = null;
        Parties.Remove(worldParty);
    }

    /// <summary>
    /// Only removes it from Parties; nothing is handed back to a town.
    /// </summary>
    public void DestroyParty(WorldParty worldParty)
    {
        Parties.Remove(worldParty);
    }

    /// <summary>
    /// Only raises the pending counter; the Void appears when UpdateVoid processes it.
    /// </summary>
    public void SpawnVoid()
    {
        this.m_numVoidsToSpawn++;
    }
}

#endregion
