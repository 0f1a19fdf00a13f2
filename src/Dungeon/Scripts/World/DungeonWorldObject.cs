/*
 * Represents a dungeon entrance on the world map and runs its life cycle. The constructor rolls a
 * seed, a level based on distance from the first town, and a tower count. BeginInteraction checks
 * the entry requirements and shows a dialog; choosing "Ok" goes through SelectPartyAndEnterDungeon
 * to EnterDungeon, which builds or reloads the scene's Dungeon and binds the parties to its
 * players. DungeonExited marks the dungeon cleared or saves its partial state, notifies other
 * dungeons and tears the dungeon down. NextTurn spawns monsters on neighbouring tiles and reopens
 * cleared dungeons after ClearTime. ReadXml and WriteXml must keep the same field order.
 */
using UnityEngine;
using System;
using System.Xml;
using System.Linq;
using System.IO;
using System.Text;
using System.Security;

public class DungeonWorldObject : WorldObject
{
	public int Seed;
	public int Level;
	public int NumTowers;
	public int SpawnCount;

	public bool Cleared;
	public bool Purified;
	public bool DestroyOnExit;
	public int TurnCleared;
	public int TurnCreated;

	/// <summary>
	/// Index into Game.World.Parties while an adventure is running here, otherwise -1;
	/// AdventureEnded ignores calls while it is -1.
	/// </summary>
	public int ActiveParty = -1;

	protected bool m_interacting;
	protected bool m_enoughHeroes;

	/// <summary>
	/// Sum of the interacting party's active members' TotalLevel divided by 4 with integer
	/// division, or -1 when there is no party; -1 hides the Risk line.
	/// </summary>
	protected int m_interactingLevel = -1;

	protected bool m_missionStatus;
	/// <summary>
	/// XML of a partly played dungeon. Null means the next BuildDungeon generates a fresh one from
	/// Seed.
	/// </summary>
	string m_dungeonState;
	
	public DungeonMission Mission;

	Dungeon m_dungeon;
	private System.Collections.Generic.List<WorldParty> m_parties;

	public int AdjustedLevel
	{
		get {
			// Example: Level 3, a monster-set adjustment of 1 and a KillCreature default mission
			// give 3 + 1 + 2 = 6.
			int level = Level + DungeonType.Style.MonsterSet.LevelAdjustment;

			if( DungeonType.Style.DefaultMission.Mission == MissionType.KillCreature
				|| DungeonType.Style.DefaultMission.Mission == MissionType.FinalBoss)
			{
				level += 2;
			}

			return level;
		}
	}

	protected WorldDungeonType DungeonType
	{
		get
		{
			return Type as WorldDungeonType;
		}
	}

	protected DungeonMission CurrentMission
	{
		get
		{
			// Falls back to the style's default mission when none has been assigned.
			return this.Mission ?? (Type as WorldDungeonType).Style.DefaultMission;
		}
	}

	public static int CalculateLevelFromDistance( Point p, int distanceFactor, int distribution)
	{
		// Takes the straight-line distance to the first town, subtracts 1, adds a random offset
		// scaled by distribution, divides by distanceFactor and truncates. Example: a distance of
		// 21, no offset and a factor of 5 give 20 / 5 = 4. Negative results become 0.
		float dist = Mathf.Sqrt( (float) (Game.World.Towns.First().Position.DistanceSqr( p)));

		dist -= 1;	// distance to town 0 is not good.

		dist += (MyRandom.Value * 2 - 1) * distribution;

		int level = (int) ((dist) / distanceFactor);

		return Mathf.Max( 0, level);
	}

	public static int CalculateLevelFromDistance( Point p)
	{
		return CalculateLevelFromDistance( p, Game.Difficulty.DungeonDistanceFactor, 2);
	}

	public DungeonWorldObject()
	{
	}

	public DungeonWorldObject( WorldObjectType type, Point pos)
			: base( type, pos)
	{
		Cleared = false;
		Seed = MyRandom.Range( 0, int.MaxValue);
		Level = CalculateLevelFromDistance( Position) + DungeonType.DifficultyAdjustment;
		NumTowers = MyRandom.Range( DungeonType.Style.Settings.towers, DungeonType.Style.Settings.maxTowers + 1);
	}

