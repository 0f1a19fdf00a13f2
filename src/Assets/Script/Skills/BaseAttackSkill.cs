/*
 * Holds the attack logic shared by attack skills, which call AttackTarget for each target. It
 * rolls a hit against the defender's dodge and computes damage with tuning values from the
 * BattleManager singleton. It records the attempt on the target, lets the target's skills react,
 * updates hit statistics, and queues a damage or miss event with its visual action.
 */
using System;
using System.Linq;
using UnityEngine;

public class BaseAttackSkill : Skill {
    /// <summary>
    /// The miss threshold is the defender's Dodge minus floor(sqrt(2·Agility−1)), floored at 0 and
    /// capped at 90. Dodge 20 and Agility 13 give 20 − 5 = 15, so a roll under 15 misses.
    /// </summary>
    AttackResult Attack( Creature attacker, Creature defender ) {
        var attackBelt = defender.Stats.Dodge - (int) Mathf.Sqrt( Mathf.Max( 0, 2 * attacker.Attributes.Agility - 1 ) );
        attackBelt = Mathf.Max( 0, attackBelt );
        if( MyRandom.Range( 0, 100 ) < Mathf.Min( 90, attackBelt ) ) {
            return AttackResult.Miss;
        } else {
            return AttackResult.Hit;
        }
    }

    /// <summary>
    /// Damage is a logistic factor of attack minus defense, multiplied by a power curve of attack.
    /// The logistic s lies in (0,1). When diff ≥ 0 it is remapped to 1..2, and otherwise it is
    /// shifted to 0.5..1, so equal attack and defense give a factor of 1 and a large advantage
    /// approaches double. The result is randomised between floor(dmg·(1−variation)) and
    /// ceil(dmg·(1+variation)), both at least 1, and then truncated to int.
    /// </summary>
    int CalculateDamage( Creature attacker, float attackModifier, Creature defender, float defenseModifier ) {
        int attack = Mathf.FloorToInt( attacker.Stats.Attack * attackModifier );
        int defense = Mathf.FloorToInt( defender.Stats.Defense * defenseModifier );

        float diff = attack - defense;

        float s = 1 / (1 + Mathf.Exp( -(float) ( diff ) / BattleManager.Instance.AttackDefenseExp ));
        float expAttack = BattleManager.Instance.AttackDamageScale * Mathf.Pow( BattleManager.Instance.AttackDamageBase + attack, BattleManager.Instance.AttackDamageExp );

        if( diff >= 0 ) {
            s = 1 + ( s - 0.5f ) * 2;
        } else {
            s += 0.5f;
        }

        float dmg = s * expAttack;

        float variation = BattleManager.Instance.DamageVariation;
        float minDmg = dmg * ( 1 - variation );
        float maxDmg = dmg * ( 1 + variation );
        minDmg = Mathf.Max( 1, Mathf.Floor( minDmg ) );
        maxDmg = Mathf.Max( 1, Mathf.Ceil( maxDmg ) );
        var actualDamage = (int) MyRandom.Range( minDmg, maxDmg );

        return actualDamage;
    }

    /// <summary>
    /// Adds an Attacked effect to the target and calls every target skill's HandlePostAttack before
    /// any statistics or events for this attack are produced. This is the hook counter-attacks use.
    /// </summary>
    protected virtual AttackResult AttackTarget( BattleManager manager, int skillLevel, Creature executor, Creature target, DamageTypes damageType,
        float attackModifier, float defenseModifier, BattleAction hitAction, BattleAction missAction, bool cannotMiss ) {

        AttackResult result;

        if( cannotMiss ) {
            result = AttackResult.Hit;
        } else {
            result = Attack( executor, target );
        }

        // signal BattleEffectAttacked
        target.Effects.Add(
            new BattleEffectAttacked { Attacker = executor, Hit = AttackResult.Hit == result } );

        foreach( var skill in target.Skills ) {
            skill.HandlePostAttack( manager, target, executor, result );
        }

        var tchar = executor as Character;
        var dchar = target as Character;
        if( result == AttackResult.Hit ) {
            // Only one side is counted: the attacker if it is a Character, otherwise the defender
            // if it is one.
            if( null != tchar ) {
                tchar.Info.AdjustValue( "Hits", 1 );
            } else if( null != dchar ) {
                dchar.Info.AdjustValue( "HitsTaken", 1 );
            }
            var damage = CalculateDamage( executor, attackModifier, target, defenseModifier );
            manager.AddEvent( new BattleEventDamage( executor, target, damage, damageType ), -1 );
            SpawnAction( manager, executor, hitAction.transform, target );

            // Targets that have a scene object flash briefly on a hit through their
            // MonsterController.
            if( null != target.Object ) {
                var monster = target.Object.GetComponent<MonsterController>();
                monster.Flash( 0.2f, .1f );
            }
        } else {
            if( null != tchar ) {
                tchar.Info.AdjustValue( "Misses", 1 );
            } else if( null != dchar ) {
                dchar.Info.AdjustValue( "HitsTaken", 1 );
            }
            manager.AddEvent( new BattleEventMiss( executor, target ), -1 );
            SpawnAction( manager, executor, missAction.transform, target );
        }

        return result;
    }
}
