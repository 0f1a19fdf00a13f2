/// <summary>
/// Plain battle-outcome records: an empty base type, plus subclasses carrying damage amount and
/// type, a level-up marker, or attacker and hit result.
/// </summary>
public class BattleEffect
{
}

public class BattleEffectDamage : BattleEffect
{
	public int			Damage;
	public DamageTypes	DamageType;

	public BattleEffectDamage( int damage, DamageTypes type )
	{
		Damage = damage;
		DamageType = type;
	}
}

public class BattleEffectLevelUp : BattleEffect
{
}

public class BattleEffectAttacked : BattleEffect
{
	public Creature	Attacker;
	public bool		Hit;
}
