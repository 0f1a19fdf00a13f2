 /*
  * Runs a wandering monster on the world map, together with the dungeon a party can enter to fight
  * it. Each world turn, NextTurn counts m_counter down: in Wander mode the monster steps to a
  * neighbouring tile and may start a siege on an adjacent owned town, and in Attack mode the
  * countdown ends in EndAttack. When a party interacts, BeginInteraction checks the entrance
  * rules, SelectPartyAndEnterDungeon gathers the parties, EnterDungeon builds and starts the
  * adventure, and ExitDungeon either removes the monster or stores the dungeon's state. That
  * stored XML in m_dungeonState lets BuildDungeon resume the same dungeon until the next world
  * turn clears it.
  */
 using System;
 using System.Xml;
 using UnityEngine;
 using System.Linq;
 using System.Collections.Generic;
 using System.IO;
 using System.Text;

public class MonsterWorldObject : WorldObject
{
    /// <summary>
    /// Dungeon level, used both for the danger rating and as the level passed to BuildDungeon.
    /// </summary>
    public int Level;
    /// <summary>
    /// Position of the DungeonWorldObject that spawned this monster; EndAttack looks it up there to
    /// lower its SpawnCount.
    /// </summary>
    public Point Creator;
    public bool WaterTravel;
    public float Agression = 0.5f;
    /// <summary>
    /// Number of parties the dungeon needs at once, and the number of player slots EnterDungeon
    /// binds to parties.
    /// </summary>
    private int NumTowers = 1;

    // Xml
    private Point m_target;

    private WorldMonsterMode m_mode;
    /// <summary>
    /// Turns left before the next move in Wander mode, or before the siege resolves in Attack mode.
    /// </summary>
    private int m_counter;
    /// <summary>
    /// XML of a dungeon left unfinished, kept so a retry resumes it; null means the next entry
    /// builds a fresh one.
    /// </summary>
    private string m_dungeonState;

    // Runtime
    private bool m_interacting;

    /// <summary>
    /// Result of the last GetEntranceRequirements call; Description and the button setup read it.
    /// </summary>
    private bool m_enoughHeroes;
    /// <summary>
    /// Average active-member level of the interacting party, or -1 when there is none, which hides
    /// the risk line.
    /// </summary>
    private int m_interactingLevel;
    private Dungeon m_dungeon;

    public MonsterWorldObject() : base()
    {
    }

    public MonsterWorldObject( WorldObjectType type, Point pos )
        : base( type, pos )
    {
        // Staggers the first move so monsters created on the same turn don't all act together.
        m_counter = MyRandom.Range( 1, 5 );
        // Picks a tower count from the style's towers and maxTowers settings.
        NumTowers = MyRandom.Range( DungeonStyle.Settings.towers, DungeonStyle.Settings.maxTowers + 1 );
    }

    protected DungeonStyle DungeonStyle
    {
        get { return ( ( WorldMonsterType )Type ).DungeonStyle; }
    }

    public override bool WantInteraction( WorldParty party )
    {
        return true;
    }

    public string GetDangerLevel( Party party )
    {
        // The sum of all active members' levels is divided by 4, not by the member count.
        int partyLevel = party.ActiveMembers.Sum( c => c.TotalLevel ) / 4;
        return GetDangerLevel( Level, partyLevel );
    }

    /// <summary>
    /// Rates risk from the level gap plus NumTowers, so dungeons that need more parties rate
    /// higher. Example: level 5, party level 4 and 1 tower give 5 - 4 + 1 = 2, which is
    /// "Challenging".
    /// </summary>
    public string GetDangerLevel( int level, int partyLevel )
    {
        int levelDiff = level - partyLevel;
        levelDiff += NumTowers;

        if ( levelDiff < 0 )
        {
            return "Low";
        }

        if ( levelDiff == 0 )
        {
            return "Moderate";
        }

        // Reached only when the gap is exactly 1, since smaller gaps returned above.
        if ( levelDiff <= 1 )
        {
            return "High";
        }

        if ( levelDiff <= 2 )
        {
            return "Challenging";
        }

        if ( levelDiff <= 4 )
        {
            return "Deadly";
        }

        return "Impossible";
    }

