/*
 * A world town that starts unowned and is won over by raising an Alliance score through quests.
 * m_state moves HasMission to HasQuest when a party accepts the dialog, which spawns a dungeon and
 * a quest. It then moves to Completed, and back to HasMission or Idle once the reward raises
 * alliance by an amount based on Helpfulness. A score of 100 or more makes the town owned, and
 * dropping below 100 unowns it. An optional enemy town, found by index, loses whatever this town
 * gains.
 */
using System;
using System.Linq;
using System.Xml;
using UnityEngine;

public class CapturableTown : Town
{
    /// <summary>
    /// Relationship score; GetAllianceLevel turns it into a level, and 100 marks ownership.
    /// </summary>
    public int Alliance;
    /// <summary>
    /// Index into Game.World.Towns, or -1 for no enemy.
    /// </summary>
    public int EnemyIndex = -1;

    public CapturableTown()
    {
    }

    WorldOutpostType OutpostType { get { return Type as WorldOutpostType; } }
    
    /// <summary>
    /// ElementAt walks the towns collection on every access; the cast yields null if that entry is
    /// not a CapturableTown.
    /// </summary>
    public CapturableTown EnemyTown { get { return EnemyIndex == -1 ? null : Game.World.Towns.ElementAt(EnemyIndex) as CapturableTown; } }

    public CapturableTown(WorldTownType type, Point pos) : base(type, pos)
    {
        Owned = false;

        // The starting score comes from the outpost type's Friendliness.
        Alliance = OutpostType.Friendliness;
    }

    public override void NextTurn()
    {
        base.NextTurn();
    }

    /// <summary>
    /// True while the quest dialog is open, so Interact refuses a second interaction until a choice
    /// clears it.
    /// </summary>
    bool m_interacting;

    // The party is interacting with us
    public override bool Interact()
    {
        if (Owned)
            return base.Interact();

        return !m_interacting;
    }


    QuestState m_state = QuestState.HasMission;

    public override void BeginInteraction(WorldParty party)
    {
        base.BeginInteraction(party);

        // Owned towns in the Idle state get only the base interaction, with no quest dialog.
        if (Owned && (m_state == QuestState.Idle))
            return;

        var mgr = UIManager.ShowDialog(WorldUI.Instance.WorldObjectUI) as WorldObjectUI;

        mgr.WorldObject = this;

        mgr.OnChoice += (result) =>
        {
            m_interacting = false;

            // Without a party the dialog only informs, so replies are acted on only when a party
            // is present or the town is owned.
            if ((party != null) || (Owned))
                HandleQuestReply(result);
        };

        // Only an interacting party at HasMission gets Cancel and OK; every other case passes null
        // buttons.
        mgr.Buttons = GetMissionOptions(party != null);

        WorldUI.Instance.enabled = false;
        m_interacting = true;
    }

    private ButtonInfo[] GetMissionOptions(bool interacting)
    {
        if (interacting)
        {
            switch (m_state)
            {
                case QuestState.HasMission: return new ButtonInfo[] { GameUI.CancelButton, GameUI.OkButton };
                default: break;
            }
        }
        return null;
    }

    // Determines if we should join the town or not
    public static TownAllianceLevel GetAllianceLevel(int alliance)
    {
        // Checks run from the top, so each boundary belongs to the stronger level; e.g. 70 is
        // Friendly, -30 is Disliked, and -29 to 29 is Neutral.
        if (alliance >= 100)
            return TownAllianceLevel.Allied;

        if (alliance >= 70)
            return TownAllianceLevel.Friendly;

        if (alliance >= 30)
            return TownAllianceLevel.Liked;

        if (alliance <= -100)
            return TownAllianceLevel.Hostile;

        if (alliance <= -70)
            return TownAllianceLevel.Hated;

        if (alliance <= -30)
            return TownAllianceLevel.Disliked;

        return TownAllianceLevel.Neutral;        
    }

    public static string GetRelationship(int alliance)
    {
        return GetAllianceLevel(alliance).ToString();
    }

    public static string GetRelationshipPretty(int alliance)
    {
        var allianceLevel = GetAllianceLevel(alliance);
        string levelText = allianceLevel.ToString();

        // The ordered enum comparisons give green for Allied, white for Friendly, red for Hated,
        // yellow for Disliked and grey for the rest.
        if (allianceLevel >= TownAllianceLevel.Allied)
            return "<color=#00ff00ff>" + levelText + "</color>";

        if (allianceLevel >= TownAllianceLevel.Friendly)
            return "<color=#ffffffff>" + levelText + "</color>";

        if (allianceLevel <= TownAllianceLevel.Hated)
            return "<color=#ff0000ff>" + levelText + "</color>";

        if (allianceLevel <= TownAllianceLevel.Disliked)
            return "<color=#ffff00ff>" + levelText + "</color>";

        return "<color=#7f7f7fff>" + levelText + "</color>";
    }

    public void AdjustAlliance(int delta)
    {
        // The enemy is changed through AdjustAllianceDirect so the opposite change does not pass
        // back to this town; e.g. +20 here means -20 there.
        AdjustAllianceDirect(delta);

        var enemy = EnemyTown;
        if (enemy != null)
        {
            enemy.AdjustAllianceDirect(-delta);
        }
    }

