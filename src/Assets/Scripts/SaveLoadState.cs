/*
 * Saves and restores a game as one text file: a header line "V:version,timestamp,wizard,turn"
 * followed by the XML of a SaveData. SaveData.GetGameState copies state out of Game, its World and
 * QuestManager into serializable fields, and SetGameState pushes it back and rebuilds derived
 * world data. CustomSaveData serializes itself by hand, covering tutorial data, the world
 * database, the wizard and the difficulty preset. On load, the header's version goes into
 * SaveLoadXml.CurrentLoadingVersion before the XML is deserialized, because ReadXml and
 * SetGameState branch on it to handle older formats.
 */
using System;
using System.Xml;
using System.Xml.Serialization;
using System.Collections.Generic;
using UnityEngine;

public class CustomSaveData : IXmlSerializable
{
	public int Wizard;
	
	public DifficultySetting Difficulty;
	public DifficultyPreset  Preset;

	public CustomSaveData()
	{
	}

	public System.Xml.Schema.XmlSchema GetSchema()
	{
		return null;
	}

	/// <summary>
	/// Must read in the order WriteXml writes: tutorial data, world database, wizard, preset name,
	/// then the custom preset body. Each part is gated by CurrentLoadingVersion, with defaults for
	/// older files: wizard 0 before version 17, and the default preset before version 20.
	/// </summary>
	public virtual void ReadXml(XmlReader reader)
	{
		if (SaveLoadXml.CurrentLoadingVersion >= 12)
		{
			reader.MoveToContent();
			// Steps into this object's own element so the managers' Load calls see their data; an
			// empty element leaves them unloaded.
			reader.ReadStartElement();
			if (!reader.IsEmptyElement)
			{
                if (SaveLoadXml.CurrentLoadingVersion >= 12)
                {
                    TutorialManager.Instance.Load(reader);
                }
				WorldDB.Instance.Load(reader);

			}
        }

		if (SaveLoadXml.CurrentLoadingVersion >= 17)
		{
			Wizard = reader.Read<int>();
		}
		else
		{
			Wizard = 0;
		}
		
		if (SaveLoadXml.CurrentLoadingVersion >= 20)
		{
			string difficulty = reader.Read<string>();
			// Only a "Custom" preset has its settings stored; any other name is looked up among
			// the built-in presets.
			if (difficulty == "Custom")
			{
				Preset = ScriptableObject.CreateInstance<DifficultyPreset>();
				Preset.ReadXml(reader);
			}
			else
			{
				Preset = Array.Find(DifficultyPreset.GetPresets(), s => s.Name == difficulty);
			}
			
			Difficulty = Preset.CreateDifficulty();
		}
		else
		{
			Preset = DifficultyPreset.GetDefaultPreset();
			Difficulty = Preset.CreateDifficulty();	
		}
    }

    /// <summary>
    /// Writes no wrapper element of its own; the enclosing XmlSerializer supplies the element that
    /// ReadXml steps into.
    /// </summary>
    public virtual void WriteXml(XmlWriter writer)
    {
		TutorialManager.Instance.Save(writer);
		WorldDB.Instance.Save(writer);

		writer.Write<int>(Wizard);
		writer.Write<string>(Preset.Name);
		// The preset body is written only for "Custom", which matches ReadXml rebuilding it from
		// XML instead of looking it up by name.
		if (Preset.Name == "Custom")
		{
			writer.Write<DifficultyPreset>(Preset);
		}
    }
}


public class SaveData
{
	public int Fame;
	public int FameLv;
	public int Karma;

	public GameStats        GameStats;
	
	public GameMode         CurrentGameMode;
	
	public Point            CurrentDungeonPosition;
	public List<int>        ActiveParties;
	public int              ActiveParty;
	
	public List<string>     Inventory;
	
