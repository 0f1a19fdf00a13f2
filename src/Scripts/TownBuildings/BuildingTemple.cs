/*
 * Store building; it adds only constructors to BuildingStore.
 */
using UnityEngine;

public class BuildingTemple : BuildingStore
{
    public BuildingTemple()
    {
    }

    public BuildingTemple(Town town, StoreBuildingType type)
        : base(town, type)
    {
    }

}
