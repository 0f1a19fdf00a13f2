using System;
using System.Linq;
using UnityEngine;
using System.Xml;

public class Trap : InteractiveObject
{
	public bool Sprung;

	public bool Disarmed;

    // Time in turns to reset, zero is never
    public int ResetTimer;

    // Internal timer to count turns until the trap resets
    private int m_timer;

    // Used at runtime to scale damage by dungeon level
    public int Level = 1;

	// Whether the trap damages the whole party
	public bool DamageAll = true;
	
	public int DamageMin = 1;
	public int DamageMax = 10;

	public int MpDamageMin;
	public int MpDamageMax;
	public DamageTypes DamageType;	

	public AudioClip SoundSprung;
	public AudioClip SoundDisarmed;

	protected void Start()
	{
		base.Start();
		Dungeon dungeon = FindDungeon();

		// Scale the min and max damage of the trap by the given dungeon level
		Level = dungeon.Level + 1;

		SetState(Sprung, Disarmed);
	}
		
    protected virtual void SetState(bool sprung, bool disarmed)
    {
        Sprung = sprung;
        Disarmed = disarmed;
    }

    public void UpdateTurn()
    {
        // Counts only while sprung and not disarmed, e.g. ResetTimer 3 re-arms the trap on the
        // third turn.
        if (ResetTimer > 0 && Sprung && !Disarmed)
        {
            m_timer++;
            if (m_timer >= ResetTimer)
            {
                m_timer = 0;
                SetState(false, false);
            }
        }
    }

    public override void OnObjectEnter(GameObject obj)
    {
        // Monsters should not trigger traps
        if (obj.GetComponent<MonsterWander>() != null)
            return;


        // Only an armed trap springs.
        if (!Sprung && !Disarmed)
        {
            SetState(true, false);
            if (!TutorialManager.Instance.CheckState("TrapDisarmed"))
                MessageLog.AddMessage("Click to Disarm Traps!", Color.yellow);
            
            // The entering object must carry a PartyComponent.
            SpringTrap(obj.GetComponent<PartyComponent>().Party, false);
        }
	}

	protected virtual void DamageCharacter(Creature c, bool disarmFailure)
	{
		// Scale is Level*0.5+0.5, rounded up: at Level 3, DamageMin 1 and DamageMax 10 become 2
		// and 20.
		int min = Mathf.CeilToInt(DamageMin *(Level * 0.5f+0.5f));
		int max = Mathf.CeilToInt(DamageMax * (Level * 0.5f + 0.5f));

		int dmg = MyRandom.Range(min, max+1);
		// A failed disarm halves the damage, with a minimum of 1.
		if (disarmFailure)
			dmg = Mathf.Max(1, dmg/2);

		c.Damage(dmg, DamageType);

		// Memory Erasing explosion
		if (MpDamageMax > 0)
		{
			int minMp = Mathf.CeilToInt(MpDamageMin * (Level * 0.5f + 0.5f));
			int maxMp = Mathf.CeilToInt(MpDamageMax * (Level * 0.5f + 0.5f));
			int dmgMp = MyRandom.Range(minMp, maxMp);
			if (disarmFailure)
				dmgMp = Mathf.Max(1, dmgMp / 2);

			// The MP drain is capped at current MP, so MP never goes below 0.
			dmgMp = Mathf.Min(dmgMp, c.Stats.MP);
			c.Stats.MP = Mathf.Max(0, c.Stats.MP - dmgMp);
		}

		c.Effects.Add(new BattleEffectAttacked { Hit = true });

		// Supposedly some damage types should label monsters dead
        if (c is Monster && c.Status != CreatureStatus.Alive)
        {
            // Play the dead animation
            c.Object.GetComponent<MonsterController>().Kill(0.5f);
        }
	}

	protected virtual void SpringTrap(Party party, bool disarmFailure)
    {
		MessageLog.AddMessage("Trap Sprung, Ouch!", Color.red);

		// Do damage
		if (DamageAll)
		{
		    foreach (Creature c in party.LivingMembers)
		    {
				DamageCharacter(c, disarmFailure);
			}
		}
		else
		{
			// Hits one random living member.
			var c = RandomEx.FromArray<Creature>(party.LivingMembers);
			DamageCharacter(c, disarmFailure);
		}

		// Increment the number of traps that characters have sprung
		foreach (Character chara in party.LivingMembers)
		{
			chara.Info.AdjustValue("TrapsSprung", 1);
		}

		// Play the sound
		this.audio.PlayOneShot(SoundSprung, FlowController.SoundVolume);
	}
	
