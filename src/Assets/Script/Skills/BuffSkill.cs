/*
 * Applies timed buffs to stats, attributes and resistances, each value being a base amount plus a
 * per-level increment multiplied by skill level. Duration also grows per level and is lengthened
 * when the caster has a skill whose name contains 'Enduring Spells'. Each target receives a Buff
 * record through AddBuff. A message appears only when the buff was applied, while the Action
 * effect plays either way. Matching description text is built from the same sums.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class BuffSkill : Skill {
    public Transform Action;
    public int Duration = 0;
    public int DurationPerLevel = 0;
    public bool StackDuration = true;
    public CreatureState StatsBuff;
    public CreatureAttributes AttributeBuff;
    public CreatureResistances ResistanceBuff;

    public CreatureState StatsBuffPerLevel;
    public CreatureAttributes AttributeBuffPerLevel;
    public CreatureResistances ResistanceBuffPerLevel;

    /// <summary>
    /// Optional skill stored on each Buff as its StatusSkill.
    /// </summary>
    public Skill StatusEffect = null;

    /// <summary>
    /// Returns true if attack, defense or dodge is positive, or if any of the first six attributes
    /// or first seven resistances is positive; HP and MP are not checked. The loop bounds must
    /// match the Attribute and DamageTypes counts.
    /// </summary>
    bool IsBuff( CreatureState buffState, CreatureAttributes buffAttributes, CreatureResistances buffResistance ) {
        if( buffState.Attack > 0 ||
            buffState.Defense > 0 ||
            buffState.Dodge > 0 )
            return true;

        for( int i = 0; i < 6; ++i ) {
            if( buffAttributes.GetAttribute( (Attribute) i ) > 0 )
                return true;
        }
        for( int i = 0; i < 7; ++i ) {
            if( buffResistance.GetResistance( (DamageTypes) i ) > 0 )
                return true;
        }

        return false;
    }

    /// <summary>
    /// Duration 3, DurationPerLevel 1 and skill level 2 give 5. With an Enduring Spells skill at
    /// level 1, the factor is (1+1)·20+100 = 140, so 5·140/100 = 7 using integer division.
    /// </summary>
    int GetDuration( Creature executor, int skillLevel ) {
        int duration = Duration + DurationPerLevel * skillLevel;

        if( executor != null ) {
            var endure = executor.Skills.Find( s => s.Name.Contains( "Enduring Spells" ) );
            if( null != endure ) {
                int mod = ( endure.Level + 1 ) * 20 + 100;
                duration = duration * mod / 100;
            }
        }
        return duration;
    }

    /// <summary>
    /// Zero returns empty so unchanged values drop out of the text. Positive values are wrapped in
    /// a green rich-text tag and negative ones in red, so 5 shows '+5' and -3 shows '-3'.
    /// </summary>
    string FormatBuff( string name, int value ) {
        if( value == 0 )
            return string.Empty;

        var color = " <color=#00ff00ff>";
        if( value < 0 )
            color = " <color=#ff0000ff>";
        return name + color + value.ToString( "+#;-#;0,3" ) + "</color> ";
    }

    /// <summary>
    /// Joins entries for HP, MP, ATK, DEF and EVD, then for each attribute and resistance, at the
    /// given level, using the inventory HUD's short names.
    /// </summary>
    string GetBuffString( int level ) {
        string res = string.Empty;

        res += FormatBuff( "HP", StatsBuff.MaxHP + level * StatsBuffPerLevel.MaxHP );
        res += FormatBuff( "MP", StatsBuff.MaxMP + level * StatsBuffPerLevel.MaxMP );
        res += FormatBuff( "ATK", StatsBuff.Attack + level * StatsBuffPerLevel.Attack );
        res += FormatBuff( "DEF", StatsBuff.Defense + level * StatsBuffPerLevel.Defense );
        res += FormatBuff( "EVD", StatsBuff.Dodge + level * StatsBuffPerLevel.Dodge );

        for( int i = 0; i < 6; ++i ) {
            var attribute = (Attribute)i;
            int value = AttributeBuff.GetAttribute( attribute ) + AttributeBuffPerLevel.GetAttribute( attribute ) * level;
            res += FormatBuff( PlayerInventoryHud.GetAttributeNameShort( attribute ), value );
        }

        for( int i = 0; i < 7; ++i ) {
            var resistance = (DamageTypes)i;
            int value = ResistanceBuff.GetResistance( resistance ) + ResistanceBuffPerLevel.GetResistance( resistance ) * level;
            res += FormatBuff( PlayerInventoryHud.GetResistanceName( resistance ), value );
        }

        return res;
    }

    /// <summary>
    /// Uses the executor's TotalLevel as the skill level, so executor must not be null here.
    /// </summary>
    public override string GetDescriptionSuffix( Creature executor ) {
        string turns = GetDuration( executor, executor.TotalLevel ).ToString() + " turns";
        string buff = GetBuffString( executor.TotalLevel );
        return turns + ", " + buff;
    }

    public override string GetFullDescription( Creature executor ) {
        // Without an executor no level is known, so only the base text is returned.
        if( executor == null ) {
            return base.GetFullDescription( executor );
        }

        string ret = base.GetFullDescription( executor ) ;

        return ret + "\n\n" + GetDescriptionSuffix( executor );
    }

    public override void Execute( BattleManager manager, int skillLevel, Creature executor, List<Creature> targets, bool silent ) {

        int duration = GetDuration( executor, skillLevel );
        // These are the same base-plus-per-level sums the description shows, computed once before
        // looping over targets.
        var stats = StatsBuff + StatsBuffPerLevel * skillLevel;
        var attributes = AttributeBuff + AttributeBuffPerLevel * skillLevel;
        var resistances = ResistanceBuff + ResistanceBuffPerLevel * skillLevel;

        foreach( var target in targets ) {
            
            var applied = target.AddBuff( new Buff { SkillName = Name, Duration = duration, ModStats = stats, ModAttributes = attributes, ModResistances = resistances, StatusSkill = StatusEffect }, StackDuration );

            // The message goes out only when AddBuff reports the buff was applied, while the
            // action visual below is spawned regardless.
            if( applied ) {
                var t = new List<Creature>();
                t.Add( target );
                SkillMessage( manager, skillLevel, executor, t );
            }

            if( null != Action ) {
                SpawnAction( manager, executor, Action, target );
            }
        }
    }
}
