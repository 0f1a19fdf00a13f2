/// <summary>
/// Comparison operators a world event condition can use.
/// </summary>
public enum WorldEventConditions
{
	Equal,
	NotEqual,
	Less,
	LessEqual,
	Greater,
	GreaterEqual
}
