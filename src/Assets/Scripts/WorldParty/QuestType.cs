/*
 * Quest asset that describes a goal, texts, visibility flags, world actions and an optional
 * follow-up event. CreateQuest builds the Quest subclass that matches the asset's subtype.
 * QuestTypes loads every quest asset from Resources once, so that FindType can restore a type by
 * name when saves are loaded.
 */
using System;
using UnityEngine;

[Serializable]
public class QuestType : ScriptableObject {
    public QuestGoal Goal;
    public string Description;
    public string Info;
    public bool HideLocation;
    public bool HideInfo;
    public WorldEventAction[] Actions;
    public bool ApplyEventConditions;
    public WorldEventType WorldEvent;

    public static Quest CreateQuest(QuestType baseType, Point start, Point end) {
        // The checks run in the order MultiStage, MultiPhase, Timed; any other type becomes a
        // plain WorldQuest.
        if (baseType is MultiStageQuestType) {
            MultiStageQuestType multiStage = baseType as MultiStageQuestType;
            MultiStageQuest result = new MultiStageQuest(multiStage, start, end);
            return result;
        } else if (baseType is MultiPhaseQuestType) {
            MultiPhaseQuestType multiPhase = baseType as MultiPhaseQuestType;
            MultiPhaseQuest result = new MultiPhaseQuest(multiPhase, start, end);
            return result;
        } else if (baseType is TimedQuestType) {
            TimedQuestType timed = baseType as TimedQuestType;
            TimedWorldQuest result = new TimedWorldQuest(timed, start, end, timed.TimeLimit);
            return result;
        }

        return new WorldQuest(baseType, start, end);
    }

    private static QuestType[] s_questTypes;
    public QuestType() {
    }

    public static QuestType[] QuestTypes() {
        if (s_questTypes == null) {
            // Filled on the first call and never cleared here; lookups go through FindType by
            // asset name, returning null when none matches.
            var questTypes = Array.ConvertAll(Resources.LoadAll("Quests", typeof(QuestType)), o => (QuestType)o);
            s_questTypes = questTypes;
        }
        return s_questTypes;
    }

    public static QuestType FindType(string name) {
        return Array.Find(QuestTypes(), q => q.name == name);
    }
}
