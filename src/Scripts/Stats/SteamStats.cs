/*
 * Keeps the player's Steam stats and achievements in step with local counters. Awake builds one
 * counter per Stat, OnEnable registers the Steamworks callbacks, and Update requests the current
 * stats until Steam accepts the request. Once OnUserStatsReceived has loaded Steam's values and
 * set m_bStatsValid, the static IncrementStat and UnlockAchievement entry points change local
 * state through the instance held in SteamManager.StatsAndAchievements and raise m_bStoreStats.
 * Update then pushes every counter with SetStat and commits with StoreStats, trying again next
 * frame while StoreStats returns false. CheckAchievements compares a changed counter with
 * m_StatAchievements to unlock tiers or report progress.
 */
using UnityEngine;
using Steamworks;
using System;

[RequireComponent(typeof(SteamManager))]
class SteamStats : MonoBehaviour
{
	// Our achievement list
    public enum Achievement : int
    {
        /// <summary>
        /// Each member's name, through ToString(), is also the achievement's API name in
        /// SteamUserStats calls, and its value indexes m_Achievements. Members must therefore keep
        /// contiguous values from 0, in the same order as that array's entries.
        /// </summary>
        VerminKiller = 0,
        ExpertVerminKiller = 1,
        MasterVerminKiller = 2,
        SlimeSquasher = 3,
        ExpertSlimeSquasher = 4,
        MasterSlimeSquasher = 5,
        BatBasher = 6,
        ExpertBatBasher = 7,
        MasterBatBasher = 8,
        ElementalEliminator = 9,
        ExpertElementalEliminator = 10,
        MasterElementalEliminator = 11,
        GhostBuster = 12,
        ExpertGhostBuster = 13,
        MasterGhostBuster = 14,
        SkeletonSmasher = 15,
        ExpertSkeletonSmasher = 16,
        MasterSkeletonSmasher = 17,
        KilledLich = 18,
        KilledFireLord = 19,
        KilledIceLord = 20,
        KilledEarthLord = 21,
        KilledAirLord = 22,
        KilledQueenSlime = 23,
        KilledMrWiggles = 24,
        KilledCrystalHeart = 25,
        Spelunker0 = 26,
        Spelunker1 = 27,
        Spelunker2 = 28,
        Dungeoneer0 = 29,
        Dungeoneer1 = 30,
        Dungeoneer2 = 31,
        Miner0 = 32,
        Miner1 = 33,
        Miner2 = 34,
        Crypt0 = 35,
        Crypt1 = 36,
        Crypt2 = 37,
        Labyrinth0 = 38,
        Labyrinth1 = 39,
        Labyrinth2 = 40,
        Tower0 = 41,
        Tower1 = 42,
        Tower2 = 43,
        Hunter0 = 44,
        Hunter1 = 45,
        Hunter2 = 46,
		TeamPlayer = 47,
		FirePillar = 48,
		WaterPillar = 49,
		AirPillar = 50,
		EarthPillar = 51,
		Forge = 52,
		TownOutpost = 53,
		TownFae = 54,
		TownArtificer = 55,
		TownLizard = 56,
		WinTiny = 57,
		WinSmall = 58,
		WinNormal = 59,
		WinLarge = 60,
		WinHuge = 61,
		WinEnormous = 62,
		PromoteGladiator = 63,
		PromoteSorceror = 64,
		PromoteWizard = 65,
		PromoteKnight = 66,
		PromoteAssassin = 67,
		PromoteAdventurer = 68,
		PromoteBishop = 69,
		PromoteMonk = 70,
		PromoteGolem = 71,
    };

    /// <summary>
    /// Member names double as Steam stat API names through Stat_t.Name. Each value indexes m_Stats,
    /// which Awake builds from Enum.GetValues in ascending value order, so values must stay
    /// contiguous from 0 for m_Stats[(int)stat] to reach the right counter.
    /// </summary>
    public enum Stat : int
    {
        KilledRat = 0,
        KilledSlime = 1,
        KilledBat = 2,
        KilledElemental = 3,
        KilledGhost = 4,
        KilledSkeleton = 5,
        ClearCave = 6,
        ClearCrypt = 7,
        ClearDungeon = 8,
        ClearMine = 9,
        ClearLabyrinth = 10,
        ClearTower = 11,
        ClearMonster = 12,
    };

	// Our GameID
	private CGameID m_GameID;

