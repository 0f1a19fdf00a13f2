/*
 * Static hub for the running game: it holds the world, inventory, difficulty, current wizard index
 * and mode, and turns gameplay events into counters and achievements. Each event updates the
 * per-save Stats and the cross-save UniverseStats, both created on first access. Most events also
 * adjust the current wizard's entry in FlowController.WizardStats or call SteamStats with stats
 * and achievements picked by matching names. Fame, FameLv and Karma are stored in WorldDB rather
 * than in fields. SetMode swaps the camera, enables the behaviours on root objects tagged for the
 * new mode and then broadcasts GameModeChanged to every root hierarchy.
 */
using System;
using UnityEngine;

public class Game {
	public const int MaxQualityLevel = 4;
	public static World World;
	public static PartyInventory Inventory;
	public static DifficultyPreset DifficultyPresets = DifficultyPreset.GetDefaultPreset().Clone();
	public static DifficultySetting Difficulty = DifficultyPreset.GetDefaultPreset().CreateDifficulty();
	public static int m_wizard = 0;

	private Game() {
	}

	public static int Wizard {
		get{return m_wizard;}
		set{m_wizard = value;}
	}
	/// <summary>
	/// Wizard is used directly as an index into the wizard type list and into
	/// FlowController.WizardStats, so it must be in range for both.
	/// </summary>
	public static WizardType CurrentWizard {
		get{return WizardType.GetWizards()[Wizard];}
	}
	public static int GetWizardStat(string stat, int value) {
		return FlowController.WizardStats[Wizard].GetValue(stat);
	}
	public static void AdjustWizardStat(string stat, int value) {
		FlowController.WizardStats[Wizard].AdjustValue(stat,value);
	}

	/// <summary>
	/// The fame needed to leave the current level grows with the square of the next level: level 0
	/// needs 1000, level 1 needs 4000, level 2 needs 9000.
	/// </summary>
	public static int FameNextLv {
		get {return (1 + FameLv) * (1 + FameLv) * 1000;}
	}
	public static int Fame {
		get{return WorldDB.GetValue("Fame");}
		private set{WorldDB.SetValue("Fame",value);}
	}
	public static int FameLv {
		get{return WorldDB.GetValue("FameLv");}
		private set{WorldDB.SetValue("FameLv",value);}
	}
	public static int Karma {
		get{return WorldDB.GetValue("Karma");}
		set{WorldDB.SetValue("Karma",value);}
	}

	/// <summary>
	/// An existing dungeon is torn down first. Fame, level and karma are copied from the save only
	/// for save versions below 13; later versions do not read them here. If the save's GameStats is
	/// null, Stats will build a fresh one on its next access.
	/// </summary>
	public static void LoadGame(SaveData saveGame) {
		if (Dungeon.Instance!=null) {
			Dungeon.Instance.DestroyDungeon();
		}
		if (SaveLoadXml.CurrentLoadingVersion < 13) {
			Fame = saveGame.Fame;
			FameLv = saveGame.FameLv;
			Karma = saveGame.Karma;
		}

		s_stats = saveGame.GameStats;
	}

	private static GameStats s_stats;
	public static GameStats Stats {
		get {
			if (s_stats == null) {
				s_stats = new GameStats();
			}
			return s_stats;
		}
	}
	/// <summary>
	/// Lifetime totals across all saves; on first access they are loaded with Read, and from then
	/// on every event adds to them alongside the session Stats.
	/// </summary>
	private static GameStats s_universalStats;
	public static GameStats UniverseStats {
		get {
			if (s_universalStats == null) {
				s_universalStats = new GameStats();
				s_universalStats.Read();
			}
			return s_universalStats;
		}
	}

	//
	// Game Events
	//

	public static void TimeElapsed(float seconds) {
		Stats.TimePlayed += seconds;
		UniverseStats.TimePlayed += seconds;
	}

