/*
 * Tests the town's building tabs by driving the game through HostSession with scripted clicks,
 * keys and frame advances, then checking screen text and game state. Build starts a seeded new
 * game and builds a chosen building on the town's empty lot; the armorsmith and temple tests go on
 * from there. Toward moves a lone hero one turn at a time through the arena room. The
 * thieves-guild test seeds its own world, calls world objects and events directly to buy two
 * treasure maps, and then visits each stage of both maps.
 */
using System;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// Tests in the same xUnit collection never run in parallel, which matters because they all drive
/// the one HostSession and the static Game state.
/// </summary>
[Collection("Host")]
public class BuildingTabTests
{
	/// A new game's town, a lot, and the construction list turned to a building that is then built.
	static void Build(params string[] picks)
	{
		MyRandom.Seed = 0; // as the program starts: the clock at 0
		HostSession.Start();
		HostSession.Do(HostSession.NewGame);
		// Opens the town from the world map, accepts its OK prompt and selects the empty lot; the
		// callers' picks then turn the construction list and choose the building.
		HostSession.Do("click WorldTiles:town_0", "frames 3", "click icons:ok", "frames 2", "click EmptyLot(Clone)", "frames 2");
		HostSession.Do(picks);
		HostSession.Do("frames 2");
	}

	/// One turn of a lone hero in the open arena room: a turn toward the cell, a step to it, or, beside it and facing it, a wait.
	static void Toward(GridTransform hero, Point to)
	{
		// The step follows the longer axis, and ties go to X: from (2,1) to (5,3), dx=3 and dy=2,
		// so the step is (1,0).
		int dx = to.X - hero.Position.X, dy = to.Y - hero.Position.Y;
		Point step = Math.Abs(dx) >= Math.Abs(dy) ? new Point(Math.Sign(dx), 0) : new Point(0, Math.Sign(dy));
		// If the hero doesn't face the step, E turns it. Otherwise W moves it on while the target
		// is more than one cell away, and Space waits once it is beside the target and facing it.
		// In the example, a hero facing north gets E, and one facing east gets W.
		string key = hero.Direction != GridTransform.PointToDirection(step) ? "E" : Math.Abs(dx) + Math.Abs(dy) > 1 ? "W" : "Space";
		HostSession.Do("key " + key, "frames 30");
	}

	[Fact]
	public void TheArmorsmithSellsOnlyArmorAndACapBoughtThereIsWorn()
	{
		// One turn of the list to the right, then the store tile; the building appears as the
		// Armorsmith clicked next.
		Build("click icons:right", "click WorldTiles:store");
		HostSession.Do("click Armorsmith(Clone)", "frames 2");
		string store = HostSession.Screen();
		Assert.Contains("Leather Cap", store);
		Assert.Contains("Leather Vest", store);
		// No weapon and no attack tab on the screen shows the store lists only armor.
		Assert.DoesNotContain("Sword", store);
		Assert.DoesNotContain("icons:attack", store);

		// Two clicks on the same entry buy it; the equipment screen below takes the same double
		// click to wear an item.
		HostSession.Do("click Leather Cap", "frames 1", "click Leather Cap", "frames 1");
		Assert.Equal(1470, Game.World.Resources.Gold);
		// Back to the world map, then two clicks at a fixed spot open the party screen (as in
		// HeroTests); its equipment tab follows, and the cap is double-clicked onto the first
		// hero.
		HostSession.Do("click icons:ok", "frames 2", "click icons:world", "frames 2", "click 50 20", "click 50 20", "frames 1", "click icons:equipment", "frames 1",
			"click Leather Cap", "frames 1", "click Leather Cap", "frames 1");
		// Members is cast to Character to reach Equipment; the bought cap on the head shows the
		// purchase reached the inventory and could be worn.
		Assert.Equal("Leather Cap", ((Character)Game.World.Parties[0].Party.Members[0]).Equipment.Head.name);
	}