	// Did we get the stats from Steam?
	private bool m_bRequestedStats;
	/// <summary>
	/// m_bRequestedStats means a request was accepted; m_bStatsValid means a successful reply
	/// arrived. Until it is set, Update stores nothing and CheckAchievements returns at once;
	/// OnEnable clears both flags again.
	/// </summary>
	private bool m_bStatsValid;

	// Should we store stats this frame?
	private bool m_bStoreStats;

    // An array to track our registered achievements
    private Achievement_t[] m_Achievements = new Achievement_t[] 
    {
        new Achievement_t(Achievement.VerminKiller, "Vermin Killer", "You've destroyed many rats"),
        new Achievement_t(Achievement.ExpertVerminKiller, "Expert Vermin Killer", "You're an expert at killing vermin"),
        new Achievement_t(Achievement.MasterVerminKiller, "Master Vermin Killer", "You've mastered the art of killing vermin"),
        new Achievement_t(Achievement.SlimeSquasher, "Slime Squasher", "Slimes have been squashed"),
        new Achievement_t(Achievement.ExpertSlimeSquasher, "Expert Slime Squasher", "Many Slimes have been squashed"),
        new Achievement_t(Achievement.MasterSlimeSquasher, "Master Slime Squasher", "Slimes fear your squishing powers now"),
        new Achievement_t(Achievement.BatBasher, "Bat Basher", "Bats have been bashed"),
        new Achievement_t(Achievement.ExpertBatBasher, "Expert Bat Basher", "Bats have been bashed expertly"),
        new Achievement_t(Achievement.MasterBatBasher, "Master Bat Basher", "So many bats bashed.  Poor bats..."),
        new Achievement_t(Achievement.ElementalEliminator, "Elemental Eliminator", "Elementary Elemental elimination"),
        new Achievement_t(Achievement.ExpertElementalEliminator, "Expert Elemental Eliminator", "Earned expertise eliminating Elementals"),
        new Achievement_t(Achievement.MasterElementalEliminator, "Master Elemental Eliminator", "Mastered the elimination of elementals"),
        new Achievement_t(Achievement.GhostBuster, "Ghost Buster", "Ghost Buster!"),
        new Achievement_t(Achievement.ExpertGhostBuster, "Expert Ghost Buster", "You're some kind of Ghost Smasher!"),
        new Achievement_t(Achievement.MasterGhostBuster, "Master Ghost Buster", "Who you gonna call? You!"),
        new Achievement_t(Achievement.SkeletonSmasher, "Skeleton Smasher", "Smash them bones"),
        new Achievement_t(Achievement.ExpertSkeletonSmasher, "Expert Skeleton Smasher", "Smash, Smash, Smash!"),
        new Achievement_t(Achievement.MasterSkeletonSmasher, "Master Skeleton Smasher", "Bones to Dust"),
        new Achievement_t(Achievement.KilledLich, "Lich Killer", "Ashes to ashes, dust to dust"),
        new Achievement_t(Achievement.KilledFireLord, "Flame Extinguisher", "Destroy the Lord of Fire"),
        new Achievement_t(Achievement.KilledIceLord, "Ice Melter", "Destroy the Lord of Ice" ),
        new Achievement_t(Achievement.KilledEarthLord, "Stone Breaker", "Destroy the Lord of Earth"),
        new Achievement_t(Achievement.KilledAirLord, "Airy Ambitions", "Destroy the Lord of Air"),
        new Achievement_t(Achievement.KilledQueenSlime, "Queen of the Slimes", "Destroy the Queen Slime"),
        new Achievement_t(Achievement.KilledMrWiggles, "Rats!", "Defeat Mr. Wiggles"),
        new Achievement_t(Achievement.KilledCrystalHeart, "Heart of the Matter", "Purify the Crystal Heart"),
		new Achievement_t(Achievement.Spelunker0, String.Empty, String.Empty),
		new Achievement_t(Achievement.Spelunker1, String.Empty, String.Empty),
		new Achievement_t(Achievement.Spelunker2, String.Empty, String.Empty),
		new Achievement_t(Achievement.Dungeoneer0, String.Empty, String.Empty),
		new Achievement_t(Achievement.Dungeoneer1, String.Empty, String.Empty),
		new Achievement_t(Achievement.Dungeoneer2, String.Empty, String.Empty),
		new Achievement_t(Achievement.Miner0, String.Empty, String.Empty),
		new Achievement_t(Achievement.Miner1, String.Empty, String.Empty),
		new Achievement_t(Achievement.Miner2, String.Empty, String.Empty),
		new Achievement_t(Achievement.Crypt0, String.Empty, String.Empty),
		new Achievement_t(Achievement.Crypt1, String.Empty, String.Empty),
		new Achievement_t(Achievement.Crypt2, String.Empty, String.Empty),
		new Achievement_t(Achievement.Labyrinth0, String.Empty, String.Empty),
		new Achievement_t(Achievement.Labyrinth1, String.Empty, String.Empty),
		new Achievement_t(Achievement.Labyrinth2, String.Empty, String.Empty),
		new Achievement_t(Achievement.Tower0, String.Empty, String.Empty),
		new Achievement_t(Achievement.Tower1, String.Empty, String.Empty),
		new Achievement_t(Achievement.Tower2, String.Empty, String.Empty),
		new Achievement_t(Achievement.Hunter0, String.Empty, String.Empty),
		new Achievement_t(Achievement.Hunter1, String.Empty, String.Empty),
		new Achievement_t(Achievement.Hunter2, String.Empty, String.Empty),
		new Achievement_t(Achievement.TeamPlayer, String.Empty, String.Empty),
		new Achievement_t(Achievement.FirePillar, String.Empty, String.Empty),
		new Achievement_t(Achievement.WaterPillar, String.Empty, String.Empty),
		new Achievement_t(Achievement.AirPillar, String.Empty, String.Empty),
		new Achievement_t(Achievement.EarthPillar, String.Empty, String.Empty),
		new Achievement_t(Achievement.Forge, String.Empty, String.Empty),
		new Achievement_t(Achievement.TownOutpost, String.Empty, String.Empty),
		new Achievement_t(Achievement.TownFae, String.Empty, String.Empty),
		new Achievement_t(Achievement.TownArtificer, String.Empty, String.Empty),
		new Achievement_t(Achievement.TownLizard, String.Empty, String.Empty),
		new Achievement_t(Achievement.WinTiny, String.Empty, String.Empty),
		new Achievement_t(Achievement.WinSmall, String.Empty, String.Empty),
		new Achievement_t(Achievement.WinNormal, String.Empty, String.Empty),
		new Achievement_t(Achievement.WinLarge, String.Empty, String.Empty),
		new Achievement_t(Achievement.WinHuge, String.Empty, String.Empty),
		new Achievement_t(Achievement.WinEnormous, String.Empty, String.Empty),
		new Achievement_t(Achievement.PromoteGladiator, String.Empty, String.Empty),
		new Achievement_t(Achievement.PromoteSorceror, String.Empty, String.Empty),
		new Achievement_t(Achievement.PromoteWizard, String.Empty, String.Empty),
		new Achievement_t(Achievement.PromoteKnight, String.Empty, String.Empty),
		new Achievement_t(Achievement.PromoteAssassin, String.Empty, String.Empty),
		new Achievement_t(Achievement.PromoteAdventurer, String.Empty, String.Empty),
		new Achievement_t(Achievement.PromoteBishop, String.Empty, String.Empty),
		new Achievement_t(Achievement.PromoteMonk, String.Empty, String.Empty),
		new Achievement_t(Achievement.PromoteGolem, String.Empty, String.Empty),
    };

