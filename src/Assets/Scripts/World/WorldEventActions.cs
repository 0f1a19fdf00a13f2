/// <summary>
/// How a world event changes a value: set it or adjust it.
/// </summary>
public enum WorldEventActions
{
	Set,
	Adjust
}
