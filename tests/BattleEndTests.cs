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
		AdventureTests.Turns("WSEWQSQQWDWWEWWEWWW");
		for (int i = 0; i < 10 && TurnManager.Instance.Mode != TurnManager.TurnModes.Battle; i++) AdventureTests.Turns("_");
		for (int i = 0; i < 10 && !HostSession.Screen().Contains("icons:item"); i++) HostSession.Do("frames 20");
		Assert.Contains("icons:item", HostSession.Screen());
	}

	[Fact]
	public void AnItemWhoseTargetIsCancelledStaysInThePack()
	{
		ToFirstBattle();
		HostSession.Do("click icons:item", "frames 3", "click Healing Vial (3)", "frames 3", "click Healing Vial (3)", "frames 3");
		Assert.Contains("icons:cancel", HostSession.Screen());
		HostSession.Do("click icons:cancel", "frames 3", "click icons:item", "frames 3");
		Assert.Contains("Healing Vial (3)", HostSession.Screen());
	}

	[Fact]
	public void AMonstersRandomDropIsListedAndKept()
	{
		ToFirstBattle();
		var before = Game.Inventory.Items.Select(item => item.Name).ToList();
		MyRandom.Seed = 40; // a seed under which a goblin's random drop comes up
		for (int i = 0; i < 100 && TurnManager.Instance.Mode == TurnManager.TurnModes.Battle; i++)
			if (Player.Command("click icons:attack", TextWriter.Null) == null) HostSession.Do("frames 20"); else HostSession.Do("frames 5");
		string victory = HostSession.Screen();
		Assert.Contains("Victory!", victory);
		HostSession.Do("click icons:ok", "frames 5");
		Item drop = Assert.Single(Game.Inventory.Items, item => !before.Contains(item.Name));
		Assert.Contains(drop.Name, victory);
	}

	static int SecondsPlayed() => PlayerPrefs.GetInt("MinutesPlayed") * 60 + PlayerPrefs.GetInt("SecondsPlayed");

	[Fact]
	public void LifetimeStatsGrowAcrossTwoGamesInTheSameFolder()
	{
		HostSession.Start();
		HostSession.Do(HostSession.NewGame);
		HostSession.Do("click icons:wait", "frames 5");
		int first = SecondsPlayed();
		Assert.True(first > 0);

		PlayerLoop.Reset();
		Player.Start(Path.Combine(Directory.GetCurrentDirectory(), "data"));
		HostSession.Do(HostSession.NewGame);
		HostSession.Do("click icons:wait", "frames 5");
		Assert.True(SecondsPlayed() > first + 10);
	}
}
