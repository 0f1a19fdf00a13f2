/*
 * A passive skill that does nothing on its own turn but reacts after its owner is attacked,
 * whether or not the attack hit. Unless ActiveDuringStun is false and the owner is stunned, by
 * status flag or by the manager's stun buff, it rolls against SuccessRate. On success it queues an
 * optional delay action, then the counter skill aimed at the attacker, then a message, in that
 * order.
 */
using System.Collections.Generic;
using UnityEngine;

public class CounterAttackSkill : PassiveSkill {
    public Skill Skill;
    public Transform DelayAction;
    public float     SuccessRate = 1;

    public bool ActiveDuringStun = false;

    public override void Execute( BattleManager manager, int skillLevel, Creature executor, List<Creature> targets, bool silent ) {
        /* DoNothing */
    }

    public override void HandlePostAttack( BattleManager manager, Creature target, Creature attacker, AttackResult result ) {

        if( !ActiveDuringStun ) {
            if( ( target.StatusEffects & StatusEffects.Stun ) == StatusEffects.Stun
                || target.HasBuff( manager.StunStatusSkill ) ) {
                Debug.Log( "Counter failed due to stun" );
                return;
            }
        }

        // SuccessRate is a chance compared with MyRandom.Value using <=.
        if( MyRandom.Value <= SuccessRate ) {
            if( null != DelayAction ) {
                manager.AddEvent( new BattleEventAction( target, DelayAction ), -1 );
            }

            var targs = new System.Collections.Generic.List<Creature>();
            targs.Add( attacker );
            manager.AddEvent( new BattleEventSkill( target, targs, Skill ), -1 );
            manager.AddEvent( new BattleEventMessage( target, FormatMessageString( Message, target, attacker ), MessageColor ), -1 );
        }
    }
}
