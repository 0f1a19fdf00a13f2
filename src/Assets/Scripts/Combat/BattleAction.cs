/*
 * A timed battle visual. Start sets its length to the longest child particle duration or animation
 * clip, scaled by LengthModifier and at least MinLength. Initialize copies the targets and plays
 * Sound unless that clip began within 0.5 seconds. Update counts time and, on the frame the length
 * is reached, calls Apply and destroys the object if no Manager is set.
 */
using UnityEngine;
using System.Collections.Generic;

[RequireComponent(typeof(AudioSource))]
public class BattleAction : MonoBehaviour
{
	private class SoundEntry
	{
		public AudioClip	clip;
		public float		time;
	}

	private float		m_timer; 
	private float		m_length;

	public float		MinLength;
	public float		ScreenOffset;
	public float		LengthModifier = 1.0f;
	public BattleActionTarget ActionTarget;
	public AudioClip	Sound;

	protected Creature				m_actor;
	protected List<Creature>		m_targets;
	protected BattleManager			m_manager;

	/// <summary>
	/// Shared by every BattleAction, so two actions using one clip within 0.5 seconds play it only
	/// once.
	/// </summary>
	private static List<SoundEntry>	s_recentClips = new List<SoundEntry>();

	public BattleManager	Manager
	{
		get
		{
			return m_manager;
		}

		set
		{
			m_manager = value;
		}
	}

	public bool IsDone()
	{
		return m_timer >= m_length;
	}
	
	protected void Start()
	{
		m_timer = 0.0f;
		m_length = 0.0f;

		ParticleSystem[] particles = GetComponentsInChildren<ParticleSystem>();
		foreach( ParticleSystem system in particles )
		{
			m_length = Mathf.Max( m_length, system.duration * LengthModifier );
		}

		Animation[] anims = GetComponentsInChildren<Animation>();
		foreach( Animation anim in anims )
		{
			m_length = Mathf.Max( m_length, anim.clip.length * LengthModifier );
		}
	
		m_length = Mathf.Max( m_length, MinLength );
	}

	public virtual void Initialize( Creature actor, List<Creature> targets )
	{
		m_actor = actor;
		m_targets = new List<Creature>( targets );

		if ( null != Sound )
		{
			if ( !WasPlayedRecently( Sound ) )
			{
				// Remember as recently played
				PlaySound( Sound );

				// Actually play
				audio.PlayOneShot( Sound, FlowController.SoundVolume );
			}
		}
	}

	private static bool WasPlayedRecently( AudioClip sound )
	{
		// Remove outdated clips.
		s_recentClips.RemoveAll( ( SoundEntry c ) => { return ( ( Time.time - c.time ) > 0.5f ); } );

		bool result = ( null != s_recentClips.Find( ( SoundEntry c ) => { return c.clip == sound; } ) );
		return result;
	}

	private static void PlaySound( AudioClip sound )
	{
		s_recentClips.Add( new SoundEntry { clip = sound, time = Time.time } );
	}

	protected virtual void Apply()
	{
	}

	private void Update()
	{
		// When the length is zero, as with no particles, no animations and MinLength 0, this check
		// fails from the start and Apply is never called.
		if ( m_timer < m_length )
		{
			m_timer += Time.deltaTime;
			if ( IsDone() )
			{
				Apply();

				// Destroy on completion, if not managed
				if ( null == Manager )
					GameObject.Destroy( gameObject );
			}
		}
	}
}
