/*
 * Tests town and world-map UI: forming a second party from town heroes, leaving dismiss mode
 * through an empty slot, and the world-map overlay. Each test starts a new game, clicks fixed
 * screen spots and named icons through HostSession, and then checks world state and screen text.
 */
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

[Collection("Host")]
public class GuildAndMapTests
{
	[Fact]
	public void TwoTownHeroesPutIntoACreatedPartyMakeASecondPartyOnTheMap()
	{
		HostSession.Start();
		HostSession.Do(HostSession.NewGame);
		// In the Crystal Hall, two clicks at fixed spots, each confirmed with OK, bring two heroes
		// into the town.
		HostSession.Do("click WorldTiles:town_0", "frames 3", "click icons:ok", "frames 2", "click Crystal Hall(Clone)", "frames 2",
			"click 176 192", "frames 2", "click icons:ok", "frames 2", "click 198 192", "frames 2", "click icons:ok", "frames 2");
		Town town = Game.World.Towns[0];
		// The town's heroes are captured in slot order before the party is made, so they can be
		// compared with the new party's members.
		Character[] heroes = town.Heroes.Where(h => h != null).ToArray();

		HostSession.Do("click icons:scroll_right", "frames 2", "click Create Party", "frames 2",
			"click 130 40", "frames 2", "click 28 40", "frames 2", "click 174 40", "frames 2", "click 72 40", "frames 2",
			"click icons:ok", "frames 2", "click icons:world", "frames 3", "key Alpha2", "frames 2");

		WorldParty second = Game.World.Parties[1];
		Assert.Equal(heroes, second.Party.ActiveMembers.ToArray());
		Assert.Equal(town.Position, second.Position);
		Assert.Same(second, WorldUI.Instance.SelectedParty);
		Assert.DoesNotContain(town.Heroes, h => h != null);
	}

	[Fact]
	public void AnEmptyHeroSlotPastTheTownsHeroesClickedToDismissEndsDismissing()
	{
		HostSession.Start();
		HostSession.Do(HostSession.NewGame);
		HostSession.Do("click WorldTiles:town_0", "frames 3", "click icons:ok", "frames 2", "click Crystal Hall(Clone)", "frames 2",
			"click 176 192", "frames 2", "click icons:ok", "frames 2", "click Dismiss", "frames 2", "click 174 40", "frames 2");

		// Clicking an empty slot keeps the Dismiss label on screen, and the town still holds its
		// one hero.
		Assert.Contains(") Dismiss", HostSession.Screen());
		Assert.NotNull(Assert.Single(Game.World.Towns[0].Heroes));
	}

	[Fact]
	public void TheWorldMapButtonDrawsTheTerrainObjectAndPartyMapsOverEachOther()
	{
		HostSession.Start();
		HostSession.Do(HostSession.NewGame);
		HostSession.Do("click icons:world", "frames 2");
		// The expected map texture size is twice the world's width by its height, anchored by $ to
		// the end of the line.
		string size = Game.World.Width * 2 + "," + Game.World.Height + "\\) $";
		// Exactly three textures of that size must be drawn: the terrain, object and party maps.
		Assert.Equal(3, Regex.Matches(HostSession.Screen(), "^Texture \\(\\d+,\\d+," + size, RegexOptions.Multiline).Count);

		HostSession.Do("click icons:ok", "frames 2");
		// OK removes all of them and hands the view back to WorldUI.
		Assert.DoesNotMatch("^Texture \\(\\d+,\\d+," + size, HostSession.Screen());
		Assert.True(WorldUI.Instance.enabled);
	}
}
