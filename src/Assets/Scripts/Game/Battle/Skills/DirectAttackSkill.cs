/*
 * Performs a plain attack on each target with the configured damage type, attack and defense
 * modifiers, and hit and miss actions, all passed straight to the base class's AttackTarget.
 */
using UnityEngine;
using System.Collections.Generic;

public class DirectAttackSkill : BaseAttackSkill {
        
    public DamageTypes DamageType;
    public BattleAction HitAction;
    public BattleAction MissAction;
    public float AttackModifier = 1;
    public float DefenseModifier = 1;

    public override void Execute(BattleManager manager, int skillLevel, Creature executor,
      List<Creature> targets, bool silent)
    {
        base.Execute(manager, skillLevel, executor, targets, silent);

        DamageTypes damageType = DamageType;
        foreach (Creature target in targets) {
            Creature validTarget = target;
            // A target that is not alive is replaced by the manager's default target for the
            // executor before the attack.
            if (target.Status != CreatureStatus.Alive) {
                validTarget = manager.SelectDefaultTarget(executor);
            }
            AttackTarget(manager, skillLevel, executor, validTarget,
              damageType, AttackModifier, DefenseModifier,
              HitAction, MissAction, false
            );
        }
    }
}
