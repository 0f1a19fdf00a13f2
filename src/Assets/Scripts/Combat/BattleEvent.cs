/*
 * Scheduled battle events that a BattleManager runs through Execute. Each event records an owner
 * and whether it waits for user input, and targeted subclasses copy their target list. Damage
 * events apply damage to each target, update the owning Character's statistics, write log messages
 * and react to deaths. Other subclasses log a miss or a message, spawn an action prefab into the
 * manager, or turn the owner toward the player and run a skill at a fixed level.
 */
using System;
using System.Collections.Generic;

// Event to schedule when battle manager should run
public class BattleEvent
{
	protected BattleEvent( Creature who, bool userAction ) 
	{ 
		NeedsUserInput = userAction;
		// Defaults to int.MaxValue until a caller assigns a battle time.
		Time = int.MaxValue;
		Owner = who;
	}

	public override string ToString()
	{
		return string.Format( "[{0}]: {1}", GetType(), Owner );
	}

	public virtual void Execute( BattleManager manager ) { }

	public bool					NeedsUserInput;
	public int					Time;	// Battle time
	public Creature				Owner;
}

public class BattleEventDeath : BattleEvent
{
	public bool Updated;

	public BattleEventDeath( Creature who, bool userAction ) : base( who, userAction )
	{
	}
}

public class BattleEventCommand : BattleEvent
{
	public bool Updated;

	public BattleEventCommand( Creature who, bool userAction ) : base( who, userAction )
	{
	}

	public override void Execute( BattleManager manager )
	{
		throw new Exception( "FUCK" );
	}
}

public class BattleEventTargeted : BattleEvent
{
	public List<Creature>	Targets;

	protected BattleEventTargeted( Creature owner, Creature target ) : base( owner, false )
	{
		Targets = new List<Creature>();
		Targets.Add( target );
	}

	/// <summary>
	/// Copies the list so later changes to the caller's list do not alter the targets.
	/// </summary>
	protected BattleEventTargeted( Creature owner, List<Creature> targets ) : base( owner, false )
	{
		Targets = new List<Creature>( targets );
	}

	public override string ToString()
	{
		string result = string.Format( "[{0}]: {1}:", GetType().ToString(), Owner );
		foreach( Creature c in Targets )
		{
			result += " " + c;
		}

		return result;
	}
}

public class BattleEventDamage : BattleEventTargeted
{
	public int Damage;
	public DamageTypes DamageType;

	public BattleEventDamage( Creature owner, Creature target, int damage, DamageTypes damageType ) : base( owner, target )
	{
		Damage = damage;
		DamageType = damageType;
	}

	public override void Execute( BattleManager manager )
	{
		foreach( Creature target in Targets )
		{
			// The branches below treat a positive applied value as damage taken and a negative one
			// as HP restored; a Character owner tallies total damage plus a per-type key formed
			// from the DamageType name followed by DamageInflicted.
			int applied = target.Damage( Damage, DamageType ); 

			// Are the player!?
			if ( null != Owner && Owner is Character )
			{
				// Damage / healing
				if ( applied > 0 )
				{
					( (Character) Owner ).Info.AdjustValue( "DamageInflicted", applied );
					( (Character) Owner ).Info.AdjustValue( DamageType.ToString() + "DamageInflicted", applied );
				}
				else if ( applied < 0 )
					( (Character) Owner ).Info.AdjustValue( "Healed", -applied );
			}

			// Negative Damage that yields negative applied counts as healing, while a negative
			// result from positive Damage falls to the absorb message instead. Example: Damage -10
			// with applied -10 logs heals 10 HP, but Damage 10 with applied -4 logs absorbs 4 HP.
			if ( Damage < 0 && applied < 0 )
			{
				// Healing
				if ( target is Character )
				{
					TutorialManager.SetState( "CharacterHealed", true );
					( (Character) target ).Info.AdjustValue( "DamageHealed", -applied );
				}

				MessageLog.AddMessage( GameUI.FormatCreatureName( target ) + " heals " + ( -applied ) + " HP" );
			}
			else if ( applied < 0 )
			{
				// Healed with magic?
				MessageLog.AddMessage( GameUI.FormatCreatureName( target ) + " absorbs " + ( -applied ) + " HP" );
			}
			else if ( applied > 0 )
			{
				if ( null == Owner )
				{
					MessageLog.AddMessage( GameUI.FormatCreatureName( target ) + " takes " + GameUI.FormatDamage( applied, DamageType ) + " damage" );
				}
				else
				{
					MessageLog.AddMessage( GameUI.FormatCreatureName( Owner ) + " does " + GameUI.FormatDamage( applied, DamageType ) + " damage to " +
						GameUI.FormatCreatureName( target ) );
				}
			}
			else if ( Damage > 0 )
			{
				// Reached only when applied is zero: positive Damage that was fully blocked logs
				// no damage, while zero or negative Damage with no effect logs nothing.
				if ( null == Owner )
				{
					MessageLog.AddMessage( GameUI.FormatCreatureName( target ) + " takes no damage" );
				}
				else
				{
					MessageLog.AddMessage( GameUI.FormatCreatureName( Owner ) + " does no damage to " + GameUI.FormatCreatureName( target ) );
				}
			}

			// Any status other than Alive counts as dead; a monster death credits a kill to a
			// Character owner, while any other death shakes the main camera for half a second if
			// it has a CameraShake.
			if ( CreatureStatus.Alive != target.Status )
			{
				// Creature is dead
				if ( target is Monster )
				{
					MessageLog.AddMessage( GameUI.FormatColor( GameUI.FormatCreatureName( target ), UnityEngine.Color.yellow ) + " was defeated!" );

					// Killed by player?
					if ( null != Owner && Owner is Character )
					{
						( (Character) Owner ).Info.AdjustValue( "Kills", 1 );
					}
				}
				else
				{
					MessageLog.AddMessage( GameUI.FormatCreatureName( target ) + " was killed!", UnityEngine.Color.red );

					CameraShake shaker = UnityEngine.Camera.main.GetComponent<CameraShake>();
					if ( null != shaker )
					{
						shaker.ShakeCamera( 0.5f );
					}
				}
			}
		}
	}
}

