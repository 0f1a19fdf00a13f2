/*
 * Moves MP from each target to the caster. Each target loses a rolled amount capped at its current
 * MP. The caster regains DrainPercentage of the total drained, capped at MaxMP. The range uses the
 * same level-based formula as HP drain, computed from the executor's total level.
 */
using UnityEngine;
using System.Collections.Generic;

public class DrainMp : Skill {

    public int BaseDamage;
    public float DamageVariance;
    public int DamagePerLevel;
    public float DrainPercentage;
    public Transform Action;

    private Point GetDamageRange(Creature executor, int skillLevel) {
        int damage = BaseDamage + DamagePerLevel * skillLevel;
        int minDamage = Mathf.FloorToInt(damage * (1 - DamageVariance));
        int maxDamage = Mathf.CeilToInt(damage * (1 + DamageVariance));
        return new Point(minDamage, maxDamage);
    }

    public override string GetDescriptionSuffix(Creature executor) {
        Point damageRange = GetDamageRange(executor, executor.TotalLevel);
        int minDmg = damageRange.X;
        int maxDmg = damageRange.Y;
        string suffix = minDmg + " - " + maxDmg + " MP Drained";
        string drainSuffix = ", " + ((int)(DrainPercentage * 100.0)).ToString() + "% Absorbed";
        return suffix + drainSuffix;
    }

    public override string GetFullDescription(Creature executor) {
        if (executor == null) {
            return base.GetFullDescription(executor);
        }
        return base.GetFullDescription(executor) + "\n" +
            "\n" + GetDescriptionSuffix(executor);
    }

    public override void Execute(BattleManager manager, int skillLevel, Creature executor,
      List<Creature> targets, bool silent)
    {
        base.Execute(manager, skillLevel, executor, targets, silent);
        int totalDamage = 0;
        foreach (Creature target in targets) {
            Point damageRange = GetDamageRange(executor, executor.TotalLevel);
            int minDmg = damageRange.X;
            int maxDmg = damageRange.Y;
            // The +1 makes maxDmg reachable, since Unity's integer Random.Range excludes its upper
            // bound.
            int damage = Random.Range(minDmg, maxDmg+1);
            // Clamping to 0 through the target's current MP means a target never loses more than
            // it has and a negative roll drains nothing; e.g. a roll of 15 against 6 MP drains 6.
            damage = Mathf.Min(damage, target.Stats.MP);
            damage = Mathf.Max(0, damage);
            totalDamage += damage;

            MessageLog.AddMessage(GameUI.FormatCreatureName(executor) +
                " absorbs " + (damage) + " MP from " +
                GameUI.FormatCreatureName(target));
            target.Stats.MP = Mathf.Max(0, target.Stats.MP - damage);
            if (null != Action) {
                SpawnAction(manager, executor, Action, target);
            }
        }
        // Example: 20 MP drained at 0.5 would add 10, but a caster at 45 of 50 MaxMP only reaches
        // 50, so recovered is 5.
        int newMp = Mathf.Min(executor.Stats.MaxMP,
            executor.Stats.MP + Mathf.FloorToInt(totalDamage * DrainPercentage));
        int recovered = newMp - executor.Stats.MP;
        // The recovery message appears only when MP actually rose, so a caster already at full MP
        // gets none.
        if (recovered > 0) {
            MessageLog.AddMessage(GameUI.FormatCreatureName(executor) + " recovers " + (recovered) + " MP");
        }
        executor.Stats.MP = newMp;
    }
}
