/*
 * Plays the start of a new game step by step, from the main menu through slot choice, world
 * generation and the intro to the world map. It then ends two turns and quits through the settings
 * menu.
 */
using UnityEngine;
using Xunit;

[Collection("Host")]
public class StartTests
{
	[Fact]
	public void NewGameLeadsFromTheMainMenuThroughTheIntroToTheWorldWhereEndingTheTurnAdvancesIt()
	{
		HostSession.Start();
		string menu = HostSession.Screen();
		Assert.Contains("Sprite mainmenu_new", menu);
		Assert.Contains("Sprite loadgame", menu);
		Assert.Contains("Sprite credits", menu);
		Assert.Contains("icons:settings", menu);

		// Only part of NewGame is run before each check, so each screen it passes through can be
		// asserted on its own.
		HostSession.Do(HostSession.NewGame[0], HostSession.NewGame[1], HostSession.NewGame[2]);
		Assert.Contains("Choose Game Slot", HostSession.Screen());
		HostSession.Do(HostSession.NewGame[3], HostSession.NewGame[4]);
		Assert.Contains("World Generation", HostSession.Screen());
		// Two extra frames are run before the scene check. The remaining NewGame commands, from
		// index 6 on, still include its long wait.
		HostSession.Do(HostSession.NewGame[5], "frames 2");
		Assert.Equal("Intro", PlayerLoop.CurrentScene);

		HostSession.Do(HostSession.NewGame[6..]);
		string world = HostSession.Screen();
		Assert.Equal("Game", PlayerLoop.CurrentScene);
		Assert.Contains("Day 1", world);
		Assert.Contains("WorldTiles:town_0", world);
		Assert.Contains("icons:gold", world);
		// A new game starts with a full party of four active members.
		Assert.Equal(4, Game.World.Parties[0].Party.NumActiveMembers);

		HostSession.Do("click icons:wait", "frames 5");
		// Each click on the wait button ends the turn and moves the day counter on by one.
		Assert.Contains("Day 2", HostSession.Screen());
		HostSession.Do("frames 200", "click icons:wait", "frames 5");
		Assert.Contains("Day 3", HostSession.Screen());

		HostSession.Do("click icons:settings", "frames 2", "click icons:quit", "frames 2");
		Assert.Contains("Quit Game?", HostSession.Screen());
		HostSession.Do("click icons:ok");
		// Confirming the quit dialog only sets Application.QuitRequested, so the test process
		// keeps running.
		Assert.True(Application.QuitRequested);
	}
}
