/*
 * Attacks each target with neutral damage and unscaled stats, then queues a follow-up skill chosen
 * by whether that attack hit or missed.
 */
using System.Collections.Generic;
using UnityEngine;

public class AttackEffectSkill : BaseAttackSkill {
    public BattleAction ActionHit;
    public BattleAction ActionMiss;

    public Skill EffectHit;
    public Skill EffectMiss;

    public override void Execute( BattleManager manager, int skillLevel, Creature executor, List<Creature> targets, bool slient ) {
        base.Execute( manager, skillLevel, executor, targets, false );

        foreach( var t in targets ) {
            var target = t;
            // A target that is no longer alive is swapped for the manager's default target. If
            // that is null, the target is skipped.
            if( CreatureStatus.Alive != target.Status ) {
                target = manager.SelectDefaultTarget( executor );
            }
            if( target != null ) {
                var result = AttackTarget( manager, skillLevel, executor, target, DamageTypes.Neutral, 1, 1, ActionHit, ActionMiss, false );
                var effect = result == AttackResult.Hit ? EffectHit : EffectMiss;
                if( null != effect ) {
                    // The follow-up is cast by the attacker, at the same skill level, on just the
                    // target that was actually attacked.
                    var e = new BattleEventSkill( executor, skillLevel, new List<Creature> { target }, effect );
                    manager.AddEvent( e, -1 );
                }
            }
        }
    }
}
