/*
 * Goal kinds a quest can set, with None for no goal.
 */
using System;

[Serializable]
public enum QuestGoal
{
	None,
	GoAndDo,
	ReturnAndDo,
	GoTo,
	ReturnTo,
}
