/*
 * Tests saving and loading. Some tests run the whole game and restart it in the same folder to
 * check the auto-save, a manual save and a dismissed hero's empty slot. The others call
 * SaveLoadXml and XMLSerializer directly. Restart relies on the current directory that
 * HostSession.Start set, because that is where the saves are.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;
using Xunit;

[Collection("Host")]
public class SaveLoadTests
{
	// The program run again from its start in the same folder, where the saves are
	static void Restart()
	{
		PlayerLoop.Reset();
		// Only PlayerLoop is reset and no new folder is made, so the saves from the earlier run
		// are found again.
		Player.Start(Path.Combine(Directory.GetCurrentDirectory(), "data"));
	}

	/// <summary>
	/// The day and the gold figure are each matched right after ") ", as the screen text prints the
	/// labels. Single also requires exactly one owned town.
	/// </summary>
	static void AssertWorld(string day, string gold)
	{
		string screen = HostSession.Screen();
		Assert.Equal("Game", PlayerLoop.CurrentScene);
		Assert.Contains(") " + day, screen);
		Assert.Contains(") " + gold, screen);
		Assert.Contains("WorldTiles:town_0", screen);
		Assert.Equal(4, Game.World.Parties[0].Party.NumActiveMembers);
		Town town = Game.World.Objects.OfType<Town>().Single(t => t.Owned);
		Assert.IsType<BuildingTownHall>(town.BuildingList.Buildings[0]);
	}

	[Fact]
	public void AGameSavedAsTheTurnEndsComesBackFromContinueAndOneSavedFromTheGameMenuFromLoadGame()
	{
		HostSession.Start();
		HostSession.Do(HostSession.NewGame);
		HostSession.Do("click icons:wait", "frames 5");
		Assert.Contains("Day 2", HostSession.Screen());

		// the auto-save is taken as the turn ends, before the next day begins
		Restart();
		Assert.Contains("Sprite continue", HostSession.Screen());
		HostSession.Do("click 160 135", "frames 30");
		// The auto-save holds Day 1 and the starting 2000 gold.
		AssertWorld("Day 1", "2000");

		HostSession.Do("click icons:wait", "frames 5");
		HostSession.Do("click icons:settings", "frames 2", "click icons:save", "frames 2", "click Empty Slot", "frames 2");
		// The save header of slot 5 starts with the version prefix, which GetVersionFromInfo
		// reads.
		Assert.StartsWith("V:23,", SaveLoadXml.GetSaveGameInfo(5));

		Restart();
		HostSession.Do("click 160 160", "frames 2", "click 259 166", "frames 30");
		// The manual save came after one more turn from the loaded Day 1, so it holds Day 2 and
		// 2100 gold, 100 more than the auto-save.
		AssertWorld("Day 2", "2100");
	}

	[Fact]
	public void TheVersionComesFromTheSaveHeaderAndSavesWithoutOneAreVersionNine()
	{
		Assert.Equal(23, SaveLoadXml.GetVersionFromInfo("V:23,2014-05-01 10:00:00,0,4"));
		// A header without the "V:" prefix is read as version 9.
		Assert.Equal(9, SaveLoadXml.GetVersionFromInfo("2014-05-01 10:00:00"));
	}

	[Fact]
	public void LoadingAMissingSaveFileLeavesTheGameAsItWas()
	{
		var world = new World();
		Game.World = world;
		// The version is set to a known value first, so the last check can show that the failed
		// load left it alone.
		SaveLoadXml.CurrentLoadingVersion = SaveData.Version;
		SaveLoadXml.LoadGameFile(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".game"));
		Assert.Same(world, Game.World);
		Assert.Equal(SaveData.Version, SaveLoadXml.CurrentLoadingVersion);
	}

	[Fact]
	public void HeroesSavedInAListComeBackEachWithItsOwnBuffsAndEmptyBuffEntries()
	{
		ClassManager classes = ClassManager.Instance;
		// The same setup as in PartyTests, without monsters, for when no test has built the
		// manager yet.
		if (!classes)
		{
			var go = new GameObject("ClassManager");
			go.SetActive(false);
			classes = go.AddComponent<ClassManager>();
			classes.Classes = Resources.LoadAll<CharacterClass>("Classes/Heroes").ToList();
			var portraits = go.AddComponent<PortraitManager>();
			portraits.PortraitTexture = Resources.Load<TextureAtlas>("Atlases/Portraits");
			portraits.PartsList = Resources.Load<TextAsset>("Atlases/PortraitParts");
			go.SetActive(true);
		}
		var heroes = new List<Character> { Character.CreatePlayer(classes.Classes[0], 1), Character.CreatePlayer(classes.Classes[1], 1) };
		heroes[0].Buffs.Add(new Buff { SkillName = "Haste", Duration = 3, ModAttributes = new CreatureAttributes(), ModStats = new CreatureState(), ModResistances = new CreatureResistances() });
		// The null buff entry must come back as null, in its place, and not be dropped.
		heroes[0].Buffs.Add(null);

		var stream = new MemoryStream();
		XMLSerializer.SerializeObject(stream, heroes);
		var loaded = XMLSerializer.DeserializeObject<List<Character>>(Encoding.UTF8.GetString(stream.ToArray()));

		Assert.Equal(heroes.Select(h => h.Name), loaded.Select(h => h.Name));
		Assert.Equal("Haste", loaded[0].Buffs[0].SkillName);
		Assert.Equal(3, loaded[0].Buffs[0].Duration);
		Assert.Null(loaded[0].Buffs[1]);
		Assert.Empty(loaded[1].Buffs);
	}

	[Fact]
	public void AHeroDismissedFromTheTownLeavesAnEmptySlotThatLoadsEmptyAndSavesAgain()
	{
		HostSession.Start();
		HostSession.Do(HostSession.NewGame);
		// Recruiting at the hall and then dismissing the hero, then ending the turn so the
		// auto-save takes the town with its emptied slot.
		HostSession.Do("click WorldTiles:town_0", "frames 3", "click icons:ok", "frames 2", "click Crystal Hall(Clone)", "frames 2",
			"click 176 192", "frames 2", "click icons:ok", "frames 2", "click Dismiss", "frames 2", "click 130 40", "frames 2",
			"click icons:ok", "frames 2", "click icons:world", "frames 2", "click icons:wait", "frames 5");

		Restart();
		HostSession.Do("click 160 135", "frames 30", "click WorldTiles:town_0", "frames 3", "click Crystal Hall(Clone)", "frames 2");
		// The town keeps a single null hero slot after loading.
		Assert.Equal(new Character[] { null }, Game.World.Towns[0].Heroes);
		HostSession.Do("click icons:ok", "frames 2", "click icons:world", "frames 2", "click icons:wait", "frames 5");

		Restart();
		HostSession.Do("click 160 135", "frames 30");
		// Recruiting cost 500 of the starting 2000, and dismissing gave none of it back, which
		// leaves 1500.
		AssertWorld("Day 1", "1500");
	}
}