	/// <summary>
	/// Reuses the Dungeon component found in the scene. It builds from Seed when there is no saved
	/// state; otherwise it loads the saved XML, and if that load fails it rebuilds and resets the
	/// mission status.
	/// </summary>
	protected virtual void BuildDungeon()
	{
		TurnCreated = Game.World.Turn;

		Dungeon dungeon = GameObject.Find( "Dungeon").GetComponent<Dungeon>();
		var style = Type as WorldDungeonType;

		dungeon.Seed = Seed;
		dungeon.Level = Level;
		dungeon.Style = style.Style;
		dungeon.Mission = this.Mission ?? style.Style.DefaultMission;
		dungeon.WorldPosition = Position;

		if( m_dungeonState == null)
		{
			dungeon.BuildDungeon( NumTowers);
			m_missionStatus = false;
		}
		else
		{
			using( var tr = new StringReader( m_dungeonState))
			{
				var reader = new XmlTextReader( tr);

				if( dungeon.LoadDungeon( reader) == false)
				{
					Debug.LogWarning( "Dungeon failed to load, reset!");

					dungeon.BuildDungeon( NumTowers);

					m_missionStatus = false;
				}
			}
		}
		
		m_dungeon = dungeon;
	}
	
	public override bool WantInteraction( WorldParty party)
	{
		return true;
	}

	public string GetDangerLevel( Party party)
	{
		int partyLevel = party.ActiveMembers.Sum( c => c.TotalLevel) / 4;

		return GetDangerLevel( AdjustedLevel, partyLevel);
	}

	/// <summary>
	/// NumTowers is always added, so with one tower and equal levels the difficulty is 1 and the
	/// result is "High". Example: level 6, party level 5 and one tower give 2, which is
	/// "Challenging"; a difficulty above 4 is "Impossible".
	/// </summary>
	public string GetDangerLevel( int level, int partyLevel)
	{
		int difficulty = level - partyLevel;

		difficulty += NumTowers;

		if( difficulty < 0)
		{
			return "Low";
		}
		else if( difficulty == 0)
		{
			return "Moderate";
		}
		else if( difficulty <= 1)
		{
			return "High";
		}
		else if( difficulty <= 2)
		{
			return "Challenging";
		}
		else if( difficulty <= 4)
		{
			return "Deadly";
		}
		else
		{
			return "Impossible";
		}
	}

	bool CanPurify
	{
		get 
		{
			return Purified == false && DungeonType.SpawnMax > 0;
		}
	}

	int PurifyCost
	{
		get {
			// Example: Level 2 costs 1000 + 500 * 3 = 2500 gold.
			return 1000 + 500 * (1 + Level);
		}
	}

	public string GetDangerLevelX()
	{
		return string.Join( string.Empty, Enumerable.ToArray( Enumerable.Repeat( "X", AdjustedLevel + 1)));
	}

	public override string Description {
		get {

			if( Cleared)
			{
				string description = DungeonType.ClearDescription;

				if( Purified)
				{
					description += "\n\nThis dungeon has been purified, no monsters shall escape.";
				}
				else if( CanPurify)
				{
					description += "\n\nYou may purify this dungeon so no monsters can escape. ";
					description += "(" + PurifyCost + " Gold)";
				}

				return description;
			}

			if( m_interacting)
			{
				return Type.Description 
						+ "\n\nGoal   : " + MissionManager.GetMissionGoal( CurrentMission.Mission)
						+ "\nDanger : " 
						+ GetDangerLevelX()
						+ (m_interactingLevel == -1 ? string.Empty : "\nRisk   : " + GetDangerLevel( AdjustedLevel, m_interactingLevel)
								+ (m_enoughHeroes ? string.Empty : "\n\nYou need " + NumTowers + " parties to enter"));
			}

			return base.Description;
		}
	}

	public override bool ShowPartyUI()
	{
		return true;
	}

	/// <summary>
	/// The tile index is looked up from the first renderer that draws a purified dungeon, then
	/// cached for all instances.
	/// </summary>
	static private int s_sealedIcon = -1;

	public override void Draw(HexTileRenderer renderer)
	{
		base.Draw(renderer);

		if( Purified)
		{
			if( s_sealedIcon == -1)
			{
				s_sealedIcon = renderer.TileSet.FindIndex( "sealed");
			}

			renderer.DrawTile( Position.X, Position.Y, s_sealedIcon);
		}
	}

