/*
 * Boots the game scene and drives scene-level flow: startup, starting gameplay, pausing, changing
 * level and reloading the scene. Start runs as a coroutine on each scene load, freezing time,
 * resetting events, pools and saves, loading the level additively, then opening the screen chosen
 * by the static start state before fading in. ChangeLevel and RestartScene end by loading the game
 * scene again in single mode, which rebuilds this object, so the static start state, source and
 * flags carry choices across that reload. Long steps run as named processes, which OnDisable
 * kills.
 */
using Rennotra.ProcessManagement;
using Managers.Effect;
using System.Collections;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.SceneManagement;
using DG.Tweening;

public class GameManager : MonoBehaviour
{
    /// <summary>
    /// Sentinel level index for the menu; Start swaps it for the saved previous level.
    /// </summary>
    public const int MENU_LEVEL_INDEX = -2001;

    public static GameManager I { get; private set; }

    /// <summary>
    /// True only until the first Start finishes; being static, it stays false across later scene
    /// reloads.
    /// </summary>
    public static bool InitialLaunch { get; private set; } = true;
    public static bool QuittingApplication { get; private set; }
    /// <summary>
    /// Set by RestartScene and cleared near the end of Start in the reloaded scene, so restart
    /// requests in between are ignored.
    /// </summary>
    public static bool Restarting { get; private set; }
    public static bool PairingQueued { get; private set; }

    /// <summary>
    /// Reflects only whether the platform reports a network route, not whether any server answers.
    /// </summary>
    public bool Connected => Application.internetReachability != NetworkReachability.NotReachable;
    public int SecondsOnEpochLoad { get; private set; }
    public int ServerEpochTime { get; private set; }
    public bool GameLoaded { get; private set; }
    public bool GameStarting { get; private set; }
    public bool GameStarted { get; private set; }

    // Enter a game state here
    [Space]
    public GameState currentGameState;

    // Is the gameplay currently paused
    public bool paused;

    [Space]
    [SerializeField] private Transform effectHolder = null;

    public static StartGameStateType StartGameState { get; private set; } = StartGameStateType.MainMenu;
    public static StartGameSourceType StartGameSource { get; private set; } = StartGameSourceType.Default;

    private readonly ProcessHandle _startGameProcess = new ProcessHandle("GameManager/Start Game");
    private readonly ProcessHandle _changeLevelProcess = new ProcessHandle("GameManager/Change Level");
    private readonly ProcessHandle _restartSceneProcess = new ProcessHandle("GameManager/Restart Scene");

    private SaveManager _saveManager = null;
    /// <summary>
    /// Time scale captured by Pause and restored by Unpause.
    /// </summary>
    private float _previousTimeScale;
    private ScreenResolutionListener _screenResolutionListener = null;

    private ProcessManager _processManager = null;

    private void Awake()
    {
        if (I)
        {
            Destroy(gameObject);
            return;
        }

        I = this;

        QuittingApplication = false;
        _screenResolutionListener = new ScreenResolutionListener();
    }

    private void OnDestroy()
    {
        if (I == this) I = null;
    }

    /// <summary>
    /// Kills the three named processes so their coroutines stop with this object, for example when
    /// the scene is replaced by a reload.
    /// </summary>
    private void OnDisable()
    {
        _screenResolutionListener.Disable();

        _processManager.Kill(_startGameProcess);
        _processManager.Kill(_changeLevelProcess);
        _processManager.Kill(_restartSceneProcess);

        EffectManager.DestroyAll();
    }

    private void OnApplicationQuit()
    {
        QuittingApplication = true;
    }

