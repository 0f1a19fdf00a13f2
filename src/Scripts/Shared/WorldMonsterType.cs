/*
 * AttackTowns defaults to true unless the asset sets it otherwise.
 */
using UnityEngine;

public class WorldMonsterType : WorldObjectType
{
    public DungeonStyle DungeonStyle;
    public bool WaterTravel;
    public bool AttackTowns = true;
}