public class BattleEventMiss : BattleEventTargeted
{
	public BattleEventMiss( Creature owner, Creature target ) : base( owner, target ) { }

	public override void Execute( BattleManager manager )
	{
		foreach( Creature target in Targets )
		{
			MessageLog.AddMessage( GameUI.FormatCreatureName( Owner ) + " misses " + GameUI.FormatCreatureName( target ) );
		}
	}
}

public class BattleEventSkill : BattleEventTargeted
{
	private Skill	m_skill;
	private int		m_level;
	private bool	m_slient;

	public BattleEventSkill( Creature who, List<Creature> targets, Skill skill ) : base( who, targets ) 
	{ 
		m_skill = skill;
		m_level = who.TotalLevel;

		m_slient = false;
	}

	public BattleEventSkill( Creature who, int level, List<Creature> targets, Skill skill ) : base( who, targets ) 
	{ 
		m_skill = skill;
		m_level = level;

		m_slient = false;
	}

	public BattleEventSkill( Creature who, int level, List<Creature> targets, Skill skill, bool slient ) : base( who, targets ) 
	{ 
		m_skill = skill;
		m_level = level;
		m_slient = slient;
	}

	public Skill	Skill 
	{
		get
		{
			return m_skill;
		}
	}

	public override void Execute( BattleManager manager )
	{
		if ( null != Owner && null != Owner.Object )
		{
			// Orient to face player
			GridTransform playerTransform = Dungeon.Instance.GetActivePlayer().GetComponent<GridTransform>();
			// Adding 2 modulo 4 reverses the player's direction, so with a player facing index 1
			// the owner turns to index 3, looking back at the player.
			GridDirection direction = (GridDirection) ( ( ( (int) playerTransform.Direction ) + 2 ) % 4 );

			// Requires the owner's object to have a parent with a BlockMoveController, and a
			// MonsterController on the object itself when the skill response is Jump or Flash.
			BlockMoveController controller = Owner.Object.transform.parent.GetComponent<BlockMoveController>();
			controller.ForceDirectionImmediate( direction );

			// Character might not be animated.
			SpriteAnimator spriteAnimator = Owner.Object.GetComponent<SpriteAnimator>();
			if ( null != spriteAnimator ) 
				spriteAnimator.PlayAnimation( "attack", false );

			// Play shake / banner / flash 
			MonsterController monster = Owner.Object.GetComponent<MonsterController>();
			switch( m_skill.Response )
			{
				case SkillResponse.Jump:
					monster.Jump();
					break;

				case SkillResponse.Flash:
					monster.Flash( 0.4f, 0.2f );
					break;
			}
		}

		// The skill runs whether or not the owner has an object; owners without one skip only the
		// turning and visual steps.
		m_skill.Execute( manager, m_level, Owner, Targets, m_slient );
	}
}

public class BattleEventAction : BattleEvent
{
	private UnityEngine.Transform	m_action;		// Action to spawn

	public BattleEventAction( Creature who, UnityEngine.Transform action ) : base( who, false )
	{
		m_action = action;
	}

	public override void Execute( BattleManager manager )
	{
		// Each run spawns a fresh instance of the stored prefab and hands its GameObject to the
		// manager through AddAction.
		UnityEngine.Transform action = UnityEngine.Object.Instantiate( m_action ) as UnityEngine.Transform;
		manager.AddAction( action.gameObject );
	}
}

public class BattleEventMessage : BattleEvent
{
	private string					Message;
	private UnityEngine.Color		MessageColor;

	public BattleEventMessage( Creature who, string message, UnityEngine.Color color ) : base( who, false )
	{
		Message = message;
		MessageColor = color;
	}

	public override void Execute( BattleManager manager )
	{
		MessageLog.AddMessage( Message, MessageColor );
	}
}
