using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Saves.Player;
using UnityEngine;

/// <summary>
/// Owns every save of the running game and writes them through the platform save service. The
/// saves only flag themselves as changed (SaveBase.Save); files are written by CheckSave, which
/// runs on the auto-save timer, when a game save is requested (OnStartGameSave), before a scene
/// restart and on quit. Settings are written shortly after they change.
/// </summary>
public class SaveManager : MonoBehaviour
{
    /// <summary>
    /// Number of profiles; each has its own folder under the remote directory, named by its index.
    /// </summary>
    public const int SaveSlotCount = 3;

    /// <summary>
    /// LevelSave keeps a save with this file index in memory only.
    /// </summary>
    public const int MemoryOnlyLevelFileIndex = -400;

    /// <summary>
    /// GameManager's sentinel for the level shown behind the menu; on the first launch it is
    /// replaced with the previous level before that level is loaded.
    /// </summary>
    private const int MenuLevelIndex = -2001;

    /// <summary>
    /// Real-time seconds a settings change waits before it is written, so dragging a slider writes
    /// once rather than every frame.
    /// </summary>
    private const float SettingsSaveDelay = 0.5f;

    public static SaveManager I { get; private set; }

    /// <summary>
    /// Game-time seconds between automatic saves; the timer stands still while time is frozen
    /// (menus, pause).
    /// </summary>
    [SerializeField] private float autoSaveInterval = 60f;

    private ISaveService _saveService;
    private float _autoSaveTimer;
    private float _settingsSaveTimer;

    public SettingsSave Settings { get; private set; }
    public GameSave Game { get; private set; }
    public ResourceSave Resources { get; private set; }
    public PlayerSave Player { get; private set; }
    public SkinSave Skins { get; private set; }
    public TimeSave Time { get; private set; }
    public ItemSave Items { get; private set; }
    public LevelSave CurrentLevel { get; private set; }

    public string LocalDirectory => _saveService.LocalDirectory;
    public string RemoteDirectory => _saveService.RemoteDirectory;

    /// <summary>
    /// True while files are being written.
    /// </summary>
    public bool Saving { get; private set; }

    /// <summary>
    /// Set by any save that changed since the last write.
    /// </summary>
    public bool SaveReady { get; set; }

    #region Unity Methods
    private void Awake()
    {
        if (I)
        {
            Destroy(gameObject);
            return;
        }

        I = this;

        _saveService = new PCSaveService(this);
        _saveService.OnStart();
    }

    private void OnDestroy()
    {
        if (I != this) return;

        // A settings change made just before the scene goes away (a new save slot) is kept.
        CheckSettingsSave(null);
        I = null;
    }

    private void Update()
    {
        if (Settings != null && Settings.SaveReady)
        {
            _settingsSaveTimer += UnityEngine.Time.unscaledDeltaTime;
            if (_settingsSaveTimer >= SettingsSaveDelay)
                CheckSettingsSave(null);
        }
        else
        {
            _settingsSaveTimer = 0f;
        }

        if (Game == null) return;

        _autoSaveTimer += UnityEngine.Time.deltaTime;
        if (_autoSaveTimer < autoSaveInterval) return;

        _autoSaveTimer = 0f;
        if (SaveReady)
            CheckSave(null);
    }

    private void OnApplicationPause(bool paused)
    {
        if (!paused) return;

        CheckSettingsSave(null);
        CheckSave(null);
    }

    private void OnApplicationQuit()
    {
        CheckSettingsSave(null);
        CheckSave(null);
    }
    #endregion

    #region Loading
    /// <summary>
    /// Makes sure the local folder, the remote folder and every slot's level folder exist, one slot
    /// per frame.
    /// </summary>
    public IEnumerator CheckSaveFileHierarchy()
    {
        CreateDirectory(LocalDirectory);
        CreateDirectory(RemoteDirectory);

        for (int i = 0; i < SaveSlotCount; i++)
        {
            CreateDirectory($"{RemoteDirectory}/{i}/Levels");
            yield return null;
        }
    }

    /// <summary>
    /// A missing or unreadable settings file gives the default settings, which are then written.
    /// </summary>
    public void LoadSettings()
    {
        Settings = LoadSave<SettingsSave>(SettingsSave.FileDirectory, SettingsSave.FileName);
        _settingsSaveTimer = 0f;
    }