	protected void AttemptDisarmTrap(Party party)
	{
		// Set on any attempt, so the "Click to Disarm" hint stops regardless of outcome.
		TutorialManager.SetState("TrapDisarmed", true);
		// Base success rate is 0.25
		float experience = 0.25f;

		// The initial difficulty is 0
		float difficulty = 0.0f;

		// The best person to disarm the trap
		Creature disarmer = null;
		foreach (var character in party.LivingMembers)
		{
			// Skill disarming
			var skill = character.Skills.Find(x => x.Name == "Disarm Traps");
			if (null != skill)
			{
				if (disarmer == null)
				{
					disarmer = character;

					// One skilled member gives 50% chance
					experience = Math.Max(0.50f, experience);
				}
				else
				{
					// More the one thief each gives a bonus
					if (disarmer.TotalLevel < character.TotalLevel)
						disarmer = character;
					// Each extra skilled member adds 0.25, and the highest-level one becomes the
					// disarmer.
					difficulty += 0.25f;
				}
			}
		}

		if (disarmer != null)
		{
			difficulty += disarmer.TotalLevel * 0.05f;
		}

		// Fallback
		if (disarmer == null)
		{
			// Fallback picks the most agile member. Each new leader found adds 0.01 per level, not
			// only the final one.
			int maxAgility = int.MinValue;
			foreach (var character in party.LivingMembers)
			{
				if (character.Attributes.Agility > maxAgility)
				{
					disarmer = character;
					maxAgility = character.Attributes.Agility;
					difficulty += disarmer.TotalLevel * 0.01f;
				}
			}
		}

		// A factor of agility
		difficulty += disarmer.Attributes.Agility * 0.01f;

		// Scale the difficulty by the depth of dungeon, difficult to disarm at first but easier as levels progress
		difficulty = Math.Max(0.0f, difficulty - (Level-4) * 0.05f);

		// One skilled level-5 member with Agility 12 at Level 4: 0.5 + 0.25 + 0.12 = 0.87. The cap
		// keeps success below certain.
		float thresh = Mathf.Clamp(experience + difficulty, 0.0f, 0.95f);
	
		float s = MyRandom.Value;

		bool disarmSuccess = s <= thresh;
		if (disarmSuccess)
		{
			// Play the disarm sound
			this.audio.PlayOneShot(SoundDisarmed, FlowController.SoundVolume);

			// Each level gives 50 xp
			var xp = Level * 50;
			xp = Game.CurrentWizard.ApplyPower(xp);
			xp = Game.Difficulty.AdjustXp(xp);
			
			TurnManager.Instance.ShowRewardSimple("Trap Disarmed!", null, null, xp);

			// Increase the count of traps disarmed
			if (disarmer != null)
				((Character)disarmer).Info.AdjustValue("TrapsDisarmed", 1);
			else
			{
				foreach (Character chara in party.LivingMembers)
				{
					chara.Info.AdjustValue("TrapsDisarmed", 1);
				}
			}
		}
		else
		{
			MessageLog.AddMessage("Failed to Disarm: " + (int)(thresh * 100) + "% Chance", Color.yellow);
			SpringTrap(party, true);

			// Increase the count of traps
			if (disarmer != null)
				((Character)disarmer).Info.AdjustValue("TrapDisarmFailures", 1);
			else
			{
				foreach (Character chara in party.LivingMembers)
				{
					chara.Info.AdjustValue("TrapDisarmFailures", 1);
				}
			}
		}

		// If the disarm was successful disable the trap otherwise the trap is sprung
		SetState(!disarmSuccess, disarmSuccess);
	}

	public override void OnMouseUpAsButton()
	{
		// Dont interact with untriggered traps
		if (!Sprung && !Disarmed && TurnManager.CanInteract)
		{
			Transform playerT = Dungeon.Instance.GetActivePlayer();

			Vector3 pos1 = playerT.position;

			float dist = Vector3.Distance(pos1, new Vector3(transform.position.x, 0.0f, transform.position.z));

			// The player must be about one tile away, in the band (0.9, 1.1].
			if (dist <= 1.1f && dist > 0.9f)
			{
				PartyComponent component = playerT.GetComponent<PartyComponent>();

				Party party = component.Party;
			
				AttemptDisarmTrap(party);

				TurnManager.Instance.UserActed();
			}
			else
			{
				Debug.Log("Trap too far to disarm " + transform.position);
			}
		}
	}
	
	public override void ReadXml(XmlReader reader)
	{
		base.ReadXml(reader);

		// Read order must match WriteXml; m_timer is saved so the reset countdown resumes.
		Sprung = reader.Read<bool>();
		Disarmed = reader.Read<bool>();
		ResetTimer = reader.Read<int>();
		m_timer = reader.Read<int>();
	}

	public override void WriteXml(XmlWriter writer)
	{
		base.WriteXml(writer);
		
		writer.Write(Sprung);
		writer.Write(Disarmed);
		writer.Write(ResetTimer);
		writer.Write(m_timer);
	}
}
