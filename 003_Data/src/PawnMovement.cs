/*
 * Drives a pawn's rigidbody on each physics step over either a flat level or a spherical one.
 * Initialize caches the rigidbody, the capsule and the layer masks, reads the level's surface
 * radius, gravity, clipping threshold and type, and subscribes to the events that change them
 * later; OnReturn and OnDestroy remove those listeners. Move calls only store a pending velocity.
 * OnLateUpdate moves it into MoveVelocity, and OnFixedUpdate applies it after a sphere-cast ground
 * check, layer effects, movement type selection, vehicle parenting, damping, speed capping and
 * gravity. SetMovementType swaps the MovementData behind all those numbers, and swimming arms a
 * timed shark spawn that OnUpdate checks.
 */
using System;
using Data;
using DG.Tweening;
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.AddressableAssets;
using Random = UnityEngine.Random;

/// <summary>
/// Most members use rigidbody, collider or MovementData, which stay unset until Initialize has run,
/// so Initialize must come before any other call.
/// </summary>
[Serializable]
public class PawnMovement : PawnComponent
{
    public Vector3 Normal => normal;
    public Rigidbody Rigidbody => rigidbody;
    public GroundTile GroundTile => groundTile;
    public MovementData MovementData { get; private set; }
    /// <summary>
    /// Squared so callers can compare it against sqrMagnitude values without a square root; a
    /// capsule radius of 0.5 gives a diameter of 1 and a value of 1.
    /// </summary>
    public float ColliderDiameterSqr { get; private set; }
    public Transform SpawnParent { get => spawnParent; private set => spawnParent = value; }
    /// <summary>
    /// Stored in SpawnParent's space and converted back to world space on read, so the spawn point
    /// moves with its parent; SpawnParent must be assigned before this setter runs.
    /// </summary>
    public Vector3 SpawnPosition
    {
        get => TransformExt.TransformPointUnscaled(SpawnParent, spawnPosition);
        private set => spawnPosition = TransformExt.InverseTransformPointUnscaled(SpawnParent, value);
    }
    public Quaternion SpawnRotaton { get => spawnRotation; private set => spawnRotation = value; }
    /// <summary>
    /// Kept equal to whether groundTile is non-null by SetGroundTile.
    /// </summary>
    public bool GroundTileFound { get; protected set; } = false;
    /// <summary>
    /// Acceleration in local space for the current frame, copied from nextMoveVelocity in
    /// OnLateUpdate and scaled by the fixed delta in OnFixedUpdate.
    /// </summary>
    public Vector3 MoveVelocity { get; private set; }
    /// <summary>
    /// Local-space velocity that OnFixedUpdate wrote to the rigidbody last.
    /// </summary>
    public Vector3 LocalVelocity { get; private set; }
    public Vector3 InputDirection { get; private set; }
    /// <summary>
    /// Normalized in MoveInDirection, and rotated relative to a point in
    /// MoveInDirectionRelativeToPoint.
    /// </summary>
    public Vector3 LocalDirection { get; private set; } = Vector3.forward;
    public MovementType MovementType => movementType;

    
    [Space]
    [SerializeField] protected Surface surface;
    [SerializeField] protected MovementType movementType;

    [Space]
    [SerializeField] protected GroundTile groundTile = null;

    /// <summary>
    /// Written only by UpdateGroundState.
    /// </summary>
    [SerializeField] protected bool grounded = false;

    protected Rigidbody rigidbody;
    protected CapsuleCollider collider;

    /// <summary>
    /// Distance of the walkable surface from the world origin on a sphere, or its height on a flat
    /// level.
    /// </summary>
    protected float surfaceRadius;
    protected float surfaceGravity;
    /// <summary>
    /// How far below the surface radius the pawn may fall while airborne before it is pushed back
    /// out.
    /// </summary>
    protected float surfaceClippingThreshold;
    /// <summary>
    /// Always surfaceRadius minus surfaceClippingThreshold; see UpdateSurfaceClippingRadius.
    /// </summary>
    protected float surfaceClippingRadius;
    /// <summary>
    /// Time.time before which MoveVelocity is not added to the velocity; only SetMovementCooldown
    /// extends it.
    /// </summary>
    protected float movementAvailableTime = 0f;
    private const float DefaultMaxVelocityMultiplier = 1f;

    /// <summary>
    /// Set to 0.2 seconds after each type change; until then only water can switch the type.
    /// </summary>
    protected float movementTypeChangeAvailableTime = 0f;

    protected Vector3 normal;
    /// <summary>
    /// Pending acceleration from the latest Move call; each call overwrites it, so only the last
    /// one in a frame counts.
    /// </summary>
    protected Vector3 nextMoveVelocity = Vector3.zero;
    /// <summary>
    /// Scales acceleration in the Move methods, not the speed cap.
    /// </summary>
    protected float speedDebuffMultiplier = 1f;
    /// <summary>
    /// Scales the speed cap in OnFixedUpdate; restored by ResetMaxVelocityMultiplier.
    /// </summary>
    private float _maxVelocityMultiplier = DefaultMaxVelocityMultiplier;

