/*
 * Combines a list of child skills into one skill. Its description joins each child's suffix, and
 * executing it runs the children in list order, either at once or by queuing battle events on the
 * manager. All children share the given targets unless per-skill targeting picks new ones for each
 * child.
 */
using UnityEngine;
using System.Collections.Generic;

public class MultiSkill : Skill {

    public List<Skill> Skills;
    public bool PerSkillTargeting;
    public Transform DelayAction;

    public override string GetDescriptionSuffix(Creature executor) {
        string suffix = base.GetDescriptionSuffix(executor);
        foreach (Skill skill in Skills) {
            string result = skill.GetDescriptionSuffix(executor);
            // A newline goes in only between two non-empty parts, so children with empty suffixes
            // add no blank lines.
            if (result != string.Empty && suffix != string.Empty) {
                suffix += "\n";
            }
            suffix += result;
        }
        return suffix;
    }
    public override string GetFullDescription(Creature executor) {
        // With no executor, the suffix section is left out.
        if (executor == null) {
            return base.GetFullDescription(executor);
        }
        return base.GetFullDescription(executor) + "\n" +
            "\n" + GetDescriptionSuffix(executor);
    }

    public override void Execute(BattleManager manager, int skillLevel, Creature executor,
      List<Creature> targets, bool silent)
    {
        base.Execute(manager, skillLevel, executor, targets, silent);
        foreach (Skill skill in Skills) {
            List<Creature> overriddenTargets = targets;
            // With a manager, targets come from SelectTarget; without one, SelectTargets narrows
            // them from the passed-in list.
            if (PerSkillTargeting) {
                if (null != manager) {
                    overriddenTargets = manager.SelectTarget(executor, skill);
                } else {
                    overriddenTargets = SelectTargets(manager, executor,
                        skill.GetTargeting(executor), targets);
                }
            }
            // Without a manager, the child skill runs at once instead of being queued.
            if (null == manager) {
                skill.Execute(manager, skillLevel, executor, overriddenTargets, silent);
                continue;
            }
            BattleEventSkill skillEvent = new BattleEventSkill(executor, skillLevel, overriddenTargets, skill, true);
            manager.AddEvent(skillEvent, -1);
            // The delay action is queued after each child's event, including the last child's.
            if (null != DelayAction) {
                manager.AddEvent(new BattleEventAction(executor, DelayAction), -1);
            }
        }
    }
}
