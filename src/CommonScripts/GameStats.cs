/*
 * Persists a set of lifetime play counters through Unity PlayerPrefs. Write stores play time split
 * into hours, minutes and seconds plus one integer per counter, and sets a "Stats" flag key. Read
 * only loads values once that flag exists, so on a fresh install every field keeps its current
 * value.
 */
using System;
using UnityEngine;

public class GameStats {
	public double TimePlayed;
	public int HeroesRecruited;
	public int HeroesKilled;
	public int QuestsCompleted;
	public int TreasureFound;
	public int MonstersKilled;

	public void Read() {
		// Without the "Stats" flag nothing is read, so stats that were never written leave the
		// fields unchanged.
		if (PlayerPrefs.HasKey("Stats")) {
			// Rebuilds total seconds from the three stored parts, for example 25 h, 1 min, 1 s
			// gives 90061.
			this.TimePlayed = new TimeSpan(PlayerPrefs.GetInt("HoursPlayed"), PlayerPrefs.GetInt("MinutesPlayed"), PlayerPrefs.GetInt("SecondsPlayed")).TotalSeconds;
			this.HeroesRecruited = PlayerPrefs.GetInt("NumHeroesRecruited");
			this.HeroesKilled = PlayerPrefs.GetInt("NumHeroDeaths");
			this.QuestsCompleted = PlayerPrefs.GetInt("NumQuestsCompleted");
			this.TreasureFound = PlayerPrefs.GetInt("NumTreasuresFound");
			this.MonstersKilled = PlayerPrefs.GetInt("NumMonstersKilled");
		}
	}
	public void Write() {
		PlayerPrefs.SetInt("Stats", 1);
		var time = TimeSpan.FromSeconds(TimePlayed);
		// (int)TotalHours keeps hours past 24, so 90061.5 s stores 25, 1 and 1, and the half
		// second is dropped.
		PlayerPrefs.SetInt("HoursPlayed", (int)time.TotalHours);
		PlayerPrefs.SetInt("MinutesPlayed", time.Minutes);
		PlayerPrefs.SetInt("SecondsPlayed", time.Seconds);
		PlayerPrefs.SetInt("NumHeroesRecruited", HeroesRecruited);
		PlayerPrefs.SetInt("NumHeroDeaths", HeroesKilled);
		PlayerPrefs.SetInt("NumQuestsCompleted", QuestsCompleted);
		PlayerPrefs.SetInt("NumTreasuresFound", TreasureFound);
		PlayerPrefs.SetInt("NumMonstersKilled", MonstersKilled);
	}
}