	public GameWorldSettings WorldSettings;
	public int               WorldTurn;
	public int               WorldNextEvent;
	public TownResources     WorldResources;
	public TileMap           WorldTerrain;
    public byte[]            WorldTileState;
	
	
	public class WorldObjectList
	{
		/// <summary>
		/// Each XmlElement maps an element name to a concrete WorldObject subtype, so the list is
		/// restored with the real types of its items.
		/// </summary>
		[XmlElement("TrainerWorldObject", typeof(TrainerWorldObject))]
		[XmlElement("MonsterWorldObject", typeof(MonsterWorldObject))]
		[XmlElement("ThievesGuildWorldObject", typeof(ThievesGuildWorldObject))]
		[XmlElement("TreasureWorldObject", typeof(TreasureWorldObject))]
		[XmlElement("VoidWorldObject", typeof(VoidWorldObject))]
		[XmlElement("MineWorldObject", typeof(MineWorldObject))]
		[XmlElement("QuestWorldObject", typeof(QuestWorldObject))]
		[XmlElement("ForgeWorldObject", typeof(ForgeWorldObject))]
		[XmlElement("TownProxy", typeof(TownProxy))]
		[XmlElement("CapturableTown", typeof(CapturableTown))]
		[XmlElement("CrystalTowerWorldObject", typeof(CrystalTowerWorldObject))]
		[XmlElement("InteractiveWorldObject", typeof(InteractiveWorldObject))]
		[XmlElement("DungeonWorldObject", typeof(DungeonWorldObject))]
		[XmlElement("Town", typeof(Town))]
		public List<WorldObject>  WorldObjects;
	}
	public WorldObjectList WorldObjects;
	public List<WorldNotification>  WorldEvents;
	public List<WorldParty>  WorldParties;

	public class QuestList
	{
		[XmlElement("MultiPhaseQuest", typeof(MultiPhaseQuest))]
		[XmlElement("TimedWorldQuest", typeof(TimedWorldQuest))]
		[XmlElement("WorldQuest", typeof(WorldQuest))]
		[XmlElement("MultiStageQuest", typeof(MultiStageQuest))]
		[XmlElement("Quest", typeof(Quest))]
		public List<Quest> Quests;
	}
	public QuestList Quests;
    public CustomSaveData CustomSaveData;
	/// <summary>
	/// Current save-format version, written into each file header. Loading compares
	/// CurrentLoadingVersion against thresholds such as 12, 17, 18 and 20.
	/// </summary>
	public static int Version = 23;
	
	public void GetGameState()
	{
		Fame     = Game.Fame;
		FameLv   = Game.FameLv;
		Karma    = Game.Karma;
		Inventory = Game.Inventory.Serialize();
		GameStats = Game.Stats;
		
		WorldSettings  = Game.World.GenerationSettings;
		
		WorldTurn      = Game.World.Turn;
		WorldNextEvent = Game.World.NextEvent;
		WorldResources = Game.World.Resources;
		WorldTerrain   = Game.World.Terrain;
        WorldTileState = Game.World.TileState;
		
		WorldObjects   = new WorldObjectList { WorldObjects = Game.World.Objects };
		
		WorldEvents    = Game.World.Events;
		WorldParties   = Game.World.Parties;
		
		Quests         = new QuestList { Quests = QuestManager.Instance.Quests };
		
		CurrentGameMode = Game.CurrentMode;
		// In a dungeon, each player's party is recorded as its index in WorldParties (-1 if
		// absent). ActiveParty is the index of the party whose PlayerHud is enabled, or -1, so
		// SetGameState can rebuild the same lineup.
		if (CurrentGameMode == GameMode.Adventure)
		{
			ActiveParties   = new List<int>();
			ActiveParty     = -1;
			foreach (Transform t in Dungeon.Instance.Players)
			{
				Party party = t.GetComponent<PartyComponent>().Party;
				int i = WorldParties.FindIndex(wp => wp.Party == party);
				ActiveParties.Add(i);
				
				if (t.GetComponent<PlayerHud>().enabled)
				{
					ActiveParty = i;
				}
			}
			
			CurrentDungeonPosition = Dungeon.Instance.WorldPosition;
		}

        CustomSaveData = new CustomSaveData();

        CustomSaveData.Wizard = Game.Wizard;
        CustomSaveData.Preset = Game.DifficultyPresets;
        CustomSaveData.Difficulty = Game.Difficulty;
   }
	