	public static void HeroRecruited() {
		AdjustWizardStat("HeroesRecruited",1);
		Stats.HeroesRecruited += 1;
		UniverseStats.HeroesRecruited += 1;
	}
	public static void HeroKilled () {
		AdjustWizardStat("HeroesKilled",1);
		Stats.HeroesKilled += 1;
		UniverseStats.HeroesKilled += 1;
	}
	public static void QuestComplete() {
		AdjustWizardStat("QuestsCompleted",1);
		Stats.QuestsCompleted += 1;
		UniverseStats.QuestsCompleted += 1;
	}
	public static void TreasureFound() {
		AdjustWizardStat("TreasureFound",1);
		Stats.TreasureFound += 1;
		UniverseStats.TreasureFound += 1;
	}
	/// <summary>
	/// Matches on the DungeonStyle asset name, and unlisted names do nothing. Tower2 and Tower3
	/// count as a tower clear and also unlock TeamPlayer, while the pillar and forge names only
	/// unlock achievements.
	/// </summary>
	public static void DungeonCleared(DungeonStyle dungeon) {
		switch (dungeon.name) {
			case "Cave":
			case "Deep Cave":
				SteamStats.IncrementStat(SteamStats.Stat.ClearCave);
				break;

			case "Crypt":
			case "Lich's Crypt":
				SteamStats.IncrementStat(SteamStats.Stat.ClearCrypt);
				break;

			case "Dungeon":
				SteamStats.IncrementStat(SteamStats.Stat.ClearDungeon);
				break;

			case "Mine":
				SteamStats.IncrementStat(SteamStats.Stat.ClearMine);
				break;

			case "Labyrinth":
			case "Mega Labyrinth":
				SteamStats.IncrementStat(SteamStats.Stat.ClearLabyrinth);
				break;

			case "Tower":
				SteamStats.IncrementStat(SteamStats.Stat.ClearTower);
				break;
			case "Tower2":
			case "Tower3":
				SteamStats.IncrementStat(SteamStats.Stat.ClearTower);
				SteamStats.UnlockAchievement(SteamStats.Achievement.TeamPlayer);
				break;

			case "Pillar Air":
				SteamStats.UnlockAchievement(SteamStats.Achievement.AirPillar);
				break;
			case "Pillar Fire":
				SteamStats.UnlockAchievement(SteamStats.Achievement.FirePillar);
				break;
			case "Pillar Earth":
				SteamStats.UnlockAchievement(SteamStats.Achievement.EarthPillar);
				break;
			case "Pillar Water":
				SteamStats.UnlockAchievement(SteamStats.Achievement.WaterPillar);
				break;

			case "The Forge":
				SteamStats.UnlockAchievement(SteamStats.Achievement.Forge);
				break;

		}

	}
	public static void MonsterKilled(Monster monster) {
		Stats.MonstersKilled += 1;
		UniverseStats.MonstersKilled += 1;

		// Only the text before the first comma is used as the family, so a family of "A,B" bumps
		// the stat "KilledA".
		string family = monster.MonsterClass.Family;
		int index = family.IndexOf(',');
		if (index != -1) {
			family = family.Substring(0,index);
		}

		string steamstat = "Killed" + family;
		SteamStats.IncrementStat(steamstat);

		switch (monster.Name) {
			case "Crystal Heart":
				SteamStats.UnlockAchievement(SteamStats.Achievement.KilledCrystalHeart);
				break;
			case "Lich":
					SteamStats.UnlockAchievement(SteamStats.Achievement.KilledLich);
					break;
			case "Fire Lord":
				SteamStats.UnlockAchievement(SteamStats.Achievement.KilledFireLord);
				break;
			case "Air Lord":
				SteamStats.UnlockAchievement(SteamStats.Achievement.KilledAirLord);
				break;
			case "Ice Lord":
				SteamStats.UnlockAchievement(SteamStats.Achievement.KilledIceLord);
				break;
			case "Earth Lord":
				SteamStats.UnlockAchievement(SteamStats.Achievement.KilledEarthLord);
				break;
			case "Mr. Wiggles":
				SteamStats.UnlockAchievement(SteamStats.Achievement.KilledMrWiggles);
				break;
			case "Queen Slime":
				SteamStats.UnlockAchievement(SteamStats.Achievement.KilledQueenSlime);
				break;
		}
	}
	/// <summary>
	/// Names not listed here unlock nothing.
	/// </summary>
	public static void TownAllied(WorldTownType town) {
		switch (town.name) {
			case "Outpost":
				SteamStats.UnlockAchievement(SteamStats.Achievement.TownOutpost);
				break;
			case "Fae Outpost":
				SteamStats.UnlockAchievement(SteamStats.Achievement.TownFae);
				break;
			case "Swamp Outpost":
				SteamStats.UnlockAchievement(SteamStats.Achievement.TownLizard);
				break;
			case "Artificers Outpost":
				SteamStats.UnlockAchievement(SteamStats.Achievement.TownArtificer);
				break;
		}
	}
	public static void PromoteClass(CharacterClass c) {
		switch (c.Name) {
			case "Gladiator":
				SteamStats.UnlockAchievement(SteamStats.Achievement.PromoteGladiator);
				break;
			case "Sorceror":
				SteamStats.UnlockAchievement(SteamStats.Achievement.PromoteSorceror);
				break;
			case "Wizard":
				SteamStats.UnlockAchievement(SteamStats.Achievement.PromoteWizard);
				break;
			case "Knight":
				SteamStats.UnlockAchievement(SteamStats.Achievement.PromoteKnight);
				break;
			case "Assassin":
				SteamStats.UnlockAchievement(SteamStats.Achievement.PromoteAssassin);
				break;
			case "Adventurer":
				SteamStats.UnlockAchievement(SteamStats.Achievement.PromoteAdventurer);
				break;
			case "Bishop":
				SteamStats.UnlockAchievement(SteamStats.Achievement.PromoteBishop);
				break;
			case "Monk":
				SteamStats.UnlockAchievement(SteamStats.Achievement.PromoteMonk);
				break;
		}
	}

