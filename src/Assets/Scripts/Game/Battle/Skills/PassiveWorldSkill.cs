/*
 * A passive skill used on the world map: each world turn it adds MovementBonus to the party's
 * movement points, and it refuses battle execution like other passive skills.
 */
using UnityEngine;
using System.Collections.Generic;

public class PassiveWorldSkill : PassiveSkill {

    public int MovementBonus;

    public override void Execute(BattleManager manager, int skillLevel, Creature executor,
          List<Creature> targets, bool silent) {
        Debug.LogError("Cannot execute passive skill: " + Name);
    }

    public virtual void NextWorldTurn(WorldParty party) {
        party.MovementPoints += MovementBonus;
    }
}
