/// <summary>
/// Quest progress states, from idle through mission and quest to completed.
/// </summary>
public enum QuestState
{
	Idle,
	HasMission,
	HasQuest,
	Completed
}
