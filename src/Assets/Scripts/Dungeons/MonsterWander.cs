/*
 * Wanders a monster group on the grid. Each UpdateTurn call adds one to a timer; past MoveRate it
 * turns left or right (with chance TurnRate) or moves north. The object is destroyed once its
 * party has no living members.
 */
using UnityEngine;

[RequireComponent(typeof(BlockMoveController))]
public class MonsterWander : MonoBehaviour
{
	public int GroupType;
	public float MoveRate = 2.0f;
	public float TurnRate = 0.5f;

	private float m_moveTimer;
	private BlockMoveController m_mover;

	// Use this for initialization
	void Start ()
	{
		m_mover = GetComponent<BlockMoveController>();

		// Staggers the starting timer by instance ID so groups don't all act on the same call.
		if((int)MoveRate > 0)
			m_moveTimer = gameObject.GetInstanceID() % (int)MoveRate;
		else
			m_moveTimer = 0.0f;
	}

	void UpdateTurn()
	{
		m_moveTimer ++;

		if(m_moveTimer > MoveRate)
		{
			m_moveTimer -= MoveRate;
			bool turn = MyRandom.Value < TurnRate;
			
			if(turn)
			{
				if(MyRandom.Value >= 0.5f)
					m_mover.Turn(1);
				else
					m_mover.Turn(-1);
			}
			else
			{
				m_mover.MoveTo(GridDirection.North);
			}
		}

		if(GetComponent<PartyComponent>().Party.NumLivingMembers == 0)
			Destroy(gameObject);
	}
}