    /// <summary>
    /// Each entry ties an achievement tier to the stat that drives it. The tier unlocks when the
    /// stat reaches Value and reports progress while the stat is above MinValue. Tiers chain, each
    /// MinValue equalling the previous Value, for example rats 0–25, 25–100, 100–250.
    /// CheckAchievements scans all entries rather than indexing them.
    /// </summary>
    private StatAchievement_t[] m_StatAchievements = new StatAchievement_t[] 
    {
        new StatAchievement_t(Achievement.VerminKiller, Stat.KilledRat, 0, 25),
        new StatAchievement_t(Achievement.ExpertVerminKiller, Stat.KilledRat, 25, 100),
        new StatAchievement_t(Achievement.MasterVerminKiller, Stat.KilledRat, 100, 250),
        new StatAchievement_t(Achievement.SlimeSquasher, Stat.KilledSlime, 0, 25),
        new StatAchievement_t(Achievement.ExpertSlimeSquasher, Stat.KilledSlime, 25, 100),
        new StatAchievement_t(Achievement.MasterSlimeSquasher, Stat.KilledSlime, 100, 250),
        new StatAchievement_t(Achievement.BatBasher, Stat.KilledBat, 0, 25),
        new StatAchievement_t(Achievement.ExpertBatBasher, Stat.KilledBat, 25, 100),
        new StatAchievement_t(Achievement.MasterBatBasher, Stat.KilledBat, 100, 250),
        new StatAchievement_t(Achievement.ElementalEliminator, Stat.KilledElemental, 0, 25),
        new StatAchievement_t(Achievement.ExpertElementalEliminator, Stat.KilledElemental, 25, 100),
        new StatAchievement_t(Achievement.MasterElementalEliminator, Stat.KilledElemental, 100, 250),
        new StatAchievement_t(Achievement.GhostBuster, Stat.KilledGhost, 0, 25),
        new StatAchievement_t(Achievement.ExpertGhostBuster, Stat.KilledGhost, 25, 100),
        new StatAchievement_t(Achievement.MasterGhostBuster, Stat.KilledGhost, 100, 250),
        new StatAchievement_t(Achievement.SkeletonSmasher, Stat.KilledSkeleton, 0, 25),
        new StatAchievement_t(Achievement.ExpertSkeletonSmasher, Stat.KilledSkeleton, 25, 100),
        new StatAchievement_t(Achievement.MasterSkeletonSmasher, Stat.KilledSkeleton, 100, 250),
		new StatAchievement_t(Achievement.Spelunker0, Stat.ClearCave, 0, 10),
		new StatAchievement_t(Achievement.Spelunker1, Stat.ClearCave, 10, 30),
		new StatAchievement_t(Achievement.Spelunker2, Stat.ClearCave, 30, 100),
		new StatAchievement_t(Achievement.Dungeoneer0, Stat.ClearDungeon, 0, 10),
		new StatAchievement_t(Achievement.Dungeoneer1, Stat.ClearDungeon, 10, 30),
		new StatAchievement_t(Achievement.Dungeoneer2, Stat.ClearDungeon, 30, 100),
		new StatAchievement_t(Achievement.Miner0, Stat.ClearMine, 0, 10),
		new StatAchievement_t(Achievement.Miner1, Stat.ClearMine, 10, 30),
		new StatAchievement_t(Achievement.Miner2, Stat.ClearMine, 30, 100),
		new StatAchievement_t(Achievement.Crypt0, Stat.ClearCrypt, 0, 10),
		new StatAchievement_t(Achievement.Crypt1, Stat.ClearCrypt, 10, 30),
		new StatAchievement_t(Achievement.Crypt2, Stat.ClearCrypt, 30, 100),
		new StatAchievement_t(Achievement.Labyrinth0, Stat.ClearLabyrinth, 0, 10),
		new StatAchievement_t(Achievement.Labyrinth1, Stat.ClearLabyrinth, 10, 30),
		new StatAchievement_t(Achievement.Labyrinth2, Stat.ClearLabyrinth, 30, 100),
		new StatAchievement_t(Achievement.Tower0, Stat.ClearTower, 0, 10),
		new StatAchievement_t(Achievement.Tower1, Stat.ClearTower, 10, 30),
		new StatAchievement_t(Achievement.Tower2, Stat.ClearTower, 30, 100),
		new StatAchievement_t(Achievement.Hunter0, Stat.ClearMonster, 0, 25),
		new StatAchievement_t(Achievement.Hunter1, Stat.ClearMonster, 25, 50),
		new StatAchievement_t(Achievement.Hunter2, Stat.ClearMonster, 50, 150),
    };

