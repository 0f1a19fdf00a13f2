// The game's scenes as the Unity editor laid them out: one builder a scene, creating the objects the code looks up and setting their editor fields.
using System;
using System.Linq;
using UnityEngine;

/// <summary>
/// Player.Start calls Register before loading MainMenu, so any scene name given to
/// PlayerLoop.LoadScene must be registered here first.
/// </summary>
public static class Scenes
{
	public static void Register()
	{
		PlayerLoop.RegisterScene("MainMenu", MainMenu);
		// Intro, credits and extro share one builder and differ only in the Resources path of
		// their script.
		PlayerLoop.RegisterScene("Intro", () => Animation("Intro/Intro"));
		PlayerLoop.RegisterScene("Credits", () => Animation("Intro/Credits"));
		PlayerLoop.RegisterScene("Extro", () => Animation("Intro/Extro"));
		PlayerLoop.RegisterScene("Game", Game);
	}

	/// Creates an object that stays inactive while its components get their editor fields, so that Awake sees them.
	static GameObject Make(string name, string tag)
	{
		var go = new GameObject(name);
		// Each builder here calls SetActive(true) only after its last Add, so every component on
		// an object has its fields before any Awake runs.
		go.SetActive(false);
		// A null tag keeps the default tag; only Game passes one: World, Town or Adventure.
		if (tag != null) go.tag = tag;
		return go;
	}

	static T Add<T>(GameObject go, Action<T> fields = null) where T : Component
	{
		T c = go.AddComponent<T>();
		// A null setter leaves the component with its own defaults.
		if (fields != null) fields(c);
		return c;
	}

	static T Load<T>(string path) where T : UnityEngine.Object
	{
		// Resources.Load gives null for a missing asset or one not of type T, and the throw below
		// stops the builder there, leaving the objects made so far in the scene and the current
		// one inactive.
		var asset = Resources.Load(path, typeof(T)) as T;
		if (asset == null) throw new InvalidOperationException("Missing asset " + path + " (" + typeof(T).Name + ")");
		return asset;
	}

	/// The managers of the first scene that stay across scenes (each destroys or ignores a second copy of itself).
	static void Persistent()
	{
		var flow = Make("FlowController", null);
		Add<GoogleAnalytics>(flow, g => g.m_appVersion = "1.0");
		Add<FlowController>(flow, f =>
		{
			// The same WorldTiles atlas that Game gives HexTileRenderer.TileSet; the cameras are
			// asset references, not scene copies.
			f.WorldTextures = Load<AnimatedTextureAtlas>("Atlases/WorldTiles");
			f.MainMenuCamera = Load<Camera>("Cameras/MainMenu");
			f.WorldCamera = Load<Camera>("Cameras/World");
			f.TownCamera = Load<Camera>("Cameras/Town");
			f.AdventureCamera = Load<Camera>("Cameras/Adventure");
		});
		Add<SteamManager>(flow);
		Add<SteamStats>(flow);
		Add<TutorialManager>(flow);
		Add<WorldDB>(flow);
		flow.SetActive(true);

		var classes = Make("ClassManager", null);
		Add<ClassManager>(classes, c =>
		{
			// Heroes load once, so all the lists share the same CharacterClass objects. With
			// heroes A (no allowed classes) and B (allowed [A]), Classes is [Blank, A, B],
			// BaseClasses [A] and RecruitableClasses [A, B].
			var heroes = Resources.LoadAll<CharacterClass>("Classes/Heroes");
			c.BlankClass = Load<CharacterClass>("Classes/Blank");
			c.Classes = heroes.Prepend(c.BlankClass).ToList();
			c.Monsters = Resources.LoadAll<MonsterClass>("Classes/Monsters").ToList();
			c.BaseClasses = heroes.Where(k => k.Restrictions.AllowedClasses.Count == 0).ToList();
			c.RecruitableClasses = heroes.ToList();
			// ToList gives a separate list, so later changes to one of the two leave the other
			// alone.
			c.BaseHumanClasses = c.BaseClasses.ToList();
		});
		classes.SetActive(true);

		var portraits = Make("PortraitManager", null);
		Add<PortraitManager>(portraits, p =>
		{
			p.PortraitTexture = Load<TextureAtlas>("Atlases/Portraits");
			p.PartsList = Load<TextAsset>("Atlases/PortraitParts");
		});
		portraits.SetActive(true);

		var ui = Make("UIManager", null);
		Add<UIManager>(ui, u =>
		{
			u.GameMenu = Load<UIDialog>("UI/GameMenuUI");
			u.QuestMenu = Load<UIDialog>("UI/QuestManagerUI");
			u.HelpMenu = Load<UIDialog>("UI/HelpMenuUI");
		});
		ui.SetActive(true);
	}