	/// <summary>
	/// Order matters: a fresh World must exist before anything is assigned to it, and difficulty is
	/// set before Game.LoadGame. Tiles are remapped only after Terrain is set, and PostLoadSetup
	/// runs once parties, objects, events, inventory and quests are all in place.
	/// </summary>
	public void SetGameState()
	{
		Game.World = new World();

        Game.DifficultyPresets = CustomSaveData.Preset;
        Game.Difficulty = CustomSaveData.Difficulty;
		
		Game.LoadGame(this);
		
		if (SaveLoadXml.CurrentLoadingVersion < 17)
		{ 
			// OK
		}
		else
		{
            Game.Wizard = CustomSaveData.Wizard;
		}
		
		Game.World.GenerationSettings = WorldSettings;

        Game.World.Turn = WorldTurn;
        Game.World.NextEvent = WorldNextEvent;
        Game.World.Resources = WorldResources;
        Game.World.TileState = WorldTileState;
        Game.World.Terrain = WorldTerrain;
        TextureAtlas textures = FlowController.Instance.WorldTextures;
        Game.World.Tiles = TileMap.RemapTiles(WorldTerrain, Game.World.GetTileBinding(textures));

        Game.World.Parties = WorldParties;
        Game.World.Objects = WorldObjects.WorldObjects;
        Game.World.Events = WorldEvents;

		Game.Inventory = new PartyInventory();
		Game.Inventory.Deserialize(Inventory);

		QuestManager.Instance = new QuestManager();
		QuestManager.Instance.Quests = Quests.Quests;

		Game.World.PostLoadSetup();

		// Only World and Adventure are restored; any other mode, and every save older than version
		// 18, resumes on the world map.
		if (CurrentGameMode != GameMode.Adventure && CurrentGameMode != GameMode.World)
		{
			Debug.LogWarning("GAME IN STRANGE MODE " + CurrentGameMode);
			CurrentGameMode = GameMode.World;
		}
		if (SaveLoadXml.CurrentLoadingVersion < 18)
		{
			CurrentGameMode = GameMode.World;
		}
        if (CurrentGameMode == GameMode.Adventure)
        {
			// The dungeon is matched by its saved world position, and the parties are rebuilt from
			// the stored indices into WorldParties.
			DungeonWorldObject obj = Game.World.Objects.Find(wo => wo is DungeonWorldObject && wo.Position == CurrentDungeonPosition) as DungeonWorldObject; 
			List<WorldParty> parties = new List<WorldParty>();
			foreach (var pi in ActiveParties)
			{
				WorldParty party = WorldParties[pi];
				parties.Add(party);
			}
			WorldUI.Instance.LoadDungeon(parties, ActiveParty, obj);
		}
		Game.BroadcastMessage("GameLoaded");
		Game.SetMode(CurrentGameMode);
	}
}

public class SaveLoadXml
{
	public static string AppDataPath = "Heroes of a Broken Land";

	/// <summary>
	/// Defaults to the current version; LoadGameFile overwrites it from each file header before
	/// deserializing.
	/// </summary>
	public static int CurrentLoadingVersion = SaveData.Version;

	public static string GetSaveFolder()
	{
		return ".";
	}

	/// <summary>
	/// PlayerPrefs remembers the last slot and whether it was an autosave; LastSaveAuto is 0 here
	/// and 1 in AutoSaveGame.
	/// </summary>
	public static void SaveGame(int slot)
	{
		PlayerPrefs.SetInt("LastSaveSlot", slot);
		PlayerPrefs.SetInt("LastSaveAuto", 0);
		string file = GetSaveGameFile(slot);
		SaveGameFile(file);
		FlowController.Instance.SaveUniverseData();
	}

	public static void AutoSaveGame(int slot)
	{
		PlayerPrefs.SetInt("LastSaveSlot", slot);
		PlayerPrefs.SetInt("LastSaveAuto", 1);
		string file = GetAutoSaveGameFile(slot);
		SaveGameFile(file);
		FlowController.Instance.SaveUniverseData();
	}
	