    /// <summary>
    /// Loads the current slot's saves. Needs the settings (they name the slot), and the game save
    /// is loaded first because the item save checks it while initializing.
    /// </summary>
    public void LoadMainSaves()
    {
        Game = LoadSave<GameSave>(GameSave.FileDirectory, GameSave.FileName);
        Resources = LoadSave<ResourceSave>(ResourceSave.FileDirectory, ResourceSave.FileName);
        Player = LoadSave<PlayerSave>(PlayerSave.FileDirectory, PlayerSave.FileName);
        Skins = LoadSave<SkinSave>(SkinSave.FileDirectory, SkinSave.FileName);
        Time = LoadSave<TimeSave>(TimeSave.FileDirectory, TimeSave.FileName);
        Items = LoadSave<ItemSave>(ItemSave.FileDirectory, ItemSave.FileName);

        _autoSaveTimer = 0f;
        ListenForGameSaveRequests();
    }

    /// <summary>
    /// Level files are numbered by the zero-based level index. Levels with a negative index (the
    /// credits level) get a save that is never written.
    /// </summary>
    public void LoadLevelSaves()
    {
        CurrentLevel = LoadSave<LevelSave>(LevelSave.FileDirectory, LevelSave.FileName, GetLevelFileIndex(GetLevelToLoad()));
    }

    /// <summary>
    /// Drops unsaved changes and reads every save again from its file.
    /// </summary>
    public void Reload()
    {
        LoadSettings();
        LoadMainSaves();
        LoadLevelSaves();
    }

    public SaveFileInfo GetFileInfo(string fileDirectory, string fileName, int index = -1)
    {
        return _saveService.GetFileInfo(fileDirectory, fileName, index);
    }

    /// <summary>
    /// Reads any save file, for example another slot's or another level's. validate runs the
    /// save's Initialize (caches and version check); resetOnFail hands back a fresh save instead of
    /// null when the file is missing or damaged beyond its backup. Returns true only when a file
    /// was read. Saves read here are not written by the SaveManager.
    /// </summary>
    public bool LoadSaveFile<T>(SaveFileInfo fileInfo, out T saveData, bool validate = true, bool resetOnFail = true) where T : SaveBase
    {
        return _saveService.LoadSaveFile(fileInfo, out saveData, validate, resetOnFail);
    }

    private T LoadSave<T>(string fileDirectory, string fileName, int index = -1) where T : SaveBase
    {
        _saveService.LoadSaveFile(GetFileInfo(fileDirectory, fileName, index), out T saveData);
        return saveData;
    }

    private int GetLevelToLoad()
    {
        int levelIndex = Game.CurrentLevel;

        // Mirrors GameManager.Start, which loads the previous level instead of the menu sentinel on
        // the first launch; the level save must belong to the level that is actually loaded.
        if (GameManager.InitialLaunch && levelIndex == MenuLevelIndex)
            levelIndex = Game.PreviousLevel;

        return levelIndex;
    }

    private static int GetLevelFileIndex(int levelIndex)
    {
        return levelIndex < 0 ? MemoryOnlyLevelFileIndex : levelIndex;
    }
    #endregion

    #region Saving
    public void ResetAutoSaveTimer()
    {
        _autoSaveTimer = 0f;
    }

    /// <summary>
    /// Writes every game save that changed, then reports the save through OnGameSaved and
    /// OnGameSaveCompleted. Settings are written separately (CheckSettingsSave).
    /// </summary>
    public void CheckSave(Action onComplete)
    {
        // A request made from inside a running save (an event listener) is covered by that save.
        if (Saving)
        {
            onComplete?.Invoke();
            return;
        }

        Saving = true;

        foreach (SaveBase save in GetGameSaves())
        {
            if (save != null && save.SaveReady)
                WriteSave(save);
        }

        SaveReady = Settings != null && Settings.SaveReady;
        _autoSaveTimer = 0f;
        Saving = false;

        EventManager.Events.OnGameSaved.Invoke();
        EventManager.Events.OnGameSaveCompleted.Invoke();
        onComplete?.Invoke();
    }

    /// <summary>
    /// Writes the settings if they changed since the last write.
    /// </summary>
    public void CheckSettingsSave(Action onComplete)
    {
        if (Settings != null && Settings.SaveReady && !Saving)
        {
            Saving = true;
            WriteSave(Settings);
            Saving = false;
        }

        _settingsSaveTimer = 0f;
        onComplete?.Invoke();
    }

    private void OnStartGameSave()
    {
        CheckSave(null);
    }

    /// <summary>
    /// EventManager.Initialize replaces the events on every scene start, so the listener is added
    /// again after each load. It goes after the player save's own listener (added by its
    /// Initialize), so effect lifetimes are updated before the files are written.
    /// </summary>
    private void ListenForGameSaveRequests()
    {
        EventManager.Events.OnStartGameSave.RemoveListener(OnStartGameSave);
        EventManager.Events.OnStartGameSave.AddListener(OnStartGameSave);
    }