    /// <summary>
    /// Sets m_enoughHeroes as a side effect. A single-tower dungeon always passes; otherwise there
    /// must be at least NumTowers parties standing on this tile.
    /// </summary>
    protected virtual bool GetEntranceRequirements( WorldParty party )
    {
        m_enoughHeroes = true;
        if ( NumTowers > 1 )
        {
            List<WorldParty> parties = Game.World.FindParties( Position );

            // not enough hero threads, can't enter
            if ( parties.Count < NumTowers )
            {
                m_enoughHeroes = false;
            }
        }

        return m_enoughHeroes;
    }

    public override string Description
    {
        get
        {
            if ( m_interacting )
            {
                // Shown while a dialog is open. The risk line uses the party average captured in
                // BeginInteraction, and the parties notice appears only when too few parties are
                // present.
                return Type.Description + "\n\n" + ( m_interactingLevel == -1 ? string.Empty : "\nRisk   : " + GetDangerLevel( Level, m_interactingLevel ) + ( m_enoughHeroes ? string.Empty : "\n\nYou need " + NumTowers + " parties to enter" ) );
            }

            return base.Description;
        }
    }

    public override bool ShowPartyUI()
    {
        return true;
    }

    public override void BeginInteraction( WorldParty party )
    {
        base.BeginInteraction( party );
        bool canEnter = GetEntranceRequirements( party );

        if ( !canEnter )
        {
            // Clearing the interacting party keeps the Cancel/Ok buttons off below, so the dialog
            // only informs.
            InteractingParty = null;
        }

        m_interactingLevel = -1;
        if ( party != null )
        {
            // Averages over the active members, unlike the party overload of GetDangerLevel, which
            // divides by 4.
            m_interactingLevel = party.Party.ActiveMembers.Sum( c => c.TotalLevel ) / party.Party.NumActiveMembers;
        }

        var ui = UIManager.ShowDialog( WorldUI.Instance.WorldObjectUI ) as WorldObjectUI;
        ui.WorldObject = this;
        ui.OnChoice = ( result ) =>
        {
            // Enters only when the checks passed, Ok was chosen and a real party is interacting;
            // any other answer just ends the interaction.
            if ( canEnter && result == "Ok" && party != null )
            {
                SelectPartyAndEnterDungeon();
            }
            else
            {
                m_interacting = false;
            }
        };

        // you can enter
        if ( InteractingParty != null && m_enoughHeroes )
        {
            ui.Buttons = new ButtonInfo[] { GameUI.CancelButton, GameUI.OkButton };
        }

        // Set last; Interact reads it to keep the world UI disabled while the dialog or dungeon is
        // active.
        m_interacting = true;
    }

    /// <summary>
    /// Builds the ordered party list for EnterDungeon. Index 0 is always the interacting party,
    /// because EnterDungeon binds it to the first player and shows only its HUD.
    /// </summary>
    protected virtual void SelectPartyAndEnterDungeon()
    {
        List<WorldParty> parties;

        // if 2 threads are needed, take the other party with us
        if ( NumTowers > 1 )
        {
            parties = Game.World.FindParties( Position );

            // force the selected one in front
            if ( parties.Contains( InteractingParty ) )
            {
                // Removed and re-inserted so the selected party sits at index 0 without being
                // listed twice.
                parties.Remove( InteractingParty );
            }
            parties.Insert( 0, InteractingParty );
        }
        else
        {
            parties = new List<WorldParty>();
            parties.Add( InteractingParty );
        }

        EnterDungeon( parties );
    }

