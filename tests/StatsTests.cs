/*
 * Checks that clearing cave dungeons raises the ClearCave Steam stat and that the Spelunker0
 * achievement unlocks on the tenth clear and not before.
 */
using Steamworks;
using UnityEngine;
using Xunit;

[Collection("Host")]
public class StatsTests
{
	[Fact]
	public void ClearedDungeonsCountOnSteamAndUnlockTheirAchievementAtItsThreshold()
	{
		HostSession.Start();
		HostSession.Do("frames 2");
		var cave = Resources.Load<DungeonStyle>("Dungeons/Styles/Cave");
		SteamUserStats.GetStat("ClearCave", out int before);
		// The stat may already hold clears from earlier runs, so the loop only adds enough to
		// reach 9. For example, a stored 4 means five calls.
		for (int i = before; i < 9; i++) Game.DungeonCleared(cave);
		// The frames let the game pass the new counts to Steam before they are read back.
		HostSession.Do("frames 2");
		Assert.True(SteamUserStats.GetStat("ClearCave", out int cleared));
		Assert.Equal(9, cleared);
		SteamUserStats.GetAchievement("Spelunker0", out bool achieved);
		Assert.False(achieved);

		Game.DungeonCleared(cave);
		HostSession.Do("frames 2");
		SteamUserStats.GetAchievement("Spelunker0", out achieved);
		Assert.True(achieved);
	}
}
