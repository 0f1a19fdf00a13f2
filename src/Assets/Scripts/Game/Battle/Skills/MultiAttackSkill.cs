/*
 * Queues AttackSkill several times as separate battle events, each later one offset by a further
 * multiple of AttackDelay, then delays the executor's next command by the largest of those
 * offsets.
 */
using UnityEngine;
using System.Collections.Generic;

public class MultiAttackSkill : Skill {

    public int NumBaseAttacks;
    public int NumLevelsPerAttack;
    public Skill AttackSkill;
    public int AttackDelay = -10;

    public override void Execute(BattleManager manager, int skillLevel, Creature executor,
      List<Creature> targets, bool silent)
    {
        base.Execute(manager, skillLevel, executor, targets, silent);

        int numAttack = NumBaseAttacks;
        if (NumLevelsPerAttack > 0) {
            // Example: 2 base attacks, 3 levels per attack and skill level 7 give 2 + 7 / 3 = 4
            // attacks; a value of zero or less skips the bonus and the division.
            numAttack += skillLevel / NumLevelsPerAttack;
        }

        int totalDelay = 0;
        for (int i = 0; i < numAttack; ++i) {
            int delay = AttackDelay * (1 + i);
            totalDelay = Mathf.Max(totalDelay, delay);
            manager.AddEvent(new BattleEventSkill(executor, targets, AttackSkill), delay);
        }

        // Add a delay
        manager.DelayCommand(executor, totalDelay);
    }
}
