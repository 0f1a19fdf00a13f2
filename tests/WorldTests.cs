/*
 * Plays seeded new games on the world map: walking to treasure, trainers and quest givers, world
 * events, and movement costs. NewGame seeds MyRandom before the session starts, so each test's
 * draws follow from its seed. ClickTile and WalkTo turn map tiles into screen clicks and end turns
 * until the party arrives. Some steps call QuestManager, WorldEventType or World directly, in
 * place of dungeon fights or random draws.
 */
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

[Collection("Host")]
public class WorldTests
{
	/// A new game of a given world, its party selected by its key.
	static WorldParty NewGame(int seed)
	{
		MyRandom.Seed = seed;
		HostSession.Start();
		HostSession.Do(HostSession.NewGame);
		HostSession.Do("key Alpha1", "frames 2");
		return Game.World.Parties[0];
	}

	static T Nearest<T>(WorldParty party) where T : WorldObject
	{
		// Objects are ordered by squared distance, which gives the same order as true distance
		// without a square root. First throws if the world has no object of that type.
		return Game.World.Objects.OfType<T>().OrderBy(o => PointEx.DistanceSqr(o.Position, party.Position)).First();
	}

	/// Clicks the middle of the 32x16 map tile where the world map draws it.
	static void ClickTile(Point tile)
	{
		Vector2 corner = WorldUI.Instance.TileToScreen(tile);
		// The tile's screen corner is moved by half the tile size to reach its centre. For
		// example, a corner at (100, 40) gives the click "click 116 48". InvariantCulture keeps a
		// fraction's decimal point as "." in the command text whatever the machine's locale.
		HostSession.Do(string.Format(CultureInfo.InvariantCulture, "click {0} {1}", corner.x + 16, corner.y + 8), "frames 2");
	}

	/// A click on the tile plots the path, a second sets off; each End Turn gives new movement points for the Move button.
	/// The mouse is then parked off the map's scrolling edge, where the left buttons are.
	static void WalkTo(WorldParty party, Point tile)
	{
		ClickTile(tile);
		ClickTile(tile);
		HostSession.Do("frames 60");
		// At most four further turns are spent. The loop ends as soon as the party stands on the
		// tile, and the assertion then fails if it never got there.
		for (int turn = 0; turn < 4 && party.Position != tile; turn++)
			HostSession.Do("click icons:wait", "click 20 57", "frames 200", "click icons:move", "click 20 57", "frames 60");
		Assert.Equal(tile, party.Position);
	}

	/// <summary>
	/// Reads the number of the first "&lt;number&gt; Gold" in the text.
	/// </summary>
	static int Gold(string text) { return int.Parse(Regex.Match(text, @"(\d+) Gold").Groups[1].Value); }

	[Fact]
	public void APartyWalkingOntoATreasureTakesItsGoldAndItemsAndTheTreasureIsGone()
	{
		WorldParty party = NewGame(11);
		// Only objects named exactly "Treasure" are considered, and the nearest one is taken.
		var treasure = Game.World.Objects.OfType<TreasureWorldObject>().Where(t => t.Name == "Treasure").OrderBy(t => PointEx.DistanceSqr(t.Position, party.Position)).First();
		int gold = Game.World.Resources.Gold, items = Game.Inventory.Items.Count;
		// The description is read before walking, because the treasure object is removed once it
		// is taken.
		string contents = treasure.Description;

		WalkTo(party, treasure.Position);
		string dialog = HostSession.Screen();
		Assert.Contains("Treasure", dialog);
		Assert.Contains(contents, dialog);
		HostSession.Do("click icons:ok", "frames 2");

		Assert.Equal(gold + Gold(contents), Game.World.Resources.Gold);
		// All non-blank lines of the description but one are counted as new inventory entries. A
		// description of three non-blank lines, for example, adds two.
		Assert.Equal(items + contents.Split('\n').Count(l => l.Trim().Length > 0) - 1, Game.Inventory.Items.Count);
		Assert.DoesNotContain(treasure, Game.World.Objects);
		Assert.Contains(Game.World.Resources.Gold.ToString(), HostSession.Screen());
	}