    protected AssetData.LayerMasks layers;
    protected int groundLayerMask;
    /// <summary>
    /// When true, up is the direction from the world origin to the rigidbody; otherwise it is world
    /// up.
    /// </summary>
    protected bool sphericalSurface = false;
    /// <summary>
    /// Hit with the highest local Y from the last ground check; it persists between steps and seeds
    /// the next check's closest collider.
    /// </summary>
    protected RaycastHit groundHit;
    /// <summary>
    /// Size of both hit buffers; SphereCastNonAlloc returns no more hits than this.
    /// </summary>
    protected virtual int MaxGroundHits => 20;
    protected RaycastHit[] groundHits;

    /// <summary>
    /// True while the pawn and its skin are parented to currentVehicle.
    /// </summary>
    protected bool atachedToVehicle = false;
    protected Vehicle currentVehicle = null;

    protected Transform spawnParent;
    protected Vector3 spawnPosition;
    protected Quaternion spawnRotation;

    /// <summary>
    /// Kept apart from the current spawn so SetOriginalRespawnPoint can restore it later.
    /// </summary>
    protected Transform originalSpawnParent;
    protected Vector3 originalSpawnPosition;
    protected Quaternion originalSpawnRotation;

    public event Action<MovementType> OnMovementTypeChange;

    /// <summary>
    /// Shark spawning needs this flag, the level's own SharkEnabled flag and a swimming arm time
    /// that has passed.
    /// </summary>
    private bool _sharkEnabled = false;
    private bool _instantShark = false;
    private bool _sharkActive = false;
    /// <summary>
    /// 0 means not armed; SetMovementType sets it when swimming starts and clears it on any other
    /// type.
    /// </summary>
    private float _sharkActivationTime = 0f;
    private float _sharkActivationDelay = 0f;
    /// <summary>
    /// Identifies the latest asset load, so a slower callback from an earlier request spawns
    /// nothing.
    /// </summary>
    private float _mostRecentSharkActivationTime = 0f;

    /// <summary>
    /// Holds the hits left after removing colliders whose ignore component excludes this pawn.
    /// </summary>
    private RaycastHit[] _collisionIgnoreFilteredHits;

    
    /// <summary>
    /// Removes the four surface listeners that Initialize adds.
    /// </summary>
    public override void OnReturn()
    {
        EventManager.Events.OnSurfaceRadiusChanged.RemoveListener(OnSurfaceRadiusChanged);
        EventManager.Events.OnSurfaceGravityChanged.RemoveListener(OnSurfaceGravityChanged);
        EventManager.Events.OnSurfaceClippingThresholdChanged.RemoveListener(OnSurfaceClippingThresholdChanged);
        EventManager.Events.OnSurfaceTypeChanged.RemoveListener(OnSurfaceTypeChanged);
    }

    /// <summary>
    /// Does nothing when no Pawn is assigned; otherwise removes the same listeners as OnReturn.
    /// </summary>
    private void OnDestroy()
    {
        if (!Pawn)
        {
            return;
        }

        EventManager.Events.OnSurfaceRadiusChanged.RemoveListener(OnSurfaceRadiusChanged);
        EventManager.Events.OnSurfaceGravityChanged.RemoveListener(OnSurfaceGravityChanged);
        EventManager.Events.OnSurfaceClippingThresholdChanged.RemoveListener(OnSurfaceClippingThresholdChanged);
        EventManager.Events.OnSurfaceTypeChanged.RemoveListener(OnSurfaceTypeChanged);
    }
    
    public override void Initialize(Pawn pawn)
    {
        base.Initialize(pawn);

        // Cached first, because SetMovementType below resizes the collider.
        rigidbody = pawn.Rigidbody;
        collider = pawn.Collider;

        float colliderDiameter = collider.radius * 2f;
        ColliderDiameterSqr = colliderDiameter * colliderDiameter;

        layers = AssetManager.I.Assets.Layers;
        // Only ground and mountable-floor layers can count as ground in the sphere cast.
        groundLayerMask = layers.ground | layers.mountableFloor;
        // Allocated once here so each ground check reuses them, and sized by the virtual
        // MaxGroundHits so a subclass can change the size.
        groundHits = new RaycastHit[MaxGroundHits];
        _collisionIgnoreFilteredHits = new RaycastHit[MaxGroundHits];

        // Surface settings come before the physics reset and the movement type, because
        // OnFixedUpdate reads them on the next step.
        SetSurfaceRadius(pawn.Level.LevelSurfaceRadius);
        SetSurfaceGravity(pawn.Level.LevelSurfaceGravity);
        SetSurfaceClippingThreshold(pawn.Level.LevelSurfaceClippingThreshold);
        SetSurfaceType(pawn.Level.LevelSurfaceType);

        // Clears any leftover motion and moves the body to the transform, so a reused pawn starts
        // at rest where it was placed.
        rigidbody.velocity = Vector3.zero;
        rigidbody.angularVelocity = Vector3.zero;
        rigidbody.position = transform.position;
        rigidbody.rotation = transform.rotation;
        
        LocalVelocity = MoveVelocity = Vector3.zero;
        LocalDirection = Vector3.forward;

        SetSpawnPoint(transform);
        // Forced so MovementData and the collider size are set even when the serialized
        // movementType is already Grounded, where the early return would skip them.
        SetMovementType(MovementType.Grounded, true);
        
        EventManager.Events.OnSurfaceRadiusChanged.AddListener(OnSurfaceRadiusChanged);
        EventManager.Events.OnSurfaceGravityChanged.AddListener(OnSurfaceGravityChanged);
        EventManager.Events.OnSurfaceClippingThresholdChanged.AddListener(OnSurfaceClippingThresholdChanged);
        EventManager.Events.OnSurfaceTypeChanged.AddListener(OnSurfaceTypeChanged);
    }