	public override void BeginInteraction( WorldParty party)
	{
		base.BeginInteraction( party);

		// We might already have a party assigned to our cause, however.
		bool canEnter = GetEntranceRequirements( party);

		if( canEnter == false)
		{
			InteractingParty = null;
		}

		m_interactingLevel = -1;

		if( party != null)
		{
			m_interactingLevel = party.Party.ActiveMembers.Sum( c => c.TotalLevel) / 4;
		}

		var object_ui = UIManager.ShowDialog( WorldUI.Instance.WorldObjectUI) as WorldObjectUI;

		object_ui.WorldObject = this;
		
		if( Cleared)
		{
			if( CanPurify)
			{
				ButtonInfo purify = GameUI.CreateButtonInfo( "Purify", IconTypes.Skill);
				
				purify.ToolInfo = "Purify the dungeon (" + PurifyCost + " Gold)";
				purify.Name = "Purify";
				
				// The button is still shown, but disabled, when gold is short.
				if( Game.World.Resources.Gold < PurifyCost)
				{
					purify.Options = GameUI.ButtonOptions.Disabled;
				}
				
				object_ui.Buttons = new ButtonInfo[]{ purify, GameUI.OkButton};
				
				// The cleared paths add to OnChoice with +=, while the uncleared path below
				// assigns it.
				object_ui.OnChoice += (result) =>
				{
					if( result == "Purify")
					{
						Game.World.Resources.Gold -= PurifyCost;
						Purified = true;
					}
					
					m_interacting = false; 
				};
			}
			else
			{
				// Shut down dungeon UI.
				object_ui.OnChoice += (result) => {
					
					m_interacting = false;
				};
			}
		}
		else
		{
			object_ui.OnChoice = (result) => {
				
				// Entering needs the requirements to have passed when the dialog opened, an "Ok"
				// choice and a non-null party; any other choice just ends the interaction.
				if( canEnter && "Ok" == result && party != null)	
				{
					SelectPartyAndEnterDungeon();
				}
				else
				{
					m_interacting = false; 
				}
			};
			
			// Explicit Ok/Cancel buttons are set only when a party may enter; otherwise Buttons is
			// left as the UI already has it.
			if( InteractingParty != null && m_enoughHeroes)
			{
				object_ui.Buttons = new ButtonInfo[]{ GameUI.CancelButton, GameUI.OkButton };
			}
		}
		
		m_interacting = true;
	}


	public void AdventureEnded( System.Collections.Generic.List<WorldParty> parties, AdventureResult result)
	{
		if( ActiveParty != -1 && m_dungeon != null)
		{
			// The first party in the list is passed on as the exiting party.
			DungeonExited( parties[0], result);
		}
	}

	public override bool Interact()
	{
		WorldUI.Instance.enabled = !m_interacting;
		
		return !m_interacting;
	}


	/// <summary>
	/// Player i is bound to parties[i]. The loop stops at whichever is smaller, the dungeon's tower
	/// count or the number of parties.
	/// </summary>
	public void EnterDungeon( System.Collections.Generic.List<WorldParty> parties, int activeParty)
	{
		ActiveParty = activeParty;
		m_parties = parties;

		BuildDungeon();

		for( int i = 0; i < m_dungeon.NumTowers; i++)
		{
			if( i >= parties.Count)
				break;

			m_dungeon.Players[i].gameObject.AddComponent( "PartyComponent");

			m_dungeon.Players[i].GetComponent<PlayerHud>().Party = parties[i].Party;
			m_dungeon.Players[i].GetComponent<PartyComponent>().Party = parties[i].Party;
		}

		// Set global mission
		MissionManager mm = GameObject.Find( "AdventureManager").GetComponent<MissionManager>();

		mm.CurrentMission = CurrentMission.Mission;
		// Restores the saved mission-complete flag, so a resumed dungeon keeps its mission
		// progress.
		mm.m_missionComplete = m_missionStatus;

		// Set the adventure type.
		TurnManager tm = GameObject.Find( "AdventureManager").GetComponent<TurnManager>();
		tm.AdventureType = AdventureType.Dungeon;

		Game.SetMode( GameMode.Adventure);

		foreach( Transform t in m_dungeon.Players)
		{
			// Only the HUD of the party at index activeParty stays enabled; the other players'
			// HUDs are switched off.
			bool isActive = t.GetComponent<PartyComponent>().Party == Game.World.Parties[activeParty].Party;
			t.GetComponent<PlayerHud>().enabled = isActive;
		}
	}

	protected virtual bool GetEntranceRequirements( WorldParty party)
	{
		m_enoughHeroes = true;

		// Example: with NumTowers 3 and two parties standing on this tile, m_enoughHeroes becomes
		// false and Description adds "You need 3 parties to enter".
		if( NumTowers > 1)
		{
			// Need all parties to enter this level, if any are missing display a warning.
			var candidates = Game.World.FindParties( Position);
			if( candidates.Count < NumTowers)
			{
				m_enoughHeroes = false;
			}
		}

		return m_enoughHeroes;
	}

