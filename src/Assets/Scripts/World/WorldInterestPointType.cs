/// <summary>
/// Kinds of interest point on the world map, such as towns and mines.
/// </summary>
public enum WorldInterestPointType
{
	Town,
	Tower,
	Mine,
	Interest,
	Treasure,
	Outpost,
	Pillar,
	Forge
}
