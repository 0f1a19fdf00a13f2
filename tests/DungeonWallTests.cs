using System.Linq;
using UnityEngine;
using Xunit;

[Collection("Host")]
public class DungeonWallTests
{
	/// The party in the Tutorial Cave of the seeded world (as AdventureTests), at its entrance (2,1) facing east.
	static GridTransform EnterCave()
	{
		var player = AdventureTests.EnterTheCave(0);
		// The turn strings in these tests only hold from this cell and facing.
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
		// D opens the door in front, and W then steps through it.
		AdventureTests.Turns("DW");
		Assert.Equal(new Point(1, 0), player.Position);
	}

	[Fact]
	public void AWallSwitchOpensItsLockedDoor()
	{
		EnterCave();
		// Single fails if no door, or more than one, sits at that position.
		var door = Object.FindObjectsOfType<MovingDoor>().Single(d => d.transform.position == new Vector3(7.5f, 0.5f, 4));
		Assert.True(door.Locked && !door.IsOpen);
		AdventureTests.Turns("WS"); // east, then the switch on the wall in front
		Assert.Contains("A door has been unlocked", HostSession.Screen());
		Assert.True(!door.Locked && door.IsOpen);
	}
}
