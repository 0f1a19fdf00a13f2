/*
 * Animates a monster's battle sprite: a kill fades it out, a flash blinks it, a jump lifts it
 * briefly, and each frame it eases toward its formation slot. Update also turns pending damage
 * effects into floating text, speeds animation at low HP, and sets a facing index and flip flag
 * relative to the active player. Callers poll IsDone for effects to finish, and ChooseBehaviour
 * picks among top-weighted usable behaviours.
 */
using UnityEngine;
using System;
using System.Linq;
using System.Collections.Generic;

public class MonsterController : MonoBehaviour
{
    public int NumFrames = 4;
    public int Frame;
    public Monster Creature{get;set;}
    public bool SingleRow{get;set;}
    public float AngleSpread;
    public bool DebugBehaviour = false;

    float m_flashTimer;
    float m_nextFlash;
    float m_flashRate;
    bool m_flashState;

    bool m_hidden;
    bool m_killing;
    bool m_killed;

    float m_fadeTime;
    float m_fadeTimer;
	
	bool m_jumping;
	protected float m_jumpOffset;
	float m_jumpTimer;
	public bool IsBoss = false;
	public bool IsDead { get{return m_killed || m_killing;} }

    public int Direction;
    public bool Flipped;
	
	/// <summary>
	/// Busy only while a kill fade runs or a flash is timing; hidden or killed monsters always
	/// count as done.
	/// </summary>
	public bool IsDone()
	{
		if(m_hidden)
			return true;
		
		if(m_killed)
			return true;
		
		if(m_killing)
			return false;
			
		if(m_flashTimer > 0.0f)
			return false;
			
		return true;
	}

    /// <summary>
    /// Toggles alpha every rate seconds for length seconds, then ends opaque: length 1 with rate
    /// 0.25 blinks about four times.
    /// </summary>
    public void Flash(float length, float rate)
    {
        m_flashTimer = length;
        m_flashRate = rate;
        m_nextFlash = m_flashRate;
    }

    /// <summary>
    /// speed is the fade time in seconds. Calls made while already fading are ignored, so the fade
    /// can't be restarted.
    /// </summary>
    public void Kill(float speed)
    {
        if (!m_killing)
        {
            m_fadeTime = speed;
            m_fadeTimer = speed;
            m_killing = true;
            m_killed = false;
        }
    }
	
	/// <summary>
	/// Adds 0.5 to the slot's local Z for half a second; calls made during a jump are ignored.
	/// </summary>
	public void Jump()
	{
		if(!m_jumping)
		{
			m_jumping = true;
			m_jumpOffset = 0.500f;
			m_jumpTimer = 0.500f;
		}
	}

    public void Hide()
    {
        m_hidden = true;

        MeshRenderer[] meshesToFade = gameObject.GetComponentsInChildren<MeshRenderer>();
        foreach (var mesh in meshesToFade)
        {
            foreach (var mat in mesh.materials)
            {
                mat.color = new Color(mat.color.r, mat.color.g, mat.color.b, 0.0f);
            }
        }
    }

    #region Unused Functions
    static float FullAngle(Vector3 forward, Vector3 target, Vector3 up)
    {
        float dirAngle = Vector3.Angle(forward, target);
        if (AngleDir(forward, target, up) == -1)
            return 360 - dirAngle;
        return dirAngle;
    }
    static float AngleDir(Vector3 forward, Vector3 target, Vector3 up)
    {
        Vector3 pdir = Vector3.Cross(forward, target);
        float dot = Vector3.Dot(pdir, up);
        if (dot > 0)
            return 1;
        else if (dot < 0)
            return -1;
        else
            return 0;
    }
    #endregion

    public void UpdatePosition()
    {
        // Each frame covers deltaTime × 1.5 of the remaining gap, so the monster slows as it nears
        // the slot instead of arriving at a set time.
        transform.localPosition = Vector3.Lerp(
			transform.localPosition, 
			PartyPosition(Creature.BattleRow, Creature.BattlePosition), 
			Time.deltaTime * 1.500f);
    }

    /// <summary>
    /// Bosses stay centred with only the jump offset. Others shift 0.25 for Left or Right and,
    /// unless SingleRow, 0.15 for Front or -0.15 for Rear.
    /// </summary>
    public virtual Vector3 PartyPosition(BattleRow battleRow, BattlePosition battlePos)
    {
        Vector3 offset = new Vector3(0.0f, 0.0f, 0.0f);
		if(IsBoss)
		{
            offset.z += m_jumpOffset;
            return offset;
		}
		
        switch (battlePos)
        {
            default: break;
            case BattlePosition.Left: offset.x = -0.25f; break;
            case BattlePosition.Right: offset.x = 0.25f; break;
        }

        if (!SingleRow)
        {
            switch (battleRow)
            {
                default: break;
				case BattleRow.Front: offset.z = 0.15f; break;
                case BattleRow.Rear: offset.z = -0.15f; break;
            }
        }
		
		offset.z += m_jumpOffset;
		
		return offset;
    }

