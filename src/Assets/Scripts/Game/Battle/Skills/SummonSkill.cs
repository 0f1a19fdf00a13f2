/*
 * Summons MonsterCount monsters of MonsterType at a scaled level into free slots of the executor's
 * party, or of the first enemy object's party when there is no executor. Each one is added to the
 * battle, and the templated message prints once per spawned monster.
 */
using System.Collections.Generic;
using UnityEngine;

public class SummonSkill : Skill
{
	public Transform Action;

	public int LevelModifier = 0;

	public int MonsterCount = 1;

	public int LevelMultiplier = 100;

	public MonsterClass MonsterType = null;

	public bool PositiveLevelOnly = false;

	public override void Execute(BattleManager manager, int skillLevel, Creature executor, List<Creature> targets, bool silent)
	{
		var battleObject = executor == null ? manager.EnemyObjects[0].transform : executor.Object.transform.parent;
		var battleManager = battleObject.GetComponent<PartyComponent>();
		// Integer math: skillLevel 5, LevelModifier -2 and LevelMultiplier 150 give 3 * 150 / 100
		// = 4; results below 1 are raised to 1 unless PositiveLevelOnly aborts first.
		var level = (skillLevel + this.LevelModifier) * this.LevelMultiplier / 100;

		if (this.PositiveLevelOnly
			&& level <= 0)
		{
			Debug.LogWarning("Cannot summon, level too low " + level);
			return;
		}

		level = Mathf.Max(1, level);

		for (int index = 0; index < this.MonsterCount; ++index)
		{
			var emptySlot = battleManager.Party.FindEmptySlot();
			if (emptySlot.Position == BattlePosition.None || emptySlot.Row == BattleRow.None)
			{
				// Multiple monsters will overwrite a previously spawned monster
				continue;
			}

			base.Execute(manager, skillLevel, executor, targets, silent);

			var monster = Dungeon.Instance.AddMonsterToParty(battleManager, this.MonsterType, level, emptySlot); // Summon monster
			manager.AddCreatureToBattle(monster, false, 0);

			// The default line appears only when Message is exactly the empty string, not when it
			// is null.
			if (null != executor && string.Empty == this.Message)
			{
				MessageLog.AddMessage(GameUI.FormatCreatureName(executor) + " summons " + monster.Name);
			}

			if (null != this.Action)
			{
				this.SpawnAction(manager, executor, this.Action, monster);
			}
		}
	}
}