	protected virtual void SelectPartyAndEnterDungeon()
	{
		// If we have more than one tower, add the other parties/heroes.
		System.Collections.Generic.List<WorldParty> parties;

		if( NumTowers > 1)
		{
			parties = Game.World.FindParties( Position);

			// Make sure the selected one is in the list.
			if( parties.Contains( InteractingParty) == false)
				parties[parties.Count-1] = InteractingParty;
		}
		else
		{
			parties = new System.Collections.Generic.List<WorldParty>();

			parties.Add( InteractingParty);
		}

		ActiveParty = Game.World.Parties.IndexOf( InteractingParty);
		EnterDungeon( parties, ActiveParty);
	}

	public override void NextTurn ()
	{
		base.NextTurn ();

		int spawnTimeRange = DungeonType.SpawnRate;

		// Apply any guard towers to slow

		foreach( Town town in Game.World.Towns)
		{
			// Each guard tower adds (its Level + 1) * 15 turns to the spawn interval. Example:
			// SpawnRate 20 plus one level-1 guard tower gives 20 + 30 = 50.
			int guardLevel = town.Buildings.Sum( b => (b is BuildingGuardTower) ? b.Level + 1 : 0);

			spawnTimeRange += guardLevel * 15;
		}

		if( DungeonType.SpawnRate > 0 
				&& DungeonType.MonsterType != null
				&& SpawnCount < DungeonType.SpawnMax
				&& Cleared == false
				&& Purified == false
				&& ((Game.World.Turn + Seed) % spawnTimeRange) == 1)
		{
			// Time to spawn a monster from here
			var points = Game.World.Terrain.Neighbours( base.Position);
			// Neighbouring tiles with terrain value 0 are dropped before one is picked.
			points.RemoveAll( p => Game.World.Terrain[p] == 0);
			
			if( points.Count() > 0)
			{
				Point pos = RandomEx.FromArray( points);
				
				// An occupied tile skips this spawn, and SpawnCount only grows when a monster is
				// actually placed.
				if( Game.World.FindObject( pos) == null)
				{
					var wmt = DungeonType.MonsterType as WorldObjectType;
					var monster = new MonsterWorldObject( wmt, pos);

					monster.Level = Level;

					Game.World.SpawnObject( monster);
					SpawnCount++;
				}
			}
		}

		// Once more than ClearTime turns have passed since clearing, the dungeon reopens with a
		// higher level and a bumped seed, so it is generated again with a different layout.
		if( Cleared && DungeonType.ClearTime > 0 && (Game.World.Turn - TurnCleared) > DungeonType.ClearTime)
		{
			Cleared = false;
			Icon = 0;
			Level = Level + MyRandom.Range( 1, 3);
			Seed = Seed + 1;
		}
	}

	/// <summary>
	/// Queued for world mode. It lists only the non-zero XP, gold and crystal rewards, plus one
	/// line for each item found.
	/// </summary>
	public static void ShowVictory( DungeonTreasure treasure)
	{
		var options = UIManager.QueueDialog( GameMode.World, 
		                                    WorldUI.Instance.VictoryDialog) as DungeonResultsUI;

		options.Title = "Dungeon Cleared!";

		options.Items.Clear();

		if( treasure.Xp > 0)
		{
			options.Items.Add( treasure.Xp + " XP earned");
		}

		if( treasure.Resources.Gold > 0)
		{
			options.Items.Add( treasure.Resources.Gold + " Gold found");
		}

		if( treasure.Resources.Crystal > 0)
		{
			options.Items.Add( treasure.Resources.Crystal + " Crystal found");
		}

		foreach( Item item in treasure.Items.Items)
		{
			options.Items.Add( GameUIEx.FormatItemName( item, true) + " found");
		}
	}

