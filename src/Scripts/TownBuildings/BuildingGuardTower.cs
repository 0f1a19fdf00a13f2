/*
 * Plain building; it adds only constructors to Building.
 */
using UnityEngine;

public class BuildingGuardTower : Building
{
    public BuildingGuardTower()
    {
    }

    public BuildingGuardTower( Town town, BuildingType type )
        : base( town, type )
    {
    }
}
