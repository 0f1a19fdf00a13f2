/*
 * Gives a visiting party extra movement each world turn. At level 2 or more it sets a global
 * pegasus flag, and it refreshes every party's icons when upgraded.
 */
using UnityEngine;

public class BuildingStables : Building
{
    public BuildingStables()
    {
    }

    public BuildingStables(Town town, BuildingType type)
        : base(town, type)
    {
    }

    public static bool HasPegasusStables = false;
    
    public override void NextWorldTurn(WorldParty p)
    {
        base.NextWorldTurn(p);

        int index = Mathf.Min(Level, 1);

        // Level 0 gives 2 extra moves; any level of 1 or more gives 4.
        int moves = (1 + index) * 2;

        p.MovementPoints += moves;

        if (Level >= 2)
            HasPegasusStables = true;
    }
    
    public override void Upgraded()
    {
        if (Level >= 2)
            HasPegasusStables = true;
        
        foreach (var p in Game.World.Parties)
        {
            p.SetIcons();
        }
    }
}
