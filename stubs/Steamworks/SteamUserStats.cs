// Stand-in for Steamworks.SteamUserStats: the logged-on user's stats and achievements, kept in memory by SteamClientStandIn; every call fails without a client or before the current stats were received.
using System;
using System.Linq;

namespace Steamworks
{
    public static class SteamUserStats
    {
        /// <summary>Queues a UserStatsReceived_t (k_EResultOK) for the running app; on delivery the stored values become the current ones.</summary>
        public static bool RequestCurrentStats()
        {
            if (!SteamClientStandIn.Ready) return false;
            SteamClientStandIn.Queue(new UserStatsReceived_t
            {
                m_nGameID = SteamClientStandIn.GameId,
                m_eResult = EResult.k_EResultOK,
                m_steamIDUser = SteamClientStandIn.user
            }, () =>
            {
                SteamClientStandIn.statsReceived = true;
                Copy(SteamClientStandIn.storedStats, SteamClientStandIn.stats);
                Copy(SteamClientStandIn.storedAchievements, SteamClientStandIn.achievements);
            });
            return true;
        }

        public static bool GetStat(string pchName, out float pData)
        {
            pData = 0f;
            if (!SteamClientStandIn.StatsReady || pchName == null) return false;
            SteamClientStandIn.stats.TryGetValue(pchName, out pData);
            return true;
        }

        public static bool SetStat(string pchName, float fData)
        {
            if (!SteamClientStandIn.StatsReady || pchName == null) return false;
            SteamClientStandIn.stats[pchName] = fData;
            return true;
        }

        public static bool GetAchievement(string pchName, out bool pbAchieved)
        {
            pbAchieved = false;
            if (!SteamClientStandIn.StatsReady || pchName == null) return false;
            pbAchieved = SteamClientStandIn.achievements.ContainsKey(pchName);
            return true;
        }

        /// <summary>The unlock time is in seconds since 1970 (UTC), 0 while locked.</summary>
        public static bool GetAchievementAndUnlockTime(string pchName, out bool pbAchieved, out uint punUnlockTime)
        {
            punUnlockTime = 0;
            if (!GetAchievement(pchName, out pbAchieved)) return false;
            if (pbAchieved) punUnlockTime = SteamClientStandIn.achievements[pchName];
            return true;
        }

        public static bool SetAchievement(string pchName)
        {
            if (!SteamClientStandIn.StatsReady || pchName == null) return false;
            if (!SteamClientStandIn.achievements.ContainsKey(pchName))
                SteamClientStandIn.achievements[pchName] = (uint)DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            return true;
        }

        /// <summary>Uploads the current values: queues a UserAchievementStored_t per newly unlocked achievement, then a UserStatsStored_t.</summary>
        public static bool StoreStats()
        {
            if (!SteamClientStandIn.StatsReady) return false;
            foreach (var name in SteamClientStandIn.achievements.Keys.Where(n => !SteamClientStandIn.storedAchievements.ContainsKey(n)))
                SteamClientStandIn.Queue(new UserAchievementStored_t { m_nGameID = SteamClientStandIn.GameId, m_rgchAchievementName = name });
            Copy(SteamClientStandIn.stats, SteamClientStandIn.storedStats);
            Copy(SteamClientStandIn.achievements, SteamClientStandIn.storedAchievements);
            SteamClientStandIn.Queue(new UserStatsStored_t { m_nGameID = SteamClientStandIn.GameId, m_eResult = EResult.k_EResultOK });
            return true;
        }

        /// <summary>Clears the stats (and achievements if asked) and stores at once, as Steam does.</summary>
        public static bool ResetAllStats(bool bAchievementsToo)
        {
            if (!SteamClientStandIn.StatsReady) return false;
            SteamClientStandIn.stats.Clear();
            if (bAchievementsToo) SteamClientStandIn.achievements.Clear();
            return StoreStats();
        }

        static void Copy<T>(System.Collections.Generic.Dictionary<string, T> from, System.Collections.Generic.Dictionary<string, T> to)
        {
            to.Clear();
            foreach (var pair in from) to[pair.Key] = pair.Value;
        }
    }
}
