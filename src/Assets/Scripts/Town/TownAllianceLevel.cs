/// <summary>
/// Town attitude levels, ordered from Hostile at zero to Allied at six.
/// </summary>
public enum TownAllianceLevel
{
	Hostile,
	Hated,
	Disliked,
	Neutral,
	Liked,
	Friendly,
	Allied
}
