/// <summary>
/// A battle slot: row (None is -1), side, and a single-row flag.
/// </summary>
public enum BattleRow
{
	None = -1,
	Front,
	Rear
}

public struct BattleSlot
{
	public bool SingleRow;
	public BattleRow Row;
	public BattlePosition Position;
};
