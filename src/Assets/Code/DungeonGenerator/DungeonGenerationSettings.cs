/*
 * Serializable data classes with no logic, so Unity can edit and store them as component fields.
 * DungeonGenerationSettings holds layout tuning (twistiness, sparseness, loopiness, archway, door
 * and teleport chances), room limits through DungeonRoomGeneration, and map size, floor and tower
 * counts. DungeonMissionSettings marks boss or treasure floors, the boss cell type and an artifact
 * transform. DungeonFloorSettings holds per-floor exit and trigger options.
 */
using System;
using UnityEngine;

[System.Serializable]
public class DungeonRoomGeneration
{
    public int minRooms;
    public int maxRooms;
    public int minSize;
    public int maxSize;
    public float squareness;
}

[System.Serializable]
public class DungeonGenerationSettings
{
    public float twistiness;
    public int sparseness;
    public float loopiness;
    public DungeonRoomGeneration rooms;
    public float archwayPercent;
    public float hallwayDoorPercent;
    public float teleportPercent;

    // these should not go in a DungeonTheme. They'll mess up dungeon generation.
    public int minWidth;
    public int maxWidth;
    public int minHeight;
    public int maxHeight;
    public int floors;
    public int maxFloors;
    public int towers;
    public int maxTowers;
    public bool floorsGoDown;
}

[System.Serializable]
public class DungeonMissionSettings
{
    public bool bossFloor;
    public bool treasureFloor;
    public DungeonGenerator.SpecialCellType bossType;
    public Transform Artifact;
}

[System.Serializable]
public class DungeonFloorSettings
{
    public bool singleExit;
    public bool entranceIsDoor;
    public int baseTriggerId;
}
