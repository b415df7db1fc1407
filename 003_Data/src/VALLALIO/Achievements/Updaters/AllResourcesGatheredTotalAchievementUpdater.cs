/*
 * Sums the total of every resource type in the resource save cache and passes it to Set, which
 * only raises the achievement value.
 */
using UnityEngine;

namespace VALLALIO.Achievements.Updaters {
    public class AllResourcesGatheredTotalAchievementUpdater : AchievementUpdater {
        protected override void ExecuteUpdate() {
            int amount = 0;
            ResourceSave save = SaveManager.I.Resources;

            foreach(var data in save.ResourceCache) {
                amount += save.GetTotal(data.Key);
            }

            Set(amount);
        }
    }
}
