/*
 * Changes settings from the main menu before any game exists and checks that they hold. One test
 * rebinds a key and reloads it from disk. The other ticks the tutorial setting and follows it into
 * a new game.
 */
using System.Linq;
using UnityEngine;
using Xunit;

[Collection("Host")]
public class MainMenuSettingsTests
{
	[Fact]
	public void KeyboardFromTheMainMenuRebindsAKeyWithClicksAndOkClosesIt()
	{
		HostSession.Start();
		// Show Help is clicked twice before J is pressed, and the new key replaces both default
		// keys, F1 and H.
		HostSession.Do("click icons:settings", "frames 2", "click icons:keyboard", "frames 2",
			"click Show Help", "click Show Help", "key J", "frames 2", "click icons:ok", "frames 2", "click icons:ok", "frames 2");
		string screen = HostSession.Screen();
		Assert.Contains("Settings", screen);
		Assert.DoesNotContain("Keyboard Config", screen);
		// LoadConfig reads the keyboard file again, so the check proves the binding was written to
		// disk and not only held in memory.
		GameUI.LoadConfig();
		Assert.Equal(new[] { KeyCode.J }, GameUI.GetKeys(KeyCommand.ShowHelp));
	}

	[Fact]
	public void DisableTutorialTickedInTheMainMenuHoldsInANewGameUntilUnticked()
	{
		HostSession.Start();
		HostSession.Do("click icons:settings", "frames 2", "click 128 145", "frames 2", "click icons:ok");
		// The last click of NewGame and its frames are left out, so the screen is checked at the
		// point where the world first shows.
		HostSession.Do(HostSession.NewGame.Take(HostSession.NewGame.Length - 2).ToArray());
		Assert.DoesNotContain("A New World", HostSession.Screen());
		HostSession.Do("click WorldTiles:town_0", "frames 3");
		Assert.DoesNotContain("Your Town", HostSession.Screen());

		// The same settings click as before, made again, undoes the first one, so the world's
		// tutorial text appears after the settings close.
		HostSession.Do("click icons:world", "frames 3", "click icons:settings", "frames 2", "click 128 145", "frames 2", "click icons:ok", "frames 3");
		Assert.Contains("A New World", HostSession.Screen());
	}
}