	/// What every scene holds: its camera, GameUI, message log and tool tips.
	static void Common()
	{
		// Every scene instantiates its own copy of the MainMenu camera prefab; Instantiate adds a
		// (Clone) suffix to a copy's name, which the rename takes off for GameUI.
		UnityEngine.Object.Instantiate(Load<Camera>("Cameras/MainMenu"));
		UnityEngine.Object.Instantiate(Load<GameObject>("UI/GameUI")).name = "GameUI";

		var log = Make("MessageLog", null);
		Add<MessageLog>(log, m => { m.Lifetime = 5; m.Position = new Vector2(44, 12); m.LineHeight = 12; m.LineSpacing = 12; });
		Add<ToolTipUI>(log);
		log.SetActive(true);
	}

	static void MainMenu()
	{
		// Only this scene builds the persistent managers, and it builds them before Common, so
		// they are already active when the camera, GameUI and message log are created.
		Persistent();
		Common();
		var menu = Make("Main Menu", null);
		Add<MainMenu>(menu, m =>
		{
			m.WizardSelectDialog = Load<UIDialog>("UI/WizardSelectUI");
			m.SaveSlotDialog = Load<UIDialog>("UI/ChooseLoadSaveSlotUI");
			m.GameCreationDialog = Load<UIDialog>("UI/GameCreationUI");
			// Four 100 by 20 buttons 25 apart, leaving 5 between them; x 110 centres them on the
			// 320-wide screen from Player.Start, as 110 + 50 = 160.
			m.NewGameRect = new Rect(110, 100, 100, 20);
			m.ContinueGameRect = new Rect(110, 125, 100, 20);
			m.LoadGameRect = new Rect(110, 150, 100, 20);
			m.CreditsRect = new Rect(110, 175, 100, 20);
		});
		// Each child's enabled MeshRenderer lets the screen command list it as Sprite NAME and
		// lets click NAME find it when it lies in front of the main camera. No Collider sits on
		// the child or on Main Menu, so the click's mouse messages go to the root Main Menu
		// object.
		foreach (string sprite in new[] { "mainmenu_new", "mainmenu_new_selected", "continue", "continue_selected", "loadgame", "loadgame_selected", "credits", "credits_selected" })
		{
			var child = new GameObject(sprite);
			child.AddComponent<MeshRenderer>();
			// With false the child keeps its local origin, and it stays inactive in the hierarchy
			// until menu.SetActive(true).
			child.transform.SetParent(menu.transform, false);
		}
		menu.SetActive(true);

		var updater = Make("GameUpdater", null);
		Add<GameUpdater>(updater, u =>
		{
			u.VersionUpdateDialog = Load<UIDialog>("UI/AdventureDialogUI");
			// GAME_PATCH_URL, when set, replaces the fixed local update address.
			u.VersionURL = Environment.GetEnvironmentVariable("GAME_PATCH_URL") ?? "http://127.0.0.1:8000/";
		});
		updater.SetActive(true);
	}

	/// The intro, credits and extro scenes: an IntroAnimationPlayer reading its script.
	static void Animation(string script)
	{
		Common();
		var player = Make("Intro", null);
		Add<IntroAnimationPlayer>(player, p =>
		{
			p.Script = Load<TextAsset>(script);
			// Each IntroEvent asset under Intro/Events becomes a command named after the asset.
			p.Commands = Resources.LoadAll<IntroEvent>("Intro/Events").Select(e => new IntroCommand { Command = e.name, Event = e }).ToList();
			p.Parts = Resources.LoadAll<GameObject>("Intro/Parts").Select(g => g.transform).ToList();
			// The text box sits 20 in from each side (20 + 280 + 20 = 320) and runs from y 180
			// down to 230.
			p.TextRect = new Rect(20, 180, 280, 50);
		});
		player.SetActive(true);
	}

