/*
 * Turns on the monster overlay for the caster's party: for each player transform in the dungeon,
 * it checks whether that party's active members include the executor, and if so sets ShowMonsters
 * on that player's MapUI.
 */
using UnityEngine;
using System.Linq;
using System.Collections.Generic;

public class DetectMonstersSkill : Skill {

    public int Duration = 50;
    public int DurationPerLevel = 50;

    public override void Execute(BattleManager manager, int skillLevel, Creature executor,
      List<Creature> targets, bool silent)
    {
        base.Execute(manager, skillLevel, executor, targets, silent);
        foreach (Transform playerTransform in Dungeon.Instance.Players) {
            if (playerTransform.GetComponent<PartyComponent>().Party.ActiveMembers.Contains(executor)) {
                MapUI mapUI = playerTransform.GetComponent<MapUI>();
                mapUI.ShowMonsters = true;
            }
        }
    }
}