	// Our current statistics
    private Stat_t[] m_Stats;

    // Persisted Callback Ids
    protected Callback<UserStatsReceived_t> m_UserStatsReceived;
    protected Callback<UserStatsStored_t> m_UserStatsStored;
    protected Callback<UserAchievementStored_t> m_UserAchievementStored;

	/// <summary>
	/// One stat-driven tier. MinValue is an exclusive lower bound for progress reports (compared
	/// with &gt;) and Value the unlocking threshold (compared with &gt;=), both against the
	/// matching Stat_t.Value.
	/// </summary>
	private class StatAchievement_t
	{
		public Achievement Achievement;
        public Stat Stat;
		public int MinValue;
        public int Value;

		public StatAchievement_t(Achievement ach, Stat stat, int minValue, int value)
        {
			this.Achievement = ach;
			this.Stat = stat;
			MinValue = minValue;
            Value = value;
		}
    }

    /// <summary>
    /// Local counter for one Stat. Value starts at 0 and is replaced by Steam's stored value in
    /// OnUserStatsReceived. Name is the enum member name passed to SetStat and GetStat.
    /// </summary>
    private class Stat_t
    {
        public Stat ID;
        public int Value;

        public Stat_t(Stat id)
        {
            ID = id;
            Value = 0;
        }

