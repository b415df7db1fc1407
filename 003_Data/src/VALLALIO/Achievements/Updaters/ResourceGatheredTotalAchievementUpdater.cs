/*
 * Passes the saved all-time total for the inspector-chosen resource type straight to Set on each
 * update.
 */
using Rennotra.Achievements;
using UnityEngine;

namespace VALLALIO.Achievements.Updaters
{
    public class ResourceGatheredTotalAchievementUpdater : AchievementUpdater
    {
        [SerializeField] protected ResourceType type;

        protected override void ExecuteUpdate()
        {
	        Set(SaveManager.I.Resources.GetTotal(type));
        }
    }
}
