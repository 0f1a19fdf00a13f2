/// <summary>
/// Lists fountain kinds: stats, health or magic.
/// </summary>
public enum FountainType
{
	Stats,
	Health,
	Magic
}
