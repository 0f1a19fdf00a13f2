 /*
  * Runs a quest giver through a loop of states: HasMission, HasQuest, Completed and Idle.
  * Accepting an offer places a dungeon nearby, registers a quest and fixes the reward.
  * QuestComplete then marks the quest done, the reply to the reward dialog hands out the reward,
  * and NextTurn counts an idle timer down until a new mission is offered. The state, timer and
  * rewards are saved so the loop survives a reload.
  */
 using System;
 using UnityEngine;
 using System.Xml;
 using System.Linq;
 using System.Collections.Generic;

public class QuestWorldObject : WorldObject
{
    private bool m_interacting;
    /// <summary>
    /// Turns left in the Idle state before a new mission appears.
    /// </summary>
    private int m_questTimer;
    private QuestState m_state;
    /// <summary>
    /// Reward chosen when the mission is accepted, so the dialog shows exactly what will be paid.
    /// </summary>
    private TownResources m_rewardResources;
    private List<Item> m_rewardItems;

    public QuestWorldObject() : base()
    {
    }

    public QuestWorldObject( WorldObjectType type, Point pos )
        : base( type, pos )
    {
        m_state = QuestState.HasMission;
        m_rewardItems = new List<Item>();
    }

    public override bool WantInteraction( WorldParty party )
    {
        return true;
    }

    public override void BeginInteraction( WorldParty party )
    {
        base.BeginInteraction( party );

        var ui = UIManager.ShowDialog( WorldUI.Instance.WorldObjectUI ) as WorldObjectUI;
        ui.WorldObject = this;
        // Any answer ends the interaction, but quest state changes only when a party was
        // interacting.
        ui.OnChoice = ( result ) =>
        {
            m_interacting = false;

            if ( party != null )
            {
                HandleQuestReply( result );
            }
        };

        bool interacting = party != null;
        // The Cancel/Ok pair is offered only to a party, and only when there is a mission or a
        // reward to accept.
        ui.Buttons = GetMissionOptions( interacting );

        m_interacting = true;
    }

    public override string Description
    {
        get
        {
            // m_interacting picks the full interaction text over the short info text.
            return GetMissionText( m_interacting );
        }
    }

    private string GetMissionText( bool interacting )
    {
        var type = ( WorldQuestType )Type;
        switch ( m_state )
        {
            case QuestState.Idle:
            default:
                return type.TextIdle;

            case QuestState.HasMission:
                if ( interacting )
                {
                    return type.TextHasMission;
                }
                return type.TextHasMissionInfo;

            case QuestState.HasQuest:
                return type.TextHasQuest;

            case QuestState.Completed:
                if ( interacting )
                {
                    // Adds a description of the stored reward, and reward level 0 is passed for
                    // it.
                    return type.TextReward + "\n\nDo you accept the reward?\n" + GameUIEx.GetTreasureDescription( m_rewardResources, m_rewardItems, 0 );
                }
                return type.TextRewardInfo;
        }
    }

    private ButtonInfo[] GetMissionOptions( bool interacting )
    {
        if ( interacting )
        {
            switch ( m_state )
            {
                case QuestState.HasMission:
                case QuestState.Completed:
                    return new ButtonInfo[] { GameUI.CancelButton, GameUI.OkButton };
            }
        }

        return null;
    }

