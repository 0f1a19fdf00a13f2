// Kinds of monster group, the values of MonsterWander.GroupType (saved as a dungeon's MonsterGroup "type")
public static class MonsterGroup
{
	public const int Normal = 0;
	public const int Boss = 1;
	// Waits until every player party has reached it, then fights them all at once
	public const int Team = 2;
}
