/// <summary>
/// Enumerates how an adventure can end, from no result to defeat.
/// </summary>
public enum AdventureResult
{
	None,
	PartyDestroyed,
	PartyDestroyedBoss,
	PartyExited,
	Completed,
	Annihilated,
	Defeated
}
