using System.Globalization;
using System.Linq;
using UnityEngine;
using Xunit;

[Collection("Host")]
public class DungeonWallTests
{
	/// A new game's party in the Tutorial Cave of the seeded world (as AdventureTests), at its entrance (2,1) facing east.
	static GridTransform EnterCave()
	{
		MyRandom.Seed = 0;
		HostSession.Start();
		HostSession.Do(HostSession.NewGame);
		string world = HostSession.Screen();
		string[] party = AdventureTests.Tile(world, "WorldTiles:party_0").Split(' ');
		string cave = AdventureTests.Tile(world, "WorldTiles:dungeon", float.Parse(party[1], CultureInfo.InvariantCulture), float.Parse(party[2], CultureInfo.InvariantCulture));
		HostSession.Do(string.Join(" ", party), "frames 2", cave, "frames 2", cave, "frames 60");
		HostSession.Do(AdventureTests.Tile(HostSession.Screen(), "WorldTiles:party_0"), "frames 3", "click icons:ok", "frames 5", "click icons:ok", "frames 5");
		var player = Dungeon.Instance.GetActivePlayer().GetComponent<GridTransform>();
		Assert.Equal(new Point(2, 1), player.Position);
		return player;
	}

	[Fact]
	public void TheCaveWallStopsThePartyAndAClosedDoorUntilClickedOpen()
	{
		var player = EnterCave();
		AdventureTests.Turns("EWW"); // south, onto the map's edge, then into its outer wall
		Assert.Equal(new Point(2, 0), player.Position);
		AdventureTests.Turns("EW"); // west, into the closed door
		Assert.Equal(new Point(2, 0), player.Position);
		AdventureTests.Turns("DW");
		Assert.Equal(new Point(1, 0), player.Position);
	}

	[Fact]
	public void AWallSwitchOpensItsLockedDoor()
	{
		EnterCave();
		var door = Object.FindObjectsOfType<MovingDoor>().Single(d => d.transform.position == new Vector3(7.5f, 0.5f, 4));
		Assert.True(door.Locked && !door.IsOpen);
		AdventureTests.Turns("WS"); // east, then the switch on the wall in front
		Assert.Contains("A door has been unlocked", HostSession.Screen());
		Assert.True(!door.Locked && door.IsOpen);
	}
}
