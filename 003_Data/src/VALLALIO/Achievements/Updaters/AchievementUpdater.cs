/*
 * Base component for achievements recomputed on each save. UpdateAchievement skips completed
 * achievements and otherwise runs ExecuteUpdate; Set forwards a value to the record's Steam
 * entity, which only ever raises it.
 */
using UnityEngine;
using Rennotra.Achievements;

namespace VALLALIO.Achievements.Updaters {
    public class AchievementUpdater : MonoBehaviour {
        [SerializeField]
        protected AchievementRecord record = default;

        public virtual void Initialize() {

        }

        public virtual void UpdateAchievement() {
            if(AchievementManager.I.System.Get(record).Completed) {
                return;
            }

            ExecuteUpdate();
        }

        protected virtual void ExecuteUpdate() {

        }

        protected virtual void Set(float value) {
            ((SteamAchievementEntity)AchievementManager.I.System.Get(record)).Set(value);
        }
    }
}