	public static void ShowDefeat( AdventureResult result, string text)
	{
		var ui = UIManager.ShowDialog( WorldUI.Instance.DefeatDialog) as AdventureDialogUI;

		ui.Title = "Party Defeated!";
		ui.Text = text;

		// An empty text selects a default message: a boss defeat has its own wording, and a
		// multi-tower dungeon reports that the heroes were returned.
		if( text == string.Empty)
		{
			switch( result)
			{
			case AdventureResult.PartyDestroyedBoss:
				ui.Text = "Your party has been defeated.\n\nYou were able to safely return your heroes to your town before they were destroyed.";
				break;
			default:
				if( Dungeon.Instance != null && Dungeon.Instance.NumTowers > 1)
				{
					ui.Text = "A party has been defeated.\n\nYou were able to safely return your defeated heroes to your town before they were destroyed.";
				}
				else
				{
					ui.Text = "A party has been defeated.\n\nReturn to town and form a rescue party to save your Heroes.";
				}
				break;
			}
		}
	}

	/// <summary>
	/// DungeonExited calls this on every other dungeon after a completion. WorldDB value 1 marks a
	/// dungeon, by name, as completed. The Forge stays closed until all four pillars are recorded,
	/// and crystal towers open once the Forge is completed.
	/// </summary>
	public void PostDungeonCompleted( DungeonWorldObject dungeon)
	{
		// The forge isn't available if all the pillars aren't cleared.
		if( Name == "The Forge" && WorldDB.GetValue( "The Forge") == 0)
		{
			bool air =  WorldDB.GetValue( "Pillar of Air") == 1;
			bool earth = WorldDB.GetValue( "Pillar of Earth") == 1;
			bool fire = WorldDB.GetValue( "Pillar of Fire") == 1;
			bool water = WorldDB.GetValue( "Pillar of Water") == 1;
			
			if( air && earth && fire && water)
			{
				// Open the forge!
				Cleared = false;
				Icon = 0;
			}
			else
			{
				Cleared = true;
				Icon = 1;
			}
		}
		else if( this is CrystalTowerWorldObject 
				&& dungeon.Name == "The Forge"
				&& WorldDB.GetValue( "The Forge") == 1)
		{
			Icon = 0;
			Cleared = false;
		}
	}

	protected virtual void DungeonExited( WorldParty party, AdventureResult result)
	{
		m_interacting = false; 
		ActiveParty = -1;

		if( result == AdventureResult.Completed)
		{
			Cleared = true;
			TurnCleared = Game.World.Turn;
			// Cleared was just set, so Icon is always 1 here.
			Icon = Cleared ? 1 : 0;

			m_dungeonState = null;		// Clear the state so it is rebuilt next time.
			WorldDB.SetValue( this.Name, 1);

			// Check other dungeons for a dependency on this one.
			foreach( var wo in Game.World.Objects)
			{
				if( wo == this)
					continue;

				var dungeon2 = wo as DungeonWorldObject;

				if( dungeon2 != null)
				{
					dungeon2.PostDungeonCompleted( this);
				}
			}
			
			Game.DungeonCleared( DungeonType.Style);
			
			if( DestroyOnExit)
			{
				Game.World.RemoveObject( this);
			}
			
			// Crystal towers show no victory dialog; their own exit path ends the game instead.
			if( this is CrystalTowerWorldObject)
			{
			}
			else
			{
				ShowVictory( m_dungeon.Treasure);
			}
		}
		else
		{
			if( result == AdventureResult.PartyDestroyed
					|| result == AdventureResult.PartyDestroyedBoss)
			{
				// A boss defeat destroys every party in the adventure; other defeats destroy only
				// parties with no living members.
				foreach( var wp in m_parties)
				{
					if( wp.Party.NumLivingMembers == 0
							|| result == AdventureResult.PartyDestroyedBoss)
					{
						Game.World.DestroyParty( wp);

						MessageLog.AddMessage( "Party defeated!", Color.red);
					}
				}
			}
			
			if( result == AdventureResult.PartyDestroyed
					|| result == AdventureResult.PartyDestroyedBoss)
			{
				WorldUI.Instance.PartyDestroyed();

				ShowDefeat( result, string.Empty);
			}

			// Except after a boss defeat, the partly played dungeon is saved so that entering
			// again resumes it.
			if( result != AdventureResult.PartyDestroyedBoss)
			{
				SaveDungeonState( saveStateOnly: true);
			}
		}
		
		// Must come after SaveDungeonState, which reads m_dungeon.
		m_dungeon.DestroyDungeon();

		m_dungeon = null;
		m_parties = null;

		// Reset global mission
		MissionManager mm = GameObject.Find( "AdventureManager").GetComponent<MissionManager>();

		mm.CurrentMission = MissionType.Clear;
	}

