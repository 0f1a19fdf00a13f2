/*
 * A passive bonus for one weapon class whose multipliers WeaponSkill applies; here it only builds
 * the description, turning multipliers into signed percentages.
 */
using UnityEngine;

public class WeaponMasterySkill : PassiveSkill
{
	public WeaponClass Weapon;

	public float CriticalChance = 0;

	public float AttackModifier = 1.0f;

	public float DefenseModifier = 1.0f;

	public float CriticalAttackModifier = 1.0f;

	public float CriticalDefenseModifier = 1.0f;

	public override string GetDescriptionSuffix(Creature executor)
	{
		// AttackModifier 1.2 with CriticalAttackModifier 1.5 gives attack 20 and attackCritical
		// 80, shown as +20 and +80 by the +#;-# format.
		var attack = Mathf.RoundToInt((this.AttackModifier - 1.0f) * 100);
		var attackCritical = Mathf.RoundToInt((this.AttackModifier * this.CriticalAttackModifier - 1.0f) * 100);
		var defense = Mathf.RoundToInt((this.DefenseModifier - 1.0f) * 100);
		var defenseCritical = Mathf.RoundToInt((this.DefenseModifier * this.CriticalDefenseModifier - 1.0f) * 100);

		var suffix = string.Empty;
		// The line shows only when both the normal and the critical percentages are nonzero.
		if (attack != 0 && attackCritical != 0)
		{
			suffix += "ATK " + GameUI.FormatColor(attack.ToString("+#;-#"), Color.green) + "%";
		}

		if (defense != 0 && defenseCritical != 0)
		{
			if (string.Empty != suffix)
			{
				suffix += ", ";
			}

			suffix += "DEF " + GameUI.FormatColor(defense.ToString("+#;-#"), Color.green) + "%";
		}

		if (0 != this.CriticalChance)
		{
			if (string.Empty != suffix)
			{
				suffix += "\n";
			}

			// Shown as CriticalChance times 100, truncated, so 0.25 shows as 25.
			suffix += "Critical " + GameUI.FormatColor(((int)(this.CriticalChance * 100)).ToString(), Color.red) + "%: ";
			if (attack != 0 && attackCritical != 0)
			{
				suffix += "ATK " + GameUI.FormatColor(attackCritical.ToString("+#;-#"), Color.red) + "%";
			}

			if (defense != 0 && defenseCritical != 0)
			{
				suffix += " ";
				suffix += "DEF " + GameUI.FormatColor(defenseCritical.ToString("+#;-#"), Color.red) + "%";
			}
		}

		return suffix;
	}

	public override string GetFullDescription(Creature executor)
	{
		// This appends the suffix even for a null executor, which the suffix never reads.
		return base.GetFullDescription(executor) + "\n\n" + this.GetDescriptionSuffix(executor);
	}
}
