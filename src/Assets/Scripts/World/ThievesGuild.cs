 /*
  * Extends the interactive site so a finished multi-stage quest leaves a treasure chest at its
  * last stage, and the cleared guild becomes available again after some turns.
  */
 using UnityEngine;
 using System.Linq;

public class ThievesGuildWorldObject : InteractiveWorldObject
{
    public ThievesGuildWorldObject() : base()
    {
    }

    public ThievesGuildWorldObject( WorldObjectType type, Point pos )
        : base( type, pos )
    {
    }

    public override void NextTurn()
    {
        base.NextTurn();

        // Resets once more than 10 turns have passed since clearing; cleared on turn 5, it reopens
        // on turn 16.
        if ( Cleared && Game.World.Turn - TurnCleared > 10 )
        {
            Cleared = false;
            Icon = 0;
        }
    }

    public override void QuestComplete( Quest q )
    {
        base.QuestComplete( q );

        if ( q is MultiStageQuest )
        {
            var msq = q as MultiStageQuest;
            var end = msq.Stages.Last().End;
            var numStages = msq.Stages.Count - 1;

            MessageLog.AddMessage( "You found the treasure!" );

            // 1/3 chance of empty treasure chest
            int state = ( MyRandom.Value < 0.333f ) ? 0 : numStages;

            Game.World.AddObject( new TreasureWorldObject( WorldObjectType.FindType( "Treasure" ), end, state ) );
        }
    }
}
