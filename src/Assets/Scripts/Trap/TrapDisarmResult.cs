/// <summary>
/// Outcomes of disarming a trap: failed, succeeded, or not possible.
/// </summary>
public enum TrapDisarmResult
{
	Failed,
	Success,
	CannotDisarm,
}
