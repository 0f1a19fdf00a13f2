/// <summary>
/// Modes the player HUD can be in, from default to hidden.
/// </summary>
public enum PlayerHudMode
{
	Default,
	Disable,
	SelectPlayer,
	Inventory,
	Item,
	Skill,
	Target,
	Hide,
}