	/// <summary>
	/// Reads fields in the same order WriteXml writes them. The version checks skip fields that
	/// older saves do not contain.
	/// </summary>
	public override void ReadXml(XmlReader reader)
	{
		base.ReadXml(reader);
		Seed = reader.Read<int>();
		Level = reader.Read<int>();
		NumTowers = reader.Read<int>();

		// Pillar of Water is forced to a single tower whatever the saved value.
		if( Name == "Pillar of Water")
		{
			NumTowers = 1;
		}

		SpawnCount = reader.Read<int>();
		Cleared = reader.Read<bool>();

		if( SaveLoadXml.CurrentLoadingVersion >= 23)
		{
			Purified = reader.Read<bool>();
		}

		DestroyOnExit = reader.Read<bool>();
		TurnCleared = reader.Read<int>();
		TurnCreated = reader.Read<int>();
		ActiveParty = reader.Read<int>();

		bool hasState = reader.Read<bool>();

		if( hasState)
		{
			m_dungeonState = reader.ReadContentAsString();
			m_missionStatus = reader.Read<bool>();
		}

		// Saves before version 18 keep no dungeon state, so these dungeons are rebuilt from Seed.
		if( SaveLoadXml.CurrentLoadingVersion < 18)
		{
			// Invalidate the dungeon structure (was never saved previously)
			m_dungeonState = null;
			m_missionStatus = false;
		}

		if( SaveLoadXml.CurrentLoadingVersion >= 14)
		{
			string missionName = reader.Read<string>();
			DungeonMission dm = DungeonMission.FindDungeonMission( missionName);
			this.Mission = dm;
		}
	}
	
	public override void WriteXml(XmlWriter writer)
	{
		base.WriteXml(writer);
		writer.Write(Seed);
		writer.Write(Level);
		writer.Write(NumTowers);
		writer.Write(SpawnCount);
		writer.Write(Cleared);
		writer.Write(Purified);
		writer.Write(DestroyOnExit);
		writer.Write(TurnCleared);
		writer.Write(TurnCreated);
		writer.Write(ActiveParty);

		// State is written while an adventure is live, re-serialized first from m_dungeon, or when
		// a partial state is already stored.
		bool hasState = null != m_dungeon || null != m_dungeonState;

		writer.Write(hasState);
		
		if( hasState)
		{
			if( null != m_dungeon)
			{
				SaveDungeonState( saveStateOnly: false);
			}

			writer.WriteCData(m_dungeonState);
			writer.Write(m_missionStatus);
		}

		// The mission is written by name even when it is the default; ReadXml looks it up again by
		// that name.
		writer.Write( CurrentMission.name);
	}

	/// <summary>
	/// Serializes m_dungeon to UTF-8 XML without a byte order mark, stores it in m_dungeonState and
	/// captures the mission flag. When more than 4 dungeons hold state, the one with the lowest
	/// TurnCreated, which can be this one, loses its state and has its seed incremented. Example:
	/// states created on turns 3, 10, 12, 20 and 25 drop the turn-3 dungeon. On a tie, the later
	/// object in the list is chosen.
	/// </summary>
	void SaveDungeonState( bool saveStateOnly)
	{
		var mip = GameObject.Find( "AdventureManager").GetComponent<MissionManager>();

		m_missionStatus = mip.m_missionComplete;

		// Write the dungeon out to xml;
		using( var memory = new MemoryStream( 128 * 1024))

		{
			var writer = new XmlTextWriter( memory, new UTF8Encoding( false));

			writer.Formatting = Formatting.Indented;
			writer.IndentChar = ' ';
			writer.Indentation = 3;
			// (Mono's XmlWriter.Settings made a fresh XmlWriterSettings that XmlTextWriter never read; .NET's is null)

			m_dungeon.SaveDungeon( writer, saveStateOnly);

			writer.Flush();
			
			byte[] bytes = memory.ToArray();
			
			string content = System.Text.Encoding.UTF8.GetString(bytes);

			m_dungeonState = content;
		}

		// If this is the last dungeon (outside of quest goals) then preserve it.
		var alldungeons = from wo in Game.World.Objects 
						  where wo is DungeonWorldObject && ((DungeonWorldObject)wo).m_dungeonState != null
						  select wo;

		if( alldungeons.Count() > 4)
		{
			// Select something to kill.
			DungeonWorldObject oldest = alldungeons.Aggregate( (c,d) => 
			   ((DungeonWorldObject)c).TurnCreated < ((DungeonWorldObject)d).TurnCreated ? c : d) as DungeonWorldObject;

			oldest.m_dungeonState = null;
			oldest.Seed++;
		}
	}
}
