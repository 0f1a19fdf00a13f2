/*
 * Delays each target's queued commands by a level-scaled amount unless its class is stun-immune or
 * it wins a resistance roll. It then optionally adds a one-turn combat-only status carrying
 * StatusEffect, logs the stun and plays the effect. It needs a non-null manager.
 */
using System.Collections.Generic;
using UnityEngine;

public class StunSkill : Skill
{
	public Transform Action;

	public int StunTime = 100;

	public int StunTimePerLevel;

	public Skill StatusEffect = null;

	public override void Execute(BattleManager manager, int skillLevel, Creature executor, List<Creature> targets, bool silent)
	{
		base.Execute(manager, skillLevel, executor, targets, silent);

		// StunTime 100 with StunTimePerLevel 20 at skillLevel 2 gives 140.
		var amount = this.StunTime + this.StunTimePerLevel * skillLevel;

		foreach (var target in targets)
		{
			if (target.Class.ImmuneToStun)
			{
				MessageLog.AddMessage(GameUI.FormatCreatureName(target) + " cannot be stunned");
				continue;
			}

			var resist = target.Resistances.GetResistance(DamageTypes.Neutral);
			// The int overload of Random.Range yields 0 to 94, so a neutral resistance of 40
			// resists 40 times in 95, and 95 or more always resists.
			if (UnityEngine.Random.Range(0, 95) < resist)
			{
				MessageLog.AddMessage(GameUI.FormatCreatureName(target) + " resists stunning");
				continue;
			}

			manager.DelayAllCommands(target, amount);

			if (null != this.StatusEffect)
			{
				var status = new Buff
				{
					SkillName = this.Name,
					Duration = 1,
					ModAttributes = new CreatureAttributes(),
					ModStats = new CreatureState(),
					ModResistances = new CreatureResistances(),
					StatusSkill = this.StatusEffect,
					CombatOnly = true
				};
				target.AddBuff(status);
			}

			if (executor != null)
			{
				MessageLog.AddMessage(GameUI.FormatCreatureName(executor) + " stuns " + GameUI.FormatCreatureName(target));
			}
			else
			{
				MessageLog.AddMessage(GameUI.FormatCreatureName(target) + " is stunned");
			}

			if (null != this.Action)
			{
				this.SpawnAction(manager, executor, this.Action, target);
			}
		}
	}
}