    public override void OnUpdate(float deltaTime)
    {
        base.OnUpdate(deltaTime);
        
        // The shark check runs every frame, not on physics steps.
        UpdateShark();
    }
    
    private void SetSurfaceRadius(float radius)
    {
        surfaceRadius = radius;
        UpdateSurfaceClippingRadius();
    }

    private void SetSurfaceGravity(float gravity)
    {
        surfaceGravity = gravity;
    }

    private void SetSurfaceClippingThreshold(float clippingThreshold)
    {
        surfaceClippingThreshold = clippingThreshold;
        UpdateSurfaceClippingRadius();
    }

    private void UpdateSurfaceClippingRadius()
    {
        // With a radius of 100 and a threshold of 2, airborne pawns are pushed back out below 98.
        surfaceClippingRadius = surfaceRadius - surfaceClippingThreshold;
    }

    private void SetSurfaceType(LevelSurfaceType surfaceType)
    {
        // Only the Sphere type bends the normal; every other type uses world up.
        sphericalSurface = (surfaceType == LevelSurfaceType.Sphere);
    }

    /// <summary>
    /// Turns the pending Move input into MoveVelocity for the next physics steps. When no Move call
    /// came this frame, MoveVelocity becomes zero, so input has to be sent every frame to keep
    /// driving the pawn.
    /// </summary>
    public override void OnLateUpdate(float deltaTime)
    {
        if (nextMoveVelocity != Vector3.zero)
        {
            MoveVelocity = nextMoveVelocity;
            nextMoveVelocity = Vector3.zero;
        }
        else
        {
            MoveVelocity = Vector3.zero;
        }

        if (!Pawn.State.Mounted)
        {
            return;
        }

        // While mounted, the pawn is placed on the mount's pawn point every frame and its up axis
        // is set to match that point.
        Transform pawnPoint = Pawn.CurrentMountable.Skin.PawnPoint;
        transform.position = pawnPoint.position;
        transform.up = pawnPoint.up;
    }

