/*
 * Performs a plain attack of the configured damage type on each target, redirecting attacks on
 * targets that are not alive to the manager's default target and skipping when there is none.
 */
using System.Collections.Generic;
using UnityEngine;

public class AttackSkill : BaseAttackSkill {
    public BattleAction ActionHit;
    public BattleAction ActionMiss;
    public DamageTypes DamageType;

    public override void Execute( BattleManager manager, int skillLevel, Creature executor, List<Creature> targets, bool silent ) {
        base.Execute( manager, skillLevel, executor, targets, false );

        foreach( var t in targets ) {
            var target = t;
            if( CreatureStatus.Alive != target.Status ) {
                target = manager.SelectDefaultTarget( executor );
            }
            if( target != null ) {
                // Modifiers of 1 leave attack and defense unscaled, and cannotMiss false means the
                // dodge roll applies.
                AttackTarget( manager, skillLevel, executor, target, DamageType, 1, 1, ActionHit, ActionMiss, false );
            }
        }
    }
}
