/*
 * Permanently raises each target's base stats, attributes and resistances by a fixed amount plus a
 * per-level amount. Execute scales the per-level parts by the skill level and adds the totals into
 * the target's base values. It then calls UpdateStats so derived values are refreshed. The
 * description previews the same totals at the executor's total level.
 */
using UnityEngine;
using System.Collections.Generic;

public class PermBuffSkill : Skill {

    public CreatureState StatsBuff;
    public CreatureAttributes AttributeBuff;
    public CreatureResistances ResistanceBuff;

    public CreatureState StatsBuffPerLevel;
    public CreatureAttributes AttributeBuffPerLevel;
    public CreatureResistances ResistanceBuffPerLevel;

    public Skill StatusEffect;

    /// <summary>
    /// Returns true if attack, defense, dodge, any attribute or any resistance is positive; HP and
    /// MP are not checked, and a set that only lowers values returns false.
    /// </summary>
    private bool IsBuff(CreatureState buffState, CreatureAttributes buffAttributes, CreatureResistances buffResistance) {
        if (buffState.Attack > 0 || buffState.Defense > 0 || buffState.Dodge > 0) {
            return true;
        }

        for (int i = 0; i < (int)Attribute.Count; ++i) {
            if (buffAttributes.GetAttribute((Attribute)i) > 0) {
                return true;
            }
        }

        for (int i = 0; i < (int)DamageTypes.Count; ++i) {
            if (buffResistance.GetResistance((DamageTypes)i) > 0) {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Formats values the same way as the passive buff: zero is omitted, positive values are green
    /// with "+", and negative values are red with "-".
    /// </summary>
    private string FormatBuff(string name, int value) {
        if (value == 0) {
            return string.Empty;
        }
        string colorString = " <color=#00ff00ff>";
        if (value < 0) {
            colorString = " <color=#ff0000ff>";
        }
        return name + colorString + value.ToString("+#;-#;0,3") + "</color> ";
    }

    /// <summary>
    /// Example: an HP buff of 10 with 2 per level, at level 5, shows HP +20.
    /// </summary>
    private string GetBuffString(int level) {
        string text = string.Empty;
        text += FormatBuff("HP", StatsBuff.MaxHP + level * StatsBuffPerLevel.MaxHP);
        text += FormatBuff("MP", StatsBuff.MaxMP + level * StatsBuffPerLevel.MaxMP);
        text += FormatBuff("ATK", StatsBuff.Attack + level * StatsBuffPerLevel.Attack);
        text += FormatBuff("DEF", StatsBuff.Defense + level * StatsBuffPerLevel.Defense);
        text += FormatBuff("EVD", StatsBuff.Dodge + level * StatsBuffPerLevel.Dodge);
        for (int i = 0; i < (int)Attribute.Count; ++i) {
            Attribute attr = (Attribute)i;
            int attrValue = AttributeBuff.GetAttribute(attr) + AttributeBuffPerLevel.GetAttribute(attr) * level;
            text += FormatBuff(PlayerInventoryHud.GetAttributeNameShort(attr), attrValue);
        }

        for (int i = 0; i < (int)DamageTypes.Count; ++i) {
            DamageTypes res = (DamageTypes)i;
            int resValue = ResistanceBuff.GetResistance(res) + ResistanceBuffPerLevel.GetResistance(res) * level;
            text += FormatBuff(PlayerInventoryHud.GetResistanceName(res), resValue);
        }
        return text;
    }

    public override string GetFullDescription(Creature executor) {
        if (executor == null) {
            return base.GetFullDescription(executor);
        }
        string description = base.GetFullDescription(executor);
        string buffText = GetBuffString(executor.TotalLevel);
        return description + "\n\n" + buffText;
    }

    public override void Execute(BattleManager manager, int skillLevel, Creature executor,
      List<Creature> targets, bool silent) {
        base.Execute(manager, skillLevel, executor, targets, silent);

        // Relies on the buff types' * and + operators, so every field of each per-level buff is
        // scaled by skillLevel before the fixed part is added.
        CreatureState stats = StatsBuff + StatsBuffPerLevel * skillLevel;
        CreatureAttributes attrs = AttributeBuff + AttributeBuffPerLevel * skillLevel;
        CreatureResistances res = ResistanceBuff + ResistanceBuffPerLevel * skillLevel;
        foreach (Creature target in targets) {
            // The totals are added to the base values, so each further cast stacks another full
            // buff on the same target.
            target.BaseAttributes += attrs;
            target.BaseStats += stats;
            target.BaseResistances += res;
            // UpdateStats runs after all three base values change, so derived stats reflect the
            // buff before the message is logged.
            target.UpdateStats();
            // The message uses the same skillLevel as the applied buff, so it shows exactly what
            // was added.
            MessageLog.AddMessage(GameUI.FormatCreatureName(target) + " " + GetBuffString(skillLevel));
        }
    }
}