    public override void OnFixedUpdate(float fixedDeltaTime)
    {
        // On a sphere the level is taken as centered on the world origin, so the normal is the
        // normalized position.
        normal = sphericalSurface ? rigidbody.position.normalized : Vector3.up;

        // Runs before the kinematic check, so the tile and surface stay up to date while physics
        // is off.
        UpdateGroundState();

        // Kinematic bodies get no layer effects, type changes or velocity updates.
        if (rigidbody.isKinematic)
        {
            return;
        }

        // True only when this step found water; it selects the water speed attribute for the cap
        // below.
        bool firstHitInWater = false;
        
        if (grounded)
        {
            int colliderLayer;

            // The layer comes from the tile's surface mesh collider when a tile is known.
            // Otherwise it comes from groundHit, which is the highest hit and may differ from the
            // closest collider that picked the tile.
            if (GroundTileFound && groundTile != null)
            {
                colliderLayer = groundTile.SurfaceMeshCollider.gameObject.layer;
            }
            else
            {
                colliderLayer = groundHit.collider.gameObject.layer;
            }

            bool hittingTileSpecialCaseVehicle = false;

            // Killing does not stop the rest of the step.
            if (GameObjectExt.LayerMaskContainsLayer(layers.death, colliderLayer))
            {
                Pawn.Kill();
            }
            
            // Lava and poison are exclusive, and lava wins when both match.
            if (GameObjectExt.LayerMaskContainsLayer(layers.lava, colliderLayer))
            {
                Pawn.Effects.AddDefaultDebuff(PawnDebuffType.Fire);
            }
            else if (GameObjectExt.LayerMaskContainsLayer(layers.poison, colliderLayer))
            {
                Pawn.Effects.AddDefaultDebuff(PawnDebuffType.Poison);
            }
            
            // Water skips the type-change delay. Repeated steps on water do not re-arm the shark,
            // because SetMovementType returns early while the type is already Swimming.
            if (GameObjectExt.LayerMaskContainsLayer(layers.water, colliderLayer))
            {
                SetMovementType(MovementType.Swimming);
                firstHitInWater = true;
                Pawn.Drop();

                Pawn.Effects.RemoveDebuff(PawnDebuffType.Fire);
            }
            else if (Time.time >= movementTypeChangeAvailableTime)
            {
                bool isUnderwater = GameObjectExt.LayerMaskContainsLayer(layers.underwater, colliderLayer);
                bool isVehicleDrivable = GameObjectExt.LayerMaskContainsLayer(layers.vehicle, colliderLayer);
                bool isVehiclePuzzle = GameObjectExt.LayerMaskContainsLayer(layers.vehiclePuzzle, colliderLayer);
                
                if (isUnderwater)
                {
                    Pawn.Drop(false);
                }
                else if (isVehicleDrivable)
                {
                    // Vehicles are looked up from groundHit's collider. A vehicle whose lossy
                    // scale is zero is ignored, and a different vehicle clears the attach flag so
                    // the pawn is re-parented to it below.
                    Vehicle newVehicle = groundHit.collider.gameObject.GetComponentInParent<Vehicle>();

                    if (newVehicle.transform.lossyScale.magnitude > 0)
                    {
                        if (newVehicle != currentVehicle)
                        {
                            atachedToVehicle = false;
                        }

                        currentVehicle = newVehicle;
                        // Unity's implicit bool conversion, true when currentVehicle is a live
                        // object.
                        hittingTileSpecialCaseVehicle = currentVehicle;
                    }
                }
                else if (isVehiclePuzzle)
                {
                    Vehicle newVehicle = groundHit.collider.gameObject.GetComponentInParent<Vehicle>();

                    if (newVehicle.transform.lossyScale.magnitude > 0)
                    {
                        if (newVehicle != currentVehicle)
                        {
                            atachedToVehicle = false;
                        }

                        currentVehicle = newVehicle;
                        hittingTileSpecialCaseVehicle = currentVehicle;
                    }
                }

                // Priority: Surface component, then the tile's biome, then the layer.
                if (surface)
                {
                    // Applied every step; SetMovementType returns early while the type is
                    // unchanged.
                    SetMovementType(surface.MovementType);
                }
                else if (groundTile && groundTile.BiomeData)
                {
                    SetMovementType(groundTile.BiomeData.MovementType);
                }
                else if (isUnderwater)
                {
                    SetMovementType(MovementType.Underwater);
                }
                else if (isVehicleDrivable)
                {
                    SetMovementType(MovementType.Vehicle);
                }
                else if (isVehiclePuzzle)
                {
                    SetMovementType(MovementType.VehiclePuzzle);
                }
                else
                {
                    SetMovementType(MovementType.Grounded);
                }
            }
            
            // The flag is set only in the branch above, so a step on water or inside the
            // type-change delay counts as not on a vehicle and detaches the pawn.
            if (hittingTileSpecialCaseVehicle)
            {
                if (!atachedToVehicle)
                {
                    atachedToVehicle = true;
                    // Both the pawn and its skin become children of the vehicle, so they ride
                    // along with it.
                    Pawn.transform.SetParent(currentVehicle.transform);
                    Pawn.Skin.transform.SetParent(currentVehicle.transform);
                }
            }
            else if (atachedToVehicle)
            {
                Detach();
            }
        }
        else if (atachedToVehicle)
        {
            Detach();
        }

        // Work in local space, where Y is along the pawn's up and is treated apart from the
        // horizontal plane.
        var localVelocity = transform.InverseTransformDirection(rigidbody.velocity);

        // Damping is a fraction per second: a Damping of 5 and a step of 0.02 remove 10% of the
        // velocity.
        localVelocity -= localVelocity * (MovementData.Damping * fixedDeltaTime);
        
        if (Time.time >= movementAvailableTime)
        {
            // MoveVelocity is acceleration per second: an Acceleration of 50 adds 1 unit/s on a
            // 0.02 step.
            localVelocity += MoveVelocity * fixedDeltaTime;
        }

        Vector3 localHorizontalVelocity = localVelocity.SetY(0f);

        // The debug panel multiplier applies only to players; other pawns use 1.
        float debugMultiplier = Pawn is Player ? DebugPanel.PlayerSpeedMultiplier : DefaultMaxVelocityMultiplier;
        
        // The attribute adds a fraction of the base cap rather than multiplying it.
        float effectMultiplier = firstHitInWater
            ? Pawn.Attributes.WaterMovementSpeedMultiplier.Value
            : Pawn.Attributes.GroundMovementSpeedMultiplier.Value;
        
        // With a MaxVelocity of 6, an attribute of 0.5 and both multipliers at 1, the cap is 6 + 3
        // = 9.
        float maxVelocity = (MovementData.MaxVelocity + (MovementData.MaxVelocity * effectMultiplier)) *
                            _maxVelocityMultiplier * debugMultiplier;

        if (debugMultiplier > 0f)
        {
            maxVelocity *= debugMultiplier;
        }
        
        // Only the horizontal speed is capped; vertical speed is left to gravity.
        if (localHorizontalVelocity.magnitude > maxVelocity)
        {
            localHorizontalVelocity = localHorizontalVelocity.normalized * maxVelocity;
        }

        // On the ground all vertical speed is dropped and the body is snapped to the hit. On a
        // sphere it is placed along the normal at the hit's distance from the origin; on a flat
        // level its Y is set to the hit's Y.
        if (grounded)
        {
            localVelocity = localHorizontalVelocity;

            rigidbody.position = sphericalSurface
                ? normal * groundHit.point.magnitude
                : rigidbody.position.SetY(groundHit.point.y);
        }
        else
        {
            //Calculate manually next the vertical velocity (Y axis)
            localVelocity = localHorizontalVelocity.SetY(localVelocity.y) -
                            new Vector3(0, surfaceGravity  * 10f * fixedDeltaTime, 0);

            // If our follow up position will be too close to the ground, let's stick to it
            if (sphericalSurface)
            {
                // Compares the distance from the origin with the clipping radius, and places the
                // pawn one unit above surfaceRadius, measured from the level's position.
                if (transform.position.magnitude < surfaceClippingRadius)
                {
                    rigidbody.position = Pawn.Level.transform.position + normal * (surfaceRadius + 1);
                }
            }
            else
            {
                // On a flat level the clipping radius and surface radius are used as heights.
                if (transform.position.y < surfaceClippingRadius)
                {
                    rigidbody.position = rigidbody.position.SetY(surfaceRadius + 1);
                }
            }
        }
        
        LocalVelocity = localVelocity;
        
        // Converted back to world space with the rotation the transform has before the alignment
        // below.
        rigidbody.velocity = transform.TransformDirection(localVelocity);

        // Turns the current up onto the normal and keeps the heading; an AlignmentSpeed of 10 and
        // a step of 0.02 move 20% of the way each step.
        Quaternion rotTarget = Quaternion.FromToRotation(transform.up, normal) * transform.rotation;
        rigidbody.rotation = Quaternion.Slerp(transform.rotation, rotTarget, MovementData.AlignmentSpeed * fixedDeltaTime);
    }