    /// <summary>
    /// The flag is cleared before writing, so a change made while writing is written next time.
    /// </summary>
    private void WriteSave(SaveBase save)
    {
        save.SaveReady = false;
        _saveService.PrepareSaveFile(save);
        _saveService.WriteSaveFile(save);
    }

    private IEnumerable<SaveBase> GetGameSaves()
    {
        yield return Game;
        yield return Resources;
        yield return Player;
        yield return Skins;
        yield return Time;
        yield return Items;
        yield return CurrentLevel;
    }
    #endregion

    #region Overrides and Deletion
    /// <summary>
    /// Replaces the player save with a copy of the given one, or with an empty one for null. It
    /// keeps the current file and is written with the next game save.
    /// </summary>
    public void OverridePlayerSave(PlayerSave save)
    {
        SaveFileInfo fileInfo = Player != null ? Player.FileInfo : GetFileInfo(PlayerSave.FileDirectory, PlayerSave.FileName);
        PlayerSave newSave = save == null ? _saveService.InstantiateSave<PlayerSave>() : new PlayerSave(save);

        newSave.Initialize(this, fileInfo);
        Player = newSave;
        Player.Save();
        ListenForGameSaveRequests();
    }

    /// <summary>
    /// Replaces the current level's save with a copy of the given one, or with an empty one for
    /// null, stored under the level file index given. It is written with the next game save.
    /// </summary>
    public void OverrideCurrentLevelSave(int index, LevelSave save)
    {
        SaveFileInfo fileInfo = GetFileInfo(LevelSave.FileDirectory, LevelSave.FileName, index);
        LevelSave newSave = save == null ? _saveService.InstantiateSave<LevelSave>() : new LevelSave(save);

        newSave.Initialize(this, fileInfo);
        CurrentLevel = newSave;
        CurrentLevel.Save();
    }

    /// <summary>
    /// Deletes the current slot's files, or every slot's with allSaveSlots, and starts over with
    /// empty saves and a cleared playtime. Settings are kept.
    /// </summary>
    public void DeleteSave(bool allSaveSlots)
    {
        if (allSaveSlots)
        {
            for (int i = 0; i < SaveSlotCount; i++)
                DeleteSaveDirectory($"{RemoteDirectory}/{i}");
        }
        else
        {
            DeleteSaveDirectory($"{RemoteDirectory}/{Settings.SaveSlotIndex}");
        }

        ResetSaveData();

        // The counter would otherwise write its old total into the empty time save.
        if (PlaytimeCounter.I)
            PlaytimeCounter.I.Clear();
    }

    public void DeleteSaveDirectory(string directoryPath)
    {
        _saveService.DeleteSaveDirectory(directoryPath);
    }

    /// <summary>
    /// Replaces the slot's saves held in memory with empty ones. They are not flagged for writing,
    /// so a deleted slot stays empty on disk until something is played into it.
    /// </summary>
    public void ResetSaveData()
    {
        Game = CreateSave<GameSave>(GameSave.FileDirectory, GameSave.FileName);
        Resources = CreateSave<ResourceSave>(ResourceSave.FileDirectory, ResourceSave.FileName);
        Player = CreateSave<PlayerSave>(PlayerSave.FileDirectory, PlayerSave.FileName);
        Skins = CreateSave<SkinSave>(SkinSave.FileDirectory, SkinSave.FileName);
        Time = CreateSave<TimeSave>(TimeSave.FileDirectory, TimeSave.FileName);
        Items = CreateSave<ItemSave>(ItemSave.FileDirectory, ItemSave.FileName);

        int levelFileIndex = CurrentLevel != null ? CurrentLevel.FileInfo.index : GetLevelFileIndex(Game.CurrentLevel);
        CurrentLevel = CreateSave<LevelSave>(LevelSave.FileDirectory, LevelSave.FileName, levelFileIndex);

        SaveReady = Settings != null && Settings.SaveReady;
        ListenForGameSaveRequests();
    }

    private T CreateSave<T>(string fileDirectory, string fileName, int index = -1) where T : SaveBase
    {
        T save = _saveService.InstantiateSave<T>();
        save.Initialize(this, GetFileInfo(fileDirectory, fileName, index));
        save.SaveReady = false;
        return save;
    }

    private static void CreateDirectory(string directory)
    {
        string path = Application.persistentDataPath + "/" + directory;

        try
        {
            Directory.CreateDirectory(path);
        }
        catch (Exception e)
        {
            Debug.LogError($"Couldn't create save directory {path}! Exception: {e}");
        }
    }
    #endregion
}