        public string Name { get { return ID.ToString(); } }
    }

    /// <summary>
    /// Local mirror of one achievement. OnUserStatsReceived overwrites m_bAchieved and, when Steam
    /// knows the API name, the display name and description.
    /// </summary>
    private class Achievement_t
    {
        public Achievement m_eAchievementID;
        public string m_strName;
        public string m_strDescription;
        /// <summary>
        /// Checked by CheckAchievements so an earned tier is neither unlocked nor progress-reported
        /// again. Set by UnlockAchievement or loaded from GetAchievement.
        /// </summary>
        public bool m_bAchieved;
        /// <summary>
        /// Creates an Achievement. You must also mirror the data provided here in https://partner.steamgames.com/apps/achievements/yourappid
        /// </summary>
        /// <param name="achievementID">The "API Name Progress Stat" used to uniquely identify the achievement.</param>
        /// <param name="name">The "Display Name" that will be shown to players in game and on the Steam Community.</param>
        /// <param name="desc">The "Description" that will be shown to players in game and on the Steam Community.</param>
        public Achievement_t(Achievement achievementID, string name, string desc)
        {
            m_eAchievementID = achievementID;
            m_strName = name;
            m_strDescription = desc;
            m_bAchieved = false;
        }
    }

	/// <summary>
	/// Unity runs Awake before OnEnable, so m_Stats exists before any Steam callback can fill it.
	/// The array holds one Stat_t per Stat value in ascending order, which is what makes
	/// m_Stats[(int)stat] valid.
	/// </summary>
	void Awake() 
    {
		var stats = (SteamStats.Stat[]) Enum.GetValues( typeof(SteamStats.Stat) ) ;
		m_Stats = Array.ConvertAll( stats, delegate(SteamStats.Stat s) { return new Stat_t(s); } );
	}
	/// <summary>
	/// If Steam did not initialise, this returns with no callbacks registered and m_bStatsValid
	/// false, so the component stays inert. Otherwise it caches the app id used to filter
	/// callbacks, registers the three handlers and clears both flags. That makes the next Update
	/// request stats afresh, including after the component is re-enabled.
	/// </summary>
	private void OnEnable()
    {
		if (!SteamManager.Initialized)
			return;
		// Cache the GameID for use in the Callbacks
		m_GameID = new CGameID(SteamUtils.GetAppID());
		m_UserStatsReceived = Callback<UserStatsReceived_t>.Create(OnUserStatsReceived);
		m_UserStatsStored = Callback<UserStatsStored_t>.Create(OnUserStatsStored);
		m_UserAchievementStored = Callback<UserAchievementStored_t>.Create(OnAchievementStored);

		// Load stats from Steam
		m_bRequestedStats = false;
        m_bStatsValid = false;
    }

    // Update is called once per frame
    void Update()
    {
		if (!SteamManager.Initialized)
			return;
		// Asks again every frame until RequestCurrentStats returns true. The answer arrives later
		// through OnUserStatsReceived, not in this call.
		if (!m_bRequestedStats)
        {
            // Is Steam Loaded? if no, can't get stats, done
            if (!SteamManager.Initialized)
            {
                m_bRequestedStats = true;
                return;
            }
            
            // If yes, request our stats
            bool bSuccess = SteamUserStats.RequestCurrentStats();

            // This function should only return false if we weren't logged in, and we already checked that.
            // But handle it being false again anyway, just ask again later.
            m_bRequestedStats = bSuccess;
        }

		// SetStat is only called below this check, so local zero counters are not written over
		// stored stats before Steam's values have replaced them.
		if (!m_bStatsValid)
			return;

		if (m_bStoreStats)
        {
            Debug.Log("Storing Stats");
            // Every counter is pushed, not only the changed ones. SetStat only stages values;
            // StoreStats below commits them and later triggers OnUserStatsStored.
            foreach( var stat in m_Stats )
            {
                SteamUserStats.SetStat(stat.Name, stat.Value);
            }

			// If success, don't store again next frame.  Otherwise, we'll try to store on the next frame
            bool bSuccess = SteamUserStats.StoreStats();
            m_bStoreStats = !bSuccess;
        }

	}

