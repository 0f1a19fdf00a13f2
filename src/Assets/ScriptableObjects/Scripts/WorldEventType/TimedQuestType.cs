/// <summary>
/// A quest type with a turn limit; QuestType.CreateQuest builds a TimedWorldQuest from it.
/// </summary>
[System.Serializable]
public class TimedQuestType : QuestType {
    public int TimeLimit;
}
