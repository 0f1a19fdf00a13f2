/*
 * A treasure type extended with a dungeon, a quest kind and text for each quest stage. The
 * trailing comments name each field's text key.
 */
using UnityEngine;

public class WorldQuestType : WorldTreasureType
{
    public WorldDungeonType DungeonType;
    public QuestType QuestType;
    public string TextIdle;//Quest::Info::IdleText
    public string TextHasMission;//Quest::Info::DialogText
    public string TextHasMissionInfo;//Quest::Info::DialogHelp
    public string TextHasQuest;//Quest::Info::QuestText
    public string TextReward;//Quest::Reward::Text
    public string TextRewardInfo;//Quest::Reward::Help
}
