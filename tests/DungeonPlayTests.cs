using System.Collections.Generic;
using UnityEngine;
using Xunit;

[Collection("Host")]
public class DungeonPlayTests
{
	[Fact]
	public void ASprungTrapHurtsThePartyWhichThenMovesOnAndOpensTheMap()
	{
		var player = AdventureTests.EnterTheCave(29); // a spike trap just north of the entrance, in a cell with a door
		Point start = player.Position;
		HostSession.Do("key W", "frames 30");
		Assert.Contains("Trap Sprung, Ouch!", HostSession.Screen());
		Assert.Contains(player.GetComponent<PartyComponent>().Party.LivingMembers, c => c.Stats.HP < c.Stats.MaxHP);

		// S steps back onto the start cell, and M opens the map.
		HostSession.Do("key S", "frames 30", "key M", "frames 3");
		Assert.Equal(start, player.Position);
		Assert.Contains("mapicons:mapicon_0018", HostSession.Screen()); // the trap's cell: a wall and a door
	}

	[Fact]
	public void AMonsterToTheEastOfThePartyFacingEachOtherStartsABattle()
	{
		var player = AdventureTests.EnterTheCave(0); // facing east, the cell in front open
		Assert.Equal(GridDirection.East, player.Direction);
		// The monster goes one unit east and faces west, so it and the party face each other.
		Dungeon.Instance.SpawnMonsterGroup(player.transform.position + Vector3.right, GridTransform.DirectionToQuaternion(GridDirection.West), new List<int> { 1 });
		HostSession.Do("key Space", "frames 30");
		Assert.Equal(TurnManager.TurnModes.Battle, TurnManager.Instance.Mode);
		Assert.Matches(@"\(1\) : HP \d+/\d+", HostSession.Screen());
	}

	[Fact]
	public void ASummonTrapInADeadEndWithThePartyBehindSummonsTwoStepsAway()
	{
		var player = AdventureTests.EnterTheCave(10); // the entrance a dead end, open to the west only
		Vector3 entrance = player.transform.position;
		HostSession.Do("key W", "frames 30");
		// The trap is placed on the entrance only after the party has left it. Stepping back with
		// S lands on it.
		var trap = (Transform)Object.Instantiate(Resources.Load<Transform>("Dungeons/Prefabs/Summon Trap"), entrance, Quaternion.identity);
		trap.parent = Dungeon.Instance.transform;
		HostSession.Do("frames 1", "key S", "frames 30");
		Assert.Contains("Trap Sprung, Monsters!", HostSession.Screen());
	}

	[Fact]
	public void AMonsterAboveTheScaleBaseLevelGrowsItsDefenseFromItsOwnDefense()
	{
		// Game.Difficulty is shared, so the finally block puts the saved setting back for later
		// tests.
		var saved = Game.Difficulty;
		Game.Difficulty = new DifficultySetting { MonsterScaleBaseLevel = 8, MonsterLevelStatsScale = 0.5f, MonsterStatsScale = 2f };
		try
		{
			var goblin = Monster.CreateMonster(Resources.Load<MonsterClass>("Classes/Monsters/Goblin"));
			goblin.Level = 18; // ten levels over the base: each stat grows by five times itself, then doubles
			CreatureState stats = goblin.ApplyDifficultyToStats(new CreatureState { MaxHP = 10, Attack = 30, Defense = 5 });
			// Ten levels times 0.5 is 5. So 30 + 5×30 = 180, doubled to 360.
			Assert.Equal(360, stats.Attack);
			// Likewise 5 + 5×5 = 30, doubled to 60.
			Assert.Equal(60, stats.Defense);
		}
		finally { Game.Difficulty = saved; }
	}
}
