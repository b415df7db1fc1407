/*
 * Manages one ground tile of a level: it loads its biome asset to set the surface layer and
 * material, animates itself into place when its linked construction finishes, and afterwards
 * clears or lifts objects standing on its surface. Initialize must run first, because it caches
 * the pathfinding pose, applies the biome and subscribes to the construction's events. OnDestroy
 * removes those construction subscriptions again. Built becomes true at once for a tile with no
 * construction, and otherwise only once the construction reports completion or the build animation
 * ends. The level's surface type decides whether "up" means world up or the direction away from
 * the level's origin.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Events;
using Sirenix.OdinInspector;
using Rennotra.ProcessManagement;

public class GroundTile : LevelElement, ISetup, IExecutableElement
{
    public override int ExecutionOrder => -1;
    public const float BuildAnimationDuration = 0.5f;
    /// <summary>
    /// Both neighbour ranges are squared distances: 25 corresponds to 5 units for hexagons and 16
    /// to 4 units for pentagons.
    /// </summary>
    public const float NEIGHBOUR_TILE_HEXAGON_RANGE_SQR = 25f;
    public const float NEIGHBOUR_TILE_PENTAGON_RANGE_SQR = 16f;
    public GroundTileType Type => type;
    public BiomeData BiomeData => biomeData;
    public Transform PawnSpawnPoint => pawnSpawnPoint;
    public MeshFilter SurfaceMeshFilter => surfaceMeshFilter;
    public MeshRenderer SurfaceMeshRenderer => surfaceMeshRenderer;
    public MeshCollider SurfaceMeshCollider => surfaceMeshCollider;
    public FreeLookSettingsRecord FreeLookSettingsRecord => freeLookSettingsRecord;
    public GroundTile[] NeighbourGroundTiles => neighbourGroundTiles;

    public List<int> PathNodeIndexes { get => pathNodeIndexes; set => pathNodeIndexes = value; }

    [Tooltip("This determines if on construction complete, player position gets updated and mountables get destroyed, if inside surface bounds")]
    [SerializeField] protected bool updateSurfaceOnComplete = true;
    [SerializeField] protected GroundTileType type;
    [SerializeField] protected AssetReferenceT<BiomeData> _biomeDataReference;
    /// <summary>
    /// Filled in asynchronously by SetBiome, so it stays null until the first biome load completes.
    /// </summary>
    protected BiomeData biomeData;

    [Space]
    [SerializeField] protected GroundTile[] neighbourGroundTiles = new GroundTile[0];
    [SerializeField] protected GroundTile[] customNeighbourGroundTiles = new GroundTile[0];

    [SerializeField] protected List<int> pathNodeIndexes = new List<int>();
    
    [Space]
    [SerializeField] protected Transform pivot;
    [SerializeField] protected Transform content;
    [SerializeField] protected Transform pawnSpawnPoint;
    [SerializeField] protected Optional<Construction> connectedConstruction;

    [Space]
    [SerializeField] protected MeshFilter surfaceMeshFilter;
    [SerializeField] protected MeshRenderer surfaceMeshRenderer;
    [SerializeField] protected MeshCollider surfaceMeshCollider;

    [Space]
    [SerializeField] protected FreeLookSettingsRecord freeLookSettingsRecord;

    [Header("Debug")]
    [SerializeField] protected bool showNeighbourGroundTiles;
    
    public Transform PathfindingParent { get; private set; }
    public Vector3 PathfindingParentPosition { get; private set; }
    public Quaternion PathfindingParentRotation { get; private set; }
    public bool Built { get; private set; }
    public Optional<Construction> Construction => connectedConstruction;
    public int EdgeCount { get; private set; }
    public int DepthIndex { get; set; }
    
    public int AudioTrackerIndex => _audioTrackerIndex;
    
    public AmbienceControl.AmbienceState ForcedDepth => _forcedDepth;

    /// <summary>
    /// Holds the GUID of the last biome requested, so that a repeat SetBiome call with the same
    /// asset can return without loading anything.
    /// </summary>
    protected string _previousBiomeAssetGUID = string.Empty;

    /// <summary>
    /// One named handle for the build animation, so that OnDisable can stop it.
    /// </summary>
    readonly ProcessHandle _buildAnimationProcess = new ProcessHandle("GroundTile/Build Animation");

    /// <summary>
    /// Sound Settings
    /// </summary>
    [SerializeField] bool _landMarkSound;
    [SerializeField] SoundManager.LandMarkSoundType _lanMarkSoundType;
    [SerializeField] int _audioTrackerIndex;
    [SerializeField] AmbienceControl.AmbienceState _forcedDepth;

    
    /// <summary>
    /// True on spherical levels, where UpdateSurface casts along the tile's position from the
    /// origin instead of world up.
    /// </summary>
    bool _sphericalSurface;
    /// <summary>
    /// Holds the last layer applied, so that SetLayer can skip changes that would do nothing.
    /// </summary>
    LayerMask _currentLayerMask;

    void OnDestroy()
    {
        // Only the construction subscriptions made in Initialize are removed here.
        if (!connectedConstruction.Enabled) return;
        Construction c = connectedConstruction.Value;
        c.OnInitialized.RemoveListener(OnConstructionInitialized);
        c.OnUnlock.RemoveListener(OnConstructionUnlock);
        c.OnConstructStart.RemoveListener(OnConstructionStarted);
        c.OnStageComplete.RemoveListener(BuildAnimation);
        c.OnCompletedAnalytic.RemoveListener(AnalyticConstructionComplete);
        c.OnComplete.action.RemoveListener(OnConstructionComplete);
        EventManager.Events.OnSurfaceTypeChanged.RemoveListener(OnSurfaceTypeChanged);
    }

    public override void OnEnable()
    {
        base.OnEnable();
        // The depth index is reset to the integer value of the forced ambience depth on every
        // enable.
        DepthIndex = (int)_forcedDepth;
    }

    public override void OnDisable()
    {
        // Stops a running scale-in so that it does not keep driving the pivot while the tile is
        // disabled.
        ProcessManager.Kill(_buildAnimationProcess);
        base.OnDisable();
    }

    public override void Initialize(Level level, Action onInitialized = null)
    {
        // Pathfinding uses the content child when it is assigned and the tile itself otherwise,
        // and its pose is cached here and refreshed in UpdateSurface.
        PathfindingParent = content ? content : transform;
        PathfindingParentPosition = PathfindingParent.position;
        PathfindingParentRotation = PathfindingParent.rotation;

        SetSurfaceType(level.LevelSurfaceType);
        // force makes the biome load even when its GUID matches the stored one, so every tile
        // applies its layer and material once at startup.
        SetBiome(_biomeDataReference, true, true);
        // This records the GUID even when SetBiome returned early without loading.
        _previousBiomeAssetGUID = _biomeDataReference.AssetGUID;

        if (connectedConstruction.Enabled)
        {
            Construction c = connectedConstruction.Value;
            c.OnCompletedAnalytic.AddListener(AnalyticConstructionComplete);
            c.OnInitialized.AddListener(OnConstructionInitialized);
            c.OnUnlock.AddListener(OnConstructionUnlock);
            c.OnConstructStart.AddListener(OnConstructionStarted);
            c.OnStageComplete.AddListener(BuildAnimation);
            c.OnComplete.action.AddListener(OnConstructionComplete);
        }
        else
        {
            // A tile with no construction counts as built from the start.
            Built = true;
        }

        base.Initialize(level, onInitialized);
        // A hexagon has 6 edges, and every other tile type is treated as a pentagon with 5.
        EdgeCount = type == GroundTileType.Hexagon ? 6 : 5;
        
        EventManager.Events.OnSurfaceTypeChanged.AddListener(OnSurfaceTypeChanged);
    }

    public virtual void Setup()
    {
    }

    [CalledByEvent]
    public void SetBiome(BiomeDataAssetReferenceLink assetReferenceLink)
    {
        SetBiome(assetReferenceLink.AssetReference);
    }
    
    public void SetBiome(AssetReferenceT<BiomeData> assetReference, bool visual = true, bool force = false, Action callback = null)
    {
        // An empty GUID, or the same GUID without force, only runs the callback, so callers
        // waiting on it still continue.
        if (string.IsNullOrEmpty(assetReference.AssetGUID) || (_previousBiomeAssetGUID.Equals(assetReference.AssetGUID) && !force))
        {
            callback?.Invoke();
            return;
        }
        _previousBiomeAssetGUID = assetReference.AssetGUID;
        // The reference is stored before the load starts, so a load that finishes late can see
        // whether a newer request has replaced it.
        _biomeDataReference = assetReference;

        AssetManager.LoadAsset(assetReference, (BiomeData biomeData) =>
        {
            // If SetBiome(A) and then SetBiome(B) are called before A finishes loading, A's result
            // fails this check and is discarded, and only B gets applied.
            if (!_biomeDataReference.AssetGUID.Equals(assetReference.AssetGUID))
            {
                callback?.Invoke();
                return;
            }
            this.biomeData = biomeData;
            // Errors while applying the layer or material are logged, and the callback still runs
            // afterwards.
            try
            {
                SetCurrentLayer();
                if(visual) SetSurfaceMaterial(biomeData.SurfacePrimaryMaterial);
            }
            catch (Exception e)
            {
                Debug.Log(e, gameObject);
            }
            callback?.Invoke();
        }, true, true);
    }

    protected void SetCurrentLayer() => SetLayer(biomeData.SurfaceLayer);

    protected void SetLayer(LayerMask layerMask)
    {
        if(layerMask == _currentLayerMask) return;
        _currentLayerMask = layerMask;

        // Only the surface collider's object changes layer, and the renderer keeps its own.
        surfaceMeshCollider.gameObject.SetLayer(layerMask);
    }
    
    public virtual void OnPlayerEnterTile()
    {
        SoundManager.I.Ambience.RetriggerCheck(this);
    }

    public virtual void OnPlayerExitTile()
    {
    }
    
    public void SetSurfaceMesh(Mesh mesh)
    {
        // Rendering and collision share one mesh, which keeps the visible surface and the physical
        // surface the same.
        surfaceMeshFilter.sharedMesh = mesh;
        surfaceMeshCollider.sharedMesh = mesh;
    }

    private void SetSurfaceType(LevelSurfaceType surfaceType)
        => _sphericalSurface = surfaceType == LevelSurfaceType.Sphere;

    public virtual void SetSurfaceMaterial(Material material)
    {
        // A null material is rejected and the current material stays in place.
        if (material == null)
        {
            Debug.LogError("Tried to set null material, please report to @Code");
            return;
        }
        surfaceMeshRenderer.sharedMaterial = material;
    }

    public void UpdateSurface()
    {
        // Tiles that have this option turned off leave objects on their surface untouched.
        if(!updateSurfaceOnComplete) return;

        PathfindingParentPosition = PathfindingParent.position;
        PathfindingParentRotation = PathfindingParent.rotation;

        SurfaceMeshFilter.mesh.RecalculateBounds();
        Bounds bounds = SurfaceMeshFilter.mesh.bounds;
        // For bounds of 10 x 2 x 8 the radius is 8 * 0.5 - 0.1 = 3.9, and the cast length is 2 +
        // 3.9 = 5.9.
        float castRadius = Mathf.Min(bounds.size.x, bounds.size.z) * .5f - .1f;

        // On a sphere, "up" at this tile is the normalized direction from the world origin to the
        // tile.
        Vector3 up = _sphericalSurface ? transform.position.normalized : Vector3.up;

        // to is the top of the tile's bounds along up, and lifted bodies are measured against it.
        Vector3 to = transform.position + up * bounds.size.y;
        RaycastHit[] hits = Physics.SphereCastAll(transform.position, castRadius, up, bounds.size.y + castRadius);
        for (int i = 0; i < hits.Length; i++)
        {
            Collider c = hits[i].collider;
            Mountable m;
            // Mountables, or the skins that belong to them, caught inside the tile are destroyed
            // rather than moved.
            if (c.TryGetComponent(out m))
            {
                m.Destroy();
                continue;
            }
            MountableSkin skin;
            if (c.TryGetComponent(out skin))
            {
                skin.Mountable.Destroy();
                continue;
            }
            // Any other collider is only moved when it carries a Rigidbody.
            if (!c.TryGetComponent(out Rigidbody rb)) continue;
            
            Transform t = rb.transform;
            Vector3 toTarget = to - t.position;

            float distance = toTarget.magnitude;
            // Bodies within 0.1 of the top point, or lying above it along up, are left where they
            // are.
            if((distance <= 0.1f) || Vector3.Dot(up, toTarget) < 0.0f) continue;

            // The body is raised along its own up axis by its distance to the top point. Both the
            // Rigidbody and the Transform are set so that the new position takes effect at once.
            Vector3 raisedPosition = t.position + t.up * distance;
            rb.position = raisedPosition;
            t.position = raisedPosition;
        }
    }

    [CalledByEvent]
    private void OnSurfaceTypeChanged(LevelSurfaceType surfaceType)
    {
        SetSurfaceType(surfaceType);
    }

    /// <summary>
    /// Plays the build sound and grows the pivot from zero to full scale over
    /// BuildAnimationDuration; the construction is marked complete and interactable before the
    /// animation starts.
    /// </summary>
    public void BuildAnimation(int stage = 0)
    {
        SoundManager.I.BuildTile(gameObject, _landMarkSound, _lanMarkSoundType);

        IEnumerator buildAnimation = new TransitionLocalScale(
            pivot, BuildAnimationDuration,
            Vector3.zero, Vector3.one,
            AssetManager.I.Curves.GroundTileBuild,
            null,
            CustomTransition.Type.Linear
        ).GetTransition();

        if (connectedConstruction.Enabled)
        {
            connectedConstruction.Value.CompleteConstruction();
            connectedConstruction.Value.InteractionAvailable = true;
        }

        pivot.gameObject.TrySetActive(true);

        // Built only becomes true when the scale-in animation finishes, not when it starts.
        ProcessManager.Run(_buildAnimationProcess, buildAnimation, () => Built = true);
        
        Level.DepthCheckAll();
    }

    void OnConstructionInitialized()
    {
        if (connectedConstruction.Value.Completed)
        {
            Built = true;
        }
        else
        {
            // An unfinished construction starts with its tile hidden at zero scale, which is where
            // BuildAnimation grows it from.
            pivot.gameObject.TrySetActive(false);
            pivot.transform.localScale = Vector3.zero;
        }
    }

    void OnConstructionUnlock()
    {
    }

    void OnConstructionStarted()
    {
    }

    void OnConstructionComplete()
    {
        // A construction that completes while the pivot is still at zero scale, because no build
        // animation has grown it, is snapped straight to full size and shown.
        if (connectedConstruction.Value.Completed && pivot.transform.localScale == Vector3.zero)
        {
            pivot.transform.localScale = Vector3.one;
            pivot.gameObject.TrySetActive(true);
        }
        // Runs after the pivot is shown, so any Mountables or Rigidbodies inside the finished tile
        // are destroyed or lifted out.
        UpdateSurface();
    }

    void AnalyticConstructionComplete()
    {
        SaveManager.I.CurrentLevel.HexCompleted();
    }
}
