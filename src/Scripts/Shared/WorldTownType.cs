/*
 * Town layout data: backdrop, base terrain, hall and empty-lot buildings, and lot positions.
 */
using UnityEngine;

public class WorldTownType : WorldObjectType
{
    public Transform Background;
    public TerrainType BaseTerrain;
    public BuildingType TownHall;
    public BuildingType EmptyLotType;
    public Vector3[] LotPositions;
}