	[Fact]
	public void ACottagesQuestSendsThePartyToALairAndRewardsItOnItsReturn()
	{
		WorldParty party = NewGame(11);
		var cottage = Nearest<QuestWorldObject>(party);
		WalkTo(party, cottage.Position);
		// After arriving, the cottage tile is clicked again to open its dialog.
		ClickTile(cottage.Position);
		Assert.Contains("Monsters have moved in nearby. Will you clear them out?", HostSession.Screen());
		HostSession.Do("click icons:ok", "frames 200", "click icons:map", "frames 2");
		// The accepted quest is taken as the last one added to the quest list.
		var quest = (MultiStageQuest)QuestManager.Instance.Quests.Last();
		Assert.Contains(quest.Description + "\n", HostSession.Screen());
		Assert.StartsWith("Clear ", quest.Description);
		Assert.IsType<DungeonWorldObject>(Game.World.FindObject(quest.End));
		HostSession.Do("click icons:ok", "click 20 57", "frames 2");

		// The lair's mission done, as the dungeon reports it: the party goes back to the cottage for the reward.
		QuestManager.MissionComplete(quest.End);
		Assert.Equal(1, quest.CurrentStage);
		HostSession.Do("frames 200");
		ClickTile(cottage.Position);
		string reward = HostSession.Screen();
		Assert.Contains("Thank you! Please take this reward.", reward);
		int gold = Game.World.Resources.Gold;
		HostSession.Do("click icons:ok", "frames 2");

		Assert.Equal(gold + Gold(reward), Game.World.Resources.Gold);
		Assert.DoesNotContain(quest, QuestManager.Instance.Quests);
		// Once the reward is paid, the quest leaves the list and the cottage shows icon 1.
		Assert.Equal(1, cottage.Icon);
	}

	[Fact]
	public void AnOutpostWhoseLairIsClearedAndReportedTrustsTheRealmMoreAndItsEnemyLess()
	{
		WorldParty party = NewGame(11);
		var outpost = Game.World.Towns.OfType<CapturableTown>().First(t => t.EnemyTown != null);
		// Both alliance values are read before the quest, so the later checks can compare against
		// them.
		int alliance = outpost.Alliance, enemy = outpost.EnemyTown.Alliance;
		outpost.BeginInteraction(party); // as the outpost's icon beside the party does
		HostSession.Do("frames 2", "click icons:ok", "frames 2");
		// The outpost's quest is the last one in the list, and completing its End stands in for
		// clearing the lair.
		QuestManager.MissionComplete(QuestManager.Instance.Quests.Last().End);

		outpost.BeginInteraction(party);
		HostSession.Do("frames 2");
		Assert.Contains("You have our thanks.", HostSession.Screen());
		HostSession.Do("click icons:ok", "frames 2");
		Assert.True(outpost.Alliance > alliance);
		// The enemy town loses exactly what the outpost gained. For example, if the outpost goes
		// from 10 to 15, an enemy at 20 drops to 15.
		Assert.Equal(enemy - (outpost.Alliance - alliance), outpost.EnemyTown.Alliance);
	}

