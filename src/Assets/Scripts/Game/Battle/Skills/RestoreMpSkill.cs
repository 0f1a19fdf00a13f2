/*
 * Restores a randomized, level-scaled amount of MP to each target, clamps the result to the range
 * 0 to MaxMP, and logs the amount actually gained.
 */
using System.Collections.Generic;
using UnityEngine;

public class RestoreMpSkill : Skill
{
	public int MpRestored = 0;

	public int MpRestoredPerLevel = 0;

	public float Variance = .0f;

	public Transform Action;

	public override void Execute(BattleManager manager, int skillLevel, Creature executor, List<Creature> targets, bool silent)
	{
		base.Execute(manager, skillLevel, executor, targets, silent);

		foreach (var creature in targets)
		{
			var baseAmount = this.MpRestored + this.MpRestoredPerLevel * skillLevel;
			// With baseAmount 20 and Variance 0.1 the roll lies between 18 and 22 and is truncated
			// to an int.
			var amount = (int)MyRandom.Range(baseAmount * (1f - Variance), baseAmount * (1f + Variance));
			Debug.Log(string.Format("{0}-{1} : {2} MP Restored", baseAmount * (1f - Variance), baseAmount * (1f + Variance), amount));
			// trueAmount is the real change: MP 45, MaxMP 50 and a roll of 20 clamp to 50, so 5 is
			// reported.
			var trueAmount = Mathf.Clamp(creature.Stats.MP + amount, 0, creature.Stats.MaxMP) - creature.Stats.MP;
			creature.Stats.MP = Mathf.Clamp(creature.Stats.MP + amount, 0, creature.Stats.MaxMP);
			// This checks the asset's Silent field, not the silent argument that base.Execute
			// uses.
			if (!this.Silent)
			{
				if (null == executor || executor == creature)
				{
					MessageLog.AddMessage(GameUI.FormatCreatureName(creature) + " restores " + trueAmount + " MP");
				}
				else
				{
					MessageLog.AddMessage(GameUI.FormatCreatureName(executor) + " restores " + trueAmount + " MP to " + GameUI.FormatCreatureName(creature));
				}
			}

			if (null != this.Action)
			{
				this.SpawnAction(manager, executor, this.Action, creature);
			}
		}
	}
}