    /// <summary>
    /// The order of the assignments keeps the body from being kinematic while the mode is
    /// Continuous, a mode Unity does not support on kinematic bodies.
    /// </summary>
    public virtual void TogglePhysics(bool enable)
    {
        if (enable)
        {
            rigidbody.isKinematic = false;
            rigidbody.collisionDetectionMode = CollisionDetectionMode.Continuous;
        }
        else
        {
            rigidbody.collisionDetectionMode = CollisionDetectionMode.Discrete;
            rigidbody.isKinematic = true;
            
            // Turning physics off also clears the reported motion and points InputDirection
            // forward.
            LocalVelocity = MoveVelocity = Vector3.zero;
            InputDirection = Vector3.forward;
        }
    }

    /// <summary>
    /// Moves the pawn and its skin back to Pawn.InitialParent, or to the current level when that
    /// parent is itself under a Vehicle. The skin moves only when one is set.
    /// </summary>
    private void Detach()
    {
        // Manage the detach point when parent is a vehicle
        // should not respawn on the beach but in the water instead
        Transform rootParent = Pawn.InitialParent;

        if (Pawn.InitialParent.GetComponentInParent<Vehicle>())
        {
            rootParent = LevelManager.I.CurrentLevel.transform;
        }

        atachedToVehicle = false;
        currentVehicle = null;
        Pawn.transform.SetParent(rootParent);
        if (Pawn.SkinSet) Pawn.Skin.transform.SetParent(rootParent);
    }

