/*
 * A dungeon type extended with mine resource, tile, icon and description data.
 */
using UnityEngine;

public class WorldMineType : WorldDungeonType
{
    public byte MineTileType { get; set; }
    public MineResource MineType;
    public string MineIconName;
    public string MineDescription;
}
