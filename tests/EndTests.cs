/*
 * Tests the end of a game. The main quest is run through its stages to the crystal towers, the
 * extro and the credits. Other tests cover a party lost in a dungeon, fame levels and recruits,
 * and the stats kept between starts. Quest stages move on when QuestManager.MissionComplete is
 * called on a dungeon's position, with no dungeon played. Screens are driven through HostSession
 * and checked by their text. Tests that cover a new start reset the player loop and call
 * Player.Start on the data folder, so the game reads back what the previous run wrote.
 */
using System.IO;
using System.Linq;
using Steamworks;
using UnityEngine;
using Xunit;

[Collection("Host")]
public class EndTests
{
	static string Stage()
	{
		// Single fails if the game holds no multi-stage quest or more than one.
		var main = QuestManager.Instance.Quests.OfType<MultiStageQuest>().Single();
		return main.Stages[main.CurrentStage].Description;
	}

	[Fact]
	public void TheMainQuestsStagesOpenTheCrystalTowersWhoseFallPlaysTheExtroAndCreditsBackToTheMenuAndIsRemembered()
	{
		MyRandom.Seed = 0;
		HostSession.Start();
		HostSession.Do(HostSession.NewGame);
		var dungeons = Game.World.Objects.OfType<DungeonWorldObject>().ToList();
		var forge = dungeons.Single(d => d.Name == "The Forge");
		var towers = dungeons.OfType<CrystalTowerWorldObject>().ToList();

		// The forge waits for the four pillars; then the towers open.
		QuestManager.MissionComplete(forge.Position);
		// Every dungeon whose name starts with Pillar is completed in turn, and the stage is
		// checked before each one.
		foreach (var pillar in dungeons.Where(d => d.Name.StartsWith("Pillar")))
		{
			Assert.Equal("Clear the four pillars", Stage());
			QuestManager.MissionComplete(pillar.Position);
		}
		Assert.Equal("Wake the forge", Stage());
		// The towers count as cleared until the forge is woken; after that, all of them turn
		// uncleared.
		Assert.All(towers, t => Assert.True(t.Cleared));
		QuestManager.MissionComplete(forge.Position);
		Assert.Equal("Climb the crystal towers", Stage());
		Assert.All(towers, t => Assert.False(t.Cleared));
		HostSession.Do("frames 3");
		Assert.Contains("The forge awakens", HostSession.Screen());
		// Two Onward clicks page through the forge's message.
		HostSession.Do("click Onward", "frames 2", "click Onward", "frames 3");

		// A party alone cannot climb; with a party of one hero on each tower, all four go in together.
		var first = Game.World.Parties[0];
		// Setting Position directly puts the first party on the first tower without walking it
		// there.
		first.Position = towers[0].Position;
		towers[0].BeginInteraction(first);
		HostSession.Do("frames 2");
		string alone = HostSession.Screen();
		Assert.Contains("All 4 towers must be climed together.", alone);
		// The refusal offers only OK, with no cancel button.
		Assert.DoesNotContain("icons:cancel", alone);
		HostSession.Do("click icons:ok", "frames 2");
		Assert.Equal(GameMode.World, Game.CurrentMode);
		// heroes[0] stays in the first party; each of the other three leaves it for a new Party(6)
		// assembled on its own tower.
		var heroes = first.Party.ActiveMembers.ToList();
		for (int i = 1; i < 4; i++)
		{
			var party = new Party(6);
			first.Party.RemoveFromParty(heroes[i]);
			party.AddToParty(heroes[i]);
			Game.World.AssembleParty(party, towers[i].Position);
		}
		towers[0].BeginInteraction(first);
		HostSession.Do("frames 2");
		Assert.Contains("Goal   : Destroy the evil", HostSession.Screen());
		// Three OKs pass the dialogs before the climb, and the dungeon must then hold all four
		// towers.
		HostSession.Do("click icons:ok", "frames 5", "click icons:ok", "frames 5", "click icons:ok", "frames 5");
		Assert.Equal(4, Dungeon.Instance.NumTowers);

		// The evil on the top floor falls: victory.
		foreach (Transform boss in Dungeon.Instance.GetMonsters(Dungeon.Instance.NumFloors - 1)) Object.Destroy(boss.gameObject);
		// With the top floor's monsters gone, a wait of one turn lets the game register the win.
		HostSession.Do("key Space", "frames 30");
		Assert.Equal("Extro", PlayerLoop.CurrentScene);
		Assert.Contains("The crystal tower has fallen, and the land is whole again.", HostSession.Screen());
		// The Steam achievement flag is read into won.
		SteamUserStats.GetAchievement("WinSmall", out bool won);
		Assert.True(won);
		// The extro, the credits and the menu follow without input: 120 frames to the credits, 140
		// to their last line, and 100 more back to the main menu.
		HostSession.Do("frames 120");
		Assert.Equal("Credits", PlayerLoop.CurrentScene);
		HostSession.Do("frames 140");
		Assert.Contains("Thank you for playing!", HostSession.Screen());
		HostSession.Do("frames 100");
		Assert.Equal(GameMode.MainMenu, Game.CurrentMode);
		Assert.Contains("Sprite mainmenu_new", HostSession.Screen());

		// The wizard's saved fragment is kept for the next start of the program.
		PlayerLoop.Reset();
		Player.Start(Path.Combine(Directory.GetCurrentDirectory(), "data"));
		// One win must leave the current wizard's FragmentsSaved at exactly 1.
		Assert.Equal(1, FlowController.WizardStats[Game.Wizard].GetValue("FragmentsSaved"));
	}

