 /*
  * Gives the world a dungeon that turns into a resource mine once a party clears it. After a
  * completed run, each world turn adds 100 gold or one crystal depending on the mine type.
  */
 using System;
 using UnityEngine;

public class MineWorldObject : DungeonWorldObject
{
    public MineWorldObject() : base()
    {
    }

    public MineWorldObject( WorldObjectType type, Point pos )
        : base( type, pos )
    {
        // The level is derived from the map position, so the difficulty depends on where the mine
        // is placed.
        Level = DungeonWorldObject.CalculateLevelFromDistance( Position );
    }

    private WorldMineType MineType
    {
        get { return (WorldMineType)Type; }
    }

    public override void NextTurn()
    {
        if ( Cleared )
        {
            var wType = (WorldMineType)Type;

            switch ( wType.MineType )
            {
                case MineResource.Gold:
                    Game.World.Resources.Gold += 100;
                    break;

                case MineResource.Crystal:
                    Game.World.Resources.Crystal++;
                    break;
            }
        }
    }

    protected override void DungeonExited( WorldParty party, AdventureResult success )
    {
        base.DungeonExited( party, success );

        // Only a completed run clears the mine; icon 1 shows the cleared look.
        if ( success == AdventureResult.Completed )
        {
            Cleared = true;
            Icon = 1;
        }
    }

    public override string Description
    {
        get
        {
            if ( Cleared )
            {
                return MineType.MineDescription;
            }

            return base.Description;
        }
    }
}
