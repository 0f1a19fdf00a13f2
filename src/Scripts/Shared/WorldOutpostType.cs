/*
 * A town type extended with the dungeon, quest kind, tuning numbers and dialogue strings that an
 * outpost's quest uses.
 */
using UnityEngine;

public class WorldOutpostType : WorldTownType
{
    public WorldDungeonType DungeonType;
    public QuestType QuestType;
    public int DifficultyAdjustment;
    public int Helpfulness;
    public int Friendliness;

    public string QuestText;
    public string QuestTextInfo;
    public string QuestInProgress;
    public string QuestRewardText;
    public string QuestRewardTextImproved;
    public string QuestRewardTextInfo;
}