    private IEnumerator Start()
    {
        _processManager = AssetManager.I.ProcessManager;

        _saveManager = SaveManager.I;

        // Time stays frozen for the whole load; only StartGame sets it back to 1.
        Time.timeScale = 0f;
        RenderSettings.fog = false;

        SecondsOnEpochLoad = (int)Time.unscaledTime;

        DG.Tweening.DOTween.Init(recycleAllByDefault: true, useSafeMode: true, DG.Tweening.LogBehaviour.Default);

        // Must run before the managers below register listeners, because it replaces the event
        // groups they would subscribe to.
        EventManager.Initialize();

        AssetManager.I.Initialize();

        // Pools are cleaned and reset before the default pools are created on top of them.
        PoolManager.CleanPools(true);
        PoolManager.ResetPools();

        AssetManager.I.Assets.InitializeDefaultPools();

        yield return _saveManager.CheckSaveFileHierarchy();

        _saveManager.LoadSettings();
        while (_saveManager.Settings == null) yield return null;

        _saveManager.LoadMainSaves();
        _saveManager.LoadLevelSaves();

        EffectManager.Initialize(effectHolder);
        DebugManager.I.Initialize();
        LevelManager.I.Initialize();
        SaveDataCache.I.CacheData();

        VALLALIO.Steam.SteamManager.I.Initialize();
        yield return VALLALIO.Achievements.AchievementManager.I.Initialize();

        // On a menu start with no queued pairing, input is reset to a single user holding every
        // connected device.
        if (StartGameState == StartGameStateType.MainMenu && !PairingQueued)
        {
            InputManagement.InputManager.I.RemoveAllUsers();
            InputManagement.InputManager.I.AddUser("Keyboard", UnityEngine.InputSystem.InputSystem.devices.ToArray());
        }

        int levelIndex = _saveManager.Game.CurrentLevel;
        // Example: on first launch with CurrentLevel equal to -2001, the index becomes
        // PreviousLevel before loading and the save records it; on later loads the menu index is
        // kept here and handled after the fade below.
        if (InitialLaunch && levelIndex == MENU_LEVEL_INDEX)
        {
            levelIndex = _saveManager.Game.PreviousLevel;
            _saveManager.Game.SetLevel(levelIndex);
        }

        LevelData levelData = LevelManager.I.GetLevelData(levelIndex);
        GameUI.I.Initialize(levelData);

        GameUI.I.LoadingScreen.Progress = 0.3f;

        Level loadedLevel = null;
        yield return LevelManager.I.LoadLevel(levelData, (Level level) =>
        {
            loadedLevel = level;
        });

        // Stops the coroutine with GameLoaded false and time scale still 0, so no screen is
        // opened.
        if (!loadedLevel)
        {
            Debug.LogError(string.Format("Failed to load level ({0})", levelIndex));
            yield break;
        }

        EnvironmentManager.I.Initialize();
        Managers.SettingsManager.I.Initialize(_saveManager.Settings);

        yield return GameUI.I.Setup(loadedLevel);

        EventManager.Events.LevelLoaded.Invoke();

        PlaytimeCounter.I.Initialize();

        GameUI.I.LoadingScreen.Progress = 1f;
        yield return new WaitUntil(() => GameUI.I.LoadingScreen.Fill >= 1f);

        Restarting = false;
        GameLoaded = true;

        // A queued pairing overrides the start state and opens the coop screen instead.
        if (PairingQueued)
        {
            PairingQueued = false;

            GameUI.I.OpenScreen(GameScreenType.Coop, true);
        }
        else
        {
            switch(StartGameState)
            {
                case StartGameStateType.Gameplay:
                    StartGame(true);
                break;

                case StartGameStateType.MainMenu:
                    GameUI.I.OpenScreen(GameScreenType.MainMenu, true, false, true);
                break;

                case StartGameStateType.CharacterSelection:
                    GameUI.I.OpenScreen(GameScreenType.Coop, true, false, true);
                break;
            }
        }

        yield return GameUI.I.LoadingScreen.FadeIntoGameSequence();

        // Reached with the menu index only after first launch, since that case was replaced above;
        // the save is pointed back at the previous level and written once the scene has faded in.
        if (levelIndex == MENU_LEVEL_INDEX)
        {
            levelIndex = _saveManager.Game.PreviousLevel;
            _saveManager.Game.SetLevel(levelIndex);
            _saveManager.CheckSave(null);
        }

        InitialLaunch = false;
    }

    private void Update()
    {
        GameUI.I.OnUpdate();

        Shader.SetGlobalFloat(ShaderHash.UNSCALED_TIME, Time.unscaledTime);
    }

    private void OnApplicationPause(bool appPaused)
    {
        // While the game itself is paused, app pause changes raise no event.
        if (paused) return;

        if (appPaused) EventManager.Events.OnAppPaused.Invoke();
        else EventManager.Events.OnAppUnPaused.Invoke();
    }

    // Methods (Can be called via C# or Unity events)