    private void BuildDungeon( int level )
    {
        var dungeon = GameObject.Find( "Dungeon" ).GetComponent<Dungeon>();

        // The seed combines tile position and level, so the same monster at the same place and
        // level gets the same layout; the cast to int keeps only the low 32 bits of the long
        // product.
        dungeon.Seed = ( int )( Position.X * 5463458053L + Position.Y * 5915587277L + level );
        dungeon.Level = level;
        dungeon.Style = ( ( WorldMonsterType )Type ).DungeonStyle;
        dungeon.Mission = ( ( WorldMonsterType )Type ).DungeonStyle.DefaultMission;
        // (-1, -1) marks this dungeon as having no world position of its own.
        dungeon.WorldPosition = new Point( -1, -1 );

        m_dungeon = dungeon;

        if ( m_dungeonState == null )
        {
            // No saved state, so a new dungeon is generated with one player slot per tower.
            m_dungeon.BuildDungeon( NumTowers );
        }
        else
        {
            using ( var sr = new StringReader( m_dungeonState ) )
            {
                var xmlReader = new XmlTextReader( sr );

                // If the stored XML can't be loaded, a fresh dungeon is built instead, so entry
                // always succeeds.
                if ( !dungeon.LoadDungeon( xmlReader ) )
                {
                    Debug.LogWarning( "Dungeon failed to load, reset!" );
                    dungeon.BuildDungeon( NumTowers );
                }
            }
        }

        m_dungeon = dungeon;
    }

    /// <summary>
    /// Builds the dungeon first, because the player slots filled in the loop exist only after
    /// BuildDungeon.
    /// </summary>
    private void EnterDungeon( List<WorldParty> parties )
    {
        BuildDungeon( Level );

        // link things
        for ( int i = 0; i < NumTowers && i < parties.Count; i++ )
        {
            m_dungeon.Players[i].gameObject.AddComponent( "PartyComponent" );
            m_dungeon.Players[i].GetComponent<PlayerHud>().Party = parties[i].Party;
            m_dungeon.Players[i].GetComponent<PartyComponent>().Party = parties[i].Party;
        }

        // set mission
        var mm = GameObject.Find( "AdventureManager" ).GetComponent<MissionManager>();
        // Clearing the dungeon is the default goal; a style whose default mission is KillCreature
        // instead ends the adventure as soon as the creature dies.
        mm.CurrentMission = MissionType.ClearMini;

        if ( DungeonStyle.DefaultMission.Mission == MissionType.KillCreature )
        {
            mm.CurrentMission = MissionType.KillCreature;
            mm.ExitOnCompletion = true;
        }

        // start game
        var tm = GameObject.Find( "AdventureManager" ).GetComponent<TurnManager>();
        tm.AdventureType = AdventureType.SoloDungeonWorld;
        // ExitDungeon runs when the adventure ends, whatever the outcome.
        tm.OnEndAdventure = ExitDungeon;

        Game.SetMode( GameMode.Adventure );

        // disable non-used hud elements
        foreach ( var player in m_dungeon.Players )
        {
            // Only the HUD of the player holding the leading party stays enabled.
            bool enable = player.GetComponent<PartyComponent>().Party == parties[0].Party;
            player.GetComponent<PlayerHud>().enabled = enable;
        }
    }