	[Fact]
	public void TheFirstWorldEventIsACallForHeroesWhoseMapCostsGoldThenAMerchantSellsACrystalForFame()
	{
		NewGame(11);
		// Turns are ended, up to ten, until a WorldEventUI appears.
		for (int turn = 0; turn < 10 && Object.FindObjectOfType<WorldEventUI>() == null; turn++)
			HostSession.Do("click icons:wait", "click 20 57", "frames 200");
		Assert.Contains("Travellers beg for help.", HostSession.Screen());
		int gold = Game.World.Resources.Gold;
		HostSession.Do("click Buy their treasure map (200 Gold)", "frames 1", "click Buy their treasure map (200 Gold)", "frames 2");
		Assert.Contains("They hand you a map.", HostSession.Screen());
		HostSession.Do("click icons:ok", "frames 200", "click icons:map", "frames 2");
		Assert.Contains("Treasure map", HostSession.Screen());
		HostSession.Do("click icons:ok", "click 20 57", "frames 2");
		Assert.Equal(gold - 200, Game.World.Resources.Gold);
		// After the map is bought, one of Call for Heroes' anti-conditions evaluates true.
		Assert.Contains(WorldEventType.FindType("Call for Heroes").AntiConditions, c => c.Evaluate());

		// The next event the turns draw: the merchant's crystal is paid in gold and brings fame.
		WorldEventType.CreateEvent(WorldEventType.FindType("Wandering Merchant"));
		int crystal = Game.World.Resources.Crystal, fame = Game.Fame;
		HostSession.Do("frames 2", "click Buy the crystal (300 Gold)", "frames 1", "click Buy the crystal (300 Gold)", "frames 2", "click icons:ok", "frames 2");
		// Gold is compared with the value read before the map, so 200 for the map plus 300 for the
		// crystal makes 500.
		Assert.Equal(gold - 500, Game.World.Resources.Gold);
		Assert.Equal(crystal + 1, Game.World.Resources.Crystal);
		// The crystal raises Crystal by one and Fame by ten.
		Assert.Equal(fame + 10, Game.Fame);
	}

	[Fact]
	public void AHeroLearnsATrainersSkillForItsCostAndTheTrainerIsLeftWithOk()
	{
		WorldParty party = NewGame(20);
		var trainer = Nearest<TrainerWorldObject>(party);
		WalkTo(party, trainer.Position);
		ClickTile(trainer.Position);
		Assert.Contains("Choose a skill to learn.", HostSession.Screen());
		int gold = Game.World.Resources.Gold;
		HostSession.Do("click Double Strike", "frames 1", "click Double Strike", "frames 2");
		Assert.Contains("Who will learn?", HostSession.Screen());
		// The click that answers "Who will learn?" gives the skill to the party's first active
		// member.
		HostSession.Do("click 20 20", "frames 2");
		Assert.Contains(party.Party.ActiveMembers.First().Skills, s => s.Name == "Double Strike");
		// Learning Double Strike costs 600 gold.
		Assert.Equal(gold - 600, Game.World.Resources.Gold);

		HostSession.Do("click icons:ok", "frames 2");
		string world = HostSession.Screen();
		Assert.DoesNotContain("Choose a skill to learn.", world);
		Assert.Contains("icons:wait", world);
		// Closing the trainer leaves the party selected on the world map.
		Assert.Equal(WorldUI.UIMode.PartySelected, WorldUI.Instance.Mode);
	}

	[Fact]
	public void AStepCostsItsTerrainsMovementPointsAndAPartyShortOfThemKeepsItsPathTillTheNextTurn()
	{
		WorldParty party = NewGame(11);
		World world = Game.World;
		Point start = party.Position;
		// The first neighbour that is not water gives a step the party can take.
		Point next = world.Terrain.Neighbours(start).First(p => world.Terrain[p] != (byte)TerrainType.Water);
		int cost = world.GetMovementCost(start, next);
		Assert.True(world.RoutePartyTo(party, next));

		// One point short of the step's cost. For example, a cost of 2 leaves 1 point, which is
		// not enough to move.
		party.MovementPoints = cost - 1;
		Assert.False(world.MoveParty(party));
		Assert.Equal(start, party.Position);
		// The failed step keeps both the party's position and its planned path.
		Assert.NotNull(party.Path);

		world.NextTurn();
		// NextTurn refills movement points to the maximum.
		Assert.Equal(party.MaxMovementPoints, party.MovementPoints);
		world.MoveParty(party);
		Assert.Equal(next, party.Position);
		Assert.Equal(party.MaxMovementPoints - cost, party.MovementPoints);
		// The step spends exactly its cost, and reaching the end of the route clears the path.
		Assert.Null(party.Path);
	}
}
