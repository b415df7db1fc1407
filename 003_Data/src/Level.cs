/*
 * Runs one game level: the Initialize coroutine applies the planet's surface values, spawns a
 * player for each joined input user, registers the preloaded level elements into ordered dispatch
 * lists and typed caches, builds the map, initializes every element, loads ambience and music, and
 * waits until all elements report Initialized before setting the initialized flag. Setup and
 * StartLevel then run ISetup elements, static batching, cameras, the skybox and player controls.
 * Once initialized, Update, LateUpdate and FixedUpdate forward to the registered elements in
 * ExecutionOrder, publish player and pawn positions to shaders, clean pools and save the main
 * player's position. Each interface has a HashSet for membership and a List kept sorted by
 * ExecutionOrder, and both are changed together.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Data;
using Data.Trackers;
using DG.Tweening;
using Rennotra.ProcessManagement;
using InputManagement;
using Misc;
using World.LevelMap;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Events;


public class Level : MonoBehaviour
{
    /// <summary>
    /// Seconds between PoolManager.CleanPools calls in LateUpdate; Initialize also starts the first
    /// interval, so the first cleanup comes about 20 seconds after loading.
    /// </summary>
    private const float POOL_CLEANUP_COOLDOWN = 20f;


    #region Properties

    #region Fields

    /// <summary>
    /// Only exposed through SharkActivationDelay; nothing in this class reads it otherwise.
    /// </summary>
    [SerializeField]
    private float sharkActivationDelay = 4f;

    /// <summary>
    /// Cleared by Initialize when the saved level records the shark as caught, and by SharkCought,
    /// which Setup subscribes to the OnSharkCought event.
    /// </summary>
    [SerializeField]
    private bool sharkEnabled = true;


    [Space]
    [SerializeField]
    private int index;
    
    [SerializeField]
    private LevelData data;

    [SerializeField]
    private LevelPlanetData planetData;

    [HideInInspector]
    [SerializeField]
    private GameObject[] batchables;
    
    
    [Space]
    [SerializeField]
    protected SkyboxData skybox;
    

    [SerializeField]
    private LevelSurfaceType levelSurface;

    [SerializeField]
    private bool instantShark;
    
    
    [Space]
    [SerializeField]
    private GroundTile playerSpawnTile;

    [SerializeField]
    private Transform playerDeathSpawnTransform;

    /// <summary>
    /// Indexed by LevelManager.SpawnPointIndex in GetPlayerSpawnPoint.
    /// </summary>
    [SerializeField]
    private Transform[] playerSpawnPoints;
    
    
    [Header("Camera")]
    [SerializeField]
    private FreeLookSettingsRecord freeLookSettingsRecord;
    
    
    [Header("Environment")]
    [SerializeField]
    private EnvironmentData environmentData;
    
    
    [Header("NPC")]
    [SerializeField]
    private Optional<float> pawnToggleDistanceSqr = new Optional<float>(300f, true);
    
    [Header("Level Elements")]
    [SerializeField]
    private LevelElement[] preloadedLevelElements;

    [SerializeField]
    [HideInInspector]
    private GroundTile[] groundTiles;
    
    [Tooltip("Leave Unchecked for Dungeons and Arenas")]
    [SerializeField]
    private bool tileEdgeCheck;


    [Header("Resources")]
    [SerializeField]
    private List<Resource> resources = new List<Resource>();
    
    
    [Header("Map")]
    [SerializeField]
    private LevelMap levelMapPrefab;


    [Header("Events")]
    [SerializeField]
    private UnityEvent onLevelSetup;
    
    
    [Header("Debug")]
    [SerializeField]
    private string importLevelElementIndexes;
    
    

    [Space]
    [SerializeField]
    private List<Construction> progressionIgnoreConstructions = new List<Construction>();

    /// <summary>
    /// Set at the end of Initialize. Until then the update loops do nothing, progress reads 0 and
    /// SpawnUser leaves player initialization to the Initialize loop.
    /// </summary>
    private bool initialized;
    /// <summary>
    /// Decided once in Initialize through ShouldSavePlayerPosition; Update checks it before the
    /// timed save.
    /// </summary>
    private bool savePlayerPosition;

    /// <summary>
    /// All registered pawns, whose positions LateUpdate sends to shaders. activePawns is kept
    /// separately and is only exposed.
    /// </summary>
    private readonly HashSet<Pawn> pawns = new HashSet<Pawn>();
    private readonly HashSet<Pawn> activePawns = new HashSet<Pawn>();

    /// <summary>
    /// Sets reject duplicate registration in O(1); each matching Ordered list holds the same
    /// members sorted ascending by ExecutionOrder.
    /// </summary>
    private readonly HashSet<LevelElement> levelElements = new HashSet<LevelElement>();
    private readonly HashSet<ISetup> setupElements = new HashSet<ISetup>();
    private readonly HashSet<IUpdate> updateElements = new HashSet<IUpdate>();
    private readonly HashSet<ILateUpdate> lateUpdateElements = new HashSet<ILateUpdate>();
    private readonly HashSet<IFixedUpdate> fixedUpdateElements = new HashSet<IFixedUpdate>();
    
    private readonly List<LevelElement> levelElementsOrdered = new List<LevelElement>();
    private readonly List<ISetup> setupElementsOrdered = new List<ISetup>();
    private readonly List<IUpdate> updateElementsOrdered = new List<IUpdate>();
    private readonly List<ILateUpdate> lateUpdateElementsOrdered = new List<ILateUpdate>();
    private readonly List<IFixedUpdate> fixedUpdateElementsOrdered = new List<IFixedUpdate>();
    
    /// <summary>
    /// Per-frame copies of the ordered lists, so elements can be added or removed during a callback
    /// without changing the list being iterated.
    /// </summary>
    private readonly List<IUpdate> updateElementsCached = new List<IUpdate>();
    private readonly List<ILateUpdate> lateUpdateElementsCached = new List<ILateUpdate>();
    private readonly List<IFixedUpdate> fixedUpdateElementsCached = new List<IFixedUpdate>();

    /// <summary>
    /// Filled in Initialize and grouped by ResourceType; each list is created with one entry, so
    /// LoadLevelAssets can read index 0.
    /// </summary>
    private readonly Dictionary<ResourceType, List<Resource>> levelResourceCache = new Dictionary<ResourceType, List<Resource>>();

    private readonly Dictionary<RefineryType, List<Refinery>> levelRefineryCache = new Dictionary<RefineryType, List<Refinery>>();
    
    /// <summary>
    /// Filled from the GetProductData callback, possibly after Initialize has moved on; a product
    /// without ResourceData is recorded as ResourceType.None.
    /// </summary>
    private readonly Dictionary<Pickup, List<ResourceType>> levelPickupCache = new Dictionary<Pickup, List<ResourceType>>();

    private readonly HashSet<Portal> levelPortalCache = new HashSet<Portal>();
    
    /// <summary>
    /// Keyed by ElementIndex; Dictionary.Add throws if two preloaded constructions share an index.
    /// </summary>
    private readonly Dictionary<int, Construction> _levelConstructionsCache = new Dictionary<int, Construction>();

    /// <summary>
    /// Resource types per connected dungeon LevelIndex; only the first entry for each index is
    /// kept.
    /// </summary>
    private Dictionary<int,ResourceType[]> DungeonResources { get; } = new();

    private float levelSurfaceRadius;
    private float levelSurfaceGravity;
    private float levelSurfaceClippingThreshold;
    private LevelSurfaceType levelSurfaceType;

    private float poolCleanupTime;
    private float nextPlayerPosSaveTime;
    private int spawnPointIndex;
    private int levelElementIndexDuplicates;
    
    /// <summary>
    /// One handle for every skybox transition; killed when a skybox is applied instantly and in
    /// OnDisable.
    /// </summary>
    private readonly ProcessHandle _skyboxTransitionProcess = new ProcessHandle("Level/Skybox Transition");

    private readonly HashSet<Player> _players = new HashSet<Player>();
    private Player _mainPlayer;
    private LevelMap _map;

    /// <summary>
    /// Fixed 64 slots matching what LateUpdate uploads; pawns past the 64th are not sent to shaders
    /// that frame.
    /// </summary>
    private readonly Vector4[] pawnPositions = new Vector4[64];
    /// <summary>
    /// Assigned at the start of Initialize from the AssetManager.
    /// </summary>
    private ProcessManager _processManager;

    #endregion
    
    
    #region Getter & Setter

    [field: Header("Shark")]
    [field: SerializeField]
    public AssetReferenceT<GameObject> SharkAssetReference { get; private set; }
    
    public int Index => index;
    public LevelData Data => data;

    public float LevelSurfaceRadius => levelSurfaceRadius;
    public float LevelSurfaceGravity => levelSurfaceGravity;
    public float LevelSurfaceClippingThreshold => levelSurfaceClippingThreshold;
    public LevelSurfaceType LevelSurfaceType => levelSurfaceType;
    
    public float SharkActivationDelay => sharkActivationDelay;
    public bool SharkEnabled => sharkEnabled;
    public bool InstantShark => instantShark;

    public GroundTile[] GroundTiles => groundTiles;

    public int SpawnPointIndex => spawnPointIndex;
    public HashSet<Pawn> ActivePawns => activePawns;
    public Transform PlayerDeathSpawnTransform => playerDeathSpawnTransform;
    public Optional<float> PawnToggleDistanceSqr => pawnToggleDistanceSqr;
    
    public FreeLookSettingsRecord FreeLookSettingsRecord => freeLookSettingsRecord;
    public EnvironmentData EnvironmentData => environmentData;

    public Player MainPlayer => _mainPlayer;

    public HashSet<Player> Players => _players;
    public int PlayerCount => _players.Count;
    
    public bool PlayersSpawned { get; private set; }
    
    public Vector3 PlayerPosition { get; private set; }
    
    public bool PawnsPaused { get; private set; }
    
    public HashSet<LevelElement> LevelElements => levelElements;
    
    public bool TileEdgeCheck => tileEdgeCheck;
    
    public LevelPlanetData PlanetData => planetData;
    public Dictionary<RefineryType,List<Refinery>> RefineryCache => levelRefineryCache;
    
    public Dictionary<int,Construction> ConstructionsCache => _levelConstructionsCache;
    
    /// <summary>
    /// Uses UnityEngine.Object's bool conversion, so it is true only while a prefab is assigned and
    /// not destroyed.
    /// </summary>
    public bool MapPrefabAvailable => levelMapPrefab;
    public LevelMap Map => _map;
    #endregion
    
    #endregion


    #region Level Methods

    /// <summary>
    /// Stops any skybox transition still running so it does not keep applying after the level is
    /// disabled.
    /// </summary>
    protected virtual void OnDisable()
    {
        _processManager.Kill(_skyboxTransitionProcess);
    }

    /// <summary>
    /// Throws if InputManager has no users. Elements are registered before any of them is
    /// initialized, so each sees the full caches and element set. The coroutine ends only after
    /// ambience, music and every element have finished.
    /// </summary>
    public virtual IEnumerator Initialize(int levelIndex, LevelData levelData)
    {
        _processManager = AssetManager.I.ProcessManager;
        index = levelIndex;
        this.data = levelData;
        name = levelData.name;
        PlayersSpawned = false;

        EnvironmentManager.I.SetCurrentEnvironment(EnvironmentData);

        SetSurfaceRadius(PlanetData.Radius);
        SetSurfaceGravity(PlanetData.Gravity);
        SetSurfaceClippingThreshold(PlanetData.GroundClippingThreshold);
        SetSurfaceType(levelSurface);
        
        // Spawn Player
        if (InputManager.I.UserCount == 0)
        {
            throw new Exception("Cannot initialize the level without a single user");
        }
        
        
        // Only joined users, ascending by Index, so user 0 spawns first when present.
        IOrderedEnumerable<InputUser> users = InputManager.I.Users.Values.Where(user => user.Joined).OrderBy(user => user.Index);

        foreach (InputUser user in users)
        {
            Player player = user.SpawnPlayer("Player");

            // SpawnPlayer may yield no player; only a live one is registered as a level element.
            if (player)
            {
                AddLevelElement(player);
            }
        }

        PlayersSpawned = true;

        // Reset after the players have spawned, so a later GetPlayerSpawnPoint call, such as
        // SpawnUser for a late joiner, uses the spawn tile instead of the requested index.
        LevelManager.SpawnPointIndex = -1;

        Dictionary<int, ResourcePickupData> remotes = new Dictionary<int, ResourcePickupData>();

        // Preload Level Elements
        for (int i = 0; i < preloadedLevelElements.Length; i++)
        {
            LevelElement levelElement = preloadedLevelElements[i];
            AddLevelElement(levelElement);
            
            // An element can match several of these type checks, so each check runs independently
            // and one element may land in several caches.
            if (levelElement is Resource resource)
            {
                ResourceType type = resource.ResourceData.Type;
                
                if (levelResourceCache.ContainsKey(type))
                {
                    levelResourceCache[type].Add(resource);
                }
                else
                {
                    levelResourceCache.Add(type, new List<Resource> { resource });
                }
            }
            
            if (levelElement is Refinery refinery)
            {
                RefineryType type = refinery.Data.RefineryType;

                if (levelRefineryCache.ContainsKey(type))
                {
                    levelRefineryCache[type].Add(refinery);
                }
                else
                {
                    levelRefineryCache.Add(type, new List<Refinery>{refinery});
                }
            }
            
            if (levelElement is Pickup pickup)
            {
                if (remotes.ContainsKey(pickup.ElementIndex))
                {
                    pickup.SetRemotes(remotes[pickup.ElementIndex]);
                }

                // A pickup with no product key is skipped, and continue also skips the portal and
                // construction checks below for this element.
                if (string.IsNullOrEmpty(pickup.Product.productKey))
                {
                    continue;
                }

                // The cache entry appears only when this callback runs, which may be after
                // Initialize has continued.
                AssetData.GetProductData(pickup.Product.productKey, AssetData.GetType(pickup.Product.productKey), productData =>
                {
                    ResourceData resourceData = productData.ResourceData;
                    
                    if (resourceData)
                    {
                        if (levelPickupCache.ContainsKey(pickup))
                        {
                            levelPickupCache[pickup].Add(resourceData.Type);
                        }
                        else
                        {
                            levelPickupCache.Add(pickup, new List<ResourceType>{ resourceData.Type });    
                        }
                    }
                    else
                    {
                        levelPickupCache.Add(pickup, new List<ResourceType>{ ResourceType.None });
                    }
                });
            }
            
            if (levelElement is Portal portal)
            {
                levelPortalCache.Add(portal);
            }
            
            if(levelElement is Construction construction)
            {
                _levelConstructionsCache.Add(construction.ElementIndex, construction);
            }
        }

        // Records each connected dungeon's resources once per LevelIndex; later duplicates are
        // ignored.
        foreach (var levelPlanet in planetData.ConnectedDungeon)
        {
            if (!DungeonResources.ContainsKey(levelPlanet.LevelIndex))
            {
                DungeonResources.Add(levelPlanet.LevelIndex, levelPlanet.Resources);
            }
            
        }

        // Map
        CreateMap();
        
        // Initialize Level Elements
        List<LevelElement> orderedLevelElements = new List<LevelElement>(levelElementsOrdered);

        // Iterates a copy because an element's Initialize may add or remove level elements, which
        // would otherwise shift the list being walked.
        for (int i = 0, count = orderedLevelElements.Count; i < count; i++)
        {
            orderedLevelElements[i].Initialize(this);
        }
        
        // Ambience
        bool ambienceLoaded = false;
        
        // An empty AssetGUID means no ambience is set. When a load starts, the coroutine does not
        // continue until the load callback sets the flag.
        if (!string.IsNullOrEmpty(planetData.AmbienceReference.AssetGUID))
        {
            AssetManager.LoadAsset<LevelAmbienceSet>(planetData.AmbienceReference, set =>
            {
                SoundManager.I.Ambience.OnLevelInitialize(set);
                ambienceLoaded = true;
            });
        
            yield return new WaitUntil(() => ambienceLoaded);
        }

        // Music
        bool musicLoaded = false;

        // Same pattern as the ambience: the wait only happens when a music reference is set.
        if (!string.IsNullOrEmpty(planetData.MusicDataReference.AssetGUID))
        {
            AssetManager.LoadAsset<MusicData>(planetData.MusicDataReference, musicData =>
            {
                SoundManager.I.Music.SelectPlaylist(musicData);
                musicLoaded = true;
            });
            
            yield return new WaitUntil(() => musicLoaded);
        }

        // Wait for level elements
        poolCleanupTime = Time.time + POOL_CLEANUP_COOLDOWN;
        // Decided once here; a level whose data is marked Debug never writes a return point.
        savePlayerPosition = ShouldSavePlayerPosition();

        // One real-time wait object, reused for every poll, so the 0.1 second interval ignores
        // Time.timeScale.
        WaitForSecondsRealtime cooldown = new WaitForSecondsRealtime(0.1f);

        yield return cooldown;
        
        // Counts uninitialized elements on each 0.1 second poll, including any elements registered
        // while waiting, and continues once none are left.
        while (levelElements.Count(x => !x.Initialized) > 0)
        {
            yield return cooldown;
        }

        // Tile depths are computed after elements have initialized and before the update loops
        // start through the initialized flag.
        DepthCheckAll();
        
        initialized = true;

        // A shark caught on an earlier visit, as stored in the save, keeps the shark disabled for
        // this load.
        if (SaveManager.I.CurrentLevel.SharkCought)
        {
            sharkEnabled = false;
        }
        
        // Runs after initialized is true; before that GetCurrentProgressPercentage would return 0.
        SaveManager.I.CurrentLevel.ProgressPercentage = GetCurrentProgressPercentage();
        SaveDataCache.I.UpdateCacheProgress();
    }

    /// <summary>
    /// Needs MainPlayer to be set. Each player gets skylight only if it is the main player and
    /// switches to the free-look camera. The skybox transition and the real-time wait both use the
    /// MainMenu-to-FreeLook blend duration, and controls and the gameplay screen come only after
    /// that wait.
    /// </summary>
    public IEnumerator StartLevel()
    {
        foreach (Player player in Players)
        {
            player.ToggleSkylight(player.IsMainPlayer);
            
            player.CameraController.SetCamera(PlayerCameraType.FreeLook);
            player.CameraController.ToggleCamera(true);
        }
        
        float duration = MainPlayer.CameraController.GetBlendDuration(nameof(PlayerCameraType.MainMenu),
            nameof(PlayerCameraType.FreeLook));
        
        SetDefaultSkybox(duration);

        yield return new WaitForSecondsRealtime(duration);

        foreach (Player player in Players)
        {
            player.Controls.Enable();
        }
        
        MainPlayer.PlayerCanvas.PauseModule.AddListener();

        GameUI.I.OpenScreen(GameScreenType.Gameplay);
    }

    /// <summary>
    /// Runs ISetup elements in ascending ExecutionOrder over a copy, so setup code may register or
    /// remove elements safely, then batches the static geometry and subscribes the level events.
    /// </summary>
    public virtual void Setup()
    {
        List<ISetup> orderedSetupElements = new List<ISetup>(setupElementsOrdered);
        
        for (int i = orderedSetupElements.Count, j = 0; j < i; j++)
        {
            orderedSetupElements[j].Setup();
        }

        StaticBatchingUtility.Combine(batchables, gameObject);
        
        EventManager.Events.LevelLoaded.AddListener(onLevelSetup.Invoke);
        EventManager.Events.OnSharkCought.AddListener(SharkCought);
    }

    private void SharkCought()
    {
        sharkEnabled = false;
    }


    /// <summary>
    /// Returns until Initialize finishes. Elements run from a snapshot in ExecutionOrder, with null
    /// entries skipped. PlayerPosition comes from the most recent FixedUpdate, and its w component
    /// is 0.
    /// </summary>
    public virtual void Update()
    {
        if (!initialized)
        {
            return;
        }

        updateElementsCached.Clear();
        updateElementsCached.AddRange(updateElementsOrdered);
        
        int count = updateElementsCached.Count;
        float deltaTime = Time.deltaTime;

        for (int i = 0; i < count; i++)
        {
            if (updateElementsCached[i] is not null)
            {
                updateElementsCached[i].OnUpdate(deltaTime);
            }
        }
        
        Vector4 playerPosition4 = new Vector4(PlayerPosition.x, PlayerPosition.y, PlayerPosition.z);
        Shader.SetGlobalVector(ShaderHash.PLAYER_POSITION, playerPosition4);

        // nextPlayerPosSaveTime starts at 0, so the first save happens on the first initialized
        // frame, then at most once per 10 seconds of game time.
        if (savePlayerPosition && Time.time >= nextPlayerPosSaveTime)
        {
            SavePlayerPosition();
            nextPlayerPosSaveTime = Time.time + 10f;
        }
    }


    /// <summary>
    /// Dispatches ILateUpdate elements from a snapshot, cleans pools every POOL_CLEANUP_COOLDOWN
    /// seconds and uploads up to 64 pawn positions for shaders.
    /// </summary>
    private void LateUpdate()
    {
        if (!initialized)
        {
            return;
        }

        float deltaTime = Time.deltaTime;
        
        lateUpdateElementsCached.Clear();
        lateUpdateElementsCached.AddRange(lateUpdateElementsOrdered);
        
        for (int i = 0, count = lateUpdateElementsCached.Count; i < count; i++)
        {
            if (lateUpdateElementsCached[i] is not null)
            {
                lateUpdateElementsCached[i].OnLateUpdate(deltaTime);
            }
        }

        if (Time.time > poolCleanupTime)
        {
            poolCleanupTime = Time.time + POOL_CLEANUP_COOLDOWN;
            PoolManager.CleanPools();
        }
        
        int pawnCount = 0;

        // HashSet order is unspecified, so with more than 64 pawns the frame sets no rule for
        // which 64 are uploaded.
        foreach (Pawn pawn in pawns)
        {
            if (pawnCount >= pawnPositions.Length)
            {
                break;
            }

            PawnSkin pawnSkin = pawn.Skin;
            
            if (pawnSkin)
            {
                Vector3 position = pawnSkin.transform.position;
                float radius = pawnSkin.ApproximateRadius > 0f ? pawnSkin.ApproximateRadius : pawn.Collider.radius;

                // The w component carries 60 percent of the pawn's radius, taken from the skin's
                // approximate radius or, when that is zero or less, the collider radius. Pawns
                // without a skin are skipped, so only the first pawnCount entries are current for
                // this frame.
                pawnPositions[pawnCount++] = new Vector4(position.x, position.y, position.z, radius * 0.6f);
            }
        }
        
        // The whole 64-slot array is uploaded each frame; slots at pawnCount and beyond may hold
        // stale data, so shaders rely on the count.
        Shader.SetGlobalInt(ShaderHash.PAWN_COUNT, pawnCount);
        Shader.SetGlobalVectorArray(ShaderHash.PAWN_POSITIONS, pawnPositions);
    }


    /// <summary>
    /// Fixed-step elements run before PlayerPosition is refreshed, so they see the main player's
    /// position from the previous step.
    /// </summary>
    private void FixedUpdate()
    {
        if (!initialized)
        {
            return;
        }

        float fixedDeltaTime = Time.fixedDeltaTime;
        
        fixedUpdateElementsCached.Clear();
        fixedUpdateElementsCached.AddRange(fixedUpdateElementsOrdered);
        
        for (int i = fixedUpdateElementsCached.Count, j = 0; j < i; j++)
        {
            fixedUpdateElementsCached[j].OnFixedUpdate(fixedDeltaTime);
        }

        if (MainPlayer)
        {
            PlayerPosition = MainPlayer.transform.position;
        }
    }


    /// <summary>
    /// A duration of exactly 0 stops any running transition and applies at once. Any other value
    /// runs ApplyTransition over that many seconds with a linear curve through the shared process
    /// handle.
    /// </summary>
    public void SetSkybox(SkyboxData skybox, float transitionDuration = 0f)
    {
        if (transitionDuration == 0f)
        {
            _processManager.Kill(_skyboxTransitionProcess);
            skybox.Apply();
        }
        else
        {
            _processManager.Run(_skyboxTransitionProcess, skybox.ApplyTransition(transitionDuration, Curves.linear));
        }
    }
    
    /// <summary>
    /// Applies the current default skybox, which may have been replaced by OverrideSkyBox.
    /// </summary>
    public void SetDefaultSkybox(float duration)
    {
        SetSkybox(skybox, duration);
    }
    
    
    /// <summary>
    /// Replaces the stored default only; nothing changes on screen until SetDefaultSkybox or
    /// SetSkybox runs.
    /// </summary>
    public void OverrideSkyBox(SkyboxData skybox)
    {
        this.skybox = skybox;
    }

    /// <summary>
    /// These four setters share one pattern: store the value, then broadcast it through
    /// EventManager so listeners pick up the new surface setting.
    /// </summary>
    public void SetSurfaceRadius(float radius)
    {
        levelSurfaceRadius = radius;
        EventManager.Events.OnSurfaceRadiusChanged.Invoke(radius);
    }

    public void SetSurfaceGravity(float gravity)
    {
        levelSurfaceGravity = gravity;
        EventManager.Events.OnSurfaceGravityChanged.Invoke(gravity);
    }

    private void SetSurfaceClippingThreshold(float clippingThreshold)
    {
        levelSurfaceClippingThreshold = clippingThreshold;
        EventManager.Events.OnSurfaceClippingThresholdChanged.Invoke(clippingThreshold);
    }

    private void SetSurfaceType(LevelSurfaceType surfaceType)
    {
        levelSurfaceType = surfaceType;
        EventManager.Events.OnSurfaceTypeChanged.Invoke(surfaceType);
    }

    /// <summary>
    /// Ignores a null user or one without a player. A player already in _players is not
    /// repositioned. Otherwise it is placed under this level at its spawn point, given player data,
    /// and initialized at once only if the level is already initialized.
    /// </summary>
    public void SpawnUser(InputUser user)
    {
        if (user == null || !user.Player)
        {
            return;
        }
        
        Player player = user.Player;

        if (!_players.Add(player))
        {
            return;
        }

        // The first player becomes main, and user 0 always takes over. Example: user 1 joins first
        // and becomes main; when user 0 joins, user 1 is toggled off and user 0 becomes main.
        if (!_mainPlayer || (user.Index == 0 && _mainPlayer != player))
        {
            if (_mainPlayer)
            {
                _mainPlayer.ToggleMainPlayer(false);
            }
            
            _mainPlayer = player;
            _mainPlayer.ToggleMainPlayer(true);
        }

        (Vector3 position, Quaternion rotation) = GetPlayerSpawnPoint(user.Index);

        // A debug profile JSON position replaces only the position and keeps the spawn rotation; a
        // parse failure logs a warning and keeps the computed position.
        if (!string.IsNullOrEmpty(DebugManager.I.Profile.PlayerSpawnPoint))
        {
            try
            {
                position = JsonUtility.FromJson<Vector3>(DebugManager.I.Profile.PlayerSpawnPoint);
            }
            catch (Exception)
            {
                Debug.LogWarning("Can't parse player spawn point json");
            }
        }
        
        player.transform.SetParent(transform);
        player.transform.SetPositionAndRotation(position, rotation);
        player.Movement.SetupOriginalRespawnPoint(transform, position, rotation);
        player.SetData(AssetManager.I.Assets.PlayerData);

        if (initialized)
        {
            player.Initialize(this);
        }
    }


    /// <summary>
    /// Despawns the player before removing it from _players and destroying its GameObject.
    /// </summary>
    public void DestroyPlayer(Player player)
    {
        player.Despawn();
        _players.Remove(player);
        Destroy(player.gameObject);
    }
    
    
    /// <summary>
    /// Spawn points are spread in a circle one unit from the chosen transform, turned around its up
    /// axis by an even share of 360 degrees per player. Example: MaxUserCount 4 and playerIndex 1
    /// gives 90 degrees, so the player stands one unit to the side of spawnPoint.forward; index 0
    /// stands one unit straight ahead.
    /// </summary>
    private (Vector3 position, Quaternion rotation) GetPlayerSpawnPoint(int playerIndex)
    {
        Transform spawnPoint = transform;
        
        // spawnPointIndex is recorded only when LevelManager requested an index; a missing or
        // out-of-range entry falls back to the spawn tile.
        if (LevelManager.SpawnPointIndex >= 0)
        {
            spawnPointIndex = LevelManager.SpawnPointIndex;

            if (spawnPointIndex < playerSpawnPoints.Length && playerSpawnPoints[spawnPointIndex])
            {
                spawnPoint = playerSpawnPoints[spawnPointIndex];
            }
            else
            {
                spawnPoint = playerSpawnTile.PawnSpawnPoint;
            }
        }
        else if (playerSpawnTile)
        {
            spawnPoint = playerSpawnTile.PawnSpawnPoint;
        }
        
        Vector3 offset = Quaternion.AngleAxis(360f / InputManager.I.MaxUserCount * playerIndex, spawnPoint.up) * spawnPoint.forward * 1f;

        return (spawnPoint.position + offset, spawnPoint.rotation);
    }


    /// <summary>
    /// The parameter hides Component.transform, so this stores the argument and not the level's own
    /// transform.
    /// </summary>
    [CalledByEvent]
    public void ChangeDeathSpawnTransform(Transform transform)
    {
       playerDeathSpawnTransform = transform;
    }

    [CalledByEvent]
    public void SetSharkAssetReference(GameObjectAssetReferenceLink assetReferenceLink)
    {
        this.SharkAssetReference = assetReferenceLink.AssetReference;
    }
    
    #endregion




    #region Save & Load
    
    /// <summary>
    /// Returns false only for level data flagged Debug.
    /// </summary>
    private bool ShouldSavePlayerPosition()
    {
        if (Data.Debug)
        {
            return false;
        }

        return true;
    }
    
    /// <summary>
    /// Writes nothing unless the main player's movement has found a ground tile. It then stores the
    /// rigidbody pose and this level's index as the active return point and saves the game.
    /// </summary>
    private void SavePlayerPosition()
    {
        if (!MainPlayer.Movement.GroundTileFound)
        {
            return;
        }
        
        SaveManager.I.Game.ReturnPointValue.Active = true;
        
        SaveManager.I.Game.ReturnPointValue.Position = MainPlayer.Rigidbody.position;
        SaveManager.I.Game.ReturnPointValue.Rotation = MainPlayer.Rigidbody.rotation;
        SaveManager.I.Game.ReturnPointValue.LevelIndex = Index;
        SaveManager.I.Game.Save();
    }
    
    #endregion
    
    
    
    /// <summary>
    /// Starts the shark asset load and discards its result. For each cached resource type it uses
    /// the first resource's pickup prefab to make sure a pool of at least 3 pickups exists.
    /// Example: a pool holding 1 object grows by 2. It yields once; prefab callbacks may finish
    /// later.
    /// </summary>
    public IEnumerator LoadLevelAssets()
    {
        AssetManager.LoadAsset<Shark>(SharkAssetReference, _ => { }, false, true); 

        foreach (KeyValuePair<ResourceType,List<Resource>> pair in levelResourceCache)
        {
            pair.Value[0].ResourceData.GetPickupPrefab(prefab =>
            {
                const int minObjectCount = 3;
                
                PoolManager.Pool<PickupObject> pool = PoolManager.Validate(prefab, minObjectCount, minObjectCount, true);
                int count = pool.ObjectCount;

                if (count >= minObjectCount)
                {
                    return;
                }
                
                pool.IncreasePoolSize(minObjectCount - count);
            });
        }

        yield return null;
    }

    #region Level Element Management

    /// <summary>
    /// A duplicate element is rejected by the first set and skipped entirely. Otherwise it joins
    /// each interface list it implements, all using its own ExecutionOrder.
    /// </summary>
    public void AddLevelElement(LevelElement levelElement)
    {
        int executionOrder = levelElement.ExecutionOrder;
        
        if (!AddOrderedElement(levelElement, levelElements, levelElementsOrdered, executionOrder))
        {
            return;
        }

        if (levelElement is ISetup setup)
        {
            AddOrderedElement(setup, setupElements, setupElementsOrdered, executionOrder);
        }
        
        if (levelElement is IUpdate update)
        {
            AddOrderedElement(update, updateElements, updateElementsOrdered, executionOrder);
        }
        
        if (levelElement is ILateUpdate lateUpdate)
        {
            AddOrderedElement(lateUpdate, lateUpdateElements, lateUpdateElementsOrdered, executionOrder);
        }
        
        if (levelElement is IFixedUpdate fixedUpdate)
        {
            AddOrderedElement(fixedUpdate, fixedUpdateElements, fixedUpdateElementsOrdered, executionOrder);
        }
    }
    
    
    /// <summary>
    /// Mirrors AddLevelElement: an element not registered is ignored, otherwise it leaves every
    /// interface list it implements.
    /// </summary>
    public void RemoveLevelElement(LevelElement levelElement)
    {
        if (!RemoveOrderedElement(levelElement, levelElements, levelElementsOrdered))
        {
            return;
        }

        if (levelElement is ISetup setup)
        {
            RemoveOrderedElement(setup, setupElements, setupElementsOrdered);
        }
        
        if (levelElement is IUpdate update)
        {
            RemoveOrderedElement(update, updateElements, updateElementsOrdered);
        }
        
        if (levelElement is ILateUpdate lateUpdate)
        {
            RemoveOrderedElement(lateUpdate, lateUpdateElements, lateUpdateElementsOrdered);
        }
        
        if (levelElement is IFixedUpdate fixedUpdate)
        {
            RemoveOrderedElement(fixedUpdate, fixedUpdateElements, fixedUpdateElementsOrdered);
        }
    }


    /// <summary>
    /// Returns false for a duplicate. Otherwise a linear scan inserts before the first entry whose
    /// ExecutionOrder is greater than or equal, so a new element runs ahead of existing ones with
    /// the same order. Example: orders [0,5,10] plus a new 5 inserts at index 1, giving
    /// [0,5(new),5,10].
    /// </summary>
    private static bool AddOrderedElement<T>(T element, HashSet<T> elements, List<T> elementsOrdered, int executionOrder) where T : IExecutableElement
    {
        if (!elements.Add(element))
        {
            return false;
        }

        if (elementsOrdered.Count == 0)
        {
            elementsOrdered.Add(element);
            return true;
        }

        int count = elementsOrdered.Count;

        for (int i = 0; i < count; i++)
        {
            if (elementsOrdered[i].ExecutionOrder >= executionOrder)
            {
                elementsOrdered.Insert(i, element);
                return true;
            }
        }

        elementsOrdered.Insert(count, element);
        return true;
    }


    /// <summary>
    /// Returns false when the set is null or lacks the element; the list removal is a linear
    /// search.
    /// </summary>
    private static bool RemoveOrderedElement<T>(T element, HashSet<T> elements, List<T> elementsOrdered) where T : IExecutableElement
    {
        if (elements == null || !elements.Remove(element))
        {
            return false;
        }

        elementsOrdered.Remove(element);
        return true;
    }


    /// <summary>
    /// Returns 0 before initialization. Constructions that were completed from the start or are in
    /// progressionIgnoreConstructions are not counted. When both kinds exist, the two ratios are
    /// weighted by their totals. Example: 3 of 4 counted constructions done (0.75) and pickups at
    /// 0.5 of 6 give (0.75*4 + 0.5*6) / 10 = 0.6.
    /// </summary>
    public float GetCurrentProgressPercentage()
    {
        // Level is not initialized yet
        if (!initialized)
        {
            return 0.0f;
        }
        
        // Constructions
        int totalConstructionCount = 0;
        int completedConstructionCount = 0;
        float constructionProgressPercentage = 0.0f;

        if (_levelConstructionsCache.Count > 0)
        {
            totalConstructionCount = _levelConstructionsCache.Count(pair => !pair.Value.CompletedInitially &&
                                                                            progressionIgnoreConstructions.All(ignorePair => ignorePair.ElementIndex != pair.Value.ElementIndex));
            
            completedConstructionCount = _levelConstructionsCache.Count(pair =>
                                                                            pair.Value.Completed && !pair.Value.CompletedInitially &&
                                                                            progressionIgnoreConstructions.All(ignorePair => ignorePair.ElementIndex != pair.Value.ElementIndex));
            
            // InverseLerp clamps to the 0 to 1 range; completed never exceeds total, because both
            // counts use the same filter plus Completed.
            constructionProgressPercentage = Mathf.InverseLerp(0, totalConstructionCount, completedConstructionCount);
        }

        // Pickups
        int totalPickupAmount = 0;
        float pickupProgressPercentage = 0.0f;

        if (planetData.DungeonPickupTrackerData != null)
        {
            PickupTrackStatusCollection pickupCollection = planetData.DungeonPickupTrackerData.CreatePickupTrackStatusCollection();

            totalPickupAmount = pickupCollection.GetTotalPickupAmount();
            pickupCollection.GetCompletedPickupAmount();

            pickupProgressPercentage = pickupCollection.GetProgressionPercentage();
        }
        
        // Progress Percentage
        if (totalConstructionCount > 0 && totalPickupAmount > 0)
        {
            return (constructionProgressPercentage * totalConstructionCount + pickupProgressPercentage * totalPickupAmount) / (totalConstructionCount + totalPickupAmount);
        }

        if (totalConstructionCount is > 0)
        {
            return constructionProgressPercentage;
        }

        if (totalPickupAmount is > 0)
        {
            return pickupProgressPercentage;
        }
            
        return 0.0f;
    }
    
    
    /// <summary>
    /// Uses the default world popup prefab at its own local scale with no parent.
    /// </summary>
    public void SpawnWorldPopup(string text, Vector3 position, Quaternion rotation, int layer, Player player, Action callback = null)
    {
        InfoPopup prefab = AssetManager.I.Assets.InfoPopupWorld;
        
        SpawnWorldPopup(prefab, text, position, rotation, prefab.transform.localScale, null, layer, player, callback);
    }
    
    
    /// <summary>
    /// Takes a popup from the pool and adds its return to the callback, so the caller's callback
    /// runs first and the popup goes back to the pool afterwards. The layer is applied to the whole
    /// popup hierarchy after Show.
    /// </summary>
    public void SpawnWorldPopup(InfoPopup prefab, string text, Vector3 position, Quaternion rotation, Vector3 scale, Transform parent, int layer, Player player, Action callback = null, bool scaleAfterParent = true)
    {
        InfoPopup popup = PoolManager.Spawn(prefab);
        
        callback += () => PoolManager.Return(prefab, popup);
        
        popup.Initialize();
        popup.Show(position, rotation, scale, parent, player, null, null, callback, text, scaleAfterParent);
        
        LayerChanger.ChangeLayerRecursively(popup.transform, layer);
    }

    /// <summary>
    /// Does nothing without a prefab. The map is instantiated without a parent and receives this
    /// level in Initialize.
    /// </summary>
    private void CreateMap()
    {
        if (levelMapPrefab)
        {
            // Instantiate
            _map = Instantiate(levelMapPrefab);

            // Initialize
            _map.Initialize(this);
        }
    }

    /// <summary>
    /// True as soon as any player has physics disabled; false with no players.
    /// </summary>
    public bool PlayerIsFishing()
    {
        foreach (Player player in Players)
        {
            // if we are not showing player then we are fishing
            if (!player.PhysicsEnabled)
            {
                return true;
            }
        }

        return false;
    }
    
    /// <summary>
    /// Adds the pawn to the set whose positions LateUpdate uploads; a duplicate is ignored by the
    /// HashSet.
    /// </summary>
    public void AddPawn(Pawn pawn)
    {
        pawns.Add(pawn);
    }


    public void RemovePawn(Pawn pawn)
    {
        pawns.Remove(pawn);
    }


    public void AddActivePawn(Pawn pawn)
    {
        activePawns.Add(pawn);
    }


    public void RemoveActivePawn(Pawn pawn)
    {
        activePawns.Remove(pawn);
    }
    
    
    /// <summary>
    /// Set pausing of pawns globally
    /// </summary>
    public void TogglePawnPause(bool enable)
    {
        // Only stores the flag; other code reads PawnsPaused.
        PawnsPaused = enable;
    }


    /// <summary>
    /// A ForcedDepth above 0 always wins, even with TileEdgeCheck off. Otherwise a tile with fewer
    /// active neighbours than its EdgeCount becomes Edge; a tile with any neighbour already marked
    /// Edge becomes NearEdge; every other tile becomes Mainland. Neighbours not yet checked in this
    /// pass still hold their earlier DepthIndex, so results depend on array order. Example:
    /// EdgeCount 6 with 4 active neighbours gives Edge.
    /// </summary>
    private void DepthCheck(GroundTile tile)
    {
        // force to desired DepthIndex
        if ((int)tile.ForcedDepth > 0)
        {
            tile.DepthIndex = (int)tile.ForcedDepth;
            return;
        }
        
        if (!TileEdgeCheck)
        {
            return;
        }
        
        // automatic setting only when TileEdgeCheck is true
        // Goes through all neighbouring ground tiles to check if the tile is indeed a edge or in the middle.
        int neighbourCount = 0;

        // Check if object is edge:
        foreach (GroundTile neighbourGroundTile in tile.NeighbourGroundTiles)
        {
            if (neighbourGroundTile && neighbourGroundTile.gameObject.activeInHierarchy)
            {
                neighbourCount++;
            }
        }

        // Object is edge
        if (neighbourCount < tile.EdgeCount)
        {
            tile.DepthIndex = (int)AmbienceControl.AmbienceState.Edge;
            return;
        }

        // check if neighbour is indeed an edge (which means that we are next to the edge)
        foreach (GroundTile neighbourGroundTile in tile.NeighbourGroundTiles)
        {
            if (neighbourGroundTile.DepthIndex == (int)AmbienceControl.AmbienceState.Edge)
            {
                tile.DepthIndex = (int)AmbienceControl.AmbienceState.NearEdge;
                return;
            }
        }
        
        // otherwise we are in the middle
        tile.DepthIndex = (int)AmbienceControl.AmbienceState.Mainland;
    }


    /// <summary>
    /// Checks only active tiles, in groundTiles order, which decides which neighbours are already
    /// marked Edge when NearEdge is tested.
    /// </summary>
    public void DepthCheckAll()
    {
        foreach (GroundTile tile in groundTiles)
        {
            if (tile.gameObject.activeInHierarchy)
            {
                DepthCheck(tile);
            }
        }
    }

    /// <summary>
    /// For each preloaded element with a Construction, records it in the current level save as
    /// unlocked, at its final stage with its current resources, and completed. Both saves are
    /// written before the scene restarts, so the reloaded level reads the completed state.
    /// </summary>
    public void CompleteAllConstructions()
    {
        foreach(LevelElement element in preloadedLevelElements)
        {
            if(element && element.TryGetComponent<Construction>(out var construction))
            {
                SaveManager.I.CurrentLevel.UnlockConstruction(construction.ElementIndex, false);
                SaveManager.I.CurrentLevel.SetConstructionData(construction.ElementIndex, construction.StageRequirements.Length, construction.CurrentResources, false);
                SaveManager.I.CurrentLevel.CompleteConstruction(construction.ElementIndex);
            }
        }

        SaveManager.I.CurrentLevel.Save();
        SaveManager.I.Game.Save();

        GameManager.I.RestartScene();
    }

    /// <summary>
    /// Picks only unlocked, incomplete, active and enabled constructions, then calls CompleteStage
    /// once per remaining stage. Example: 5 stage requirements with CurrentStage 2 gives 3 calls.
    /// </summary>
    public void CompleteNextConstructions()
    {
        List<Construction> constructions = new List<Construction>();
        foreach (LevelElement element in preloadedLevelElements)
        {
            if (element && element.TryGetComponent<Construction>(out var construction) && construction.Unlocked && !construction.Completed && construction.isActiveAndEnabled)
            {
                constructions.Add(construction);
            }
        }

        constructions.ForEach(construction =>
        {
            int remainingStages = construction.StageRequirements.Length - construction.CurrentStage;
            for(int i = 0; i < remainingStages; i++)
            {
                construction.CompleteStage();
            }
        });
    }


    #endregion
}
