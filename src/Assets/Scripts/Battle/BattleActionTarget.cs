/// <summary>
/// Lists the kinds of target a battle action can aim at.
/// </summary>
public enum BattleActionTarget
{
	Target,
	TargetGround,
	Screen,
	TargetOnly,
	TargetGroundOnly,
}
