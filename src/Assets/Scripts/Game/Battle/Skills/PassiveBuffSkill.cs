/*
 * A passive skill that adds fixed stat, attribute and resistance bonuses through the PassiveSkill
 * hooks and lists the non-zero bonuses in its description.
 */
using UnityEngine;

public class PassiveBuffSkill : PassiveSkill {

    public CreatureState StatsBuff;
    public CreatureAttributes AttributeBuff;
    public CreatureResistances ResistanceBuff;

    /// <summary>
    /// Zero returns an empty string, so unchanged values are left out of the list; positive values
    /// get a green rich-text color tag and negative ones red.
    /// </summary>
    private string FormatBuff(string name, int value) {
        if (value == 0) {
            return string.Empty;
        }
        string colorString = " <color=#00ff00ff>";
        if (value < 0) {
            colorString = " <color=#ff0000ff>";
        }
        // The first two format sections put "+" before positive values and "-" before negative
        // ones.
        return name + colorString + value.ToString("+#;-#;0,3") + "</color> ";
    }
    
    /// <summary>
    /// Lists the bonuses in a fixed order: HP, MP, ATK, DEF, EVD, then every attribute and every
    /// resistance by enum index up to its Count.
    /// </summary>
    public static string GetBuffString(Creature executor, PassiveBuffSkill skill) {
        string text = string.Empty;
        text += skill.FormatBuff("HP", skill.StatsBuff.MaxHP);
        text += skill.FormatBuff("MP", skill.StatsBuff.MaxMP);
        text += skill.FormatBuff("ATK", skill.StatsBuff.Attack);
        text += skill.FormatBuff("DEF", skill.StatsBuff.Defense);
        text += skill.FormatBuff("EVD", skill.StatsBuff.Dodge);
        for (int i = 0; i < (int)Attribute.Count; ++i) {
            Attribute attr = (Attribute)i;
            int attrValue = skill.AttributeBuff.GetAttribute(attr);
            text += skill.FormatBuff(PlayerInventoryHud.GetAttributeNameShort(attr), attrValue);
        }

        for (int i = 0; i < (int)DamageTypes.Count; ++i) {
            DamageTypes res = (DamageTypes)i;
            int resValue = skill.ResistanceBuff.GetResistance(res);
            text += skill.FormatBuff(PlayerInventoryHud.GetResistanceName(res), resValue);
        }
        return text;
    }

    public override string GetFullDescription(Creature executor) {
        string description = base.GetFullDescription(executor);
        string buffText = GetBuffString(executor, this);
        return description + "\n\n" + buffText;
    }

    /// <summary>
    /// Each hook returns its input plus this skill's buff through the type's + operator, so several
    /// passive skills can be applied one after another.
    /// </summary>
    public override CreatureState ApplyToStats(CreatureState stats) {
        return stats + StatsBuff;
    }
    public override CreatureAttributes ApplyToAttributes(CreatureAttributes attr) {
        return attr + AttributeBuff;
    }
    public override CreatureResistances ApplyToResistances(CreatureResistances resist) {
        return resist + ResistanceBuff;
    }
}
