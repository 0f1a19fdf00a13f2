using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

[Collection("Host")]
public class BattleEndTests
{
	/// From a new game, the party into the Tutorial Cave and on to its first battle (as AdventureTests walks it), at the party's first choice.
	static void ToFirstBattle()
	{
		AdventureTests.EnterTheCave(0);
		AdventureTests.Turns("WSEWQSQQWDWWEWWEWW_WQ");
		// Takes at most ten single waits and stops as soon as the battle mode is on, so no extra
		// turn is spent once the battle has begun.
		for (int i = 0; i < 10 && TurnManager.Instance.Mode != TurnManager.TurnModes.Battle; i++) AdventureTests.Turns("_");
		// The battle's item icon can appear some frames after the mode changes. This polls up to
		// ten times 20 frames, then lets the assert report the screen.
		for (int i = 0; i < 10 && !HostSession.Screen().Contains("icons:item"); i++) HostSession.Do("frames 20");
		Assert.Contains("icons:item", HostSession.Screen());
	}

	[Fact]
	public void AnItemWhoseTargetIsCancelledStaysInThePack()
	{
		ToFirstBattle();
		// The vial is clicked twice, and that leads to a target choice. The cancel icon checked
		// next belongs to that choice.
		HostSession.Do("click icons:item", "frames 3", "click Healing Vial (3)", "frames 3", "click Healing Vial (3)", "frames 3");
		Assert.Contains("icons:cancel", HostSession.Screen());
		HostSession.Do("click icons:cancel", "frames 3", "click icons:item", "frames 3");
		// The count still reads 3, so cancelling the target used up none of the vials.
		Assert.Contains("Healing Vial (3)", HostSession.Screen());
	}

	[Fact]
	public void AMonstersRandomDropIsListedAndKept()
	{
		ToFirstBattle();
		var before = Game.Inventory.Items.Select(item => item.Name).ToList();
		MyRandom.Seed = 76; // a seed under which a goblin's random drop comes up
		// A null result from the attack click waits 20 frames before the next try, and any other
		// result waits 5. The cap of 100 keeps a stuck battle from looping forever.
		for (int i = 0; i < 100 && TurnManager.Instance.Mode == TurnManager.TurnModes.Battle; i++)
			if (Player.Command("click icons:attack", TextWriter.Null) == null) HostSession.Do("frames 20"); else HostSession.Do("frames 5");
		// The screen is taken before OK, because only the victory screen lists the drop.
		string victory = HostSession.Screen();
		Assert.Contains("Victory!", victory);
		HostSession.Do("click icons:ok", "frames 5");
		// Items are matched by name, so a second copy of an item already held would not count as
		// the drop. Single fails on no new item and on more than one.
		Item drop = Assert.Single(Game.Inventory.Items, item => !before.Contains(item.Name));
		Assert.Contains(drop.Name, victory);
	}

	[Fact]
	public void ABossWonEndsInMissionCompleteAndNoBattleAfter()
	{
		MyRandom.Seed = 0; // a world with a Crypt a few tiles from the party
		HostSession.Start();
		HostSession.Do(HostSession.NewGame);
		var crypt = Game.World.Objects.OfType<DungeonWorldObject>().First(d => d.Name == "Crypt");
		Game.World.MoveTo(Game.World.Parties[0], crypt.Position);
		HostSession.Do("frames 2");
		string tile = AdventureTests.Tile(HostSession.Screen(), "WorldTiles:party_0");
		HostSession.Do(tile, "frames 2", tile, "frames 3");
		HostSession.Do("click icons:ok", "frames 5", "click icons:ok", "frames 5");

		// The party set down beside the Lich on the boss floor, facing it, as the Crypt's ladder sets it down; a wait starts the battle.
		var party = Dungeon.Instance.GetActivePlayer().GetComponent<GridTransform>();
		GameObject lich = Dungeon.Instance.GetMonsters(Dungeon.Instance.NumFloors - 1).GetChild(0).gameObject;
		// This is the cell just west of the Lich. For example, a Lich at (5,3) gives (4,3), and
		// facing east from there faces it.
		Point beside = lich.GetComponent<GridTransform>().Position - new Point(1, 0);
		// The floor is activated before the move. The grid's occupancy and the transform's
		// position are set separately, so both must be updated.
		Dungeon.Instance.ActivateFloor(beside);
		Dungeon.Instance.GetComponent<BlockGridManager>().MoveTo(party, party.Position, beside);
		party.transform.position = new Vector3(beside.X, 0, beside.Y);
		party.GetComponent<BlockMoveController>().ForceDirectionImmediate(GridDirection.East);
		HostSession.Do("key Space", "frames 30");
		Assert.Contains("Lich(1)", HostSession.Screen());

		// A destroyed GameObject tests false in Unity, so the loop ends once the Lich is gone.
		for (int i = 0; i < 100 && lich; i++) // until the won battle's end takes the Lich's party away
			if (Player.Command("click icons:attack", TextWriter.Null) == null) HostSession.Do("frames 20"); else HostSession.Do("frames 5");
		Assert.Contains("Mission Complete!", HostSession.Screen());
		Assert.NotEqual(TurnManager.TurnModes.Battle, TurnManager.Instance.Mode);
	}

	/// <summary>
	/// Minutes and seconds are kept as separate prefs. For example, 2 and 5 give 125.
	/// </summary>
	static int SecondsPlayed() => PlayerPrefs.GetInt("MinutesPlayed") * 60 + PlayerPrefs.GetInt("SecondsPlayed");

	[Fact]
	public void LifetimeStatsGrowAcrossTwoGamesInTheSameFolder()
	{
		HostSession.Start();
		HostSession.Do(HostSession.NewGame);
		HostSession.Do("click icons:wait", "frames 5");
		int first = SecondsPlayed();
		Assert.True(first > 0);

		// Resetting the loop and starting over the same data folder acts as a second launch. The
		// played time must carry over from the first game.
		PlayerLoop.Reset();
		Player.Start(Path.Combine(Directory.GetCurrentDirectory(), "data"));
		HostSession.Do(HostSession.NewGame);
		HostSession.Do("click icons:wait", "frames 5");
		Assert.True(SecondsPlayed() > first + 10);
	}
}