	/// <summary>
	/// Serializes into memory first, so the file is opened only once the XML exists. With Wizard 2
	/// and Turn 5 the header ends ",2,6", because the turn is written as Turn + 1. Exceptions are
	/// logged, not rethrown.
	/// </summary>
	public static void SaveGameFile(string filePath)
	{
		try
		{
			using (System.IO.MemoryStream mem = new System.IO.MemoryStream())
			{
				SaveData state = new SaveData();
				state.GetGameState();

				XMLSerializer.SerializeObject(mem, state);

				string info = "V:" + SaveData.Version + "," + System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss,") + Game.Wizard + "," + (Game.World.Turn + 1);
				using (System.IO.StreamWriter sw = new System.IO.StreamWriter(filePath))
				{
					sw.WriteLine(info);

					// SerializeObject writes UTF-8 without a byte order mark, so decoding yields
					// no stray leading character before the XML.
					string xmlData = System.Text.Encoding.UTF8.GetString(mem.ToArray());
					sw.Write(xmlData);

					sw.Flush();
					sw.Close();
				}
			}
		}
		catch (System.Exception e)
		{
			Debug.LogException(e);
		}
	}

	public static void LoadGame(int slot)
	{
		PlayerPrefs.SetInt("LastSaveSlot", slot);
		PlayerPrefs.SetInt("LastSaveAuto", 0);
		FlowController.Instance.SaveSlot = slot;
		string file = GetSaveGameFile(slot);
		LoadGameFile(file);
	}

	public static void LoadAutoSaveGame(int slot)
	{
		PlayerPrefs.SetInt("LastSaveSlot", slot);
		PlayerPrefs.SetInt("LastSaveAuto", 1);
		FlowController.Instance.SaveSlot = slot;
		string file = GetAutoSaveGameFile(slot);
		LoadGameFile(file);
	}

	/// <summary>
	/// "V:23,..." splits on ',' to "V:23", then on ':' to "23", giving 23; a header without "V:" is
	/// treated as version 9.
	/// </summary>
	public static int GetVersionFromInfo(string header)
	{
		if (header.StartsWith("V:"))
		{
			string verbit = header.Split(',')[0];
			string verstr = verbit.Split(':')[1];
			int ver = int.Parse(verstr);
			return ver;
		}
		else
		{
			return 9;
		}
	}
	
	
	public static void LoadGameFile(string filePath)
	{
		try
		{
			// A missing file is ignored without changing any game state.
			if (!System.IO.File.Exists(filePath))
			{
				return;
			}

			using (System.IO.StreamReader sw = new System.IO.StreamReader(filePath))
			{
				// The first line is the header; everything after it is the XML body.
				string info = sw.ReadLine();
				CurrentLoadingVersion = GetVersionFromInfo(info);
				Debug.Log("Save Game Version " + CurrentLoadingVersion);
				string xmlData = sw.ReadToEnd();

				SaveData state = XMLSerializer.DeserializeObject<SaveData>(xmlData);
				state.SetGameState();
			}
		}
		catch (System.Exception e)
		{
			Debug.LogException(e);
		}
	}
	
	/// <summary>
	/// Paths are bare relative file names, such as "auto_3.game" here and "game_3.game" in
	/// GetSaveGameFile for slot 3.
	/// </summary>
	public static string GetAutoSaveGameFile(int slot)
	{
		return "auto_" + slot + ".game";
	}
	
	public static string GetSaveGameFile(int slot)
	{
		return "game_" + slot + ".game";
	}

	public static string GetSaveGameInfo(int slot)
	{
		string fname = GetSaveGameFile(slot);
		return GetGameInfo(fname);
	}
	
	public static string GetAutoSaveGameInfo(int slot)
	{
		string fname = GetAutoSaveGameFile(slot);
		return GetGameInfo(fname);
	}

	/// <summary>
	/// Returns only the header line, so version, time, wizard and turn can be shown without parsing
	/// the XML; returns an empty string if the file does not exist.
	/// </summary>
	private static string GetGameInfo(string fname)
	{
		if (System.IO.File.Exists(fname))
		{
			using (System.IO.StreamReader sw = new System.IO.StreamReader(fname))
			{
				return sw.ReadLine();
			}
		}
		else
		{
			return string.Empty;
		}
	}

}
