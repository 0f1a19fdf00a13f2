/*
 * Places a boss at the battle origin shifted along Z by its jump offset, whatever row and position
 * are requested.
 */
using UnityEngine;

public class BossController : MonsterController
{
	public override Vector3 PartyPosition (BattleRow battleRow, BattlePosition battlePos)
	{
		Vector3 v = new Vector3(0.0f, 0.0f, 0.0f);
		v.z += m_jumpOffset;
		return (v);
	}
}
