/*
 * Wraps another skill in a combat-only buff that carries the wrapped skill and executor on each
 * target for a level-scaled number of turns; unless Delay is set, it also queues one immediate use
 * of the wrapped skill at targets picked by the manager.
 */
using System.Collections.Generic;
using UnityEngine;

public class RepeatedSkill : Skill
{
	public Skill Skill = null;

	public bool Delay = false;

	public int Duration = 0;

	public int DurationPerLevel = 0;

	public override string GetDescriptionSuffix(Creature executor)
	{
		int level = executor.TotalLevel;
		// The description scales by executor.TotalLevel, whereas Execute scales by the skillLevel
		// argument.
		int duration = this.Duration + this.DurationPerLevel * level;
		string suffix = duration.ToString() + " turns";
		suffix += ", " + this.Skill.GetDescriptionSuffix(executor);
		return suffix;
	}

	public override string GetFullDescription(Creature executor)
	{
		var attr = base.GetFullDescription(executor);
		if (executor == null)
		{
			// GetDescriptionSuffix dereferences executor, so a null executor gets only the base
			// text.
			return attr;
		}

		return attr + "\n\n" + this.GetDescriptionSuffix(executor);
	}

	public override void Execute(BattleManager manager, int skillLevel, Creature executor, List<Creature> targets, bool silent)
	{
		base.Execute(manager, skillLevel, executor, targets, silent);

		// Duration 2 and DurationPerLevel 1 at skillLevel 3 give 5 turns.
		int duration = this.Duration + this.DurationPerLevel * skillLevel;
		foreach (var target in targets)
		{
			var status = new Buff
			{
				SkillName = this.Name,
				Duration = duration,
				ModAttributes = new CreatureAttributes(),
				ModStats = new CreatureState(),
				ModResistances = new CreatureResistances(),
				StatusSkill = this.Skill,
				StatusExecutor = executor,
				CombatOnly = true
			};
			target.AddBuff(status);

			if (!this.Delay && null != manager)
			{
				var skillTargets = manager.SelectTarget(target, this.Skill);
				manager.AddEvent(new BattleEventSkill(executor, skillLevel, skillTargets, this.Skill), -1);
			}
		}
	}
}
