/// <summary>
/// World event priority, low or high.
/// </summary>
public enum WorldEventPriority
{
	Low,
	High,
}
