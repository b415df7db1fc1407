/*
 * Turns a level index into level data and loads that level's scene on top of the game scene. Level
 * lists come from two JSON strings in the debug profile: manual entries map a one-based number to
 * a key, and remote entries map a key to level info. A static override prefab, or the profile's
 * level string, bypasses both lists. LoadLevel activates the loaded scene, finds its Level
 * component and initializes it before passing it to the callback.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.ResourceManagement.ResourceProviders;
using UnityEngine.SceneManagement;

public class LevelManager : MonoBehaviour
{
    public static LevelManager I { get; private set; }
    public Level CurrentLevel { get; private set; }
    /// <summary>
    /// Static so ChangeLevel can set it before the scene reload; -1 is its default.
    /// </summary>
    public static int SpawnPointIndex { get; set; } = -1;
    public static bool ReturnToDynamicPoint { get; set; } = false;

    /// <summary>
    /// Static override consumed by GetLevelData; RemoveLevelOverride sets it back to null.
    /// </summary>
    private static string _levelOverridePrefab;
    private static bool _resetLevelOverrideOnLoad;

    private RemoteLevel[] _remoteLevels;
    private ManualLevel[] _manualLevels;

    private void OnDestroy()
    {
        if (I == this) I = null;
    }

    private void Awake()
    {
        if (I)
        {
            Destroy(gameObject);
            return;
        }

        I = this;
    }

    public void Initialize()
    {
        // If parsing yields no object or no array, the field keeps its previous value, which is
        // null at first, so later lookups log an error and fail.
        RemoteLevels remoteLevels = JsonUtility.FromJson<RemoteLevels>(DebugManager.I.Profile.RemoteLevelJSON);
        if (remoteLevels != null && remoteLevels.remoteLevels != null)
            _remoteLevels = remoteLevels.remoteLevels;

        ManualLevels manualLevels = JsonUtility.FromJson<ManualLevels>(DebugManager.I.Profile.ManualLevelJSON);
        if (manualLevels != null && manualLevels.manualLevels != null)
            _manualLevels = manualLevels.manualLevels;
    }

    /// <summary>
    /// With resetOnLoad true the override serves one GetLevelData call; with false it stays until
    /// RemoveLevelOverride.
    /// </summary>
    public static void SetLevelOverride(string levelPrefab, bool resetOnLoad = true)
    {
        _levelOverridePrefab = levelPrefab;
        _resetLevelOverrideOnLoad = resetOnLoad;
    }

    public static void RemoveLevelOverride()
    {
        _levelOverridePrefab = null;
        _resetLevelOverrideOnLoad = false;
    }

    public LevelData GetLevelData(int levelIndex)
    {
        LevelData levelData = (LevelData)ScriptableObject.CreateInstance(typeof(LevelData));

        // The static override wins, then the profile's LevelString; an empty string counts as no
        // override.
        string levelOverridePrefab = _levelOverridePrefab != null ? _levelOverridePrefab : DebugManager.I.Profile.LevelString;

        // Cleared after being copied into the local, so this call still uses it.
        if (_resetLevelOverrideOnLoad)
            RemoveLevelOverride();

        if (!string.IsNullOrEmpty(levelOverridePrefab))
        {
            levelData.Initialize(levelIndex, new LevelInfo(levelOverridePrefab, levelOverridePrefab), true);
            return levelData;
        }
        else if (GetManualLevel(levelIndex, out LevelInfo levelInfo))
        {
            levelData.Initialize(levelIndex, levelInfo, false);

            return levelData;
        }

        // Returns null when there is no override and no manual level matches the index.
        return null;
    }

    public IEnumerator LoadLevel(LevelData levelData, System.Action<Level> onLevelLoaded)
    {
        AssetManager.UpdatePreviousLevelAssets();

        // Loaded additively with activation deferred, at priority 100; activation happens only
        // after the load succeeds.
        AsyncOperationHandle<SceneInstance> sceneLoading = Addressables.LoadSceneAsync(levelData.Prefab, LoadSceneMode.Additive, false, 100);

        // The wait ends when the load finishes. If the load fails, the coroutine stops and the
        // callback is never called.
        yield return new WaitUntil(() => sceneLoading.IsDone);
        if (sceneLoading.Status != AsyncOperationStatus.Succeeded)
        {
            Debug.LogError("Level scene load failed: " + levelData.Prefab, gameObject);
            yield break;
        }
        yield return sceneLoading.Result.ActivateAsync();

        // The level scene is active for one frame, then the Game scene is made active again, so
        // objects created afterwards go into the Game scene.
        SceneManager.SetActiveScene(sceneLoading.Result.Scene);
        yield return null;

        // FindObjectOfType returns the first active Level found in any loaded scene.
        CurrentLevel = FindObjectOfType<Level>();

        SceneManager.SetActiveScene(SceneManager.GetSceneByName("Game"));

        // Level initialization and asset loading are awaited in order before unused assets are
        // unloaded and Setup runs.
        yield return CurrentLevel.Initialize(SaveManager.I.Game.CurrentLevel, levelData);
        yield return CurrentLevel.LoadLevelAssets();

        AssetManager.UnloadUnusedAssets();

        CurrentLevel.Setup();

        onLevelLoaded(CurrentLevel);
    }

    /// <summary>
    /// Linear scan; the first entry whose key equals levelKey wins.
    /// </summary>
    public bool GetRemoteLevel(string levelKey, out LevelInfo levelInfo)
    {
        if (_remoteLevels == null)
        {
            Debug.LogError("Remote Level data is null", gameObject);
            levelInfo = null;
            return false;
        }

        foreach (RemoteLevel remoteLevel in _remoteLevels)
        {
            if (remoteLevel.k == levelKey)
            {
                levelInfo = new LevelInfo(remoteLevel);
                return true;
            }
        }

        levelInfo = null;
        return false;
    }

    public bool GetManualLevel(int levelIndex, out LevelInfo levelInfo)
    {
        if (_manualLevels == null)
        {
            Debug.LogError("Manual Level data is null");
            levelInfo = null;
            return false;
        }

        // Manual entries are numbered from one, so index 0 matches n == 1; the entry's key is then
        // resolved through GetRemoteLevel, whose result is returned as is.
        levelIndex++;

        foreach (ManualLevel manualLevel in _manualLevels)
        {
            if (manualLevel.n == levelIndex)
                return GetRemoteLevel(manualLevel.k, out levelInfo);
        }

        levelInfo = null;
        return false;
    }

    public string GetManualLevelKey(int levelIndex)
    {
        // Uses the same one-based match, but missing data or no match returns an empty string
        // without logging.
        if (_manualLevels == null)
            return string.Empty;

        levelIndex++;

        foreach (ManualLevel manualLevel in _manualLevels)
        {
            if (manualLevel.n == levelIndex)
                return manualLevel.k;
        }

        return string.Empty;
    }
}

[System.Serializable]
public class RemoteLevels
{
    public RemoteLevel[] remoteLevels;
}

[System.Serializable]
public class ManualLevels
{
    public ManualLevel[] manualLevels;
}
