/// <summary>
/// Player commands grouped into UI, movement, fighting, save and load, and map scrolling; None
/// stands for no command.
/// </summary>
public enum KeyCommand
{
	// UI commands
	None,
	Ok,
	Cancel,
	ScrollUp,
	ScrollDown,
	QuestLog,
	MovePlayers,
	Settings,
	ShowHelp,

	EndTurn,

	ShowMap,

	// Explore/fight
	MoveForward,
	MoveBackward,
	MoveLeft,
	MoveRight,
	TurnRight,
	TurnLeft,

	Wait,

	NextParty,

	// Fight
	Attack,
	UseSkill,
	UseItem,
	Inventory,

	// Load save
	Save,
	Load,

	AutoAttack,

	ScrollMapUp,
	ScrollMapDown,
	ScrollMapLeft,
	ScrollMapRight,
}
