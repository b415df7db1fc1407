/*
 * Loads ToolData assets through AssetManager in three ways: by type and level, by type and key, or
 * by a semicolon-separated key list that is gathered into one array.
 */
using System;
using System.Threading.Tasks;

using UnityEngine;

namespace Data.Repositories
{
    public class ToolRepository : Repository<ToolStatsLevelData>
    {
        private string CurrentLevelKey => GetCurrentLevelKey();

        public void LoadToolData(ToolType type, int level, Action<ToolData> callback = null)
        {
            Action<ToolData> localCallback = (toolData) =>
            {
                callback?.Invoke(toolData);
            };

            // The folder is the type name plus "s", so level 2 gives
            // "<type>s/ToolData<type>2.asset".
            string key = $"{type}s/ToolData{type}{level}.asset";
            AssetManager.LoadAsset(key, localCallback);
        }

        public void LoadToolData(ToolType type, string key, Action<ToolData> callback = null)
        {
            Action<ToolData> localCallback = (toolData) =>
                                             {
                                                 callback?.Invoke(toolData);
                                             };

            string path = $"{type}s/{key}.asset";
            AssetManager.LoadAsset(path, localCallback);
        }

        /// <summary>
        /// Starts one load per key and then yields each frame until the number of results equals
        /// the number of keys. Results are stored in completion order, and a null result is still
        /// stored and counted.
        /// </summary>
        public async void LoadToolsDataFromString(string toolsString, Action<ToolData[]> callback)
        {
            var newTools = new System.Collections.Generic.List<ToolData>();
            var toolKeys = toolsString.Split(';');

            foreach (var key in toolKeys)
            {
                AssetManager.LoadAsset<ToolData>($"Tools/{key}.asset", (toolData) => { newTools.Add(toolData); });
            }

            // If any load never calls back, this loop keeps waiting and the callback is never
            // invoked.
            while (toolKeys.Length != newTools.Count)
                await Task.Yield();

            callback(newTools.ToArray());
        }

        /// <summary>
        /// Uses the loaded level's data key when a current level exists. Otherwise it asks
        /// LevelManager for the key of the level index stored in the game save.
        /// </summary>
        private string GetCurrentLevelKey()
        {
            if (LevelManager.I.CurrentLevel)
            {
                return LevelManager.I.CurrentLevel.Data.Key;
            }

            int levelIndex = SaveManager.I.Game.CurrentLevel;
            return LevelManager.I.GetManualLevelKey(levelIndex);
        }
    }
}
