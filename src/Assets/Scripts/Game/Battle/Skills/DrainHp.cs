/*
 * Damages each target and heals the caster by a fraction of the total damage dealt. The range is
 * BaseDamage plus DamagePerLevel per level, widened by DamageVariance. Both the description and
 * Execute compute it from the executor's total level.
 */
using UnityEngine;
using System.Collections.Generic;

public class DrainHp : Skill {

    public DamageTypes DamageType;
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
        string suffix = minDmg + " - " + maxDmg + " HP Drained";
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
            // Unity's integer Random.Range excludes its upper bound, so the +1 makes maxDmg a
            // possible result.
            int damage = Random.Range(minDmg, maxDmg + 1);

            int dmgDone = target.Damage(damage, DamageType);
            // A negative result, such as a target that this damage type heals, adds nothing to the
            // drain pool.
            totalDamage += Mathf.Max(0, dmgDone);

            MessageLog.AddMessage(GameUI.FormatCreatureName(executor) +
                " drains " + (dmgDone) + " HP from " +
                GameUI.FormatCreatureName(target));
            if (null != Action) {
                SpawnAction(manager, executor, Action, target);
            }
        }

        // Example: 40 total damage with DrainPercentage 0.25 heals 10; flooring drops any
        // fractional part.
        totalDamage = Mathf.FloorToInt(DrainPercentage * totalDamage);

        // The caster is healed by passing negative damage, and the result is negated for the
        // message, which expects a negative value when healing happens.
        int heal = executor.Damage(-totalDamage, DamageTypes.Light);
        MessageLog.AddMessage(GameUI.FormatCreatureName(executor) + " healed for " + (-heal) + " HP");
    }
}
