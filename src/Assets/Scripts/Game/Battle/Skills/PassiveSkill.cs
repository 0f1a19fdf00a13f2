/*
 * Base class for skills that are never executed directly: Execute only logs an error. Subclasses
 * override UpdateTurn to act each turn, or the three Apply methods to change stats; by default
 * those methods return their input unchanged.
 */
using UnityEngine;
using System.Collections.Generic;

public class PassiveSkill : Skill {

    public override void Execute(BattleManager manager, int skillLevel, Creature executor,
          List<Creature> targets, bool silent) {
        Debug.LogError("Cannot execute passive skill: " + Name);
    }

    public virtual void UpdateTurn(BattleManager manager, Creature executor) {
    }

    public virtual CreatureState ApplyToStats(CreatureState stats) {
        return stats;
    }
    public virtual CreatureAttributes ApplyToAttributes(CreatureAttributes attr) {
        return attr;
    }
    public virtual CreatureResistances ApplyToResistances(CreatureResistances resist) {
        return resist;
    }
}