	/// <summary>
	/// Requires Game.World to be set; the achievement is chosen by the world's generation size.
	/// </summary>
	public static void Victory() {
		switch (Game.World.GenerationSettings.WorldSize) {
			case GameWorldSize.Tiny:
				SteamStats.UnlockAchievement(SteamStats.Achievement.WinTiny);
				break;
			case GameWorldSize.Small:
				SteamStats.UnlockAchievement(SteamStats.Achievement.WinSmall);
				break;
			case GameWorldSize.Normal:
				SteamStats.UnlockAchievement(SteamStats.Achievement.WinNormal);
				break;
			case GameWorldSize.Large:
				SteamStats.UnlockAchievement(SteamStats.Achievement.WinLarge);
				break;
			case GameWorldSize.Huge:
				SteamStats.UnlockAchievement(SteamStats.Achievement.WinHuge);
				break;
			case GameWorldSize.Enormous:
				SteamStats.UnlockAchievement(SteamStats.Achievement.WinEnormous);
				break;
		}
	}
	/// <summary>
	/// Leftover fame carries over and several levels can be gained in one call. Starting at level 0
	/// with 0 fame, adding 2500 first subtracts 1000 to reach level 1 with 1500. The next threshold
	/// is 4000, so the loop stops there.
	/// </summary>
	public static void AddFame(int fame) {
		AdjustWizardStat("TotalFame",fame);
		int fameLv = FameLv;
		Fame += fame;
		while (Fame >= FameNextLv) {
			Fame -= FameNextLv;
			FameLv++;
		}

		// A single notice is shown however many levels were gained. Adventure mode needs a
		// TurnManager on the object named AdventureManager, and World mode uses WorldUI. Any other
		// mode logs an error and writes to the message log instead.
		if (fameLv != FameLv) {
			string message = "Word of your accomplishments has spread, attracting new heroes to your cause.\n\nYour Fame is now level " + FameLv + "\n";
			switch (CurrentMode) {
				case GameMode.Adventure:
					TurnManager manager3 = GameObject.Find("AdventureManager").GetComponent<TurnManager>();
					manager3.ShowDialog("Fame!",message);
					break;

				case GameMode.World:
					WorldUI.Instance.ShowDialog("Fame!",message);
					break;

				default:
					Debug.LogError("Fame level changed in "+CurrentMode);
					MessageLog.AddMessage("This will attract better heroes.");
					MessageLog.AddMessage("Fame level is now " + FameLv);
					MessageLog.AddMessage("You have gained Fame!");
					break;
			}
		}
	}

