/*
 * Drives an Animator from a trap's state. Start hashes the two parameter names and finds the
 * Animator before calling base.Start, because Trap.Start calls SetState, and this override needs
 * those hashes to set the Sprung and Disarmed flags.
 */
using UnityEngine;

public class MovingTrap : Trap
{
	private Animator m_animator;
	private int m_keySprung;
	private int m_keyDisarmed;

	public string SprungAction = "Sprung";
	public string DisarmedAction = "Disarmed";

	protected void Start()
	{
		m_keySprung = Animator.StringToHash(SprungAction);
		m_keyDisarmed = Animator.StringToHash(DisarmedAction);
		m_animator = GetComponentInChildren<Animator>();
		base.Start();
	}

	protected override void SetState(bool sprung, bool disarmed)
	{
		base.SetState(sprung, disarmed);
		if (m_animator != null)
		{
			m_animator.SetBool(m_keySprung, Sprung);
			m_animator.SetBool(m_keyDisarmed, Disarmed);
		}
	}
}