	/// The game: the world map, the towns and the dungeons, each tagged for the mode that enables it; GameController starts the game.
	static void Game()
	{
		Common();
		var worldRenderer = Make("World Renderer", "World");
		Add<HexTileRenderer>(worldRenderer, r =>
		{
			r.TileSet = Load<AnimatedTextureAtlas>("Atlases/WorldTiles");
			r.TileStateColors = new Color32[] { new Color32(0, 0, 0, 255), new Color32(128, 128, 128, 255), new Color32(255, 255, 255, 255) };
		});
		Add<WorldIconRenderer>(worldRenderer);
		worldRenderer.SetActive(true);

		var worldUI = Make("WorldUI", "World");
		Add<WorldUI>(worldUI, w =>
		{
			w.GuildUI = Load<Transform>("UI/GuildUI");
			w.WorldObjectUI = Load<UIDialog>("UI/WorldObjectUI");
			w.VictoryDialog = Load<UIDialog>("UI/DungeonResultsUI");
			// The chained assignment gives defeat and general messages the same dialog prefab
			// reference.
			w.DefeatDialog = w.GeneralDialog = Load<UIDialog>("UI/AdventureDialogUI");
			w.RecruitDialog = Load<UIDialog>("UI/PlayerRecruitUI");
			w.PartyInventoryUI = Load<Transform>("UI/PlayerHud");
			w.WorldMapDialog = Load<UIDialog>("UI/WorldMapUI");
			w.WizardSelectDialog = Load<UIDialog>("UI/WizardSelectUI");
			w.Music = new[] { Load<AudioClip>("Audio/World") };
			w.ViewScrollRate = 4;
			// The left column is 26 wide: the town profile runs from y 0 to 120 and the control
			// panel from 120 to 240; the tile area fills the rest, 26 + 294 = 320, at the full
			// height of 240.
			w.TownProfileArea = new Rect(0, 0, 26, 120);
			w.PartyProfilePosition = new Vector2(30, 0);
			w.ControlPanelArea = new Rect(0, 120, 26, 120);
			w.WorldTileArea = new Rect(26, 0, 294, 240);
		});
		worldUI.SetActive(true);

		var townUI = Make("TownUI", "Town");
		Add<TownUI>(townUI, t =>
		{
			t.FastTravelDialog = Load<UIDialog>("UI/FastTravelUI");
			t.Music = Load<AudioClip>("Audio/Town");
		});
		Add<TownRenderer>(townUI);
		townUI.SetActive(true);

		var dungeon = Make("Dungeon", "Adventure");
		Add<BlockGridManager>(dungeon);
		Add<Dungeon>(dungeon, d =>
		{
			d.PlayerSpawner = Load<Transform>("Monsters/Prefabs/Player");
			d.MonsterParty = Load<Transform>("Monsters/Prefabs/Monster Party");
			d.BossMonsterParty = Load<Transform>("Monsters/Prefabs/Boss Party");
			d.TreasureSmall = Load<Transform>("Dungeons/Prefabs/TreasureChestSm");
			d.TreasureMedium = Load<Transform>("Dungeons/Prefabs/TreasureChestMd");
			d.TreasureLarge = Load<Transform>("Dungeons/Prefabs/TreasureChestLg");
			d.TombstoneTemplate = Load<Transform>("Dungeons/Prefabs/Tombstone");
			d.TeleporterTemplate = Load<Transform>("Dungeons/Prefabs/Teleporter");
		});
		dungeon.SetActive(true);

		var adventure = Make("AdventureManager", "Adventure");
		Add<BattleManager>(adventure, b =>
		{
			b.DefaultWeapon = Load<Weapon>("Items/Weapons/Short Sword");
			b.StunStatusSkill = Load<Skill>("Skills/Status/Stunned");
			b.BezerkSkill = Load<Skill>("Skills/Status/Berserk");
			b.BattleItemMenu = Load<BattleItemUI>("UI/BattleItemUI");
			b.BattleSkillMenu = Load<BattleSkillUI>("UI/BattleSkillUI");
			b.ActionButtons = new[]
			{
				new ButtonInfo { Name = "Attack", ToolInfo = "Attack", IconType = IconTypes.Attack, Key = KeyCommand.Attack },
				new ButtonInfo { Name = "Skill", ToolInfo = "Use a skill", IconType = IconTypes.Skill, Key = KeyCommand.UseSkill },
				new ButtonInfo { Name = "Item", ToolInfo = "Use an item", IconType = IconTypes.Item, Key = KeyCommand.UseItem },
				new ButtonInfo { Name = "Wait", ToolInfo = "Wait", IconType = IconTypes.Hourglass, Key = KeyCommand.Wait },
			};
			// The auto-battle button sits outside ActionButtons with its own position, near the
			// bottom-right of the 320 by 240 screen.
			b.AutoAttackButton = new ButtonInfo { Name = "Auto Battle", ToolInfo = "Auto Battle Disabled", IconType = IconTypes.AutoAttack, Key = KeyCommand.AutoAttack };
			b.AutoAttackButtonPos = new Vector2(290, 210);
		});
		Add<TurnManager>(adventure, t =>
		{
			t.Dialog = Load<UIDialog>("UI/AdventureDialogUI");
			t.LevelUpDialog = Load<LevelUpDialogUI>("UI/LevelUpDialogUI");
		});
		Add<MissionManager>(adventure);
		adventure.SetActive(true);

		var hud = Make("HudBackground", null);
		Add<HudBackground>(hud, h => { h.GUIDepth = 10; h.Background = Load<Texture>("Art/UI/hud"); });
		hud.SetActive(true);

		var controller = Make("GameController", null);
		// GameController is created and activated last, so every other object of the scene is
		// active before its Awake runs.
		Add<GameController>(controller);
		controller.SetActive(true);
	}
}