	/// <summary>
	/// Changed only by NewGame and SetMode.
	/// </summary>
	public static GameMode CurrentMode {get; private set; }

	/// <summary>
	/// Sets the mode field directly, so unlike SetMode no camera swap, component toggling or
	/// broadcast happens here.
	/// </summary>
	public static void NewGame() {
		CurrentMode = GameMode.Start;
		World = new World ();
		Inventory = new PartyInventory ();
		QuestManager.CreateQuestManager ();
		s_stats = new GameStats();
	}

	/// <summary>
	/// BattleManager components are never toggled by mode changes.
	/// </summary>
	private static void EnableDisableComponent(MonoBehaviour c, bool enableDisable) {
		if (c is BattleManager) return;
		c.enabled = enableDisable;
	}

	/// <summary>
	/// Does nothing if the mode is unchanged. Any object tagged MainCamera is destroyed before the
	/// camera prefab for the new mode is instantiated. Modes not in the switch, such as Start, fall
	/// back to the adventure camera with all three flags false.
	/// </summary>
	public static void SetMode(GameMode mode) {
		if (CurrentMode == mode) return;

		if (mode == GameMode.Town) {
			TutorialManager.SetState("EnterTown",true);
		}

		MessageLog.ClearStatus();
		MessageLog.ClearMessages();

		GameObject cameraEyed = GameObject.FindWithTag("MainCamera");
		if (cameraEyed!=null) {
			GameObject.Destroy(cameraEyed);
		}

		CurrentMode = mode;
		bool enableWorld = false;
		bool enableAdventrue = false;
		bool enableTown = false;
		Camera cam = FlowController.Instance.AdventureCamera;
		switch (mode) {
			case GameMode.MainMenu:
			case GameMode.Intro:
			case GameMode.Extro:
			case GameMode.Credits:
				cam = FlowController.Instance.MainMenuCamera;
				break;
			case GameMode.Adventure:
				enableAdventrue = true;
				cam = FlowController.Instance.AdventureCamera;
				break;
			case GameMode.World:
				enableWorld = true;
				cam = FlowController.Instance.WorldCamera;
				break;
			case GameMode.Town:
				enableTown = true;
				cam = FlowController.Instance.TownCamera;
				break;
		}

		GameObject.Instantiate(cam);

		// Only components on root objects are toggled, so a tag on a child object has no effect
		// here. For the menu modes every tagged root has its behaviours disabled.
		UnityEngine.Object[] gos = UnityEngine.Object.FindObjectsOfType(typeof(GameObject));
		foreach (GameObject go in gos) {
			if (go.transform.parent == null) {
				if (go.CompareTag("World")) {
					Array.ForEach(go.GetComponents<MonoBehaviour>(),c=>EnableDisableComponent(c,enableWorld));
				} else if (go.CompareTag("Adventure")) {
					Array.ForEach(go.GetComponents<MonoBehaviour>(),c=>EnableDisableComponent(c,enableAdventrue));
				} else if (go.CompareTag("Town")) {
					Array.ForEach(go.GetComponents<MonoBehaviour>(),c=>EnableDisableComponent(c,enableTown));
				}
			}
		}

		// Sent after CurrentMode and the components are updated, so handlers such as HideOnMode
		// read the new mode.
		BroadcastMessage("GameModeChanged");
	}

	/// <summary>
	/// Walks every root object and broadcasts down its hierarchy; DontRequireReceiver lets objects
	/// with no handler ignore the message.
	/// </summary>
	public static void BroadcastMessage(string msg) {
		UnityEngine.Object[] gos = UnityEngine.Object.FindObjectsOfType(typeof(GameObject));
		foreach (GameObject go in gos) {
			if (go.transform.parent == null) {
				go.BroadcastMessage(msg,SendMessageOptions.DontRequireReceiver);
			}
		}
	}

	public static void BroadcastMessage(string msg, object param) {
		UnityEngine.Object[] gos = UnityEngine.Object.FindObjectsOfType(typeof(GameObject));
		foreach (GameObject go in gos) {
			if (go.transform.parent == null) {
				go.BroadcastMessage(msg,param,SendMessageOptions.DontRequireReceiver);
			}
		}
	}

}
