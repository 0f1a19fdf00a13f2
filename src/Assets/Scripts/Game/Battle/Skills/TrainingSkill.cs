/*
 * Teaches Skill to living targets that lack it, then recomputes their stats; CanTarget and Execute
 * both pass over creatures that already know it.
 */
using System.Collections.Generic;

public class TrainingSkill : Skill
{
	public Skill Skill = null;

	public override bool CanTarget(Creature target)
	{
		return base.CanTarget(target) && !target.Skills.Contains(this.Skill);
	}

	public override void Execute(BattleManager manager, int skillLevel, Creature executor, List<Creature> targets, bool silent)
	{
		base.Execute(manager, skillLevel, executor, targets, silent);

		foreach (var target in targets)
		{
			// Checked again here so a target already holding Skill does not get it twice.
			if (!target.Skills.Contains(this.Skill))
			{
				MessageLog.AddMessage(GameUI.FormatCreatureName(target) + " learns " + this.Skill.Name);
				target.Skills.Add(this.Skill);
				target.UpdateStats();
			}
		}
	}
}
