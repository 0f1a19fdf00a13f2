/// <summary>
/// Four grid directions, ordered counterclockwise, unlike the clockwise dungeon Direction enum.
/// </summary>
public enum GridDirection
{
	North,
	West,
	South,
	East
}
