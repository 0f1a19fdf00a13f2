/*
 * An item that carries a skill. Its tooltip shows that skill's description, or for a training
 * skill, names and describes the skill it teaches.
 */
using UnityEngine;

public class UsableItem : Item {
    public Skill Skill = null;
    public int SkillLevel = 1;

    public override string GetToolTip() {
        TrainingSkill t = Skill as TrainingSkill;
        if( null != t ) {
            return "Learn " + t.Skill.Name + "\n" + t.Skill.GetFullDescription(null);
        }
        return Skill.GetFullDescription(null);
    }
}
