/*
 * Checks the cached shark-caught flags for every main level except the first, with second index 0
 * to 2. On the first flag found, it sets the achievement to its record's maximum.
 */
using System.Linq;
using Rennotra.Achievements;
using UnityEngine;

namespace VALLALIO.Achievements.Updaters
{
    public class SharkCaughtAchievementUpdater : AchievementUpdater
    {
        protected override void ExecuteUpdate()
        {
            LevelPlanetData[] levelPlanetData = AssetManager.I.Assets.MainLevelPlanetData
	            .Skip(1)
	            .ToArray();
            for (int i = 0; i < 3; i++)
	            foreach (LevelPlanetData planetData in levelPlanetData)
		            if (SaveDataCache.I.GetSharkCought(planetData.LevelIndex, i))
		            {
			            Set(record.MaxValue);
			            return;
		            }
        }
    }
}
