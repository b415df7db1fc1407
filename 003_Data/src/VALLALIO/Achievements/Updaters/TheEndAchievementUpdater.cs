/*
 * Reports how many main levels after the first are unlocked. Once all of them are, it loads the
 * level save for the planet at lastPlanetIndex from each of three numbered subdirectories. It sets
 * the maximum value if the construction at the configured index is completed in any of those
 * saves.
 */
using System.Linq;
using Rennotra.Achievements;
using UnityEngine;

namespace VALLALIO.Achievements.Updaters
{
    public class TheEndAchievementUpdater : AchievementUpdater
    {
	    [SerializeField] protected int lastPlanetIndex = 10;
	    [SerializeField] protected int lastLevelCompletedPortalConstructionIndex = 869;

        protected override void ExecuteUpdate()
        {
	        int unlockedLevels = 0;
			var levelPlanetData = AssetManager.I.Assets.MainLevelPlanetData;
	        foreach (LevelPlanetData planetData in levelPlanetData.Skip(1))
		        if (planetData.LevelIndex - 1 <= SaveManager.I.Game.UnlockedLevel)
			        unlockedLevels++;

	        // Length - 1 allows for the skipped first entry, so the save-file check runs only when
	        // every remaining level is counted.
	        if (unlockedLevels < levelPlanetData.Length - 1)
	        {
		        Set(unlockedLevels);
		        return;
	        }

	        for (int i = 0; i < 3; i++)
	        {
				LevelPlanetData levelPlanetDataItem = AssetManager.I.Assets.MainLevelPlanetData.FirstOrDefault((data => data.PlanetIndex == lastPlanetIndex));
                string path = $"{SaveManager.I.RemoteDirectory}/{i}/Levels";
                SaveFileInfo infoFromIndex = SaveManager.I.GetFileInfo(path, LevelSave.FileName, levelPlanetDataItem.LevelIndex - 1);
                LevelSave levelSave;
                if (SaveManager.I.LoadSaveFile(infoFromIndex, out levelSave, true, false))
                {
                    var constructionData = levelSave.GetConstructionSaveData(lastLevelCompletedPortalConstructionIndex);
                    if (constructionData.Completed)
                    {
                        Set(record.MaxValue);
                        return;
                    }
                }
	        }
	        Set(unlockedLevels);
        }
    }
}
