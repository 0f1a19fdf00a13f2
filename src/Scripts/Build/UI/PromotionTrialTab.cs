/*
 * Runs a paid promotion trial from a character-select tab: the chosen hero is charged, sent alone
 * into a temporary dungeon, and given a reward skill and/or class if the adventure is completed.
 * CharacterSelected records the hero's party, builds a one-hero party, deducts Cost and calls
 * EnterDungeon. EnterDungeon builds the dungeon, hands the party to player 1's HUD and registers
 * ExitDungeon as the TurnManager's end-of-adventure callback. ExitDungeon grants the reward or
 * restores HP, returns members to their party, resets the mission and tears the dungeon down,
 * reading the m_party, m_originalParty and m_dungeon set on entry.
 */
using System.Collections.Generic;
using UnityEngine;

public class PromotionTrialTab : CharacterSelectTab
{
    // Inspector properties
    public int              DungeonLevel;
    public DungeonStyle     DungeonType;
    public TownResources    Cost;
    public Skill            RewardSkill;
    public CharacterClass   RewardClass;

    // Private members
    Party       m_party;
    Party       m_originalParty;
    Dungeon     m_dungeon;

    protected override bool CanSelectCharacter(Character hero)
    {
        // Only the world's resources against Cost decide; the hero argument is not consulted, so
        // either every listed hero is selectable or none is.
        return Game.World.Resources >= Cost;
    }

    protected override void CharacterSelected(Character hero)
    {
        // Saved so ExitDungeon can put the hero back into the party they came from.
        m_originalParty = hero.Party;

        // The trial uses a fresh party holding just this hero in slot 0, so only this hero enters
        // the dungeon and can receive the reward.
        m_party = new Party(6);
        m_party.AddToParty(hero, 0);

        // Cost is paid before entering, and neither outcome in ExitDungeon gives it back.
        Game.World.Resources -= Cost;

        EnterDungeon();
    }

    protected override TownResources GetCost(Character hero)
    {
        return Cost;
    }

    protected override void UpdateCharacterList()
    {
        // Rebuilt from scratch on each call: members of nearby world parties come first, then town
        // heroes.
        m_activeHeroes = new List<Creature>();

        // Target nearby heroes first.
        foreach (WorldParty party in Game.World.FindParties(WorldObject.Position)) {
            m_activeHeroes.AddRange(party.Party.LivingMembers);
        }

        // Target town heroes next.
        if (Town != null) {
            foreach (Character c in Town.Heroes) {
                m_activeHeroes.Add(c);
            }
        }

        // Reject anyone who cannot accept the reward.
        m_activeHeroes.RemoveAll(h => h == null || h.Skills.Contains(RewardSkill));
        if (RewardClass != null) {
            // With a reward class set, only heroes meeting that class's restrictions remain.
            m_activeHeroes.RemoveAll(h => !RewardClass.MeetRestrictions(h as Character));
        }
    }

    private void BuildDungeon(int level)
    {
        Dungeon dungeon = GameObject.Find("Dungeon").GetComponent<Dungeon>();
        // The sum is computed in long arithmetic and then cast to int, so the seed depends only on
        // the object's position and the level: the same site and level always give the same seed.
        dungeon.Seed = (int)(WorldObject.Position.X * 5463458053L + WorldObject.Position.Y * 5915587277L + level);
        dungeon.Level = level;
        dungeon.Style = DungeonType;
        dungeon.Mission = DungeonType.DefaultMission;

        // The trial dungeon is temporary, so it gets an invalid world position.
        dungeon.WorldPosition = new Point(-1, -1);

        m_dungeon = dungeon;
        m_dungeon.BuildDungeon(1);
    }

    private void EnterDungeon()
    {
        // Move party into dungeon.
        BuildDungeon(DungeonLevel);

        // Add components to player 1's Hud for us.
        m_dungeon.Players[0].gameObject.AddComponent("PartyComponent");
        // The HUD and the added PartyComponent both point at the trial party, so player 1 controls
        // only that hero.
        m_dungeon.Players[0].GetComponent<PlayerHud>().Party = m_party;
        m_dungeon.Players[0].GetComponent<PlayerHud>().enabled = true;
        m_dungeon.Players[0].GetComponent<PartyComponent>().Party = m_party;

        // Setup the dungeon mission.
        MissionManager mm = GameObject.Find("AdventureManager").GetComponent<MissionManager>();
        mm.CurrentMission = MissionType.ClearMini;

        // Setup the adventure manager.
        TurnManager tm = GameObject.Find("AdventureManager").GetComponent<TurnManager>();
        tm.AdventureType = IsTown ? AdventureType.SoloDungeonTown : AdventureType.Dungeon;
        // ExitDungeon runs when the adventure ends and relies on m_party, m_originalParty and
        // m_dungeon set before this point.
        tm.OnEndAdventure = ExitDungeon;

        // Enter the dungeon!
        Game.SetMode(GameMode.Adventure);
        // The tab's UI is hidden and this component disabled while the adventure runs; ExitDungeon
        // turns both back on.
        EnableUI(false);
        enabled = false;
    }

    private void ExitDungeon(AdventureResult result)
    {
        if (result == AdventureResult.Completed) {
            // Give reward.
            foreach (Character c in m_party.LivingMembers) {
                if (RewardSkill != null) {
                    c.Skills.Add(RewardSkill);
                    c.UpdateStats();
                }
                if (RewardClass != null) {
                    // Each living member is switched to the reward class, and the class is
                    // promoted in the game.
                    RewardClass.SwitchClass(c);
                    Game.PromoteClass(RewardClass);
                }
            }
            DungeonWorldObject.ShowVictory(m_dungeon.Treasure);
        }
        else {
            // Give some health back.
            foreach (Character c in m_party.ActiveMembers) {
                // Any active member at 0 HP or below is raised to 1; higher HP is left as it is.
                c.Stats.HP = Mathf.Max(c.Stats.HP, 1);
            }
            DungeonWorldObject.ShowDefeat(result, "The monsters overwhelm you.\n\nThe trial administrators recover you from the dungeon.");
        }
        // Runs for both outcomes, returning the active members to the party recorded in
        // CharacterSelected.
        foreach (Character c in m_party.ActiveMembers) {
            c.Party = m_originalParty;
        }

        // Reset the mission manager.
        MissionManager mm = GameObject.Find("AdventureManager").GetComponent<MissionManager>();
        // Restores the regular Clear mission after the trial's ClearMini.
        mm.CurrentMission = MissionType.Clear;

        // Update the UI in case something changed.
        UpdateCharacterList();

        // Teardown the dungeon, showing the ListUI again.
        EnableUI(true);
        // The list refresh just above drops any hero who now knows the reward skill before the UI
        // shows again.
        enabled = true;
        // The dungeon is destroyed and the reference cleared, so a later trial builds a new one
        // through BuildDungeon.
        m_dungeon.DestroyDungeon();
        m_dungeon = null;
    }
}