    void Update()
    {
        if (m_killed)
            return;

        if (m_hidden)
            return;
		
		if(m_jumping)
		{
			m_jumpTimer -= Time.deltaTime;
			if(m_jumpTimer <= 0.0f)
			{
				m_jumping = false;
				m_jumpOffset = 0.0f;
			}
		}

        // Damage effects make floating text only in battle mode, but every effect is cleared below
        // either way, so the others are consumed without display.
        foreach (var efect in Creature.Effects)
        {
            if (efect is BattleEffectDamage && TurnManager.Instance.Mode == TurnManager.TurnModes.Battle)
            {
                BattleEffectDamage effect = (BattleEffectDamage)efect;
                var o = GameUI.CreateDamageText(effect.Damage, effect.DamageType);
                o.position += transform.position - Camera.main.transform.forward * 0.100f;
                o.localRotation = transform.rotation;

                // AngleAxis takes degrees, so Mathf.PI / 2 turns the monster about 1.57 degrees
                // per damage effect.
                Quaternion q = Quaternion.AngleAxis(Mathf.PI / 2, Vector3.up);
                transform.rotation *= q;
            }
        }
        Creature.Effects.Clear();

        SpriteAnimator am = GetComponent<SpriteAnimator>();
        // Animation runs 1.5 times faster at or below a third of max HP, for example HP 10 of 30.
        am.PlaybackSpeed = Creature.Stats.HP <= Creature.Stats.MaxHP / 3 ? 1.5f : 1.0f;

        GridTransform player = Dungeon.Instance.GetActivePlayer().GetComponent<GridTransform>();
        // Facing comes from the parent's GridTransform, which must exist, not from this object.
        GridTransform self = transform.parent.GetComponent<GridTransform>();

        int d1 = (int)(self.Direction);
        int d2 = (int)(player.Direction);

        // d is the absolute difference of the facings and Direction = |2 - d|: the same facing
        // gives 2, opposite gives 0, and 1 or 3 gives 1. Flipped is set when the player's value is
        // one past the monster's, with 3 wrapping to 0.
        int d = Mathf.Abs(d2 - d1);
        Direction = Mathf.Abs(2 - d);

        Flipped = (d1 + 1) % 4 == d2;

        if (m_killing)
        {
            m_fadeTimer -= Time.deltaTime;
            float fadeValue = Mathf.Clamp01(m_fadeTimer / m_fadeTime);

            MeshRenderer[] meshesToFade = gameObject.GetComponentsInChildren<MeshRenderer>();
            foreach (var mesh in meshesToFade)
            {
                foreach (var mat in mesh.materials)
                {
                    mat.color = new Color(mat.color.r, mat.color.g, mat.color.b, fadeValue);
                }
            }

            if (m_fadeTimer <= 0.0f)
            {
                m_killed = true;
            }
        }

        if (m_flashTimer > 0.0f)
        {
            m_flashTimer -= Time.deltaTime;
            m_nextFlash -= Time.deltaTime;

            bool setColors = false;

            if (m_nextFlash <= 0.0f)
            {
                setColors = true;
                m_flashState = !m_flashState;
                // Adding the rate instead of resetting keeps a steady cadence across uneven frame
                // times.
                m_nextFlash += m_flashRate;
            }
            if (m_flashTimer <= 0.0f)
            {
                setColors = true;
                m_flashState = false;
            }

            if (setColors)
            {
                MeshRenderer[] meshesToFade = gameObject.GetComponentsInChildren<MeshRenderer>();
                foreach (var mesh in meshesToFade)
                {
                    foreach (var mat in mesh.materials)
                    {
                        mat.color = new Color(mat.color.r, mat.color.g, mat.color.b, m_flashState ? 0 : 1);
                    }
                }
            }
        }
        
		UpdatePosition();
    }

    /// <summary>
    /// Keeps behaviours whose skill, if any, can run and whose conditions hold, and returns null if
    /// none do. Of these, only those sharing the top weight remain: weights 5, 5 and 2 leave the
    /// two 5s for FromArray.
    /// </summary>
    public MonsterBehaviour ChooseBehaviour(List<Creature> allies, List<Creature> enemies)
    {
        var behaviourSet = Creature.MonsterClass.Behaviour;

        var satisfied = behaviourSet.AllBehaviours.Where(bhv => (bhv.Skill == null || bhv.Skill.CanExecute(Creature)) && bhv.ConditionsSatisfied(Creature, allies, enemies)).ToList();

        DebugBehaviour = true;
        if (DebugBehaviour)
        {
            string debugText = Creature.ToString() + " behaviours :\n";
            foreach (var mb in satisfied)
            {
                debugText += mb.ToString() + "\n";
            }
            UnityEngine.Debug.Log(debugText);
        }

        int numSatisfied = satisfied.Count();
        if (numSatisfied == 0)
            return null;

        var maxWeight = satisfied.Max(b => b.Weight);
        satisfied.RemoveAll(b => b.Weight < maxWeight);

        var choice = satisfied.FromArray();
        return choice;
    }
}
