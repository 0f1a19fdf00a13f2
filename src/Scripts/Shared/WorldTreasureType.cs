/*
 * A world object type whose Contents list the town resources a treasure holds.
 */
using UnityEngine;

public class WorldTreasureType : WorldObjectType
{
    public TownResources[] Contents;
}
