/// <summary>
/// Distinguishes a party dungeon from solo dungeons entered from town or world.
/// </summary>
public enum AdventureType
{
	Dungeon,
	SoloDungeonTown,
	SoloDungeonWorld,
}
