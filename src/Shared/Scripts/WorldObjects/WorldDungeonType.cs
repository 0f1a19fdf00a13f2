/*
 * Dungeon settings: style, resident monster type, clear time, difficulty adjustment and spawning
 * limits.
 */
using UnityEngine;

public class WorldDungeonType : WorldObjectType
{
    public DungeonStyle Style;
    public WorldMonsterType MonsterType;
    public int ClearTime;
    public int DifficultyAdjustment;
    public int SpawnRate;
    public int SpawnMax;
}
