/*
 * A passive skill that holds a spell-cost reduction percentage and shows it as "Reduces spell cost
 * N%" in its description.
 */
using UnityEngine;

public class PassiveMagicSkill : PassiveSkill {

    public int MagicPercent;

    public override string GetFullDescription(Creature executor) {
        if (executor == null) {
            base.GetFullDescription(executor);
        }
        return base.GetFullDescription(executor) + "\n" +
            "\n" + GetDescriptionSuffix(executor);
    }

    public override string GetDescriptionSuffix(Creature executor) {
        return "Reduces spell cost " + MagicPercent + "%";
    }
}