    public void AdjustAllianceDirect(int delta)
    {
        var oldAlliance = GetAllianceLevel(Alliance);

        Alliance += delta;

        var newAlliance = GetAllianceLevel(Alliance);

        // Only a change of level logs a message and notifies buildings: green for a rise, yellow
        // for a drop, red on reaching Hostile.
        if (oldAlliance != newAlliance)
        {
            var color = oldAlliance < newAlliance ? Color.green : Color.yellow;

            if (newAlliance == TownAllianceLevel.Hostile)
                color = Color.red;

            MessageLog.AddMessage("Town " + Name + " is now " + GetRelationship(Alliance), color);

            // Each building receives the new level; a town hall rerolls its recruits on this.
            foreach (var building in BuildingList.Buildings)
            {
                building.AllianceChanged(newAlliance);
            }
        }

        // A not-yet-owned town reaching 100 refreshes town-hall recruits and goes Idle. The shroud
        // clearing and TownAllied call run on every adjustment that leaves the score at 100 or
        // more.
        if (Alliance >= 100)
        {
            if (!Owned)
            {
                foreach (var building in Buildings)
                {
                    if (building is BuildingTownHall)
                    {
                        var townHall = building as BuildingTownHall;
                        townHall.SelectHeroes();
                    }
                }
                m_state = QuestState.Idle;
            }

            Owned = true;

            Game.World.RemoveShroud(Position, 1, true);

            Game.TownAllied(TownType);
        }
        else
        {
            // Dropping below 100 unowns the town and reopens its mission.
            if (Owned)
            {
                Owned = false;
                m_state = QuestState.HasMission;
            }
        }
    }

    public override void QuestComplete(Quest q)
    {
        // The first notification moves HasQuest to Completed. A later one while Completed grants
        // the reward, drawn between half and double Helpfulness, e.g. 5 to 20 for Helpfulness 10.
        switch (m_state)
        {
            case QuestState.HasQuest:
                m_state = QuestState.Completed;
                break;
            case QuestState.Completed:
                AdjustAlliance(MyRandom.Range(OutpostType.Helpfulness / 2, OutpostType.Helpfulness * 2));
                if (Owned)
                    m_state = QuestState.Idle;
                else
                    m_state = QuestState.HasMission;
                break;
        }
    }

    private void HandleQuestReply(string result)
    {
        switch (m_state)
        {
            case QuestState.HasMission:
                {
                    if ("Ok" == result)
                    {
                        m_state = QuestState.HasQuest;

                        // Create an object for the quest
                        int dist = 4 + MyRandom.Range(0, 8);
                        // The quest dungeon is placed on an empty tile found from a distance of at
                        // least 4.
                        var rand = Game.World.FindEmptyTile(Position, dist);

                        // Create an encounter for the quest
                        var encounter = Game.World.AddObject(CreateObject(OutpostType.DungeonType, rand)) as DungeonWorldObject;

                        // Difficulty adds the distance-based level, the outpost's adjustment and
                        // one per full 40 points of alliance in either direction; e.g. alliance
                        // -85 adds 2.
                        int level = DungeonWorldObject.CalculateLevelFromDistance(Position) + OutpostType.DifficultyAdjustment;
                        int levelAdj = Mathf.Abs(Alliance) / 40;

                        level += levelAdj;

                        encounter.Level = level;
                        encounter.DestroyOnExit = true;

                        var quest = QuestType.CreateQuest(OutpostType.QuestType, Position, rand);

                        QuestManager.CreateQuest(quest);
                    }
                }
                break;
            case QuestState.Completed:
                // Verify we are done, and if so create the reward
                QuestManager.MissionComplete(Position);
                break;
        }
    }

    private string BaseDescription()
    {
        // An interacting party sees the quest offer, or the reward text chosen by whether the
        // score has reached 100; without a party the info variants are shown.
        switch (m_state)
        {
            case QuestState.Idle:
            default:
                return base.Description;
            case QuestState.HasQuest:
                return OutpostType.QuestInProgress;
            case QuestState.HasMission:
                {
                    if (InteractingParty != null)
                        return OutpostType.QuestText;
                    return OutpostType.QuestTextInfo;
                }
            case QuestState.Completed:
                {
                    if (InteractingParty != null)
                    {
                        if (Alliance >= 100)
                            return OutpostType.QuestRewardText;
                        return OutpostType.QuestRewardTextImproved;
                    }
                    return OutpostType.QuestRewardTextInfo;
                }
        }
    }

    private string RelationshipDescription()
    {
        return "Relationship: " + GetRelationship(Alliance);
    }

    private string EnemyDescription()
    {
        if (EnemyIndex != -1)
            return "Enemy: " + EnemyTown.Name;
        return string.Empty;
    }

    public override string Description 
    { 
        // The enemy line is empty when EnemyIndex is -1.
        get { return BaseDescription() + "\n\n" + RelationshipDescription() + "\n" + EnemyDescription(); }
    }

    public override void ReadXml(XmlReader reader)
    {
        base.ReadXml(reader);

        // Read in the order WriteXml writes. Owned and m_state are then reconciled with the score,
        // so a load never yields an owned town below 100, an unowned town at 100 or more, or an
        // unowned Idle town.
        Alliance = reader.Read<int>();
        EnemyIndex = reader.Read<int>();

        m_state = reader.Read<QuestState>();

        // force state correctness
        if (Owned && (Alliance < 100))
        {
            Owned = false;
            m_state = QuestState.HasMission;
        }
        else if (!Owned && (Alliance >= 100))
        {
            Owned = true;
            m_state = QuestState.Idle;
        }
        else if (!Owned && (m_state == QuestState.Idle))
            m_state = QuestState.HasMission;

    }

    public override void WriteXml(XmlWriter writer)
    {
        base.WriteXml(writer);

        writer.Write(Alliance);
        writer.Write(EnemyIndex);
        writer.Write(m_state);
    }
}
