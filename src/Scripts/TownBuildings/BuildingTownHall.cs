/*
 * A town hall that pays its RecruitBuildingType income every turn and keeps a list of heroes for
 * hire. The list is rebuilt on construction, on every alliance change and every GenerationRate
 * turns. Recruits are saved and loaded after the base building data.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Xml;

public class BuildingTownHall : Building
{
    public List<Character> Recruits;

    public BuildingTownHall()
    {
    }

    public BuildingTownHall( Town town, BuildingType type )
        : base( town, type )
    {
        SelectHeroes();
    }

    RecruitBuildingType RecruitType { get { return Type as RecruitBuildingType; } }

    public override void AllianceChanged(TownAllianceLevel level)
    {
        base.AllianceChanged(level);
        SelectHeroes();
    }

    public override void UpdateTurn()
    {
        base.UpdateTurn();
        Game.World.Resources.Gold += RecruitType.Income;

        // Uses the global turn count, so halls with the same rate refresh on the same turn.
        if ((Game.World.Turn % RecruitType.GenerationRate) == 0)
        {
            SelectHeroes();
            MessageLog.AddMessage("New Heroes are ready for recruitment");
        }
    }

    // Generate heroes for this town
    public void SelectHeroes()
    {
        Recruits = new List<Character>();

        // Recruits are based on fame
        int count = RecruitType.BaseRecruits + Mathf.Max( 0, (Game.FameLv+3) / 4 );

        // Capped at 5; e.g. BaseRecruits 1 and FameLv 9 give 1 + (9 + 3) / 4 = 4.
        count = Mathf.Min( count, 5 );

        // Capturable towns offer two fewer recruits, but never fewer than one.
        if (m_town is CapturableTown)
            count = Mathf.Max(1, count - 2);

        for (int i = 0; i < count; ++i)
        {
            // Level comes from a random roll between half the fame level and the fame level, plus
            // one.
            int level = MyRandom.Range( Game.FameLv / 2, Game.FameLv ) + 1;

            // When InitialClass is set, the first BaseRecruits heroes are level 1 and limited to
            // that class; the rest draw from all Classes.
            if ((i < RecruitType.BaseRecruits) && (RecruitType.InitialClass != null))
                level = 1;

            List<CharacterClass> classes = new List<CharacterClass>(RecruitType.Classes);

            if ( (RecruitType.InitialClass != null) && (level == 1) )
            {
                if (i < RecruitType.BaseRecruits)
                {
                    classes.Clear();
                    classes.Add( RecruitType.InitialClass );
                    level = 1;
                }
            }               

            Character hero = Character.CreateRandomPlayer( level, classes ); 

            Recruits.Add( hero );
        }
    }

    public override void ReadXml( XmlReader reader )
    {
        base.ReadXml(reader);

        Recruits = reader.Read<List<Character>>();
    }

    public override void WriteXml( XmlWriter writer )
    {
        base.WriteXml(writer);

        writer.Write( Recruits );
    }
}
