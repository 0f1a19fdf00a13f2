/// <summary>
/// Actions a user can take: move, turn or stay idle.
/// </summary>
public enum UserActions
{
	Move,
	Turn,
	Idle
};