	[Fact]
	public void ALoneHeroWinsTheArenaRoomAtTheTempleAndComesBackAnArenaVictor()
	{
		// Two turns to the left reach the temple in the construction list.
		Build("click icons:left", "click icons:left", "click WorldTiles:temple");
		// The temple's attack tab and one spot in it send a hero to the arena; the last OK closes
		// the dialog shown on arrival.
		HostSession.Do("click Temple(Clone)", "frames 2", "click icons:attack", "frames 2", "click 70 144", "frames 5", "click icons:ok", "frames 5");
		// Single fails the test if the arena party has more than one active member.
		Character hero = (Character)Dungeon.Instance.Players[0].GetComponent<PlayerHud>().Party.ActiveMembers.Single();
		var player = Dungeon.Instance.GetActivePlayer().GetComponent<GridTransform>();
		// door is the cell behind the player at the start, one step against its facing, and is the
		// way back out.
		Point start = player.Position, door = start - GridTransform.DirectionToPoint(player.Direction);
		Transform monsters = Dungeon.Instance.GetMonsters(0);
		// The room must hold exactly one monster group, so GetChild(0) below is the foe.
		Assert.Equal(1, monsters.childCount);

		// The monster's cell is read again on each pass, and the cap of 30 turns ends a hunt that
		// never reaches it.
		for (int i = 0; i < 30 && TurnManager.Instance.Mode != TurnManager.TurnModes.Battle; i++)
			Toward(player, monsters.GetChild(0).GetComponent<GridTransform>().Position);
		// A null result from Player.Command gets a 20-frame wait before the next try; a non-null
		// one gets 5 frames.
		for (int i = 0; i < 60 && TurnManager.Instance.Mode == TurnManager.TurnModes.Battle; i++)
			if (Player.Command("click icons:attack", System.IO.TextWriter.Null) == null) HostSession.Do("frames 20"); else HostSession.Do("frames 5");
		Assert.Contains("Victory!", HostSession.Screen());
		// The victory, the level it brings (its five points spent) and the mission's end, each with its OK.
		HostSession.Do("click icons:ok", "frames 5", "click icons:plus", "click icons:plus", "click icons:plus", "click icons:plus", "click icons:plus",
			"click icons:ok", "frames 5", "click icons:ok", "frames 5");
		// No children left under the floor's monsters shows the won battle removed the group.
		Assert.Equal(0, monsters.childCount);

		// The hero walks back until it stands on the start cell facing the door, the reverse of
		// the facing it entered with.
		for (int i = 0; i < 20 && !(player.Position == start && player.Direction == GridTransform.PointToDirection(door - start)); i++)
			Toward(player, door);
		HostSession.Do("click Entrance", "frames 3", "click icons:ok", "frames 20");
		Assert.Equal(GameMode.Town, Game.CurrentMode);
		// The skill is checked on the hero captured before the fight, so the arena party must have
		// used that same object.
		Assert.Contains(hero.Skills, s => s.name == "Arena Victor");
	}

	[Fact]
	public void TheThievesGuildsMapAndTheCallForHeroesMapEachEndInTheirTreasure()
	{
		// The seed fixes the world, including where the guilds lie relative to the party.
		MyRandom.Seed = 12;
		HostSession.Start();
		HostSession.Do(HostSession.NewGame);
		// Alpha1 selects the first party, as Alpha2 selects the second in GuildAndMapTests.
		HostSession.Do("key Alpha1", "frames 2");
		WorldParty party = Game.World.Parties[0];
		// Squared distance orders the guilds the same way true distance would, with no square
		// root.
		var guild = Game.World.Objects.OfType<ThievesGuildWorldObject>().OrderBy(o => PointEx.DistanceSqr(o.Position, party.Position)).First();
		// Only the Thieves Guild's world UI may carry a TreasureTab; types with no UI are skipped.
		Assert.Equal(new[] { "Thieves Guild" }, WorldObjectType.GetTypes().Where(t => t.UI && t.UI.GetComponent<TabbedWorldUI>().TabTypes.Any(tab => tab is TreasureTab)).Select(t => t.name));

		guild.BeginInteraction(party); // as the guild's icon beside the party does; its Maps tab sells the first map
		HostSession.Do("frames 2", "click icons:map", "frames 2", "click Buy a map for 100 Gold", "frames 1", "click Buy a map for 100 Gold", "frames 2");
		// Read straight after the purchase, the newest quest is the guild's map.
		var hunt = (MultiStageQuest)QuestManager.Instance.Quests.Last();
		WorldEventType.CreateEvent(WorldEventType.FindType("Call for Heroes"));
		HostSession.Do("frames 2", "click Buy their treasure map (200 Gold)", "frames 1", "click Buy their treasure map (200 Gold)", "frames 2", "click icons:ok", "frames 2");
		var map = (MultiStageQuest)QuestManager.Instance.Quests.Last();
		// Gold is read after both purchases, so the chest's reward is measured on its own.
		int gold = Game.World.Resources.Gold;

		// The party stepping onto each marked place in turn.
		foreach (Quest stage in map.Stages.Concat(hunt.Stages).ToList())
			Game.World.MoveTo(party, stage.End);
		HostSession.Do("frames 2");
		// A chest must stand at the last stage of the guild's map.
		Assert.Contains(Game.World.Objects.OfType<TreasureWorldObject>(), t => t.Position == hunt.Stages.Last().End);
		Assert.Contains("The map leads you to a buried chest.", HostSession.Screen());
		HostSession.Do("click Open the chest", "frames 1", "click Open the chest", "frames 2");
		Assert.Contains("400 Gold", HostSession.Screen());
		HostSession.Do("click icons:ok", "frames 2");
		// The chest adds exactly 400 gold, and both map quests then leave the quest list.
		Assert.Equal(gold + 400, Game.World.Resources.Gold);
		Assert.DoesNotContain(hunt, QuestManager.Instance.Quests);
		Assert.DoesNotContain(map, QuestManager.Instance.Quests);
	}
}
