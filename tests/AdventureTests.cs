using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using DungeonGenerator;
using UnityEngine;
using Xunit;

[Collection("Host")]
public class AdventureTests
{
	/// The centre of the map tile under the world-map picture (a 32x32 icon standing on a 32x16 tile) nearest to a point.
	internal static string Tile(string screen, string picture, float nearX = 160, float nearY = 120)
	{
		var tiles = Regex.Matches(screen, @"Texture \((-?\d+),(-?\d+),32,32\) " + picture + "\n")
			.Select(m => (x: float.Parse(m.Groups[1].Value, CultureInfo.InvariantCulture) + 16, y: float.Parse(m.Groups[2].Value, CultureInfo.InvariantCulture) + 24));
		var tile = tiles.OrderBy(t => (t.x - nearX) * (t.x - nearX) + (t.y - nearY) * (t.y - nearY)).First();
		return string.Format(CultureInfo.InvariantCulture, "click {0} {1}", tile.x, tile.y);
	}

	internal static void Turns(string keys)
	{
		foreach (char key in keys) HostSession.Do(key == 'D' ? "click Door" : key == 'S' ? "click Wall Switch" : "key " + (key == '_' ? "Space" : key.ToString()), "frames 30");
	}

	/// A new game begun at its world map: the clicks on the party's tile and on the nearest dungeon, the Tutorial Cave.
	static (string party, string cave) NewGame()
	{
		HostSession.Start();
		HostSession.Do(HostSession.NewGame);
		string world = HostSession.Screen();
		string party = Tile(world, "WorldTiles:party_0");
		string[] xy = party.Split(' ');
		return (party, Tile(world, "WorldTiles:dungeon", float.Parse(xy[1], CultureInfo.InvariantCulture), float.Parse(xy[2], CultureInfo.InvariantCulture)));
	}

	/// A new game of that seed whose party walks into the nearest dungeon, the Tutorial Cave; its party at the entrance.
	internal static GridTransform EnterTheCave(int seed)
	{
		MyRandom.Seed = seed;
		var (party, cave) = NewGame();
		HostSession.Do(party, "frames 2", cave, "frames 2", cave, "frames 60");
		HostSession.Do(Tile(HostSession.Screen(), "WorldTiles:party_0"), "frames 3", "click icons:ok", "frames 5", "click icons:ok", "frames 5");
		return Dungeon.Instance.GetActivePlayer().GetComponent<GridTransform>();
	}

	[Fact]
	public void ANewPartyWalksToTheCaveFightsItsFirstBattleAndReturnsToTheWorld()
	{
		MyRandom.Seed = 0; // as the program starts: the clock at 0
		var (party, cave) = NewGame();

		HostSession.Do(party, "frames 2", cave, "frames 2");
		Assert.Contains("Tutorial Cave\n Lv 1\n Risk: Moderate", HostSession.Screen());
		HostSession.Do(cave, "frames 60");
		var caveObject = Game.World.Objects.OfType<DungeonWorldObject>().Single(d => d.Name == "Tutorial Cave");
		Assert.Equal(caveObject.Position, Game.World.Parties[0].Position);

		HostSession.Do(Tile(HostSession.Screen(), "WorldTiles:party_0"), "frames 3");
		Assert.Contains("Goal   : Destroy all monsters", HostSession.Screen());
		HostSession.Do("click icons:ok", "frames 5");
		Assert.Equal(GameMode.Adventure, Game.CurrentMode);
		Assert.Contains("Dungeon Crawling", HostSession.Screen());
		HostSession.Do("click icons:ok", "frames 5");
		Assert.Contains("icons:up", HostSession.Screen());

		// Through open sides and doors (D clicks the door in front, S the wall switch): the entrance room's switches of the
		// locked doors east and north, west through a door, north through the unlocked one, then east onto the teleporter.
		var player = Dungeon.Instance.GetActivePlayer().GetComponent<GridTransform>();
		Point start = player.Position;
		Turns("WSEWQSQQWDWWEWWEW");
		Assert.Equal(new Point(6, 4), player.Position);
		Turns("W_W");
		Assert.Equal(new Point(8, 4), player.Position);

		// East through the unlocked door (a wait before it), beside a monster to the north: the party turns to face it, a battle (or one wanders up while the party waits).
		Turns("Q");
		for (int i = 0; i < 10 && TurnManager.Instance.Mode != TurnManager.TurnModes.Battle; i++) Turns("_");
		Assert.Equal(TurnManager.TurnModes.Battle, TurnManager.Instance.Mode);
		string battle = HostSession.Screen();
		Assert.Contains("icons:autoattack", battle);
		Assert.Matches(@"(Goblin|Skeleton)\(\d\) : HP \d+/\d+", battle);

		for (int i = 0; i < 60 && TurnManager.Instance.Mode == TurnManager.TurnModes.Battle; i++)
			if (Player.Command("click icons:attack", System.IO.TextWriter.Null) == null) HostSession.Do("frames 20"); else HostSession.Do("frames 5");
		string victory = HostSession.Screen();
		Assert.Contains("Victory!", victory);
		Assert.Matches(@"\d+ XP", victory);
		HostSession.Do("click icons:ok", "frames 5");
		Assert.All(Game.World.Parties[0].Party.LivingMembers, c => Assert.True(c.XP > 0));

		// Back by the teleporter to the entrance door, facing it, and out.
		Turns("QWW");
		Assert.Equal(new Point(1, 2), player.Position);
		Turns("WQWWQWWQWQ");
		Assert.Equal(start, player.Position);
		HostSession.Do("click Entrance", "frames 3");
		Assert.Contains("Do you wish to leave?", HostSession.Screen());
		HostSession.Do("click icons:ok", "frames 10");
		Assert.Equal(GameMode.World, Game.CurrentMode);
		Assert.Null(Dungeon.Instance.Players);
		Assert.False(caveObject.Cleared);
		Assert.Contains("WorldTiles:party_0", HostSession.Screen());
	}

