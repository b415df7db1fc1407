/*
 * Tracks caught sharks, each tied to a level index and a Steam stat. Initialize seeds each entry
 * from its stat, counting values of at least 1 as caught. On each save, ExecuteUpdate checks the
 * save cache for newly caught sharks. It then writes 1 to every caught shark's stat and sets the
 * achievement value to the number caught.
 */
using System.Collections.Generic;
using UnityEngine;
using Steamworks;
using System.Linq;

namespace VALLALIO.Achievements.Updaters {
    public class AllSharksCaughtAchievementUpdater : AchievementUpdater {
        [SerializeField]
        protected SharkAchievementData[] datas;
        [SerializeField]
        protected List<string> completedStats;

        protected Dictionary<SharkAchievementData, bool> _sharks = new Dictionary<SharkAchievementData, bool>();

        public override void Initialize() {
            _sharks.Clear();
            completedStats.Clear();

            foreach(var data in datas) {
                bool completed = false;

                if(SteamUserStats.GetStat(data.StatId, out float stat)) {
                    completed = stat >= 1f;
                }

                _sharks.Add(data, completed);

                if(completed) {
                    completedStats.AddIfNotContains(data.StatId);
                }
            }
        }

        protected override void ExecuteUpdate() {
            // Each level is queried at indices 0 to 2, and an entry already marked caught is not
            // checked again.
            for(int i = 0; i < 3; i++) {
                foreach(var data in datas) {
                    if(!_sharks[data] && SaveDataCache.I.GetSharkCought(data.LevelIndex, i)) {
                        _sharks[data] = true;
                        completedStats.AddIfNotContains(data.StatId);
                    }
                }
            }

            foreach(var shark in _sharks) {
                if(shark.Value) {
                    SteamUserStats.SetStat(shark.Key.StatId, 1f);
                }
            }
            Set(_sharks.Where(shark => shark.Value).ToList().Count);
        }

    }
}
