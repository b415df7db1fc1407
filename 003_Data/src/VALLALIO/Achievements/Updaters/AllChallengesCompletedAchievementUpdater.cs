/*
 * Tracks challenges, each tied to a level index, a pickup index and a Steam stat. Initialize seeds
 * each challenge's state from its stat, counting values of at least 1 as completed. It also
 * subscribes to pickup events, and each event marks the matching challenge completed. On each
 * save, ExecuteUpdate writes 1 to every completed challenge's stat and sets the achievement value
 * to the number completed.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using Steamworks;
using UnityEngine.Events;

namespace VALLALIO.Achievements.Updaters {
    public class AllChallengesCompletedAchievementUpdater : AchievementUpdater {
        [SerializeField]
        protected ChallengeAchievementData[] datas;
        [SerializeField]
        protected List<string> completedChallenges;

        /// <summary>
        /// Maps each challenge to its completed state; completedChallenges mirrors the stat ids of
        /// the completed ones.
        /// </summary>
        protected Dictionary<ChallengeAchievementData, bool> _challenges = new Dictionary<ChallengeAchievementData, bool>();

        protected void OnDestroy() {
            EventManager.Events.OnPickUpExecuted.RemoveListener(OnPickupExecuted);
        }

        public override void Initialize() {
            _challenges.Clear();
            completedChallenges.Clear();

            foreach(var data in datas) {
                bool completed = false;

                if(SteamUserStats.GetStat(data.StatId, out float stat)) {
                    completed = stat >= 1f;
                }

                // Add throws if datas holds the same entry twice.
                _challenges.Add(data, completed);

                if(completed) {
                    completedChallenges.Add(data.StatId);
                }
            }

            EventManager.Events.OnPickUpExecuted.AddListener(OnPickupExecuted);
        }

        protected void OnPickupExecuted(Pickup pickup = null) {
            // Challenge level indices are one higher than the pickup's level Index, so a pickup in
            // level Index 0 matches LevelIndex 1.
            if(!_challenges.Any(challenge => challenge.Key.LevelIndex == pickup.Level.Index + 1 && challenge.Key.PickupIndex == pickup.ElementIndex)) {
                return;
            }

            var challenge = _challenges.First(challenge => challenge.Key.LevelIndex == pickup.Level.Index + 1 && challenge.Key.PickupIndex == pickup.ElementIndex);
            _challenges[challenge.Key] = true;
            completedChallenges.AddIfNotContains(challenge.Key.StatId);
        }

        protected override void ExecuteUpdate() {
            foreach(var challenge in _challenges) {
                if(challenge.Value) {
                    SteamUserStats.SetStat(challenge.Key.StatId, 1f);
                }
            }

            Set(_challenges.Where(challenge => challenge.Value).ToList().Count);
        }
    }
}
