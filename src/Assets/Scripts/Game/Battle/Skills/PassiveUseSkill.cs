/*
 * Each turn, runs the wrapped Skill with the executor as its only target, at the executor's total
 * level, with silent set to false.
 */
using UnityEngine;
using System.Collections.Generic;

public class PassiveUseSkill : PassiveSkill {

    public Skill Skill;

    public override void UpdateTurn(BattleManager manager, Creature executor) {
        List<Creature> targets = new List<Creature>();
        targets.Add(executor);
        Skill.Execute(manager, executor.TotalLevel, executor, targets, false);
    }
}