    private void ExitDungeon( AdventureResult result )
    {
        // On a win the monster is removed from the world for good and any stored dungeon state is
        // dropped.
        if ( result == AdventureResult.Completed )
        {
            SteamStats.IncrementStat( SteamStats.Stat.ClearMonster );
            Alive = false;
            m_dungeonState = null;
            Game.World.RemoveObject( this );
            DungeonWorldObject.ShowVictory( m_dungeon.Treasure );
        }
        else
        {
            if ( result == AdventureResult.PartyDestroyed || result == AdventureResult.PartyDestroyedBoss )
            {
                // party lost
                foreach ( var worldParty in Game.World.Parties )
                {
                    if ( worldParty.Position == Position )
                    {
                        foreach ( var hero in worldParty.Party.ActiveMembers )
                        {
                            // After a loss, every party on this tile keeps at least 1 HP per
                            // active hero, so no hero is left dead.
                            hero.Stats.HP = Mathf.Max( hero.Stats.HP, 1 );
                        }
                    }
                }

                MessageLog.AddMessage( "Party defeated!", Color.red );
                DungeonWorldObject.ShowDefeat( result, "The monsters overwhelm you.\n\nYou are barely able to escape." );
            }

            // Any result other than completion stores the dungeon's state so re-entering resumes
            // it. This has to run before DestroyDungeon and the null below, since it reads
            // m_dungeon.
            SaveDungeonState( true );
        }

        var mm = GameObject.Find( "AdventureManager" ).GetComponent<MissionManager>();
        // Sets the world's mission back to Clear for the next adventure.
        mm.CurrentMission = MissionType.Clear;
        m_dungeon.DestroyDungeon();
        m_dungeon = null;
        m_interacting = false;

        WorldUI.Instance.enabled = true;
    }

    /// <summary>
    /// Returns false while an interaction or dungeon is in progress, and disables the world UI for
    /// that time.
    /// </summary>
    public override bool Interact()
    {
        WorldUI.Instance.enabled = !m_interacting;
        return !m_interacting;
    }

    public override void NextTurn()
    {
        base.NextTurn();

        // Stored dungeon progress lasts only until the next world turn; after that a new entry
        // generates the dungeon again.
        m_dungeonState = null;

        if ( m_mode == WorldMonsterMode.Wander )
        {
            Icon = 0;

            m_counter--;

            if ( m_counter < 0 )
            {
                Move();
                // Resets the wait to a new random count, then checks whether the new tile borders
                // an owned town.
                m_counter = MyRandom.Range( 0, 4 );
                AttackCheck();
            }
        }

        if ( m_mode == WorldMonsterMode.Attack )
        {
            Icon = 1;
            m_counter--;

            // With the initial 6 turns and no guard towers, this warning comes after four turns
            // and the breach after seven.
            if ( m_counter == 2 )
            {
                Game.World.Events.Add( new NotificationWorldEvent( Position, WorldNotificationType.Alert, "Defenses are weakening!" ) );
            }

            if ( m_counter < 0 )
            {
                Game.World.Events.Add( new NotificationWorldEvent( Position, WorldNotificationType.Alert, "Your defenses have been breached!" ) );
                EndAttack();
            }
        }
    }

    /// <summary>
    /// Steps onto one neighbouring tile. Water tiles are dropped unless the instance or its type
    /// allows water travel, and the step is taken only if the target tile holds no other object.
    /// </summary>
    private void Move()
    {
        var neighbors = Game.World.Terrain.Neighbours( Position );
        bool wt = WaterTravel || ( ( WorldMonsterType )Type ).WaterTravel;

        if ( !wt )
        {
            neighbors.RemoveAll( np => Game.World.Terrain[np] == ( byte )TerrainType.Water );
        }

        if ( ( from n in neighbors
               select n ).Count() > 0 )
        {
            Point newPos;

            // seek nerest town half the time
            if ( ( MyRandom.Value < 0.5f ) && ( ( WorldMonsterType )Type ).AttackTowns )
            {
                var towns = from Town t in Game.World.Towns
                            where t.Owned
                            select t;

                var closestTown = ( from t in towns
                                    orderby PointEx.Distance( Position, t.Position ) ascending
                                    select t ).First();

                newPos = ( from n in neighbors
                           orderby PointEx.Distance( n, closestTown.Position ) ascending
                           select n ).First();
            }
            else
            {
                newPos = RandomEx.FromArray( neighbors );
            }

            // don't move to towns
            var newObj = Game.World.FindObject( newPos );
            if ( newObj == null )
            {
                // The object layer must be cleared at the old position before Position changes,
                // then set at the new one, so the monster is registered on exactly one tile.
                Game.World.ObjectLayer[Position.X, Position.Y] = null; // erase self

                Position = newPos;

                Game.World.ObjectLayer[Position.X, Position.Y] = this; // register self in new position
            }
        }
    }

