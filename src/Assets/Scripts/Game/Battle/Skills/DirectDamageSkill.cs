/*
 * Rolls a damage or healing amount for each living target, where a negative BaseDamage means
 * healing. GetDamageRange grows the amount linearly with level up to level 8 and by a square root
 * beyond that. It then scales the amount by the caster's main attribute and by a bonus from
 * certain other learned skills. With a battle manager, the roll is queued as a battle event;
 * without one, it is applied and logged directly.
 */
using UnityEngine;
using System.Collections.Generic;

public class DirectDamageSkill : Skill {

    public DamageTypes DamageType;
    public int BaseDamage;
    public float DamageVariance;
    public int DamagePerLevel;
    public Attribute MainAttribute = Attribute.Intelligence;
    public float MainAttributeMultiplier = 0.02f;
    public Transform Action;

    /// <summary>
    /// Healing skills (negative BaseDamage) are boosted by a skill whose name contains "Healing
    /// Prayer", and other skills by one containing "Spell Focus". Only the first match counts. For
    /// example, Spell Focus at level 2 gives 1 + 3 * 0.15 = 1.45. A null executor gets no bonus.
    /// </summary>
    private float GetSkillMultiplier(Creature executor) {
        // Return an extra damage multipler if they have certain other spells
        if (executor == null) {
            return 1;
        }
        if (BaseDamage < 0) {
            Skill prayer = executor.Skills.Find(s => s.Name.Contains("Healing Prayer"));
            if (null != prayer) {
                return 1 + (prayer.Level + 1) * 0.2f;
            }
        } else {
            Skill spell = executor.Skills.Find(s => s.Name.Contains("Spell Focus"));
            if (null != spell) {
                return 1 + (spell.Level + 1) * 0.15f;
            }
        }
        return 1;
    }

    public Point GetDamageRange(Creature executor, int skillLevel) {
        int minLevel = 8; // By this level, it has maxed at BaseDamage + DamagePerLevel * minLevel
        // Example: DamagePerLevel 4 at skill level 12 adds 32 for the first 8 levels, then sqrt(4
        // * 4) = 4 for the remaining 4 levels, giving BaseDamage + 36; Sign keeps the extra in the
        // same direction when per-level values are negative.
        float damage = BaseDamage + DamagePerLevel * Mathf.Min(minLevel, skillLevel);
        if (skillLevel > minLevel) {
            int maxLevel = skillLevel - minLevel;
            damage += Mathf.Sign(DamagePerLevel) * Mathf.Sqrt(Mathf.Abs(DamagePerLevel) * maxLevel);
        }
        if (executor != null) {
            // With MainAttributeMultiplier 0.02, an attribute value of 25 gives a factor of 1.5.
            float attrModifier = 1 + executor.Attributes.GetAttribute(MainAttribute) * MainAttributeMultiplier;
            damage = attrModifier * damage;
        }

        damage *= GetSkillMultiplier(executor);

        // Example for healing: damage -10 with variance 0.2 gives min floor(-8) = -8 and max
        // ceil(-12) = -12, so for heals X is the smaller magnitude and Y the larger.
        int minDamage = Mathf.FloorToInt(damage * (1 - DamageVariance));
        int maxDamage = Mathf.CeilToInt(damage * (1 + DamageVariance));
        return new Point(minDamage, maxDamage);
    }

    public override string GetDescriptionSuffix(Creature executor) {
        // The preview uses the executor's total level, and executor must be non-null here;
        // GetFullDescription checks this before calling.
        Point damageRange = GetDamageRange(executor, executor.TotalLevel);
        int minDmg = damageRange.X;
        int maxDmg = damageRange.Y;
        SkillTargetingMode targeting = GetTargeting(executor);
        string range = string.Empty;
        if ((targeting & SkillTargetingMode.All) == SkillTargetingMode.All) {
            range = " to all";
        }
        string suffix;
        // Healing ranges are negative, so both ends are negated for display.
        if (minDmg < 0) {
            suffix = "Heals " + GameUI.FormatDamageString((-minDmg) + " - " + (-maxDmg), DamageType) + " HP";
        } else {
            suffix = GameUI.FormatDamageString(minDmg + " - " + maxDmg, DamageType);
        }
        return suffix + range;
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
        foreach (Creature target in targets) {
            // Dead targets are skipped entirely, including the action spawn.
            if (target.Status != CreatureStatus.Alive) {
                continue;
            }

            // The range is computed and rolled separately for each target, so each target gets its
            // own roll.
            Point damageRange = GetDamageRange(executor, skillLevel);
            int minDmg = damageRange.X;
            int maxDmg = damageRange.Y;
            int damage = MyRandom.Range(minDmg, maxDmg);
            
            Debug.Log(string.Format("{0} Dmg ({1}:{2}-{3})", Name, damage, damageRange.X, damageRange.Y));

            // With a manager, the damage is handed over as a battle event with delay -1, and the
            // direct application and logging below do not run.
            if (manager != null) {
                manager.AddEvent(new BattleEventDamage(executor, target, damage, DamageType), -1);
            } else {
                int dmgDone = 0;
                // Heal is given the positive amount and its result is negated, so dmgDone is
                // negative for heals, which the healed branch below checks.
                if ((Category & SkillCategory.Heal) == SkillCategory.Heal) {
                    dmgDone = -target.Heal(-damage);
                } else {
                    dmgDone = target.Damage(damage, DamageType);
                }

                // Logging here follows the Silent member rather than the silent parameter.
                if (!Silent) {
                    if (dmgDone < 0) { // Healed
                        if (target is Character) {
                            TutorialManager.SetState("CharacterHealed", true);
                        }
                        if (executor == null || executor == target) {
                            MessageLog.AddMessage(GameUI.FormatCreatureName(target) +
                            " healed for " + GameUI.FormatDamage(-dmgDone, DamageType) + " HP");
                        } else {
                            MessageLog.AddMessage(GameUI.FormatCreatureName(executor) + " heals " +
                            GameUI.FormatCreatureName(target) + " for " + GameUI.FormatDamage(-dmgDone, DamageType) + " HP");
                        }
                    } else if (damage > 0) { // Damaged
                        if (executor == null || executor == target) {
                            MessageLog.AddMessage(GameUI.FormatCreatureName(target) +
                            " takes " + (dmgDone) + " damage");
                        } else {
                            MessageLog.AddMessage(GameUI.FormatCreatureName(executor) +
                                " does " + (dmgDone) + " damage to " +
                                GameUI.FormatCreatureName(target));
                        }
                        target.Effects.Add(new BattleEffectAttacked { Attacker = executor, Hit = dmgDone > 0 });
                    }
                }
            }

            // The action is spawned for each living target whether or not a manager exists.
            if (null != Action) {
                SpawnAction(manager, executor, Action, target);
            }
        }
    }
}
