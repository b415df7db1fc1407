using System;
using System.Collections.Generic;
using UnityEngine;

namespace Managers
{
    /// <summary>
    /// Completion of levels, planets and whole save slots as fractions from 0 to 1. The level being
    /// played is read from its live save; every other level from the progress SaveDataCache read
    /// from the slots' files at startup. Level numbers here are one-based, as in LevelPlanetData
    /// and PlanetConnectedLevels.
    /// </summary>
    public class ProgressTracker : MonoBehaviour
    {
        public static ProgressTracker I { get; private set; }

        private void Awake()
        {
            if (I)
            {
                Destroy(gameObject);
                return;
            }

            I = this;
        }

        private void OnDestroy()
        {
            if (I == this) I = null;
        }

        /// <summary>
        /// Whole percent, rounded down so that only a complete level shows 100: 0.456 gives "45%".
        /// </summary>
        public static string FormatPercentageFloat(float percentage)
        {
            // Rounded to a thousandth first so float noise such as 56.99999 still reads 57.
            float percent = (float)Math.Round(Mathf.Clamp01(percentage) * 100f, 3);
            return $"{Mathf.FloorToInt(percent)}%";
        }

        /// <summary>
        /// Mean completion of the planets in AssetData.AllPlanetConnectedLevels, each planet counting
        /// its own level and its dungeons. A negative slot index means the slot in use.
        /// </summary>
        public float GetAllPlanetTotalProgressPercentage(int saveSlotIndex = -1)
        {
            if (saveSlotIndex < 0)
                saveSlotIndex = SaveManager.I.Settings.SaveSlotIndex;

            List<PlanetConnectedLevels> planets = AssetManager.I.Assets.AllPlanetConnectedLevels;
            if (planets == null) return 0f;

            float total = 0f;
            int planetCount = 0;

            foreach (PlanetConnectedLevels planet in planets)
            {
                if (planet == null || planet.LevelIndexes == null || planet.LevelIndexes.Count == 0) continue;

                total += GetMeanProgress(planet.LevelIndexes, saveSlotIndex);
                planetCount++;
            }

            return planetCount == 0 ? 0f : total / planetCount;
        }

        /// <summary>
        /// Completion of one planet's level, or the mean of it and its connected dungeons with
        /// includeDungeons.
        /// </summary>
        public float GetProgressPercentageByLevelPlanetData(LevelPlanetData levelPlanetData, int saveSlotIndex, bool includeDungeons)
        {
            if (!levelPlanetData) return 0f;

            List<int> levelNumbers = new List<int> { levelPlanetData.LevelIndex };

            if (includeDungeons && levelPlanetData.ConnectedDungeon != null)
            {
                foreach (LevelPlanetData dungeon in levelPlanetData.ConnectedDungeon)
                {
                    if (dungeon && !levelNumbers.Contains(dungeon.LevelIndex))
                        levelNumbers.Add(dungeon.LevelIndex);
                }
            }

            return GetMeanProgress(levelNumbers, saveSlotIndex);
        }

        /// <summary>
        /// Completion of the planet being played in the slot in use.
        /// </summary>
        public float GetCurrentLevelProgressPercentage(bool includeDungeons)
        {
            Level level = LevelManager.I ? LevelManager.I.CurrentLevel : null;

            if (!level || !level.PlanetData)
                return SaveManager.I.CurrentLevel != null ? SaveManager.I.CurrentLevel.ProgressPercentage : 0f;

            return GetProgressPercentageByLevelPlanetData(level.PlanetData, SaveManager.I.Settings.SaveSlotIndex, includeDungeons);
        }

        private float GetMeanProgress(IReadOnlyList<int> levelNumbers, int saveSlotIndex)
        {
            if (levelNumbers.Count == 0) return 0f;

            float total = 0f;
            for (int i = 0; i < levelNumbers.Count; i++)
                total += GetLevelProgress(levelNumbers[i], saveSlotIndex);

            return total / levelNumbers.Count;
        }

        private static float GetLevelProgress(int levelNumber, int saveSlotIndex)
        {
            SaveManager saveManager = SaveManager.I;
            Level level = LevelManager.I ? LevelManager.I.CurrentLevel : null;

            // The level in play has newer progress than the cache.
            if (level && saveManager.CurrentLevel != null
                      && saveSlotIndex == saveManager.Settings.SaveSlotIndex
                      && level.Index + 1 == levelNumber)
            {
                return saveManager.CurrentLevel.ProgressPercentage;
            }

            if (!SaveDataCache.I || saveSlotIndex < 0 || saveSlotIndex >= SaveManager.SaveSlotCount)
                return 0f;

            return SaveDataCache.I.GetProgress(levelNumber, saveSlotIndex);
        }
    }
}
