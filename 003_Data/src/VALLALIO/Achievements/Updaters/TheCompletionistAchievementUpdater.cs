/*
 * Sends overall planet progress to Set as a percentage rounded to two decimals, so 0.123456
 * becomes 12.35.
 */
using Rennotra.Achievements;
using Managers;
using UnityEngine;

namespace VALLALIO.Achievements.Updaters
{
    public class TheCompletionistAchievementUpdater : AchievementUpdater
    {
        protected override void ExecuteUpdate()
        {
            var progPercentage = ProgressTracker.I.GetAllPlanetTotalProgressPercentage() * 100.0f;
            Set(Mathf.Round(progPercentage * 100) /100.0f);
        }
    }
}