    /// <summary>
    /// Handles the Ok or Cancel answer. Ok on an offered mission starts the quest; a reply to a
    /// finished quest reports it to QuestManager, and only Ok pays the reward and returns the giver
    /// to Idle.
    /// </summary>
    private void HandleQuestReply( string result )
    {
        var type = ( WorldQuestType )Type;

        if ( m_state == QuestState.HasMission )
        {
            if ( result == "Ok" )
            {
                m_state = QuestState.HasQuest;

                // find level
                float heroSumLevel = InteractingParty.Party.ActiveMembers.Sum( c => c.Level );
                float numHeroes = Mathf.Max( 1f, InteractingParty.Party.NumActiveMembers );

                // Rounds the average up. Example: levels 3 and 4 give 3.5, so 4.
                int avgPartyLevel = Mathf.CeilToInt( heroSumLevel / ( float )numHeroes );
                Debug.Log( "AVG PARTY LEVEL " + avgPartyLevel );

                // Maps party level to a reward tier from 0 to 4. Example: average 5 gives (5 - 1)
                // / 2 = 2, and average 11 or more is clamped to 4.
                int rewardLevel = Mathf.Clamp( ( avgPartyLevel - 1 ) / 2, 0, 4 );
                // The quest dungeon is placed farther away for higher tiers and wider maps.
                // Example: width 100 gives 100 / 10 = 10, whose square root truncates to 3; tier 2
                // then searches at distance 4 + 2 * 3 = 10.
                int distance = ( 4 + rewardLevel * ( int )Mathf.Sqrt( Game.World.Width / 10 ) );
                Point pos = Game.World.FindEmptyTile( Position, distance );

                var obj = ( DungeonWorldObject )Game.World.AddObject( WorldObject.CreateObject( type.DungeonType, pos ) );
                obj.Level = Mathf.Max( 0, avgPartyLevel );
                // The dungeon matches the party's average level and is removed once the party
                // leaves it.
                obj.DestroyOnExit = true;

                QuestManager.CreateQuest( QuestType.CreateQuest( type.QuestType, Position, pos ) );

                // The type's Contents must have an entry for every tier up to 4, since the tier
                // indexes it directly.
                m_rewardResources = type.Contents[rewardLevel];
                m_rewardResources = Game.Difficulty.AdjustResources( m_rewardResources );

                m_rewardItems = new List<Item>();
                m_rewardItems.Add( ItemGenerator.GenerateRandomItem( rewardLevel, 1.5f ) );
            }
        }
        else if ( m_state == QuestState.Completed )
        {
            QuestManager.MissionComplete( Position );

            if ( result == "Ok" )
            {
                // accept reward
                Game.World.Resources += m_rewardResources;
                Game.Inventory.AddRange( m_rewardItems );

                m_state = QuestState.Idle;
            }
        }
    }

    public override bool Interact()
    {
        WorldUI.Instance.enabled = !m_interacting;
        return !m_interacting;
    }

    public override void QuestComplete( Quest q )
    {
        switch ( m_state )
        {
            case QuestState.HasQuest:
                m_state = QuestState.Completed;
                break;

            case QuestState.Completed:
                m_state = QuestState.Idle;
                Icon = 1;
                // Waits a random number of turns before offering the next mission.
                m_questTimer = MyRandom.Range( 12, 25 );
                break;
        }
    }

    public override void NextTurn()
    {
        base.NextTurn();

        if ( m_state == QuestState.Idle )
        {
            m_questTimer--;

            if ( m_questTimer < 0 )
            {
                m_state = QuestState.HasMission;
                Icon = 0;
            }
        }
    }

    public override void ReadXml( XmlReader reader )
    {
        base.ReadXml( reader );
        m_state = reader.Read<QuestState>();
        m_questTimer = reader.Read<int>();
        m_rewardResources = reader.Read<TownResources>();
        var items = reader.Read<List<string>>();
        // Items are stored as strings and rebuilt through ItemGenerator, mirroring WriteXml.
        m_rewardItems = items.ConvertAll<Item>( ( item ) => { return ItemGenerator.DeserializeItem( item ); } );
    }

    public override void WriteXml( XmlWriter writer )
    {
        base.WriteXml( writer );
        writer.Write( m_state );
        writer.Write( m_questTimer );
        writer.Write( m_rewardResources );
        var items = m_rewardItems.ConvertAll<string>( ( item ) => { return ItemGenerator.SerializeItem( item ); } );
        writer.Write( items );
    }
}
