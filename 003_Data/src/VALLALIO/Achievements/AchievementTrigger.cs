/*
 * Once achievements are initialized, runs each configured value-update request as a command
 * against the shared achievement system; before that, Trigger does nothing.
 */
using UnityEngine;
using Rennotra.Achievements;
using Rennotra.Achievements.Commands;

namespace VALLALIO.Achievements {
    public class AchievementTrigger : MonoBehaviour {
        [SerializeField]
        private UpdateAchievementValueRequest[] requests = default;

        public void Trigger() {
            if(!AchievementManager.I.Initialized) { return; }

            foreach(var request in requests) {
                new UpdateAchievementValueCommand(AchievementManager.I.System, request).Execute();
            }
        }
    }
}
