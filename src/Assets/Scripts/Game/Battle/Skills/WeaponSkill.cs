/*
 * Performs a weapon attack on each target. It uses the executor's main-hand weapon or the
 * manager's default, applies any matching WeaponMasterySkill bonuses and critical roll, and hands
 * the result to AttackTarget with the weapon class's attack and miss values.
 */
using System.Collections.Generic;
using UnityEngine;

public class WeaponSkill : BaseAttackSkill
{
	public float AttackModifier = 1f;

	public DamageTypes DamageType = DamageTypes.Neutral;

	public float DefenseModifier = 1f;

	public bool OverrideDamageType = false;

	public override void Execute(BattleManager manager, int skillLevel, Creature executor, List<Creature> targets, bool silent)
	{
		// Passes false instead of silent, so the skill message always prints.
		base.Execute(manager, skillLevel, executor, targets, false);
		var weapon = executor.Equipment.GetItem(EquipmentSlots.MainHand) as Weapon;

		if (null == weapon)
		{
			weapon = manager.DefaultWeapon;
			Debug.LogWarning(executor + " attacked with out a weapon");
		}

		var damageType = DamageTypes.Neutral;
		if (this.OverrideDamageType)
		{
			damageType = this.DamageType;
		}

		var weaponSkill = executor.Skills.Find(
			s => s is WeaponMasterySkill && ((WeaponMasterySkill)s).Weapon == weapon.WeaponClass) as WeaponMasterySkill;

		foreach (var target in targets)
		{
			var homingTarget = target;
			// A target that is no longer alive is swapped for the manager's default target.
			if (CreatureStatus.Alive != homingTarget.Status)
			{
				homingTarget = manager.SelectDefaultTarget(executor);
			}

			var attackModifier = this.AttackModifier;
			var defenseModifier = this.DefenseModifier;

			var critical = false;
			if (null != weaponSkill)
			{
				// Modifiers multiply: AttackModifier 1.2 with mastery 1.1 gives 1.32, and a
				// critical with CriticalAttackModifier 1.5 gives 1.98.
				attackModifier *= weaponSkill.AttackModifier;
				defenseModifier *= weaponSkill.DefenseModifier;

				if (MyRandom.Value < weaponSkill.CriticalChance)
				{
					critical = true;
					MessageLog.AddMessage(weaponSkill.Message, weaponSkill.MessageColor);
					attackModifier *= weaponSkill.CriticalAttackModifier;
					defenseModifier *= weaponSkill.CriticalDefenseModifier;
					var cam = Camera.main.GetComponent<CameraShake>();
					if (null != cam)
					{
						cam.ShakeCamera(0.5f);
					}
				}
			}

			this.AttackTarget(manager, skillLevel, executor, homingTarget, damageType, attackModifier, defenseModifier, weapon.WeaponClass.Attack, weapon.WeaponClass.Miss, critical);
		}
	}
}
