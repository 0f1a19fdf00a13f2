/*
 * Deals a blast whose power, spread, targeting and MP cost depend on whether the caster also knows
 * skills named "Fae Focus", "Chaotic Blast" and "Rainbow Spray". Each helper finds those skills by
 * name in the caster's skill list. GetDamageRange combines level-scaled base damage, the
 * main-attribute factor and the focus and spray multipliers, then widens the range by a variance
 * that Chaotic Blast increases. Each hit picks a random damage type, so resistances vary hit by
 * hit. The description and Execute both use the executor's total level, not the passed skill
 * level.
 */
using UnityEngine;
using System.Collections.Generic;

public class FaeBlast : Skill {

    public Attribute MainAttribute = Attribute.Intelligence;
    public float MainAttributeMultiplier = 0.02f;
    public int BaseDamage;
    public int DamagePerLevel;
    public Transform Action;

    /// <summary>
    /// Knowing Rainbow Spray switches targeting from one random enemy to all enemies.
    /// </summary>
    public override SkillTargetingMode GetTargeting(Creature executor) {
        Skill spray = executor.Skills.Find(s => s.Name.Contains("Rainbow Spray"));
        if (null != spray) {
            return SkillTargetingMode.AllEnemies;
        }
        return SkillTargetingMode.RandomEnemy;
    }

    /// <summary>
    /// Fae Focus and Chaotic Blast each add their own computed GetMpCost, while Rainbow Spray adds
    /// its raw MpCost field.
    /// </summary>
    public override int GetMpCost(Creature executor) {
        int mpCost = base.GetMpCost(executor);
        Skill focus = executor.Skills.Find(s => s.Name.Contains("Fae Focus"));
        if (null != focus) {
            mpCost += focus.GetMpCost(executor);
        }
        Skill chaotic = executor.Skills.Find(s => s.Name.Contains("Chaotic Blast"));
        if (null != chaotic) {
            mpCost += chaotic.GetMpCost(executor);
        }
        Skill spray = executor.Skills.Find(s => s.Name.Contains("Rainbow Spray"));
        if (null != spray) {
            mpCost += spray.MpCost;
        }
        return mpCost;
    }
    
    private float GetFocusMultiplier(Creature executor) {
        Skill focus = executor.Skills.Find(s => s.Name.Contains("Fae Focus"));
        if (null != focus) {
            // Fae Focus at level 1 gives 1 + 2 * 0.2 = 1.4.
            return 1 + (focus.Level + 1) * 0.2f;
        }
        return 1;
    }

    private float GetSprayMultiplier(Creature executor) {
        Skill spray = executor.Skills.Find(s => s.Name.Contains("Rainbow Spray"));
        if (null != spray) {
            // This multiplier has no 1 + term: Rainbow Spray at level 0 gives 0.4, at level 1
            // gives 0.8 and at level 2 gives 1.2.
            return (spray.Level + 1) * 0.4f;
        }
        return 1;
    }

    private float GetDamageVariance(Creature executor) {
        // The base spread is 20%. Chaotic Blast at level 1 adds 0.4 for 60%, and at level 4 the
        // variance reaches 1.2, so 1 - variance is negative and the minimum drops below zero,
        // which the healing branches handle.
        float variance = 0.2f;
        Skill chaotic = executor.Skills.Find(s => s.Name.Contains("Chaotic Blast"));
        if (null != chaotic) {
            variance += (chaotic.Level + 1) * 0.2f;
        }
        return variance;
    }

    private DamageTypes GetDamageType() {
        // Draws an index from 0 up to DamageTypes.Count and casts it to a damage type.
        return (DamageTypes)MyRandom.Range(0, (int)DamageTypes.Count);
    }