    /// <summary>
    /// Returns early for the current type unless forced. Otherwise it swaps the MovementData,
    /// resizes the capsule from it, updates the skin, arms or disarms the shark, starts the 0.2
    /// second change delay and raises OnMovementTypeChange.
    /// </summary>
    public virtual void SetMovementType(MovementType type, bool force = false)
    {
        if (type == MovementType && !force)
        {
            return;
        }
        
        movementType = type;

        switch (type)
        {
            case MovementType.Grounded:
                MovementData = Pawn.Data.MovementDatas.ground;
                break;
            case MovementType.Swimming:
                MovementData = Pawn.Data.MovementDatas.water;
                break;
            
            case MovementType.HillClimbing:
                MovementData = Pawn.Data.MovementDatas.hills;
                break;
            case MovementType.VehiclePuzzle:
                MovementData = Pawn.Data.MovementDatas.vehiclePuzzle;
                break;
            case MovementType.Puzzle:
                MovementData = Pawn.Data.MovementDatas.puzzle;
                break;
            case MovementType.LandMid:
                MovementData = Pawn.Data.MovementDatas.landMid;
                break;
            case MovementType.LandHigh:
                MovementData = Pawn.Data.MovementDatas.landHigh;
                break;
            case MovementType.CaveExploring:
                MovementData = Pawn.Data.MovementDatas.caves;
                break;
            case MovementType.Lava:
                MovementData = Pawn.Data.MovementDatas.lava;
                break;
            case MovementType.Swamp:
                MovementData = Pawn.Data.MovementDatas.swamp;
                break;
            case MovementType.Dungeon:
                MovementData = Pawn.Data.MovementDatas.dungeon;
                break;
            case MovementType.Vehicle:
                MovementData = Pawn.Data.MovementDatas.vehicle;
                break;
            case MovementType.Underwater:
                MovementData = Pawn.Data.MovementDatas.underwater;
                break;
            case MovementType.Diving:
                MovementData = Pawn.Data.MovementDatas.diving != null
                    ? Pawn.Data.MovementDatas.diving
                    : Pawn.Data.MovementDatas.underwater; // fallback if not defined
                break;
            // Sleeping keeps the previous MovementData, so the collider below keeps that data's
            // size.
            case MovementType.Sleeping:
                break;
            // Types without their own data use ground movement.
            default:
                MovementData = Pawn.Data.MovementDatas.ground;
                break;
        }
        
        collider.height = MovementData.BodyColliderHeight;
        collider.center = MovementData.BodyColliderCenter;

        if (Pawn.SkinSet)
        {
            Pawn.Skin.SetMovementType(MovementType);
        }

        // Entering water arms the shark after the current delay; any other type disarms it and
        // clears an active shark flag, so the next swim can spawn again.
        if (type == MovementType.Swimming)
        {
            _sharkActivationTime = Time.time + _sharkActivationDelay;
        }
        else
        {
            _sharkActive = false;
            _sharkActivationTime = 0;
        }

        movementTypeChangeAvailableTime = Time.time + 0.2f;

        // Raised after MovementData and the collider have changed, so listeners see the new
        // values.
        OnMovementTypeChange?.Invoke(type);
    }
    
    /// <summary>
    /// A zero direction is ignored and keeps the previous directions. While mounted, and unless
    /// forced, the raw direction goes to the mount instead. Otherwise the pending velocity is the
    /// unit direction times Acceleration, speedMultiplier and the debuff: 40 × 1 × 0.5 gives 20.
    /// </summary>
    public virtual void MoveInDirection(Vector3 localDirection, float speedMultiplier = 1f, bool force = false)
    {
        if (localDirection == Vector3.zero)
        {
            return;
        }

        InputDirection = LocalDirection = localDirection.normalized;
        
        if (Pawn.State.Mounted && !force)
        {
            Pawn.CurrentMountable.Movement.MoveInDirection(localDirection, speedMultiplier);
            return;
        }

        nextMoveVelocity = LocalDirection * (MovementData.Acceleration * speedMultiplier * speedDebuffMultiplier);
    }

    public virtual void MoveInDirectionRelativeToPoint(Vector3 localDirection, Vector3 point,
        float speedMultiplier = 1f, bool force = false)
    {
        if (localDirection == Vector3.zero)
        {
            return;
        }

        InputDirection = localDirection;
        // The local vector from the point to the pawn, flattened onto the local XZ plane, becomes
        // forward, so an input of forward moves away from the point. InputDirection is kept
        // unnormalized here.
        LocalDirection = Quaternion.LookRotation(-transform.InverseTransformPoint(point).SetY(0)) * InputDirection;
        
        if (Pawn.State.Mounted && !force)
        {
            Pawn.CurrentMountable.Movement.MoveInDirectionRelativeToPoint(localDirection, point, speedMultiplier);
            return;
        }

        nextMoveVelocity = LocalDirection * (MovementData.Acceleration * speedMultiplier * speedDebuffMultiplier);
    }

    public virtual void MoveToPoint(Vector3 worldPoint, float speedMultiplier = 1f, bool force = false)
    {
        // When forced, worldPoint is used as a direction, not a target. Otherwise the offset to
        // the point is flattened onto the surface plane and normalized, and forward is used when
        // it is zero.
        Vector3 desiredDirection = force ? worldPoint : Vector3.ProjectOnPlane(worldPoint - transform.position, normal).normalized;

        if (desiredDirection.magnitude == 0f)
        {
            desiredDirection = transform.forward;
        }
        
        MoveInDirection(transform.InverseTransformDirection(desiredDirection), speedMultiplier, force);
    }
    
    public void SetMaxVelocityMultiplier(float multiplier)
    {
        _maxVelocityMultiplier = multiplier;
    }
    
    public void ResetMaxVelocityMultiplier()
    {
        _maxVelocityMultiplier = DefaultMaxVelocityMultiplier;
    }

    public void SetMovementDebuff(float value)
    {
        speedDebuffMultiplier = value;
    }

