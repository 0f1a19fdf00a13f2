/*
 * Altar dialog: when the active player clicks it from close range and confirms, one result is
 * drawn by weight and applied to all living party members. A result can grant XP and permanently
 * change base attributes, resistances, and max HP and MP. Each change is a fixed amount plus a
 * per-level amount divided by a divisor, and each is logged.
 */
using System;
using System.Linq;
using UnityEngine;

[Serializable]
public class AltarResult
{
	public int Weight;
	public string Message;
	
	public int Xp;
	public int XpPerLevel = 0;
	public int XpLevelDivisor = 1;
	
	public CreatureAttributes Attributes;
	public CreatureAttributes AttributesPerLevel;
	public int AttributeLevelDivisor = 1;
	
	public CreatureResistances Resistances;
	public CreatureResistances ResistancesPerLevel;
	public int ResistanceLevelDivisor = 1;
	
	public CreatureState State;
	public CreatureState StatePerLevel;
	public int StateLevelDivisor = 1;
}

public class Altar : AdventureDialog
{
	public AltarResult[] Results;

	protected new void Start()
	{
		base.Start();
		// Starts inactive, since a click opens the prompt only while inactive.
		Active = false;
	}
	
	void ApplyResults(Party party, AltarResult result)
	{
		if(result.Message != string.Empty)
			MessageLog.AddMessage(result.Message);
		
		// Calculate the "level" which adds to the effect of the result
		int level = Dungeon.Instance.Level + 1;
		
		// Apply xp
		int xp = 0;
		// A divisor of 0 turns off that whole category. Integer math multiplies before dividing:
		// Xp 10, XpPerLevel 5, level 3 and divisor 2 give 10 + 15 / 2 = 17.
		if(result.XpLevelDivisor > 0)
		{
			xp = result.Xp + result.XpPerLevel * level / result.XpLevelDivisor;
			xp = Game.CurrentWizard.ApplyPower(xp);
			xp = Game.Difficulty.AdjustXp(xp);
		}
		
		if(xp > 0)
		{
			TurnManager.Instance.ShowRewardSimple(string.Empty, null, null, xp);
		}
		
		// Apply attribute adjustments
		if(result.AttributeLevelDivisor > 0)
		{
			// Covers Attribute values 0 to 5 by casting the index; resistances below use 0 to 6.
			for(int i = 0; i < 6; ++i)
			{
				Attribute attr = (Attribute)i;
				int value = result.Attributes.GetAttribute(attr) + result.AttributesPerLevel.GetAttribute(attr) * level / result.AttributeLevelDivisor;
				if(value != 0)
				{
					foreach(var c in party.LivingMembers)
					{
						// Attributes are clamped at zero; resistances and max HP and MP below are
						// not.
						c.BaseAttributes.SetAttribute(attr, Mathf.Max(0, value + c.BaseAttributes.GetAttribute(attr)));
						c.UpdateStats();
						
						MessageLog.AddMessage(c.Name + " is changed, "+attr.ToString() + " " + value.ToString("+#;-#;0,3"));
					}
				}
			}
		}
		
		// Apply resistance adjustments
		if(result.ResistanceLevelDivisor > 0)
		{
			for(int i = 0; i < 7; ++i)
			{
				DamageTypes type = (DamageTypes)i;
				int value = result.Resistances.GetResistance(type) + result.ResistancesPerLevel.GetResistance(type) * level / result.ResistanceLevelDivisor;
				if(value != 0)
				{
					foreach(var c in party.LivingMembers)
					{
						c.BaseResistances.SetResistance(type, value + c.BaseResistances.GetResistance(type));
						c.UpdateStats();
						
						MessageLog.AddMessage(c.Name + " resistance to " + type.ToString() + " " + value.ToString("+#;-#;0,3"));
					}
				}
			}
		}
		
		// Apply state adjustments
		if(result.StateLevelDivisor > 0)
		{
			int hp = result.State.HP + result.StatePerLevel.HP * level / result.StateLevelDivisor;
			if(hp != 0)
			{
				foreach(var c in party.LivingMembers)
				{
					c.BaseStats.MaxHP += hp;
					c.UpdateStats();
					
					MessageLog.AddMessage(c.Name + " is changed, HP " + hp.ToString("+#;-#;0,3"));
				}
			}
			
			int mp = result.State.MP + result.StatePerLevel.MP * level / result.StateLevelDivisor;
			if(mp != 0)
			{
				foreach(var c in party.LivingMembers)
				{
					c.BaseStats.MaxMP += mp;
					c.UpdateStats();

					MessageLog.AddMessage(c.Name + " is changed, MP " + mp.ToString("+#;-#;0,3"));
				}
			}
		}
	}

    protected override void Choice(string choice)
    {
        // Overrides the base without calling it, so OnDone is not invoked. Any answer other than
        // Ok leaves the altar for another try.
        if (choice == "Ok")
        {
            Transform t = Dungeon.Instance.GetActivePlayer();
            Party p = t.GetComponent<PartyComponent>().Party;
			
			// Weights follow the order of Results, one per result.
			int[] weights = Results.Select(r => r.Weight).ToArray();
			
			var result = Results.FromWeightedArray(weights);
			
			ApplyResults(p, result);
			
            DestroyObject(gameObject);
        }
		
        Active = false;
    }

	public override void OnMouseUpAsButton()
	{
		if(!Active && TurnManager.CanInteract)
		{
			Transform t = Dungeon.Instance.GetActivePlayer();
			Vector3 a = t.position;
			// Measures from the player's position to the altar's spot at height 0, and opens the
			// yes/no prompt only within 0.4.
			float d = Vector3.Distance(a, new Vector3(transform.position.x, 0.0f, transform.position.z));
			
			Debug.Log("Distance "+d);
			
			if(d < 0.400f)
			{
                TurnManager.Instance.ShowDialogYesNo(Title, Text, Choice);
			}
			else
			{
				Debug.Log("Too far to act "+transform.position);
			}
		}
	}
}