    public void StartGame(bool startLevel)
    {
        // Calling again during gameplay does nothing, so the start sequence events fire once per
        // entry into the gameplay state.
        if (currentGameState == GameState.Gameplay) return;

        GameStarting = true;
        _saveManager.ResetAutoSaveTimer();

        Time.timeScale = 1f;

        currentGameState = GameState.Gameplay;

        SoundManager.I.StartGamePlayback();
        GameUI.I.PreLoadUI(GameScreenType.Pause);
        EventManager.Events.StartGameSequenceStarted.Invoke();

        // With startLevel false, gameplay is marked started at once; otherwise the level's
        // StartLevel routine runs as the start process and StartedGame is handed to the process
        // manager with it.
        if (!startLevel)
        {
            StartedGame();
            return;
        }

        _processManager.Run(_startGameProcess, LevelManager.I.CurrentLevel.StartLevel(), StartedGame);

        // Local function shared by both paths: records Gameplay as the start state for the next
        // reload, then announces that the sequence finished.
        void StartedGame()
        {
            GameStarted = true;

            SetStartGameState(StartGameStateType.Gameplay);
            EventManager.Events.StartGameSequenceFinished.Invoke();
        }
    }

    public void ChangeLevel(int levelIndex, int spawnPointIndex = -1, float delay = 0, StartGameStateType startGameState = StartGameStateType.Gameplay, StartGameSourceType source = StartGameSourceType.Level)
    {
        // A delay uses WaitForSeconds, which counts scaled time, so the wait does not advance
        // while the time scale is 0.
        _processManager.Run(_changeLevelProcess, Execute(delay, levelIndex, spawnPointIndex, startGameState, source));

        IEnumerator Execute(float delay, int levelIndex, int spawnPointIndex, StartGameStateType startGameState, StartGameSourceType source)
        {
            EventManager.Events.ChangeLevelSequenceStarted.Invoke();
            if (delay > 0)
                yield return new WaitForSeconds(delay);

            // The new level is written to the save before the restart because the next Start reads
            // CurrentLevel from the save; SpawnPointIndex is static, so it survives the reload.
            _saveManager.Game.SetLevel(levelIndex);
            LevelManager.SpawnPointIndex = spawnPointIndex;

            EventManager.Events.ChangeLevelSequenceFinished.Invoke();
            RestartScene(startGameState, source);
        }
    }

    public void Pause()
    {
        if (paused) return;

        paused = true;

        // Example: pausing during gameplay stores 1 and Unpause restores 1; pausing before
        // StartGame stores 0.
        _previousTimeScale = Time.timeScale;
        Time.timeScale = 0f;

        EventManager.Events.OnGamePaused.Invoke();
    }

    public void Unpause()
    {
        if (!paused) return;

        paused = false;

        Time.timeScale = _previousTimeScale;

        EventManager.Events.OnGameUnPaused.Invoke();
    }

    public void RestartScene(StartGameStateType startGameState = StartGameStateType.Gameplay, StartGameSourceType source = StartGameSourceType.Default, bool reloadSaves = false)
    {
        // With reloadSaves, settings are saved and all saves reloaded; otherwise player effect
        // lifetimes are updated and the save checked. Passing Default as source keeps the current
        // StartGameSource.
        if (Restarting) return;

        if (reloadSaves)
        {
            _saveManager.CheckSettingsSave(null);
            _saveManager.Reload();
        }
        else
        {
            _saveManager.Player.UpdateEffectLifetimes();
            _saveManager.CheckSave(null);
        }

        Restarting = true;

        SetStartGameState(startGameState);
        SetStartGameSource(source == StartGameSourceType.Default ? StartGameSource : source);

        _processManager.Run(_restartSceneProcess, CO_RestartSceneProcess());

        IEnumerator CO_RestartSceneProcess()
        {
            // Clears all DOTween tweens before the scene is replaced, so none keep targeting
            // objects that are about to be destroyed.
            DG.Tweening.DOTween.Clear(true);

            if (GameUI.I.LoadingScreen)
                yield return GameUI.I.LoadingScreen.FadeOutOfGameSequence();

            // Holds the reload until any save in progress ends, so the scene is not replaced
            // mid-save.
            if (_saveManager.Saving)
                yield return new WaitUntil(() => !_saveManager.Saving);

            // Single mode unloads every loaded scene, including the additive level, and the new
            // game scene runs Start again.
            yield return Addressables.LoadSceneAsync("GameScene", LoadSceneMode.Single, true, 0);
        }
    }

    /// <summary>
    /// Read by the next Start: it skips the keyboard user reset and opens the coop screen instead
    /// of the start-state screen.
    /// </summary>
    public static void EnqueuePairing()
    {
        PairingQueued = true;
    }

    // ======================================== STATIC HELPERS ========================================

    private static void SetStartGameState(StartGameStateType type) => StartGameState = type;
    private static void SetStartGameSource(StartGameSourceType source) => StartGameSource = source;
}
