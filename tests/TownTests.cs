/*
 * Tests the town screen of a new game. Each test goes through EnterTown, then builds, shops or
 * recruits. The tests check gold and town state through the screen and through Game.World.
 */
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

[Collection("Host")]
public class TownTests
{
	/// A new game's world map, then the town button on its top-left and the town tutorial's OK.
	static string EnterTown()
	{
		HostSession.Start();
		HostSession.Do(HostSession.NewGame);
		HostSession.Do("click WorldTiles:town_0", "frames 3", "click icons:ok", "frames 2");
		return HostSession.Screen();
	}

	/// <summary>
	/// The text is escaped so that characters like the parentheses in "(Clone)" are matched
	/// literally and not as a regex group.
	/// </summary>
	static int Count(string screen, string text) { return Regex.Matches(screen, Regex.Escape(text)).Count; }

	[Fact]
	public void EnteringTheTownBuildingOnALotAndShoppingThereSpendGoldThatTheWorldThenShows()
	{
		string town = EnterTown();
		Assert.Equal(GameMode.Town, Game.CurrentMode);
		Assert.Contains("Sprite Crystal Hall(Clone)", town);
		// A new town has its hall and six empty lots.
		Assert.Equal(6, Count(town, "Sprite EmptyLot(Clone)"));
		Assert.Contains("2000", town);

		HostSession.Do("click EmptyLot(Clone)", "frames 2");
		Assert.Contains("Sells potions and elixirs.", HostSession.Screen());
		HostSession.Do("click WorldTiles:store", "frames 2");
		town = HostSession.Screen();
		Assert.Contains("Sprite Alchemist(Clone)", town);
		Assert.Equal(5, Count(town, "Sprite EmptyLot(Clone)"));
		// The Alchemist takes one lot and 400 gold: 2000 becomes 1600, and six lots become five.
		Assert.Contains("1600", town);

		HostSession.Do("click Alchemist(Clone)", "frames 2", "click Magic Vial", "frames 1", "click Magic Vial", "frames 1");
		// The two clicks on Magic Vial take gold from 1600 to 1570 and leave a stack of four in
		// the shop list.
		Assert.Contains("1570", HostSession.Screen());
		Assert.Contains("Magic Vial (4)", HostSession.Screen());

		HostSession.Do("click icons:ok", "frames 2", "click icons:world", "frames 2");
		string world = HostSession.Screen();
		Assert.Equal(GameMode.World, Game.CurrentMode);
		Assert.Contains("Day 1", world);
		Assert.Contains("1570", world);
		Assert.DoesNotContain("Sprite Alchemist(Clone)", world);
	}

	[Fact]
	public void RecruitingAtTheHallPaysForTheHeroAndPutsHimInTheTown()
	{
		EnterTown();
		Town town = Game.World.Towns[0];
		var hall = (BuildingTownHall)town.Buildings[0];
		Character recruit = hall.Recruits[0];

		HostSession.Do("click Crystal Hall(Clone)", "frames 2", "click 176 192", "frames 2");
		Assert.Contains(recruit.Name + " is a level 1", HostSession.Screen());
		HostSession.Do("click icons:ok", "frames 2");

		Assert.Equal(new[] { recruit }, town.Heroes.Where(h => h != null).ToArray());
		Assert.DoesNotContain(recruit, hall.Recruits);
		// Recruiting costs 500 of the starting 2000 gold.
		Assert.Equal(1500, Game.World.Resources.Gold);
	}

	[Fact]
	public void ABuildingTheTownCannotAffordStaysUnbuilt()
	{
		EnterTown();
		Town town = Game.World.Towns[0];
		BuildingType alchemist = BuildingType.FindType("Alchemist");
		// One gold short of the Alchemist's first cost is just enough to make it unaffordable.
		Game.World.Resources.Gold = alchemist.Costs[0].Gold - 1;

		Assert.False(town.CanConstruct(alchemist));
		Assert.Null(town.ConstructBuilding(alchemist, 1));
		Assert.IsType<BuildingEmpty>(town.Buildings[1]);
		// The refused build leaves lot 1 empty and takes no gold.
		Assert.Equal(alchemist.Costs[0].Gold - 1, Game.World.Resources.Gold);
	}
}
