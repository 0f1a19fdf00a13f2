/// <summary>
/// World monster behaviour mode: wandering or attacking.
/// </summary>
public enum WorldMonsterMode
{
	Wander,
	Attack
}