    private Point GetDamageRange(Creature executor) {
        int skillLevel = executor.TotalLevel;
        // Example: BaseDamage 10 and DamagePerLevel 2 at level 5 give 20; an attribute of 25 at
        // 0.02 raises this to 30, and Fae Focus at level 1 (1.4) raises it to 42.
        float damage = BaseDamage + DamagePerLevel * skillLevel;
        float attrModifier = 1 + executor.Attributes.GetAttribute(MainAttribute) * MainAttributeMultiplier;
        damage = attrModifier * damage;
        damage *= GetFocusMultiplier(executor);
        damage *= GetSprayMultiplier(executor);

        float skillVariance = GetDamageVariance(executor);
        int minDamage = Mathf.FloorToInt(damage * (1 - skillVariance));
        int maxDamage = Mathf.CeilToInt(damage * (1 + skillVariance));
        return new Point(minDamage, maxDamage);
    }

    public override string GetFullDescription(Creature executor) {
        if (executor == null) {
            return base.GetFullDescription(executor);
        }
        Point damageRange = GetDamageRange(executor);
        int minDmg = damageRange.X;
        int maxDmg = damageRange.Y;
        SkillTargetingMode targeting = GetTargeting(executor);
        string text = string.Empty;
        if ((targeting & SkillTargetingMode.All) == SkillTargetingMode.All) {
            text = " to all";
        }
        string damageRangeText;
        // A negative minimum only arises from a large Chaotic Blast variance, and it is shown as
        // healing.
        if (minDmg < 0) { // Healing
            damageRangeText = string.Format("Heals {0} - {1} HP", -minDmg, -maxDmg);
        } else { // Damage
            damageRangeText = string.Format("{0} - {1} Damage", minDmg, maxDmg);
        }
        return base.GetFullDescription(executor) + "\n" +
            "\n" + damageRangeText + text;
    }

    public override void Execute(BattleManager manager, int skillLevel, Creature executor,
      List<Creature> targets, bool silent)
    {
        base.Execute(manager, skillLevel, executor, targets, silent);
        foreach (Creature target in targets) {
            // Dead targets are skipped, including the action spawn.
            if (target.Status != CreatureStatus.Alive) {
                continue;
            }

            Point damageRange = GetDamageRange(executor);
            int minDmg = damageRange.X;
            int maxDmg = damageRange.Y;
            int rawDamage = MyRandom.Range(minDmg, maxDmg);
            DamageTypes damageType = GetDamageType();
            // Damage is applied immediately to the target, even when a manager is present.
            int dmgDone = target.Damage(rawDamage, damageType);

            Debug.Log(string.Format("{0} Dmg {1} {2} {3} {4}",
                Name, dmgDone, rawDamage, damageRange, damageType));

            // Logging follows the Silent member rather than the silent parameter.
            if (!Silent) {
                if (dmgDone < 0) { // Healed
                    if (target is Character) {
                        TutorialManager.SetState("CharacterHealed", true);
                    }
                    if (executor == null || executor == target) {
                        MessageLog.AddMessage(GameUI.FormatCreatureName(target) +
                        " healed for " + GameUI.FormatDamage(-dmgDone, damageType) + " HP");
                    } else {
                        MessageLog.AddMessage(GameUI.FormatCreatureName(executor) + " heals " +
                        GameUI.FormatCreatureName(target) + " for " + GameUI.FormatDamage(-dmgDone, damageType) + " HP");
                    }
                } else if (rawDamage > 0) { // Damaged
                    if (executor == null || executor == target) {
                        MessageLog.AddMessage(GameUI.FormatCreatureName(target) +
                        " takes " + GameUI.FormatDamage(dmgDone, damageType) + " damage");
                    } else {
                        MessageLog.AddMessage(GameUI.FormatCreatureName(executor) +
                            " does " + GameUI.FormatDamage(dmgDone, damageType) + " damage to " +
                            GameUI.FormatCreatureName(target));
                    }
                    target.Effects.Add(new BattleEffectAttacked { Attacker = executor, Hit = dmgDone > 0 });
                }
            }

            if (null != Action) {
                SpawnAction(manager, executor, Action, target);
            }
        }
    }
}
