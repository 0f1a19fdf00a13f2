/*
 * Runs the base skill behaviour and then plays the configured Action effect on each target; with
 * no Action assigned, only the base behaviour happens.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class ActionSkill : Skill {
    public Transform Action;

    public override void Execute( BattleManager manager, int skillLevel, Creature executor, List<Creature> targets, bool silent ) {
        // The silent flag is not forwarded, and false is passed to the base.
        base.Execute( manager, skillLevel, executor, targets, false );

        foreach( var target in targets ) {
            if( null != Action ) {
                SpawnAction( manager, executor, Action, target );
            }
        }
    }
}
