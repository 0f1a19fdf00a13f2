/*
 * Lists heroes who meet Class's restrictions and promotes the one picked for a flat Cost.
 * Candidates are the town's heroes plus the living members of parties in the town. Without a town,
 * candidates are the living members of parties at the world object's position. Promotion switches
 * the class, deducts Cost and rebuilds the list, since a promoted hero may no longer qualify.
 */
using System.Collections.Generic;
using System.Linq;

public class PromoteTab : CharacterSelectTab
{
	public CharacterClass Class;
	public TownResources Cost;

	protected override bool CanSelectCharacter(Character hero)
	{
		// Both the class restrictions and enough world resources to cover Cost are required.
		return Class.MeetRestrictions(hero) && Game.World.Resources >= Cost;
	}

	protected override void CharacterSelected(Character hero)
	{
		Class.SwitchClass(hero);
		Game.World.Resources -= Cost;

		UpdateCharacterList();
		Game.PromoteClass(Class);
	}

	protected override TownResources GetCost(Character hero)
	{
		return Cost;
	}
	
	protected override void UpdateCharacterList()
	{
		m_activeHeroes = new List<Creature>();
		if (Town != null)
		{
			foreach (Character hero in Town.Heroes)
			{
				m_activeHeroes.Add(hero);
			}

			// Add all party members from all parties in this town.
			foreach (WorldParty p in Game.World.FindPartiesInTown(Town))
			{
				m_activeHeroes.AddRange(p.Party.LivingMembers);
			}
		}
		else
		{
			foreach (WorldParty p in Game.World.FindParties(WorldObject.Position))
			{
				m_activeHeroes.AddRange(p.Party.LivingMembers);
			}
		}

		// Drops null entries, which are empty hero slots, and heroes that fail the class
		// restrictions; the cast expects every remaining entry to be a Character.
		m_activeHeroes.RemoveAll(c => c == null || !Class.MeetRestrictions((Character)c));
	}

	public override void TabSelected()
	{
		base.TabSelected();
		UpdateCharacterList();
	}
}
