// Stand-in for the Steam client API (Steamworks.NET): user stats and achievements kept in memory.
using System.Collections.Generic;

namespace Steamworks
{
    public static class SteamUserStats
    {
        static readonly Dictionary<string, int> s_stats = new Dictionary<string, int>();
        static readonly Dictionary<string, bool> s_achievements = new Dictionary<string, bool>();
        static readonly List<string> s_unlockedSinceStore = new List<string>();

        static ulong GameID => (ulong)new CGameID(SteamUtils.GetAppID());

        // Posts UserStatsReceived_t (OK) for the next SteamAPI.RunCallbacks.
        public static bool RequestCurrentStats()
        {
            SteamAPI.Post(new UserStatsReceived_t { m_nGameID = GameID, m_eResult = EResult.k_EResultOK });
            return true;
        }

        // Posts UserAchievementStored_t for each achievement unlocked since the last store, then UserStatsStored_t (OK).
        public static bool StoreStats()
        {
            lock (s_stats)
            {
                foreach (string name in s_unlockedSinceStore)
                    SteamAPI.Post(new UserAchievementStored_t { m_nGameID = GameID, m_rgchAchievementName = name });
                s_unlockedSinceStore.Clear();
            }
            SteamAPI.Post(new UserStatsStored_t { m_nGameID = GameID, m_eResult = EResult.k_EResultOK });
            return true;
        }

        // False for a stat that was never set.
        public static bool GetStat(string pchName, out int pData)
        {
            lock (s_stats) return s_stats.TryGetValue(pchName, out pData);
        }

        public static bool SetStat(string pchName, int nData)
        {
            lock (s_stats) s_stats[pchName] = nData;
            return true;
        }

        public static bool GetAchievement(string pchName, out bool pbAchieved)
        {
            lock (s_stats) s_achievements.TryGetValue(pchName, out pbAchieved);
            return true;
        }

        public static bool SetAchievement(string pchName)
        {
            lock (s_stats)
            {
                if (!s_achievements.TryGetValue(pchName, out bool had) || !had) s_unlockedSinceStore.Add(pchName);
                s_achievements[pchName] = true;
            }
            return true;
        }

        // "name" and "desc" give the achievement's id, as no display text is known here.
        public static string GetAchievementDisplayAttribute(string pchName, string pchKey)
        {
            if (pchKey == "name" || pchKey == "desc") return pchName;
            if (pchKey == "hidden") return "0";
            return "";
        }

        // Posts UserAchievementStored_t with the progress; false if the achievement is already unlocked.
        public static bool IndicateAchievementProgress(string pchName, uint nCurProgress, uint nMaxProgress)
        {
            lock (s_stats)
                if (s_achievements.TryGetValue(pchName, out bool achieved) && achieved) return false;
            SteamAPI.Post(new UserAchievementStored_t
            {
                m_nGameID = GameID, m_rgchAchievementName = pchName,
                m_nCurProgress = nCurProgress, m_nMaxProgress = nMaxProgress
            });
            return true;
        }
    }

    public static class SteamUtils
    {
        // 480 is Valve's public test app.
        public static AppId_t GetAppID() => new AppId_t(480);
    }
}