    /// <summary>
    /// Called right after changedStat's counter is incremented. For each unachieved tier driven by
    /// that stat, it unlocks the tier once the counter reaches Value; otherwise, if the counter is
    /// above MinValue, it reports progress at every fifth of Value. Example for ExpertVerminKiller
    /// (25, 100): increment is 20, so counts 40, 60 and 80 report progress and 100 unlocks. For
    /// VerminKiller (0, 25) the increment is 5, so 5, 10, 15 and 20 report. Higher tiers stay
    /// silent until their MinValue is passed.
    /// </summary>
    private void CheckAchievements(Stat changedStat)
    {
        if( !m_bStatsValid )
            return;

        foreach( StatAchievement_t stat in m_StatAchievements )
        {
            int index = (int) stat.Stat;
            int ach = (int) stat.Achievement;
            if( stat.Stat == changedStat && !m_Achievements[ ach ].m_bAchieved )
            {
                if( m_Stats[ index ].Value >= stat.Value )
                {
                    UnlockAchievement( m_Achievements[ ach ] );
                }
                else if (m_Stats[index].Value > stat.MinValue)
                {
                   int value = m_Stats[ index ].Value;
                    int increment = stat.Value / 5;
                    if ((value % increment) == 0)
                    {
                        Debug.LogWarning("PROGRESS " + value + " / " + stat.Value + " (" + increment + ")");
                        // Steam shows the progress as current over maximum. Neither m_bAchieved
                        // nor the stat is changed here.
                        SteamUserStats.IndicateAchievementProgress(stat.Achievement.ToString(), (uint)(m_Stats[index].Value), (uint)stat.Value);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Marks the achievement locally first so CheckAchievements skips it afterwards, then stages it
    /// with SetAchievement. It is committed only when Update next calls StoreStats, which
    /// m_bStoreStats requests.
    /// </summary>
    private void UnlockAchievement(Achievement_t achievement)
    {
        Debug.Log("Achievement Unlocked: " + achievement.m_eAchievementID.ToString());
        achievement.m_bAchieved = true;

        // mark it down
        SteamUserStats.SetAchievement(achievement.m_eAchievementID.ToString());

        // Store stats end of frame
        m_bStoreStats = true;
	}

	//-----------------------------------------------------------------------------
	// Purpose: We have stats data from Steam. It is authoritative, so update
	//			our data with those results now.
	//-----------------------------------------------------------------------------
	private void OnUserStatsReceived(UserStatsReceived_t pCallback)
    {
		// Handles both Steam's reply to RequestCurrentStats and the synthetic reply that
		// OnUserStatsStored builds after a rejected store. On success it marks stats valid, reads
		// every achievement's unlocked flag and display texts, and replaces each local counter
		// with Steam's value. On any other result nothing is loaded. m_bRequestedStats stays true,
		// so Update does not request again until OnEnable resets it.
		if (!SteamManager.Initialized)
			return;

        // we may get callbacks for other games' stats arriving, ignore them
        if ((ulong)m_GameID == pCallback.m_nGameID)
        {
            if (EResult.k_EResultOK == pCallback.m_eResult)
            {
                Debug.Log("Received stats and achievements from Steam\n");

                m_bStatsValid = true;

                // load achievements
                foreach (var ach in m_Achievements)
                {
                    // The out argument writes straight into ach.m_bAchieved. ret tells whether
                    // Steam recognises the API name; if it does not, the previous texts are kept.
                    bool ret = SteamUserStats.GetAchievement(ach.m_eAchievementID.ToString(), out ach.m_bAchieved);
                    if (ret)
                    {
                        ach.m_strName = SteamUserStats.GetAchievementDisplayAttribute(ach.m_eAchievementID.ToString(), "name");
                        ach.m_strDescription = SteamUserStats.GetAchievementDisplayAttribute(ach.m_eAchievementID.ToString(), "desc");
                    }
                    else
                    {
                        Debug.LogWarning("SteamUserStats.GetAchievement failed for Achievement " + ach.m_eAchievementID + "\nIs it registered in the Steam Partner site?");
                    }
                }

                //load stats
                foreach (var stat in m_Stats)
                {
                    // Replaces the local count outright, including increments made before this
                    // reply arrived.
                    SteamUserStats.GetStat(stat.Name, out stat.Value);
                }
            }
            else
            {
                Debug.Log("RequestStats - failed, " + pCallback.m_eResult);
            }
        }
	}

    //-----------------------------------------------------------------------------
    // Purpose: Our stats data was stored!
    //-----------------------------------------------------------------------------
    private void OnUserStatsStored(UserStatsStored_t pCallback)
    {
        // we may get callbacks for other games' stats arriving, ignore them
        if ((ulong)m_GameID == pCallback.m_nGameID)
        {
            // Only k_EResultInvalidParam leads to a reload. Steam has reverted the offending
            // values, so a synthetic OK callback is fed to OnUserStatsReceived to read
            // achievements and stats again. Other results are only logged.
            if (EResult.k_EResultOK == pCallback.m_eResult)
            {
                Debug.Log("StoreStats - success");
            }
            else if (EResult.k_EResultInvalidParam == pCallback.m_eResult)
            {
                Debug.Log("StoreStats - some failed to validate");
                // One or more stats we set broke a constraint. They've been reverted, 
                // and we should re-iterate the values now to keep in sync.
                UserStatsReceived_t callback = new UserStatsReceived_t();
                callback.m_eResult = EResult.k_EResultOK;
                callback.m_nGameID = (ulong)m_GameID;
                OnUserStatsReceived(callback);
            }
            else
            {
                Debug.Log("StoreStats - failed, " + pCallback.m_eResult);
            }
        }
    }

    //-----------------------------------------------------------------------------
    // Purpose: An achievement was stored
    //-----------------------------------------------------------------------------
    private void OnAchievementStored(UserAchievementStored_t pCallback)
    {
        // we may get callbacks for other games' stats arriving, ignore them
        if ((ulong)m_GameID == pCallback.m_nGameID)
        {
            // Steam reports a full unlock with m_nMaxProgress 0. A progress notification carries
            // the current and maximum values passed to IndicateAchievementProgress.
            if (0 == pCallback.m_nMaxProgress)
            {
                Debug.Log("Achievement '" + pCallback.m_rgchAchievementName + "' unlocked!");
            }
            else
            {
                Debug.Log("Achievement '" + pCallback.m_rgchAchievementName + "' progress callback, (" + pCallback.m_nCurProgress + "," + pCallback.m_nMaxProgress + ")");
            }
        }
    }

    /// <summary>
    /// Static, so it works on the instance from SteamManager.StatsAndAchievements rather than this;
    /// callers must already have checked that the instance is not null. The counter rises by one, a
    /// store is requested for the next Update with valid stats, and the stat's tiers are checked
    /// against the new value.
    /// </summary>
    private static void IncrementStat( Stat_t stat )
    {
        stat.Value++;
        SteamManager.StatsAndAchievements.m_bStoreStats = true;
        SteamManager.StatsAndAchievements.CheckAchievements( stat.ID );
    }

    /// <summary>
    /// Does nothing when no instance is registered. The cast relies on m_Stats being ordered by
    /// enum value, as Awake builds it.
    /// </summary>
    public static void IncrementStat( Stat stat )
    {
        if( null != SteamManager.StatsAndAchievements )
        {
            IncrementStat( SteamManager.StatsAndAchievements.m_Stats[ (int) stat ] );
        }
    }

    /// <summary>
    /// Lets callers name a stat by its enum member name. A string that does not parse to a Stat is
    /// ignored.
    /// </summary>
    public static void IncrementStat( string statName )
    {
        Stat stat;
        if( Enum.TryParse( statName, out stat ) )
        {
            IncrementStat( stat );
        }
    }

	/// <summary>
	/// Can unlock any achievement, including those with no entry in m_StatAchievements, by indexing
	/// m_Achievements with the enum value. Unlike CheckAchievements it does not look at m_bAchieved
	/// or m_bStatsValid, so each call stages the achievement and requests a store again.
	/// </summary>
	public static void UnlockAchievement( Achievement ach )
	{
		if( null != SteamManager.StatsAndAchievements )
		{
			SteamManager.StatsAndAchievements.UnlockAchievement( SteamManager.StatsAndAchievements.m_Achievements[ (int) ach ] );
		}
	}
}
