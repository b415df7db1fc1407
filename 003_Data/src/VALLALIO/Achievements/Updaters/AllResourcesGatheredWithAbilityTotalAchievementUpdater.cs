/*
 * Adds to the achievement each time a resource is gathered with an ability, using the amount from
 * the event.
 */
using System.Linq;
using UnityEngine;
using Rennotra.Achievements;
using Rennotra.Achievements.Commands;

namespace VALLALIO.Achievements.Updaters {
    public class AllResourcesGatheredWithAbilityTotalAchievementUpdater : AchievementUpdater {
        protected void OnDestroy() {
            EventManager.Events.OnResourceGatheredWithAbility.RemoveListener(OnResourceGatheredWithAbility);
        }

        public override void Initialize() {
            base.Initialize();
            EventManager.Events.OnResourceGatheredWithAbility.AddListener(OnResourceGatheredWithAbility);
        }

        protected void OnResourceGatheredWithAbility(ResourceType type, int amount) {
            // Uses the record's first update-request id; First throws if the record has none.
            new UpdateAchievementValueCommand(AchievementManager.I.System, new UpdateAchievementValueRequest(record.UpdateValueRequestIds.First(), amount)).Execute();
        }
    }
}
