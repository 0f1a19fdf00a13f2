/*
 * Adds nothing beyond the base Skill execution; all of its behavior comes from the base class.
 */
using UnityEngine;
using System.Collections.Generic;

public class LightSkill : Skill {

    public override void Execute(BattleManager manager, int skillLevel, Creature executor,
      List<Creature> targets, bool silent)
    {
        base.Execute(manager, skillLevel, executor, targets, silent);
    }
}
