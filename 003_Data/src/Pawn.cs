/*
 * Pawn is the root of a character. It keeps references to its PawnComponents, its skin, its
 * billboard UI, its mount and any carried object, and it forwards lifecycle, pooling and per-frame
 * calls to each component. Initialize sorts the components array by descending ExecutionOrder, and
 * every loop walks that array backward. As a result, components are visited in ascending
 * ExecutionOrder: orders 3, 1, 2 sort to 3, 2, 1 and run as 1, 2, 3. Death and Despawn share the
 * same teardown order: release the mount, drop the carried object, turn physics off, notify
 * components, UI, skin and protector, then fire and clear the events. Registration with Level
 * happens in Initialize and again in OnEnable once Initialized is true, and it is undone in
 * OnDisable and OnDestroy.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections;
using Cinemachine;
using DG.Tweening;
using Rennotra.ProcessManagement;
using Pawns;
using Pawns.Attributes;
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Events;
using Pawns.Behaviours;

/// <summary>
/// Character root that owns its PawnComponents and drives them from the level's update, late update
/// and fixed update ticks; work runs only while UpdateAvailable holds, unless the caller passes force
/// as true.
/// </summary>
public class Pawn : LevelElement, IUpdate, IExecutableElement, ILateUpdate, IFixedUpdate, IPoolable, Interfaces.IPawnProtector
{
    #region SERIALIZED

    /// <summary>
    /// Supplies the Gang, the name prefix used in Initialize and the interaction field of view,
    /// radius and body offset that the CanSee overloads read.
    /// </summary>
    [SerializeField] protected PawnData pawnData;
    [Header("Components"), SerializeField] protected PawnAttributes attributes;
    [SerializeField] protected Data.Repositories.EffectRepository.PawnEffects effects;
    [SerializeField] protected PawnHealth health;
    [SerializeField] protected PawnCombat combat;
    [SerializeField] protected PawnActions actions;
    [SerializeField] protected PawnMovement movement;
    [SerializeField] protected PawnInventory inventory;
    [SerializeField] protected PawnState state;

    [Header("Pawn")]
    [SerializeField] protected Optional<Transform> billboard;
    [SerializeField] private Optional<AssetReference> pawnUIOverride;
    [SerializeField] protected Rigidbody rigidbody;
    [SerializeField] protected CapsuleCollider collider;
    [SerializeField, Space] protected LevelElement[] levelElements;

    /// <summary>
    /// ForceSetup fills this from the children in hierarchy order, and Initialize reorders it by
    /// ExecutionOrder before any component is initialized.
    /// </summary>
    [SerializeField, HideInInspector] protected PawnComponent[] components;

    #endregion

    public event Action OnDestroying;
    public event Action OnSkinChange;
    public event System.Action<MovableObject> OnMovableObjectChange;

    public override int ExecutionOrder => 1;

    public Gang Gang => pawnData.Gang;
    public PawnAttributes Attributes => attributes;
    public Data.Repositories.EffectRepository.PawnEffects Effects => effects;
    public PawnHealth Health => health;
    public PawnCombat Combat => combat;
    public PawnActions Actions => actions;
    public PawnMovement Movement => movement;
    public PawnInventory Inventory => inventory;
    public PawnState State => state;
    public PawnData Data => pawnData;
    public Rigidbody Rigidbody => rigidbody;
    public CapsuleCollider Collider => collider;
    public Optional<Transform> Billboard => billboard;

    public PawnBillboardController PawnBillboardController { get; private set; }
    public bool SkinSet => Skin != null;
    
    public UnityEventDeath OnDeathEvent { get; } = new UnityEventDeath();
    public UnityEvent OnDespawn { get; } = new UnityEvent();
    
    public UnityEvent<Interfaces.IPawnProtector> OnStartProtect { get; } = new();
    public UnityEvent<Interfaces.IPawnProtector> OnStopProtect { get; } = new();
    
    public Transform InitialParent { get; protected set; }
    public PawnSkin Skin { get; set; }
    public MovableObject CurrentMovableObject { get; private set; }
    public Mountable CurrentMountable { get; private set; }
    public Pawns.PawnProtectController ProtectController { get; set; }
    public CustomPawnSpawner CustomSpawner { get; set; }
    public Interfaces.ISelectable Attachment { get; set; }

    /// <summary>
    /// Starts false, and TogglePhysics compares against it, so a first TogglePhysics(false) without
    /// force changes nothing.
    /// </summary>
    bool _physicsEnabled = false;
    /// <summary>
    /// Raised on every SetSkin call, so the death and despawn listeners captured with an older
    /// number stop returning the skin.
    /// </summary>
    int _skinVersion;
    /// <summary>
    /// Set only in SetSkin, and both CanSee overloads measure from it, so they need a skin to have
    /// been set first.
    /// </summary>
    protected Transform SkinTransform;

    public bool PhysicsEnabled => _physicsEnabled;

    public virtual void OnSpawn()
    {
        for (int i = components.Length - 1; i >= 0; i--)
            components[i].OnSpawn();
    }

    /// <summary>
    /// Undoes pooled use: components and UI entries are told first, billboard entries are released,
    /// death listeners are dropped, and Initialized is cleared so OnEnable and OnDisable do nothing
    /// until Initialize runs again.
    /// </summary>
    public virtual void OnReturn()
    {
        for (int i = components.Length - 1; i >= 0; i--)
            components[i].OnReturn();

        if (PawnBillboardController)
        {
            foreach (PawnUI ui in PawnBillboardController.GetAllEntities().Cast<PawnUI>())
                ui.OnDisable();

            PawnBillboardController.ReleaseAll(true);
        }

        OnDeathEvent.RemoveAllListeners();
        Initialized = false;
        ProtectController = null;
        
        // ExecuteAction scales the animator speed while a tool is in use, so a returned pawn with
        // a tool equipped puts it back to normal speed.
        if(Inventory.ToolEquipped)
            Skin.Animator.speed = 1f;
    }

    public override void OnEnable()
    {
        // Before the first Initialize there is no Level to register with.
        if (!Initialized)
            return;

        for (int i = components.Length - 1; i >= 0; i--)
            components[i].OnEnable();

        Level.AddPawn(this);
        Level.AddActivePawn(this);
        Level.AddLevelElement(this);
    }

    public override void OnDisable()
    {
        if (!Initialized)
            return;

        for (int i = components.Length - 1; i >= 0; i--)
            components[i].OnDisable();
        
        if (PawnBillboardController)
        {
            foreach (PawnUI ui in PawnBillboardController.GetAllEntities().Cast<PawnUI>())
                ui.OnDisable();
        }
        
        Level.RemovePawn(this);
        Level.RemoveActivePawn(this);
        Level.RemoveLevelElement(this);
    }

    protected virtual void OnDestroy()
    {
        // Raised before the Initialized check, so subscribers hear about the destruction even when
        // the pawn was never initialized.
        OnDestroying?.Invoke();
        
        if (!Initialized)
            return;
        
        Level.RemovePawn(this);
        Level.RemoveActivePawn(this);
        Level.RemoveLevelElement(this);
        
        if (PawnBillboardController)
            PawnBillboardController.ReleaseAll(true);

        if (State.Mounted)
        {
            // Unlike Death and Despawn, which set PreviousPawn to this pawn, destruction leaves
            // the mount with no previous rider.
            CurrentMountable.PreviousPawn = null;
            CurrentMountable.Deactivate();
        }

        // Passing true also calls the carried object's own Drop, not just this pawn's bookkeeping.
        Drop(true);

        if (SkinSet)
            PoolManager.Return(Skin.SkinPrefab, Skin);

        Initialized = false;
    }

    public override void Initialize(Level level, Action onInitialized = null)
    {
        Level = level;
        State.Teleporting = false;

        // Cleared first, so InitializeProtector's wait on Initialized keeps holding while this
        // setup runs again on a reused pawn.
        Initialized = false;
        ProtectController = null;
        name = pawnData.PawnName + "Body";

        // The controller is created only once, so a pooled pawn that is initialized again keeps
        // its existing billboard UI. It is parented to the billboard transform, or to the pawn
        // when that value is null.
        if (billboard.Enabled && PawnBillboardController == null)
        {
            billboard.Value.gameObject.SetActive(true);

            PawnBillboardController = Instantiate(AssetManager.I.Assets.PawnBillboardController, billboard.Value != null ? billboard.Value : transform);
            PawnBillboardController.Initialize(this, pawnUIOverride.Enabled ? pawnUIOverride.Value : null);
        }

        // Descending sort combined with backward loops makes lower ExecutionOrder components run
        // first.
        components = components.OrderByDescending(component => component.ExecutionOrder).ToArray();

        // All components get Initialize before any gets Setup, so a Setup call can rely on every
        // sibling already holding its pawn reference.
        for (int i = components.Length - 1; i >= 0; i--)
            components[i].Initialize(this);

        for (int i = components.Length - 1; i >= 0; i--)
            components[i].Setup();

        // Cached because OnLateUpdate turns the billboard to this camera's rotation every frame.
        _playerCameraController = level.MainPlayer.CameraController;

        if (billboard.Enabled)
            billboard.Value.gameObject.SetActive(true);

        level.AddPawn(this);
        level.AddActivePawn(this);

        if (!levelElements.IsNullOrEmpty())
        {
            for (int i = 0; i < levelElements.Length; i++)
                levelElements[i].Initialize(level);
        }

        // Child level elements are initialized before the base initialization.
        base.Initialize(level, onInitialized);

        // The pawn starts paused, which also turns physics off. If State.Paused is already true,
        // the early return in TogglePawnPause leaves physics untouched.
        TogglePawnPause(true);
    }
    
    public virtual void InitializeProtector(Pawns.PawnProtectController controller)
    {
        // The coroutine runs on the AssetManager's ProcessManager rather than on the pawn, and it
        // waits until Initialized is true before touching the skin.
        AssetManager.I.ProcessManager.StartCoroutine(Proc());
        
        IEnumerator Proc()
        {
            yield return new WaitUntil(() => Initialized);
            
            // Pawn's components are already initialized
            ProtectController = controller;

            if (ProtectController.Protecting && ProtectController.HasActiveProtectees)
                Skin.EnableProtectionShield();
            else
                Skin.DisableProtectionShield();
            
            // These listeners turn the shield on or off when protectees are added or run out.
            // OnStop removes them again when protection ends.
            ProtectController.OnAddedProtectee.AddListener(Skin.EnableProtectionShield);
            ProtectController.OnEmptyProtectees.AddListener(Skin.DisableProtectionShield);
            
            #region Stop protect

            void OnStop(Interfaces.IPawnProtector protector)
            {
                ProtectController.OnAddedProtectee.RemoveListener(Skin.EnableProtectionShield);
                ProtectController.OnEmptyProtectees.RemoveListener(Skin.DisableProtectionShield);
                Skin.DisableProtectionShield();
            }

            OnStopProtect.AddListener(OnStop);

            #endregion

            OnStartProtect.AddListener(OnStart);
            // OnStart is registered and then raised at once, so the shield state is applied again
            // through the same path that later start events use.
            OnStartProtect.Invoke(this);

            #region Start protect

            void OnStart(Interfaces.IPawnProtector protector)
            {
                if (ProtectController.Protecting && ProtectController.HasActiveProtectees)
                    Skin.EnableProtectionShield();
                else
                    Skin.DisableProtectionShield();
            }

            #endregion
        }
    }
    
    public virtual void SetData(PawnData data)
    {
        pawnData = data;
    }
    
    /// <summary>
    /// Each call adds another pair of death and despawn listeners; only the latest pair returns
    /// the skin. Those listeners are cleared only on death, despawn or return.
    /// </summary>
    public virtual void SetSkin(PawnSkin skinPrefab, bool change = false)
    {
        // The old skin goes back to its pool before the new one is spawned, so only one skin
        // instance is out at a time.
        if (SkinSet)
            PoolManager.Return(Skin.SkinPrefab, Skin);

        Skin = PoolManager.Spawn(skinPrefab);
        Skin.Initialize(this, skinPrefab, change);
        Skin.Setup();

        SkinTransform = Skin.transform;

        // With two SetSkin calls, the first pair of listeners captures 1 and the second captures
        // 2. When death fires, only the pair holding 2 matches _skinVersion and returns the
        // current skin.
        int skinVersion = ++_skinVersion;

        OnDeathEvent.AddListener(_ =>
        {
            if (skinVersion == _skinVersion)
                PoolManager.Return(skinPrefab, Skin); 
        });
        
        OnDespawn.AddListener(() =>
        {
            if (skinVersion == _skinVersion)
                PoolManager.Return(skinPrefab, Skin);
        });

        OnSkinChange?.Invoke();

        // A skin change also releases any attachment, passing true so the carried object's own
        // Drop is called.
        if (Attachment != null)
            Drop(true);
    }

    public void Mount(Mountable mountable)
    {
        // Mounting the current mount again is a no-op, while switching mounts deactivates the old
        // one first.
        if (State.Mounted)
        {
            if (mountable == CurrentMountable)
                return;

            CurrentMountable.Deactivate();
        }

        CurrentMountable = mountable;

        Movement.SetMovementType(MovementType.Grounded);
        // Physics stays off while mounted, and Dismount turns it back on.
        TogglePhysics(false);
        
        // Only for a Player are nearby interactions other than the mountable ended.
        if(this is Player)
            ((Pawns.Player.PlayerActions)Actions).ExitNearbyInteractionsExceptMountable();
    }

    public void Dismount()
    {
        if (!State.Mounted)
            return;

        TogglePhysics(true);

        // The mount's rotation is copied to both the rigidbody and the transform, so the pawn
        // keeps the mount's facing when it leaves.
        if (CurrentMountable)
                Rigidbody.rotation = transform.rotation = CurrentMountable.Rigidbody.rotation;
        
        movement.OnDismount();

        CurrentMountable = null;
    }

    public void Pickup(MovableObject movableObject)
    {
        if (State.MovingObject)
        {
            if (movableObject == CurrentMovableObject)
                return;

            // The previous object is released with Drop() without sync, so that object's own Drop
            // is not called here.
            Drop();
        }

        CurrentMovableObject = movableObject;

        Skin.Animator.SetBool(AnimHash.Carrying, true);
        
        OnMovableObjectChange?.Invoke(movableObject);
    }

    public void Drop(bool sync = false)
    {
        if (!State.MovingObject)
            return;

        // sync decides whether the MovableObject is told to drop as well; the pawn side is cleared
        // either way.
        if(sync)
            CurrentMovableObject.Drop();
        
        CurrentMovableObject = null;
        // Clearing Attachment here keeps it tied to the carried object.
        Attachment = null;

        Skin.Animator.SetBool(AnimHash.Carrying, false);
        
        OnMovableObjectChange?.Invoke(null);
    }

    public virtual void OnUpdate(float deltaTime, bool force)
    {
        // force bypasses the UpdateAvailable gate; the same check guards the late and fixed ticks.
        if (!force && !UpdateAvailable())
            return;

        for (int i = components.Length - 1; i >= 0; i--)
            components[i].OnUpdate(deltaTime);
    }

    public virtual void OnLateUpdate(float deltaTime, bool force)
    {
        if (!force && !UpdateAvailable())
            return;

        for (int i = components.Length - 1; i >= 0; i--)
            components[i].OnLateUpdate(deltaTime);

        if (PawnBillboardController)
        {
            // OfType skips billboard entities that are not PawnUI.
            foreach (PawnUI ui in PawnBillboardController.GetAllEntities().OfType<PawnUI>())
                ui.OnLateUpdate(deltaTime);
        }

        // The skin late update and billboard placement need a skin; the component and UI updates
        // above do not.
        if (!SkinSet)
            return;

        Skin.OnLateUpdate();

        if (billboard.Enabled)
            billboard.Value.SetPositionAndRotation(Skin.BillboardPoint.position, _playerCameraController.Rotation);
    }

    public virtual void OnFixedUpdate(float fixedDeltaTime, bool force)
    {
        if(!force && !UpdateAvailable())
            return;

        for (int i = components.Length - 1; i >= 0; i--)
            components[i].OnFixedUpdate(fixedDeltaTime);
    }

    // This method is called when a Pawn is killed.
    public virtual void Death(AttackType attackType, Pawn killer = null)
    {
        if (SoundManager.I)
            SoundManager.I.Combat.Despawn(gameObject);
        
        if (State.Mounted)
        {
            // Stores this pawn as the mount's previous rider before the mount is deactivated.
            CurrentMountable.PreviousPawn = this;
            CurrentMountable.Deactivate();
        }

        Drop(true);
        // force is false, so if physics is already off, TogglePhysics changes nothing.
        TogglePhysics(false, false);

        for (int i = components.Length - 1; i >= 0; i--)
            components[i].OnDeath();
        
        if (PawnBillboardController)
        {
            foreach (PawnUI ui in PawnBillboardController.GetAllEntities().OfType<PawnUI>())
                ui.OnDeath(attackType, killer);
        }

        if (Skin)
            Skin.OnDeath(attackType);

        // The global enemy-killed event fires only for NPC data with behaviour data whose attack
        // response is not Flee.
        if (pawnData is NPCData npcData && npcData.BehaviourData && npcData.BehaviourData.AttackResponse != NPCBehaviourData.AttackResponseType.Flee)
            EventManager.Events.OnEnemyKilled.Invoke();

        if (ProtectController != null)
        {
            // Raising OnStopProtect runs the OnStop listener from InitializeProtector, which
            // unhooks and hides the shield before all protect listeners are cleared.
            OnStopProtect.Invoke(this);
            ProtectController.RemoveProtectee(this);
            OnStopProtect.RemoveAllListeners();
            OnStartProtect.RemoveAllListeners();
        }

        // Raised before the clear, so the SetSkin listener with the current version still returns
        // the skin. OnDespawn listeners are dropped without being raised.
        OnDeathEvent.Invoke(attackType);
        OnDespawn.RemoveAllListeners();
        OnDeathEvent.RemoveAllListeners();
    }
    
    public void Despawn()
    {
        if (State.Mounted)
        {
            CurrentMountable.PreviousPawn = this;
            CurrentMountable.Deactivate();
        }

        Drop(true);
        TogglePhysics(false, false);

        for (int i = components.Length - 1; i >= 0; i--)
            components[i].OnDespawn();
        
        if (PawnBillboardController)
        {
            foreach (PawnUI ui in PawnBillboardController.GetAllEntities().OfType<PawnUI>())
                ui.OnDespawn();
        }
        
        if (Skin)
            Skin.OnDespawn();
        
        if (ProtectController != null)
        {
            OnStopProtect.Invoke(this);
            ProtectController.RemoveProtectee(this);
            OnStopProtect.RemoveAllListeners();
            OnStartProtect.RemoveAllListeners();
        }

        // The mirror of Death: OnDespawn is raised, so the current skin is returned, and the death
        // listeners are dropped without being raised.
        OnDespawn.Invoke();
        OnDespawn.RemoveAllListeners();
        OnDeathEvent.RemoveAllListeners();
    }

    public virtual void TogglePawnPause(bool enable)
    {
        // Repeated calls with the same value do nothing, including the physics toggle.
        if (State.Paused == enable)
            return;
        
        State.Paused = enable;
        TogglePhysics(!enable);
    }

    public void ToggleBodyCollider(bool enable)
    {
        Collider.enabled = enable;
    }

    PlayerCameraController _playerCameraController;

    public void TogglePhysics(bool enable, bool force = false)
    {
        // force applies the collider and movement physics settings again even when the flag is
        // unchanged.
        if (_physicsEnabled == enable && !force)
            return;

        _physicsEnabled = enable;

        Collider.enabled = enable;
        Movement.TogglePhysics(enable);
    }

    public bool PositionReached(Vector3 position, float pointReachedDistanceSqr, out float positionDistanceSqr)
    {
        // The target is converted into the pawn's local space and its height is dropped. For a
        // local point of (3, 5, 4), the result is 9 + 16 = 25, which counts as reached for a
        // threshold of 25.
        positionDistanceSqr = transform.InverseTransformPoint(position).SetY(0f).sqrMagnitude;
        return positionDistanceSqr <= pointReachedDistanceSqr;
    }

    public bool CanSee(Transform target) => CanSee(target.position);
    /// <summary>
    /// angle is the full cone width, and zero or less means Data.InteractionFieldOfView is used.
    /// With 90 degrees, the limit is cos 45° ≈ 0.707, so a target 60 degrees off the skin's forward
    /// gives a dot product of 0.5 and fails. Height is ignored by projecting onto the skin's up
    /// plane.
    /// </summary>
    public bool CanSee(Vector3 target, float angle = 0f)
    {
        float finalAngle = angle > 0f ? angle : Data.InteractionFieldOfView;

        Vector3 direction = target - SkinTransform.position;
        
        direction = Vector3.ProjectOnPlane(direction.normalized, SkinTransform.up);

        return Vector3.Dot(direction.normalized, SkinTransform.forward) >= Mathf.Cos(finalAngle / 2f * Mathf.Deg2Rad);
    }
    
    public bool CanSee(Collider lookupCollider, int layerMask)
    {
        // A radius of 4 gives a sphere of radius 2 whose center is 2 ahead of the offset body
        // point, so it covers the span from the body to 4 units ahead.
        float range = Data.InteractionRadius * 0.5f;
            
        Vector3 bodyOffset = SkinTransform.TransformVector(Data.InteractionBodyOffset);
            
        Vector3 center = SkinTransform.position + bodyOffset + SkinTransform.forward * range;

        var colliders = Physics.OverlapSphere(center, range, layerMask);

        // Passes only if the exact collider was among the overlap results on the given layers.
        return colliders.ToList().Contains(lookupCollider);
    }

    /// <summary>
    /// Requires an initialized pawn with a skin, alive, and a GameManager in the Gameplay state.
    /// </summary>
    protected bool UpdateAvailable() =>
        Initialized
        && SkinSet
        && State.Alive
        && GameManager.I != null
        && GameManager.I.currentGameState == GameState.Gameplay;

    #region Forcing a Setup (Override to add new logic)

    public virtual void ForceSetup()
    {
        // Each reference is looked up again in the children. Collider and rigidbody are only
        // filled when missing, and the components array stays unsorted until Initialize.
        attributes = GetComponentInChildren<PawnAttributes>();
        effects = GetComponentInChildren<Data.Repositories.EffectRepository.PawnEffects>();
        health = GetComponentInChildren<PawnHealth>();
        combat = GetComponentInChildren<PawnCombat>();
        actions = GetComponentInChildren<PawnActions>();
        movement = GetComponentInChildren<PawnMovement>();
        inventory = GetComponentInChildren<PawnInventory>();
        state = GetComponentInChildren<PawnState>();
        
        if (!collider)
            collider = GetComponent<CapsuleCollider>();
        
        if (!rigidbody)
            rigidbody = GetComponent<Rigidbody>();

        components = GetComponentsInChildren<PawnComponent>();
    }

    #endregion

    public virtual void Kill(AttackType attackType = AttackType.None)
    {
        Combat.Kill(attackType);
    }
}
