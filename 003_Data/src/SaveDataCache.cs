/*
 * Caches each level's progress percentage and shark flag for three save slots, so menus can read
 * them without loading files. CacheData rebuilds the cache by loading every level save listed in
 * the planet level groups for slots 0 to 2. UpdateCacheProgress and UpdateSharkCought patch the
 * current slot and level during play. The getters read the cache back, giving 0 or false for
 * levels with no entry.
 */
using System.Collections.Generic;
using UnityEngine;

public class SaveDataCache : MonoBehaviour
{
	#region Variables
	/// <summary>
	/// Singleton: the first instance is kept and any later one destroys its GameObject.
	/// </summary>
	public static SaveDataCache I { get; private set; }
	private Dictionary<int, Dictionary<int, SaveCache>> _cachedSave = new Dictionary<int, Dictionary<int, SaveCache>>();
    #endregion


    #region Unity Methods
    private void Awake()
	{
		if (I)
		{
			Destroy(gameObject);
			return;
		}

		I = this;
    }
	#endregion


	#region Cache
	public void CacheData()
	{
		// Replaced as a whole, so entries from an earlier load don't linger.
		_cachedSave = new Dictionary<int, Dictionary<int, SaveCache>>();
		List<PlanetConnectedLevels> levels = AssetManager.I.Assets.AllPlanetConnectedLevels;

		for (int i = 0; i < 3; i++)
		{
			_cachedSave.Add(i, new Dictionary<int, SaveCache>());

            foreach (PlanetConnectedLevels planetConnectedLevels in levels)
            {
                for (int j = 0; j < planetConnectedLevels.LevelIndexes.Count; j++)
                {
                    int levelIndex = planetConnectedLevels.LevelIndexes[j];
                    // Only levels with a loadable save get an entry; the rest fall back to the
                    // getters' defaults.
                    LevelSave save = LoadSave(levelIndex, i);

                    if (save != null)
                    {
                        float progress = save.ProgressPercentage;
                        bool sharkCought = save.SharkCought;

                        SaveCache saveCache = new SaveCache()
                        {
                            progress = progress,
                            sharkCought = sharkCought
                        };

                        // TryAdd keeps the first entry when a level index appears in more than one
                        // group.
                        _cachedSave[i].TryAdd(levelIndex, saveCache);
                    }
                }
            }
        }
	}

	private LevelSave LoadSave(int levelIndex, int saveSlotIndex)
	{
		string remoteDirectory = $"{SaveManager.I.RemoteDirectory}/{saveSlotIndex}/Levels";
		// The file index is levelIndex - 1, e.g. level 1 reads file index 0.
		SaveFileInfo fileInfo = SaveManager.I.GetFileInfo(remoteDirectory, LevelSave.FileName, levelIndex - 1);

		if (SaveManager.I.LoadSaveFile(fileInfo, out LevelSave save, true, true))
		{
			return save;
		}

		return null;
	}

	public void UpdateCacheProgress()
	{
		// The slot is missing only when CacheData has not filled it; then nothing is recorded.
		if (!_cachedSave.ContainsKey(SaveManager.I.Settings.SaveSlotIndex))
		{
			return;
		}


		// A first entry gets progress 0 instead of the current progress; only later calls copy
		// SaveManager's current progress.
		if (!_cachedSave[SaveManager.I.Settings.SaveSlotIndex].ContainsKey(LevelManager.I.CurrentLevel.Index))
		{
			SaveCache newEntry = new SaveCache()
			{
				progress = 0,
				sharkCought = false
			};

			_cachedSave[SaveManager.I.Settings.SaveSlotIndex].Add(LevelManager.I.CurrentLevel.Index, newEntry);
			return;
		}

		_cachedSave[SaveManager.I.Settings.SaveSlotIndex][LevelManager.I.CurrentLevel.Index].progress = SaveManager.I.CurrentLevel.ProgressPercentage;
	}

	public void UpdateSharkCought()
	{
		// Unlike UpdateCacheProgress there is no slot check, so CacheData must already have filled
		// the current slot or the indexer throws KeyNotFoundException.
		if (!_cachedSave[SaveManager.I.Settings.SaveSlotIndex].ContainsKey(LevelManager.I.CurrentLevel.Index))
		{
            SaveCache newEntry = new SaveCache()
            {
                progress = 0,
                sharkCought = true
            };

            _cachedSave[SaveManager.I.Settings.SaveSlotIndex].Add(LevelManager.I.CurrentLevel.Index, newEntry);
            return;
        }

		_cachedSave[SaveManager.I.Settings.SaveSlotIndex][LevelManager.I.CurrentLevel.Index].sharkCought = true;
    }

	public float GetProgress(int levelIndex, int saveSlotIndex)
	{
		// The same rule applies here: saveSlotIndex must be 0, 1 or 2, with CacheData already run,
		// or the lookup throws.
		if (!_cachedSave[saveSlotIndex].ContainsKey(levelIndex))
		{
			return 0;
		}

		return _cachedSave[saveSlotIndex][levelIndex].progress;
	}

	public bool GetSharkCought(int levelIndex, int saveSlotIndex)
	{
		if (!_cachedSave[saveSlotIndex].ContainsKey(levelIndex))
		{
			return false;
		}

		return _cachedSave[saveSlotIndex][levelIndex].sharkCought;
	}

	/// <summary>
	/// A class rather than a struct, so writes through the dictionary indexer change the stored
	/// entry in place.
	/// </summary>
	private class SaveCache
	{
		public float progress;
		public bool sharkCought;
	}
    #endregion
}