    public void AddForce(Vector3 force)
    {
        // VelocityChange applies the vector directly as a change of velocity, ignoring mass.
        rigidbody.AddForce(force, ForceMode.VelocityChange);
    }

    public void SetMovementCooldown(float cooldown)
    {
        // Zero and negative cooldowns are ignored; Max keeps a longer one already running, so a
        // lock until 12 stays when a cooldown of 1 is set at 10.
        if (cooldown <= 0)
        {
            return;
        }
        
        movementAvailableTime = Mathf.Max(movementAvailableTime, Time.time + cooldown);
    }

    public void SetLocalDirection(Vector3 direction)
    {
        LocalDirection = direction;
    }

    public void SetSpawnPoint(Transform spawnPoint)
    {
        // Uses the spawn point's world pose; the parent comes from this pawn's own parent, not the
        // spawn point's.
        SetSpawnPoint(spawnPoint.position, spawnPoint.rotation);
    }
    
    public void SetSpawnPoint(Vector3 position, Quaternion rotation)
    {
        // The parent is assigned first, because the SpawnPosition setter converts through it.
        SpawnParent = transform.parent;
        SpawnPosition = position;
        SpawnRotaton = rotation;
    }

    public void SetOriginalRespawnPoint()
    {
        // The same order as SetSpawnPoint: the parent before the position.
        SpawnParent = originalSpawnParent;
        SpawnPosition = originalSpawnPosition;
        SpawnRotaton = originalSpawnRotation;
    }

    public void SetupOriginalRespawnPoint(Transform parent, Vector3 position, Quaternion rotation)
    {
        // Only stores the values; SetOriginalRespawnPoint applies them.
        originalSpawnParent = parent;
        originalSpawnPosition = position;
        originalSpawnRotation = rotation;
    }

    /// <summary>
    /// Takes the unit direction to the other pawn, turns it 135 degrees around this pawn's position
    /// vector (its up on a sphere centered on the origin) and pushes with a velocity change of 5.
    /// </summary>
    public void AvoidPawn(Pawn pawn)
    {
        var center = rigidbody.position;
        
        Vector3 direction = pawn.Rigidbody.position - center;
        direction = Quaternion.AngleAxis(135, center) * direction.normalized;
        AddForce(direction * 5f);
    }

    public virtual void SetGroundTile(GroundTile newGroundTile)
    {
        if (groundTile == newGroundTile)
        {
            return;
        }
        
        groundTile = newGroundTile;
        // Unity's implicit bool: true for a live tile.
        GroundTileFound = groundTile;
    }

    public virtual void SetSurface(Surface newSurface)
    {
        if (surface == newSurface)
        {
            return;
        }

        surface = newSurface;
    }

    /// <summary>
    /// Sphere-casts from the capsule center along the downward normal. A radius of 0.5 plus a
    /// GroundCheckRadius of 0.1 gives 0.6, and a height of 2 plus a GroundCheckLength of 0.2 gives
    /// a length of 1.2. It then drops ignored colliders, takes the highest hit as groundHit and
    /// uses the closest collider to pick the tile and surface.
    /// </summary>
    private void UpdateGroundState()
    {
        Vector3 pawnCenter = transform.TransformPoint(collider.center);
        float radius = collider.radius + MovementData.GroundCheckRadius;
        float length = (collider.height * 0.5f) + MovementData.GroundCheckLength;
        
        int count = Physics.SphereCastNonAlloc(pawnCenter, radius, -normal, groundHits, length, groundLayerMask);

        if (count > 0)
        {
            int nonIgnoredCount = 0;
            int ignoredCount = 0;

            for (int i = 0; i < count; i++)
            {
                RaycastHit hit = groundHits[i];
                // Kept hits are packed to the front of the filtered buffer. After the first call
                // both fields point at the same array, and packing in place still works because
                // the write index i - ignoredCount never passes the read index i.
                if (hit.collider.TryGetComponent(out World.PawnMoveCollisionIgnore collisionIgnore) && collisionIgnore.Ignore(Pawn))
                {
                    ignoredCount++;
                }
                else
                {
                    _collisionIgnoreFilteredHits[i - ignoredCount] = hit;
                    nonIgnoredCount++;
                }
            }

            // From here on groundHits refers to the filtered buffer.
            groundHits = _collisionIgnoreFilteredHits;
            count = nonIgnoredCount;
        }
        
        if (count > 0)
        {
            // Starts from the previous ground collider, so when every hit is skipped below the
            // pawn stays grounded on it; with no previous collider it becomes ungrounded.
            Collider closestCollider = groundHit.collider;
            float closestColliderDistance = float.PositiveInfinity;
            float highestPoint = float.NegativeInfinity;

            for (int i = 0; i < count; i++)
            {
                RaycastHit hit = groundHits[i];

                // For perfectly circular surfaces, sphere casts sometimes return hit points that are nearly perfectly centered at the surface's transform.position
                // Raycasting forward from the hit point finds the true hit point in these cases
                if (hit.point == Vector3.zero)
                {
                    Vector3 closestColliderUp = hit.collider.transform.up;

                    Vector3 directionToSurface = Vector3.ProjectOnPlane(hit.collider.transform.position - pawnCenter, closestColliderUp) - closestColliderUp;
                    Vector3 forwardDirection = directionToSurface.normalized;

                    // The raycast's out parameter replaces hit with the true contact, and a hit
                    // that the ray misses is skipped.
                    if (forwardDirection != Vector3.zero &&
                        !hit.collider.Raycast(new Ray(pawnCenter, forwardDirection), out hit, directionToSurface.magnitude))
                    {
                        continue;
                    }
                }

                // Height is measured along the pawn's local up, so the highest contact becomes
                // groundHit, which drives snapping and the layer checks.
                float hitYDist = transform.InverseTransformPoint(hit.point).y;
                if (hitYDist > highestPoint)
                {
                    groundHit = hit;
                    highestPoint = hitYDist;
                }
                
                // Squared distance from the capsule center decides the closest collider, which
                // picks the tile and the surface.
                float colliderDistance = (pawnCenter - hit.point).sqrMagnitude;
                if (colliderDistance < closestColliderDistance)
                {
                    closestCollider = hit.collider;
                    closestColliderDistance = colliderDistance;
                }
            }

            if (closestCollider)
            {
                grounded = true;
                SetGroundTile(closestCollider.GetComponentInParent<GroundTile>());
                SetSurface(closestCollider.GetComponentInParent<Surface>());
                return;
            }
        }

        // With no ground, the surface is cleared and the current tile is told the pawn left before
        // it is cleared.
        SetSurface(null);

        if (groundTile)
        {
            groundTile.OnPlayerExitTile();
            SetGroundTile(null);
        }

        grounded = false;
    }

