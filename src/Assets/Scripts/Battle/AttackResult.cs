/// <summary>
/// Outcome of an attack: either a hit or a miss.
/// </summary>
public enum AttackResult
{
	Hit,
	Miss
}
