/// <summary>
/// Conditions a behaviour can test, such as health, magic or battle stage thresholds, and which
/// creatures they are tested on.
/// </summary>
public enum BehaviourConditionRequirement
{
	Always,
	HealthFull,
	HealthThreeQuarters,
	HealthHalf,
	HealthQuarter,
	HealthLow,
	MagicFull,
	MagicHalf,
	MagicQuarter,
	MagicLow,
	BattleStage0,
	BattleStage1,
	BattleStage2,
	BattleStage3,

	Dead,
	PartyNotFull,
}

public enum BehaviourConditionTargets
{
	Self,
	Ally,
	AllAllies,
	Enemy,
	AllEnemies,
}