    /// <summary>
    /// Returns false with null data when no tile is known, and also when the tile has no BiomeData.
    /// </summary>
    public bool GetGroundTileBiomeData(out BiomeData biomeData)
    {
        if (!GroundTileFound)
        {
            biomeData = null;
            return false;
        }

        biomeData = groundTile.BiomeData;
        return biomeData;
    }

    /// <summary>
    /// Copies the mount's directions, so the pawn keeps facing the way it rode; does nothing
    /// without a mount.
    /// </summary>
    public void OnDismount()
    {
        if (!Pawn.CurrentMountable)
        {
            return;
        }
        
        InputDirection = Pawn.CurrentMountable.Movement.InputDirection;
        LocalDirection = Pawn.CurrentMountable.Movement.LocalDirection;
    }

    public void ToggleShark(bool enable)
    {
        _sharkEnabled = enable;
    }

    public void ToggleInstantShark(bool enable)
    {
        // Passed to the shark's Setup when it spawns.
        _instantShark = enable;
    }

    public void SetSharkActivationDelay(float activationDelay)
    {
        // Read only when swimming starts; a change later does not move a time that is already
        // armed.
        _sharkActivationDelay = activationDelay;
    }

    /// <summary>
    /// The four event handlers forward the new level values to the setters Initialize used.
    /// </summary>
    [CalledByEvent]
    private void OnSurfaceRadiusChanged(float surfaceRadius)
    {
        SetSurfaceRadius(surfaceRadius);
    }
    
    [CalledByEvent]
    private void OnSurfaceGravityChanged(float surfaceGravity)
    {
        SetSurfaceGravity(surfaceGravity);
    }
    
    [CalledByEvent]
    private void OnSurfaceClippingThresholdChanged(float surfaceClippingThreshold)
    {
        SetSurfaceClippingThreshold(surfaceClippingThreshold);
    }
    
    [CalledByEvent]
    private void OnSurfaceTypeChanged(LevelSurfaceType surfaceType)
    {
        SetSurfaceType(surfaceType);
    }

    /// <summary>
    /// Spawns at most one shark per swim. It needs both enable flags, an armed time that has passed
    /// and no active shark. The asset loads asynchronously, and the callback compares its captured
    /// unscaled time with the newest one, so only the latest request spawns.
    /// </summary>
    protected virtual void UpdateShark()
    {
        if (!_sharkEnabled ||
            !Pawn.Level.SharkEnabled ||
            _sharkActive ||
            _sharkActivationTime == 0f ||
            Time.time < _sharkActivationTime)
        {
            return;
        }

        _sharkActive = true;

        float activationTime = Time.unscaledTime;
        _mostRecentSharkActivationTime = activationTime;

        AssetManager.LoadAsset<Shark>(Pawn.Level.SharkAssetReference, prefab =>
        {
            if (_mostRecentSharkActivationTime != activationTime)
            {
                return;
            }

            Shark shark = PoolManager.Spawn(prefab);
            shark.Initialize(Pawn.Level);
            shark.Setup(prefab, Pawn, _instantShark);
        });
    }
}
