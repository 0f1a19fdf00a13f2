/*
 * Tries an instant kill on each target and falls back to an ordinary weapon attack when the
 * attempt fails. The executor's main-hand weapon supplies the weapon class, or the manager's
 * default weapon does if nothing is equipped. That weapon class is used to find a matching mastery
 * skill and to supply the fallback attack's hit and miss actions. The kill chance grows with the
 * ratio of attack to defense, so a strong attacker against a weak defender has better odds.
 */
using UnityEngine;
using System.Collections.Generic;

public class DeathBlow : WeaponSkill {

    public float KillChance = 0.2f;

    public override void Execute(BattleManager manager, int skillLevel, Creature executor,
      List<Creature> targets, bool silent)
    {
        Weapon weapon = executor.Equipment.GetItem(EquipmentSlots.MainHand) as Weapon;
        if (weapon == null) {
            weapon = manager.DefaultWeapon;
            Debug.LogWarning(executor + " attacked with out a weapon");
        }
        DamageTypes damageType = DamageTypes.Neutral;
        if (OverrideDamageType) {
            damageType = DamageType;
        }

        // Only the first mastery skill whose Weapon equals this weapon's class is used; if none
        // matches, mastery stays null and both modifiers stay at 1.
        WeaponMasterySkill mastery = executor.Skills.Find(s => s is WeaponMasterySkill &&
          ((WeaponMasterySkill)s).Weapon == weapon.WeaponClass) as WeaponMasterySkill;

        foreach (Creature target in targets) {
            Creature validTarget = target;
            // A target that is no longer alive is swapped for the manager's default target, and
            // the loop skips ahead when no replacement exists.
            if (target.Status != CreatureStatus.Alive) {
                validTarget = manager.SelectDefaultTarget(executor);
            }
            if (validTarget == null) {
                continue;
            }
            float attackModifier = 1;
            float defenseModifier = 1;
            if (null != mastery) {
                attackModifier *= mastery.AttackModifier;
                defenseModifier *= mastery.DefenseModifier;
            }
            // Determine hit chance
            float attack = executor.Stats.Attack * attackModifier;
            float defense = validTarget.Stats.Defense * defenseModifier;
            float hitRange = attack / defense;
            // Example: attack 30 against defense 20 gives hitRange 1.5, and with KillChance 0.2
            // the kill chance is 0.3, shown as 30% if the attempt fails; killRange can exceed 1
            // when attack far outweighs defense.
            float killRange = hitRange * KillChance;

            // Immunity is checked before the roll, so an immune target takes neither the kill nor
            // the fallback attack.
            if (validTarget.Class.ImmuneToDeathBlow) {
                manager.AddEvent(new BattleEventMessage(executor,
                    "Immune to Killing Blow!", Color.yellow), MessageDelay);
            } else if (MyRandom.Value < killRange) {
                manager.AddEvent(new BattleEventMessage(executor,
                    "Killing Blow!", Color.red), MessageDelay);
                // Deals five times the target's HP stat as damage of the chosen type.
                validTarget.Damage(validTarget.Stats.HP * 5, damageType);
            } else {
                manager.AddEvent(new BattleEventMessage(executor,
                    "Killing Blow failed (" + (int)(killRange * 100) + "%)", Color.yellow), MessageDelay);
                // Only on a failed kill are the skill's own AttackModifier and DefenseModifier
                // multiplied on top of any mastery modifiers before the normal attack.
                attackModifier *= AttackModifier;
                defenseModifier *= DefenseModifier;
                AttackTarget(manager, skillLevel,
                  executor, validTarget, damageType,
                  attackModifier, defenseModifier,
                  weapon.WeaponClass.Attack,
                  weapon.WeaponClass.Miss,
                  false
                );
            }
        }
    }
}
