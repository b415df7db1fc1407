// Stand-in for the Steam client behind Steamworks.NET: not running unless a test or the host logs a user on; then it keeps that user's stats and achievements in memory and queues the callbacks that SteamAPI.RunCallbacks delivers.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Steamworks
{
    /// <summary>
    /// The only switch of the Steam stand-in. By default no Steam client runs: SteamAPI.Init answers false and every
    /// call answers as Steam does without a client. LogOn starts a client with one logged-on user playing one app;
    /// LogOff ends it and forgets everything (stats, achievements, registered and queued callbacks).
    /// There is no stats schema: any name is a stat (starting at 0) or an achievement (starting locked).
    /// Nothing about licences or ownership is answered here.
    /// </summary>
    public static class SteamClientStandIn
    {
        internal static bool running, apiInitialized, statsReceived;
        internal static CSteamID user;
        internal static AppId_t app;
        internal static SteamAPIWarningMessageHook_t warningHook;

        // "Local" is what SetStat/SetAchievement change; "stored" is what StoreStats uploaded and RequestCurrentStats reloads.
        internal static readonly Dictionary<string, float> stats = new Dictionary<string, float>(), storedStats = new Dictionary<string, float>();
        internal static readonly Dictionary<string, uint> achievements = new Dictionary<string, uint>(), storedAchievements = new Dictionary<string, uint>();

        internal static readonly List<object> callbacks = new List<object>();
        static readonly List<Action> queued = new List<Action>();

        public static bool IsLoggedOn => running;

        /// <summary>Starts a Steam client with this user logged on, running the app with this id (what SteamUtils.GetAppID answers).</summary>
        public static void LogOn(ulong steamId, uint appId)
        {
            LogOff();
            running = true;
            user = new CSteamID(steamId);
            app = new AppId_t(appId);
        }

        /// <summary>Stops the client: SteamAPI answers as without Steam again, and all state is forgotten.</summary>
        public static void LogOff()
        {
            running = apiInitialized = statsReceived = false;
            user = default;
            app = default;
            warningHook = null;
            stats.Clear(); storedStats.Clear(); achievements.Clear(); storedAchievements.Clear();
            callbacks.Clear();
            queued.Clear();
        }

        internal static bool Ready => running && apiInitialized;
        internal static bool StatsReady => Ready && statsReceived;
        internal static ulong GameId => (ulong)new CGameID(app);

        internal static void Queue<T>(T payload, Action before = null) where T : struct
        {
            queued.Add(() =>
            {
                before?.Invoke();
                foreach (var callback in callbacks.OfType<Callback<T>>().ToArray())
                {
                    try
                    {
                        callback.Dispatch(payload);
                    }
                    catch (Exception exception)
                    {
                        Debug.LogException(exception);
                    }
                }
            });
        }

        internal static void RunQueued()
        {
            var due = queued.ToArray();
            queued.Clear();
            foreach (var action in due) action();
        }

        internal static void ClearQueue() => queued.Clear();
    }
}
