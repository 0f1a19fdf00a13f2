/*
 * After the usual execution message, sets the battle manager's Stage to the configured value, so
 * it needs a non-null manager.
 */
using System.Collections.Generic;

public class SetBattleStage : Skill
{
	public int Stage = 0;

	public override void Execute(BattleManager manager, int skillLevel, Creature executor, List<Creature> targets, bool silent)
	{
		base.Execute(manager, skillLevel, executor, targets, silent);

		manager.Stage = this.Stage;
	}
}
