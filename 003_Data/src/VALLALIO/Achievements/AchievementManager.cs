/*
 * Singleton that connects the achievement system to Steam user stats. Initialize first requests
 * the current stats from Steam and waits for the reply. It then builds a fresh system with a
 * Steam-backed repository, creates an entity for every configured record and initializes each
 * updater. After that, each completed game save runs Store, which lets the updaters write their
 * values, pushes every entity to Steam and asks Steam to persist them. ResetAll removes that
 * listener, resets the Steam stats and clears the system.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Rennotra.Achievements;
using Steamworks;
using AOT;
using VALLALIO.Steam;

namespace VALLALIO.Achievements {
    public class AchievementManager : MonoBehaviour {
        [Header("Data")]
        [SerializeField]
        private AchievementData data = default;

        [Header("Updater")]
        [SerializeField]
        private Updaters.AchievementUpdater[] updaters = default;

        /// <summary>
        /// The callback handles are held in fields so the registrations stay alive. They fire only
        /// when SteamAPI.RunCallbacks runs, which SteamManager does every frame.
        /// </summary>
        private Callback<UserStatsReceived_t> _received;
        private Callback<UserStatsStored_t> _statsStored;
        private Callback<UserAchievementStored_t> _achievementStored;

        public bool Initialized { get; private set; }
        private bool SteamAchievementsAvailable {
            get;
            set;
        }
        /// <summary>
        /// True from a RequestCurrentStats call until OnStatsReceived sees a successful reply for
        /// this game; the coroutines wait on it.
        /// </summary>
        private bool Requesting {
            get;
            set;
        }
        /// <summary>
        /// True from a StoreStats or ResetAllStats call until OnStatsStored reports success for
        /// this game.
        /// </summary>
        private bool Storing {
            get;
            set;
        }

        public IAchievementSystem System {
            get;
            private set;
        }
        public AchievementData Data { get { return data; } }

        public static AchievementManager I { get; private set; }

        private void OnDestroy() {
            if(I == this) {
                I = null;
            }
        }

        /// <summary>
        /// The first instance becomes I, and any later instance destroys its whole GameObject.
        /// </summary>
        private void Awake() {
            if(I) {
                Destroy(gameObject);
                return;
            } else {
                I = this;
            }
        }

        public IEnumerator Initialize() {
            Initialized = false;

            // Stats are fetched only once. If Steam is unavailable, the coroutine ends with
            // Initialized still false.
            if(!SteamAchievementsAvailable) {
                yield return GetSteamAchievements();
            }

            if(!SteamAchievementsAvailable) {
                yield break;
            }

            if(System != null) {
                System.Clear();
            }

            System = new AchievementSystem(new SteamAchievementRepository(), new AchievementTimeProvider(), new AchievementEventHandler());

            // Get creates each entity on first access, reading its value from Steam, so the
            // repository is filled before any updater runs.
            foreach(AchievementRecord record in data.Records) {
                System.Get(record);
            }

            foreach(Updaters.AchievementUpdater updater in updaters) {
                updater.Initialize();
            }

            EventManager.Events.OnGameSaveCompleted.AddListener(Store);
            Initialized = true;
        }

        private IEnumerator GetSteamAchievements() {
            if(!SteamManager.I.Initialized) { yield break; }
            if(!Steamworks.SteamUser.BLoggedOn()) { yield break; }

            _received = Callback<UserStatsReceived_t>.Create(OnStatsReceived);
            _statsStored = Callback<UserStatsStored_t>.Create(OnStatsStored);
            _achievementStored = Callback<UserAchievementStored_t>.Create(OnAchievementStored);
            // If RequestCurrentStats returns false, Requesting stays false and the wait below
            // passes at once.
            Requesting = SteamUserStats.RequestCurrentStats();
            yield return new WaitUntil(() => !Requesting);

            SteamAchievementsAvailable = true;
        }

        private void OnStatsReceived(UserStatsReceived_t data) {
            if(data.m_nGameID != (ulong)SteamManager.I.GameId) {
                return;
            }

            if(data.m_eResult != EResult.k_EResultOK) {
                Debug.LogError("RequestStats failed, " + data.m_eResult);
                return;
            }

            Requesting = false;
        }

        private void OnStatsStored(UserStatsStored_t data) {
            if(data.m_nGameID != (ulong)SteamManager.I.GameId) {
                return;
            }

            if(data.m_eResult != EResult.k_EResultOK) {
                Debug.LogError("StoreStats failed, " + data.m_eResult);
                return;
            }

            Storing = false;
        }

        private void OnAchievementStored(UserAchievementStored_t data) {
            if((ulong)data.m_nGameID == (ulong)SteamManager.I.GameId) { }
        }

        private void Store() {
            if(!Initialized) {
                return;
            }

            //Check all achievement updater on the save completed event
            foreach(Updaters.AchievementUpdater updater in updaters) {
                updater.UpdateAchievement();
            }

            // Stat-backed records send their value as a stat. Plain achievements are set only once
            // the value reaches 1, so a lower value sends nothing.
            foreach(SteamAchievementEntity entity in System.Repository.GetAll()) {
                SteamAchievementRecord record = entity.SteamRecord;
                float val = entity.Value;

                if(record.Stat) {
                    SteamUserStats.SetStat(record.StatId, val);
                } else if(val >= 1f) {
                    SteamUserStats.SetAchievement(record.Id);
                }
            }

            Storing = SteamUserStats.StoreStats();
        }

        public IEnumerator ResetAll() {
            if(!Initialized) {
                yield break;
            }

            // The listener is removed first so no save-triggered Store starts mid-reset. A pending
            // store is then waited out before stats and achievements are reset, and the stats are
            // requested again before the system is cleared.
            EventManager.Events.OnGameSaveCompleted.RemoveListener(Store);
            yield return new WaitUntil(() => !Storing);
            Storing = SteamUserStats.ResetAllStats(true);
            yield return new WaitUntil(() => !Storing);
            Requesting = SteamUserStats.RequestCurrentStats();
            yield return new WaitUntil(() => !Requesting);
            System.Clear();
        }
    }
}