	[Fact]
	public void APartyWhoseHeroesAllFallInADungeonIsLostAndTheDefeatDialogSaysSo()
	{
		HostSession.Start();
		HostSession.Do(HostSession.NewGame);
		var party = Game.World.Parties[0];
		var cave = Game.World.Objects.OfType<DungeonWorldObject>().Single(d => d.Name == "Tutorial Cave");
		// The party is placed on the cave directly, and the frames then let its tile be found on
		// screen.
		party.Position = cave.Position;
		HostSession.Do("frames 2");
		string tile = AdventureTests.Tile(HostSession.Screen(), "WorldTiles:party_0");
		HostSession.Do(tile, "frames 2", tile, "frames 2", "click icons:ok", "frames 5", "click icons:ok", "frames 5");
		Assert.Equal(GameMode.Adventure, Game.CurrentMode);

		// 10000 damage to each active hero makes sure all of them fall; the wait lets the game
		// notice.
		foreach (var hero in party.Party.ActiveMembers) hero.Damage(10000, DamageTypes.Neutral);
		HostSession.Do("key Space", "frames 30");
		string screen = HostSession.Screen();
		Assert.Equal(GameMode.World, Game.CurrentMode);
		Assert.Contains("Party Defeated!", screen);
		Assert.Contains("Return to town and form a rescue party to save your Heroes.", screen);
		// The lost party leaves the world, and all four heroes count as killed both in this game's
		// stats and in the wizard's lifetime stat.
		Assert.Empty(Game.World.Parties);
		Assert.Equal(4, Game.Stats.HeroesKilled);
		Assert.Equal(4, Game.GetWizardStat("HeroesKilled", 0));
		HostSession.Do("click icons:ok", "frames 3");
		Assert.DoesNotContain("Party Defeated!", HostSession.Screen());
	}

	[Fact]
	public void FameRisesALevelAtEachSquareThousandAndAttractsMoreAndStrongerHeroes()
	{
		HostSession.Start();
		HostSession.Do(HostSession.NewGame);
		var hall = Game.World.Towns[0].Buildings.OfType<BuildingTownHall>().Single();
		hall.SelectHeroes();
		Assert.Equal(new[] { 1, 1 }, hall.Recruits.Select(h => h.Level));

		// 999 falls short of the first level's 1000, so there is no level and no Fame! message.
		Game.AddFame(999);
		HostSession.Do("frames 2");
		Assert.Equal(0, Game.FameLv);
		Assert.DoesNotContain("Fame!", HostSession.Screen());

		Game.AddFame(4001); // 1000 for level 1, then 4000 for level 2
		HostSession.Do("frames 2");
		// Worked example: 999+4001=5000=1000+4000, so the fame reaches level 2 with none left
		// over; the next need is 9000, following 1000, 4000, 9000.
		Assert.Equal(2, Game.FameLv);
		Assert.Equal(0, Game.Fame);
		Assert.Equal(9000, Game.FameNextLv);
		// TotalFame counts all fame added, 999+4001.
		Assert.Equal(5000, Game.GetWizardStat("TotalFame", 0));
		string screen = HostSession.Screen();
		Assert.Contains("Fame!", screen);
		Assert.Contains("Your Fame is now level 2", screen);

		hall.SelectHeroes();
		// At level 2 the hall offers three recruits instead of two, each at level 2.
		Assert.Equal(new[] { 2, 2, 2 }, hall.Recruits.Select(h => h.Level));
	}

	[Fact]
	public void TheStatsKeptForTheNextStartHoldAPlayTimeOfMoreThanADay()
	{
		HostSession.Start();
		// 90061 seconds is more than a day (86400+3661), so the value must survive the write and
		// the read without being cut at a day.
		new GameStats { TimePlayed = 90061, HeroesKilled = 3 }.Write();
		var kept = new GameStats();
		kept.Read();
		Assert.Equal(90061, kept.TimePlayed);
		Assert.Equal(3, kept.HeroesKilled);
	}

	[Fact]
	public void AStartWhoseKeptWizardStatsAreCutShortBeginsThemAfresh()
	{
		HostSession.Start();
		// The config file is left holding an unclosed WizardStats element.
		File.WriteAllText("hoblcfg", "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<UniverseData>\n   <WizardStats>");
		PlayerLoop.Reset();
		// The next start must read that file without failing.
		Player.Start(Path.Combine(Directory.GetCurrentDirectory(), "data"));
		// The stats begin afresh: one increment reads back as exactly 1.
		Game.AdjustWizardStat("FragmentsSaved", 1);
		Assert.Equal(1, FlowController.WizardStats[Game.Wizard].GetValue("FragmentsSaved"));
	}
}