    /// <summary>
    /// Starts a siege on each owned town, town proxy or outpost bordering the monster; a proxy is
    /// resolved to the town it belongs to.
    /// </summary>
    private void AttackCheck()
    {
        if ( !( ( WorldMonsterType )Type ).AttackTowns )
        {
            return;
        }

        var neighbors = Game.World.Terrain.Neighbours( Position );

        foreach ( var n in neighbors )
        {
            WorldObject neighbor = Game.World.FindObject( n );

            if ( neighbor == null )
            {
                continue;
            }

            if ( neighbor.Type.BaseType == WorldObjectBaseType.Town || neighbor.Type.BaseType == WorldObjectBaseType.TownProxy || neighbor.Type.BaseType == WorldObjectBaseType.Outpost )
            {
                if ( neighbor.Type.BaseType == WorldObjectBaseType.TownProxy )
                {
                    var proxy = neighbor as TownProxy;

                    if ( proxy.Town.Owned )
                    {
                        BeginAttack( proxy.Town );
                    }
                }
                else
                {
                    var t = neighbor as Town;

                    if ( t.Owned )
                    {
                        BeginAttack( neighbor );
                    }
                }
            }
        }
    }

    /// <summary>
    /// Switches to Attack mode with a countdown of 6 turns plus 4 for each guard-tower level step.
    /// Example: one guard tower at level 1 adds (1 + 1) * 4 = 8, giving 14 turns.
    /// </summary>
    private void BeginAttack( WorldObject wo )
    {
        m_mode = WorldMonsterMode.Attack;
        m_target = wo.Position;
        m_counter = 6;

        var town = wo as Town;
        int towerCount = town.Buildings.Sum( b => ( b is BuildingGuardTower ) ? b.Level + 1 : 0 );
        m_counter += towerCount * 4;

        Game.World.Events.Add( new NotificationWorldEvent( Position, WorldNotificationType.Alert, "You are under attack!" ) );
    }

    private void EndAttack()
    {
        var wo = Game.World.FindObject( m_target );
        var town = wo as Town;

        if ( town is CapturableTown )
        {
            // Capturable towns lose 2 alliance per monster level plus 10; at level 3 that is -16.
            int dif = -Level * 2 - 10;
            ( ( CapturableTown )town ).AdjustAlliance( dif );
        }

        // calculate chance to damage a building based on the guard towers left
        bool damaged = false;
        // Base chance of damaging a building is one half. A guard tower cuts it to 0.25, or to
        // zero at level 1 or higher; the last guard tower in the list decides.
        float prob = 0.5f;

        foreach ( var b in town.Buildings )
        {
            if ( b is BuildingGuardTower )
            {
                if ( b.Level >= 1 )
                {
                    prob = 0f;
                }
                else
                {
                    prob = 0.25f;
                }
            }
        }

        if ( MyRandom.Value < prob )
        {
            var building = RandomEx.FromArray( town.Buildings );

            // don't destroy the Town Hall
            if ( building != null && town.Buildings.IndexOf( building ) > 0 && ( !( building is BuildingEmpty ) ) )
            {
                damaged = true;

                // Upgraded buildings lose one level; a building at level 0 is destroyed.
                if ( building.Level > 0 )
                {
                    building.Level--;
                    MessageLog.AddMessage( building.Type.Name + " was damaged", Color.red );
                }
                else
                {
                    MessageLog.AddMessage( building.Type.Name + " was destroyed", Color.red );
                    town.DestroyBuilding( building );
                }
            }
        }

        // still didn't damage any building, so, bother the guy
        if ( !damaged )
        {
            // steal some gold
            var frac = MyRandom.Range( 4, 8 );
            // Takes a random share of gold by integer division. Example: 700 gold with frac 7
            // loses 100.
            var gold = Game.World.Resources.Gold / frac;

            Game.World.Resources.Gold -= gold;
            Game.World.Resources.Gold = ( int )Mathf.Max( 0, Game.World.Resources.Gold );

            MessageLog.AddMessage( "Monsters have taken " + gold + " gold", Color.red );
        }

        // Lets the spawning dungeon produce another monster, then removes this one once the siege
        // resolves.
        var builder = Game.World.FindObject( Creator ) as DungeonWorldObject;
        if ( builder != null )
        {
            builder.SpawnCount--;
        }
        Alive = false;
    }

