/*
 * Lets a monster copy itself: up to MonsterCount times it finds a free slot in the executor's own
 * party, adds a monster of the same class at the executor's total level, registers it with the
 * battle, logs it and plays the effect.
 */
using System.Collections.Generic;
using UnityEngine;

public class ReplicateSkill : Skill
{
	public Transform Action;

	public int MonsterCount = 1;

	public override void Execute(BattleManager manager, int skillLevel, Creature executor, List<Creature> targets, bool silent)
	{
		// The executor must be a Monster whose object has a party object as its transform parent,
		// and manager must be non-null.
		var summonerMonster = executor as Monster;
		var monsterClass = summonerMonster.MonsterClass;
		var battleObject = executor.Object.transform.parent;
		var battleManager = battleObject.GetComponent<PartyComponent>();

		for (int i = 0; i < MonsterCount; ++i)
		{
			var emptySlot = battleManager.Party.FindEmptySlot();
			if (emptySlot.Position == BattlePosition.None || emptySlot.Row == BattleRow.None)
			{
				// Multiple monsters will overwrite the previously spawned monster
				continue;
			}

			base.Execute(manager, skillLevel, executor, targets, silent);

			var monster = Dungeon.Instance.AddMonsterToParty(battleManager, monsterClass, executor.TotalLevel, emptySlot); // Summon monster
			manager.AddCreatureToBattle(monster, false, 0);

			MessageLog.AddMessage(GameUI.FormatCreatureName(executor) + " replicates!");

			if (Action != null)
			{
				SpawnAction(manager, executor, Action, monster);
			}
		}
	}
}
