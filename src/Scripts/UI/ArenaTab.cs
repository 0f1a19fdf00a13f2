/*
 * Runs the town arena: it lists heroes from the town's parties and hero slots who lack the last
 * arena rank, charges a fixed cost for the chosen one, and sends them alone into a dungeon whose
 * seed and level follow from the town's position and the hero's rank. ExitDungeon, registered as
 * the end-of-adventure callback, promotes the hero on success, returns them to their old party and
 * tears the dungeon down; m_party, m_originalParty and m_dungeon carry the state between the two.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Xml.Serialization;
using UnityEngine;

public class ArenaTab : CharacterSelectTab
{
    public DungeonStyle DungeonType;
    public TownResources Cost;
    public Skill[] ArenaSkills;

    Party m_party;
    Party m_originalParty;
    Dungeon m_dungeon;

    protected override void UpdateCharacterList()
    {
        TabbedBuildingUI building = transform.parent.GetComponent<TabbedBuildingUI>();
        Town town = building.Building.GetTown();
        m_activeHeroes = new List<Creature>();
        var parties = Game.World.FindPartiesInTown(town);
        foreach (var party in parties)
        {
            m_activeHeroes.AddRange(party.Party.LivingMembers);
        }

        foreach (Creature c in Town.Heroes)
        {
            if (c != null)
            {
                m_activeHeroes.Add(c);
            }
        }

        // Drops empty entries and heroes who already hold the final arena skill.
        m_activeHeroes.RemoveAll(h => h == null || h.Skills.Contains(ArenaSkills.Last()));
    }

    protected override bool CanSelectCharacter(Character hero)
    {
        return Game.World.Resources >= Cost;
    }

    protected override void CharacterSelected(Character hero)
    {
        // Saved so ExitDungeon can put the hero back into it.
        m_originalParty = hero.Party;
        m_party = new Party(6);
        m_party.AddToParty(hero, 0);
        Game.World.Resources -= Cost;
        EnterDungeon();
    }

    protected override TownResources GetCost(Character hero)
    {
        return Cost;
    }

    void BuildDungeon(int level)
    {
        GameObject dungeonObj = GameObject.Find("Dungeon");
        Dungeon dun = dungeonObj.GetComponent<Dungeon>();

        // Computed in long arithmetic and truncated to int, so the same position and level always
        // give the same dungeon. Example: position (2, 3) at level 3 gives 28673677940, whose low
        // 32 bits read as -1391093132.
        dun.Seed = (int)(WorldObject.Position.X * 5463458053L + WorldObject.Position.Y * 5915587277L + level);

        dun.Level = level;
        dun.Style = DungeonType;
        dun.Mission = DungeonType.DefaultMission;
        dun.WorldPosition = new Point(-1, -1);		// dummy value to get saves to work 
        m_dungeon = dun;
        m_dungeon.BuildDungeon(1);
    }

    void EnterDungeon()
    {
        int level = GetArenaLevel(m_party.ActiveMembers.First());
        // Rank 0 fights on dungeon level 1, rank 2 on level 5.
        int dungeonLevel = 1 + 2 * level;
        BuildDungeon(dungeonLevel);
        // Added before the GetComponent<PartyComponent> call below, which needs it.
        m_dungeon.Players[0].gameObject.AddComponent("PartyComponent");

        m_dungeon.Players[0].GetComponent<PlayerHud>().Party = m_party;
        m_dungeon.Players[0].GetComponent<PlayerHud>().enabled = true;
        m_dungeon.Players[0].GetComponent<PartyComponent>().Party = m_party;

        MissionManager mm = GameObject.Find("AdventureManager").GetComponent<MissionManager>();
        mm.CurrentMission = MissionType.ClearMini;

        TurnManager tm = GameObject.Find("AdventureManager").GetComponent<TurnManager>();
        tm.AdventureType = IsTown ? AdventureType.SoloDungeonTown : AdventureType.SoloDungeonWorld;
        tm.OnEndAdventure = ExitDungeon;

        Game.SetMode(GameMode.Adventure);
        EnableUI(false);
        this.enabled = false;
     }

    int GetArenaLevel(Creature c)
    {
        // The rank is the Level of the first skill whose name starts with "Arena"; none means rank
        // 0.
        Skill skill = c.Skills.Find(s => s.Name.StartsWith("Arena"));
        if (null == skill)
        {
            return 0;
        }
        return skill.Level;
    }

    void ExitDungeon(AdventureResult result)
    {
        if (result == AdventureResult.Completed)
        {
            foreach (Character hero in m_party.LivingMembers)
            {
                int level = GetArenaLevel(hero);
                if (level > 0)
                {
                    // Swaps the held rank for the next: rank 0 just gains ArenaSkills[0], while
                    // rank 2 loses ArenaSkills[1] and gains ArenaSkills[2].
                    hero.Skills.Remove(ArenaSkills[level - 1]);
                }
                hero.Skills.Add(ArenaSkills[level]);
                hero.UpdateStats();
            }

            DungeonWorldObject.ShowVictory(m_dungeon.Treasure);
        }
        else
        {
            //Restore 1 hp so Character can be selected again
            foreach (Character c in m_party.ActiveMembers)
            {
                c.Stats.HP = Mathf.Max(c.Stats.HP, 1);
            }
            DungeonWorldObject.ShowDefeat(result, "You've fallen.\n\nYour body is removed from the arena to the jeering of the crowd.");
        }

        // Runs on both outcomes so the hero returns to their original party.
        foreach (Character c in m_party.ActiveMembers)
        {
            c.Party = m_originalParty;
        }

        MissionManager mm = GameObject.Find("AdventureManager").GetComponent<MissionManager>();
        mm.CurrentMission = MissionType.Clear;

        UpdateCharacterList();
        EnableUI(true);
        this.enabled = true;
        if (null != TownUI)
        {
            TownUI.enabled = false;
        }
        m_dungeon.DestroyDungeon();
        m_dungeon = null;
    }
}
