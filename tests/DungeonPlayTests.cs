using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using Xunit;

[Collection("Host")]
public class DungeonPlayTests
{
	/// A new game of that seed whose party walks into the nearest dungeon, the Tutorial Cave; its party at the entrance.
	static GridTransform EnterTheCave(int seed)
	{
		MyRandom.Seed = seed;
		HostSession.Start();
		HostSession.Do(HostSession.NewGame);
		string world = HostSession.Screen();
		string party = AdventureTests.Tile(world, "WorldTiles:party_0");
		string[] xy = party.Split(' ');
		string cave = AdventureTests.Tile(world, "WorldTiles:dungeon", float.Parse(xy[1], CultureInfo.InvariantCulture), float.Parse(xy[2], CultureInfo.InvariantCulture));
		HostSession.Do(party, "frames 2", cave, "frames 2", cave, "frames 60");
		HostSession.Do(AdventureTests.Tile(HostSession.Screen(), "WorldTiles:party_0"), "frames 3", "click icons:ok", "frames 5", "click icons:ok", "frames 5");
		return Dungeon.Instance.GetActivePlayer().GetComponent<GridTransform>();
	}

	[Fact]
	public void ASprungTrapHurtsThePartyWhichThenMovesOnAndOpensTheMap()
	{
		var player = EnterTheCave(29); // a spike trap just north of the entrance, in a cell with a door
		Point start = player.Position;
		HostSession.Do("key W", "frames 30");
		Assert.Contains("Trap Sprung, Ouch!", HostSession.Screen());
		Assert.Contains(player.GetComponent<PartyComponent>().Party.LivingMembers, c => c.Stats.HP < c.Stats.MaxHP);

		HostSession.Do("key S", "frames 30", "key M", "frames 3");
		Assert.Equal(start, player.Position);
		Assert.Contains("mapicons:mapicon_0018", HostSession.Screen()); // the trap's cell: a wall and a door
	}

	[Fact]
	public void AMonsterToTheEastOfThePartyFacingEachOtherStartsABattle()
	{
		var player = EnterTheCave(0); // facing east, the cell in front open
		Assert.Equal(GridDirection.East, player.Direction);
		Dungeon.Instance.SpawnMonsterGroup(player.transform.position + Vector3.right, GridTransform.DirectionToQuaternion(GridDirection.West), new List<int> { 1 });
		HostSession.Do("key Space", "frames 30");
		Assert.Equal(TurnManager.TurnModes.Battle, TurnManager.Instance.Mode);
		Assert.Matches(@"\(1\) : HP \d+/\d+", HostSession.Screen());
	}
}