    /// <summary>
    /// Reads fields in the same order WriteXml writes them. Saves older than version 14 keep the
    /// default Agression, and saves older than 23 reroll NumTowers and carry no dungeon state.
    /// </summary>
    public override void ReadXml( XmlReader reader )
    {
        base.ReadXml( reader );
        Level = reader.Read<int>();
        Creator = reader.Read<Point>();
        m_mode = reader.Read<WorldMonsterMode>();
        m_counter = reader.Read<int>();
        m_target = reader.Read<Point>();

        if ( SaveLoadXml.CurrentLoadingVersion >= 14 )
        {
            Agression = reader.Read<float>();
        }

        NumTowers = 1;
        if ( SaveLoadXml.CurrentLoadingVersion >= 23 )
        {
            NumTowers = reader.Read<int>();

            var state = reader.Read<bool>();

            // The flag written before the state says whether a dungeon state follows.
            if ( state )
            {
                m_dungeonState = reader.ReadContentAsString();
            }
        }
        else
        {
            NumTowers = MyRandom.Range( DungeonStyle.Settings.towers, DungeonStyle.Settings.maxTowers + 1 );
            m_dungeonState = null;
        }
    }

    public override void WriteXml( XmlWriter writer )
    {
        base.WriteXml( writer );

        writer.Write( Level );
        writer.Write( Creator );
        writer.Write( m_mode );
        writer.Write( m_counter );
        writer.Write( m_target );
        writer.Write( Agression );
        // Written unconditionally, so every save carries the fields that ReadXml gates by version.
        writer.Write( NumTowers );

        var valid = m_dungeonState != null;
        writer.Write( valid );
        if ( valid )
        {
            // Written as CDATA so the nested dungeon XML stays inside this element as text.
            writer.WriteCData( m_dungeonState );
        }
    }

    /// <summary>
    /// Serialises the live dungeon to a UTF-8 string with no byte order mark and keeps it in
    /// m_dungeonState, where BuildDungeon reads it back on the next entry.
    /// </summary>
    private void SaveDungeonState( bool saveStateOnly )
    {
        // write to store
        using ( var ms = new MemoryStream( 128 * 128 * 8 ) )
        {
            var xmlWriter = new XmlTextWriter( ms, new UTF8Encoding( false ) );

            xmlWriter.Formatting = Formatting.Indented;
            xmlWriter.IndentChar = ' ';
            xmlWriter.Indentation = 3;
            xmlWriter.Settings.Indent = true;
            xmlWriter.Settings.NewLineChars = "\n\r";
            xmlWriter.Settings.NewLineHandling = NewLineHandling.Replace;
            xmlWriter.Settings.NewLineOnAttributes = true;

            m_dungeon.SaveDungeon( xmlWriter, saveStateOnly );

            // Flushing before ToArray makes sure all buffered output is in the stream before it is
            // copied.
            xmlWriter.Flush();
            byte[] buffer = ms.ToArray();
            var str = Encoding.UTF8.GetString( buffer );

            m_dungeonState = str;
        }
    }
}