	[Fact]
	public void ThePartyLeavesTheCaveByItsEntranceAndEntersItAgain()
	{
		Point entrance = EnterTheCave(0).Position;
		Turns("QQ"); // to face the entrance door
		HostSession.Do("click Entrance", "frames 3", "click icons:ok", "frames 10");
		Assert.Equal(GameMode.World, Game.CurrentMode);

		HostSession.Do(Tile(HostSession.Screen(), "WorldTiles:party_0"), "frames 3", "click icons:ok", "frames 5");
		Assert.Equal(GameMode.Adventure, Game.CurrentMode);
		Assert.Equal(entrance, Assert.Single(Dungeon.Instance.Players).GetComponent<GridTransform>().Position);
		Assert.Equal(Game.World.Parties[0].Party, Dungeon.Instance.GetActivePlayer().GetComponent<PartyComponent>().Party);
	}

	/// Every entrance, exit, monster, treasure, trap and teleporter of a seeded cave can be reached from the entrance,
	/// walking through open sides and doors, taking teleporters, and opening a locked door only once its key's cell is reached.
	[Fact]
	public void EverySpecialCellOfASeededCaveCanBeReachedFromTheEntrance()
	{
		var style = Resources.Load<DungeonStyle>("Dungeons/Styles/Cave");
		foreach (int seed in new[] { 269567713, 1, 4242 })
		{
			Map map = Map.Generate(12, 11, seed, Dungeon.DungeonVersion, style.Settings, style.DefaultMission.Settings,
				new DungeonFloorSettings { entranceIsDoor = true, singleExit = true }, style.Distribution, false, new Point(0, 0));
			Assert.Equal(SpecialCellType.Entrance, map.SpecialCells[0].Type);

			var reached = new HashSet<Point> { map.SpecialCells[0].Location };
			bool grew = true;
			while (grew)
			{
				int before = reached.Count;
				var open = new Queue<Point>(reached);
				while (open.Count > 0)
				{
					Point p = open.Dequeue();
					var next = map.Neighbours(p).Where(n => !map.LockedDoors.Any(d => !reached.Contains(d.Key) && ((d.P0 == p && d.P1 == n) || (d.P1 == p && d.P0 == n))))
						.Concat(map.SpecialCells.Where(s => s.Type == SpecialCellType.Teleporter && s.Location == p).Select(s => s.Location2));
					foreach (Point n in next)
						if (reached.Add(n)) open.Enqueue(n);
				}
				grew = reached.Count > before;
			}

			Assert.Contains(map.SpecialCells, s => s.Type == SpecialCellType.Monster);
			Assert.All(map.SpecialCells, s => Assert.Contains(s.Location, reached));
		}
	}

	/// A seeded crypt's rooms are placed apart, none over another.
	[Fact]
	public void TheRoomsOfASeededCryptDoNotOverlap()
	{
		var style = Resources.Load<DungeonStyle>("Dungeons/Styles/Crypt");
		Map map = Map.Generate(12, 10, 5, Dungeon.DungeonVersion, style.Settings, style.DefaultMission.Settings,
			new DungeonFloorSettings { entranceIsDoor = true }, style.Distribution, false, new Point(0, 0));
		Assert.DoesNotContain(map.Rooms, r => map.Rooms.Any(o => o != r && Room.Overlaps(r, o)));
	}
}
