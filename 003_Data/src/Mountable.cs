/*
 * A rideable level element: a pooled body that a Pawn mounts and dismounts, which drives its child
 * MountableComponents through the process manager's update, late-update and fixed-update
 * callbacks. Initialize must run before use: it names the object, spawns a pooled skin, builds the
 * optional billboard controller once, initializes and sets up every component, and prepares the
 * interaction colliders. Activate and Deactivate, also reached through Select, Deselect and pool
 * return, pair a pawn with the mount, hide or show its tool, refresh the billboard UI and save the
 * mount's pose on dismount. Respawn puts it back at the movement's spawn pose, while Destroy and
 * Kill hand body and skin back to the pool and the spawner.
 */
using System;
using System.Collections;
using Rennotra.ProcessManagement;
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.Events;
using UnityEngine.AddressableAssets;

public class Mountable : LevelElement,
    IPoolable, Interfaces.ISelectable, Rennotra.ProcessManagement.IUpdate, IExecutableElement, ILateUpdate, IFixedUpdate, Interfaces.IInteractable
{
    /// <summary>
    /// When true, entering interaction changes the radius of the active collider; when false,
    /// entering swaps which of the two interaction colliders is enabled.
    /// </summary>
    [SerializeField][Space]
    private bool scaleInteractColliderOnEnter = true;

    [Header("Components")]
    [SerializeField]
    protected MountableMovement movement;

    [Header("Mountable")]
    [SerializeField]
    private MountableData mountableData;
    [SerializeField]
    private Rigidbody rigidbody;
    [SerializeField]
    private CapsuleCollider collider;

    /// <summary>
    /// When enabled, Initialize builds a billboard controller under this anchor, and each late
    /// update moves the anchor to the skin's billboard point.
    /// </summary>
    [SerializeField] protected Optional<Transform> billboard;
    /// <summary>
    /// When enabled, its value is handed to the billboard controller as the UI to use; otherwise
    /// null is passed.
    /// </summary>
    [SerializeField] private Optional<AssetReference> mountableUIOverride;
    
    [SerializeField]
    private Collider interactionInactiveCollider;
    [SerializeField]
    private Collider interactionActiveCollider;

    [Header("Events")]
    [SerializeField] private UnityEvent onActivate;
    [SerializeField] private UnityEvent onDeactivate;

    [Header("Mountable Debug")]
    [SerializeField]
    private bool showGroundCheck;

    public MountableData MountableData => mountableData;

    /// <summary>
    /// Every per-frame callback returns early while this is false, so a mount without a skin, or
    /// one that has been killed, does no processing.
    /// </summary>
    public bool SkinSet => Skin != null;
    public int Index { get; private set; }
    private MountableSpawner Spawner { get; set; }
    public MountableSkin Skin { get; private set; }
    public Pawn Pawn { get; private set; }
    public Pawn PreviousPawn { get; set; }

    public MountableMovement Movement => movement;

    public CapsuleCollider Collider => collider;
    public Rigidbody Rigidbody => rigidbody;

    /// <summary>
    /// Filled by ForceSetup from the children; each pass below walks the array from last to first.
    /// </summary>
    [SerializeField, HideInInspector]
    protected MountableComponent[] components;

    private MountableBillboardController _mountableBillboardController;

    /// <summary>
    /// Guards Respawn so that only one respawn coroutine runs at a time.
    /// </summary>
    private bool respawning = false;

    private bool interactionStateEnabled = false;

    private bool Idle { get; set; }
    /// <summary>
    /// While moving, this is pushed 0.5 s ahead every frame, so the mount counts as idle only after
    /// half a second without movement.
    /// </summary>
    private float idleStartTime;

    public bool Active { get; private set; }
    public float ActivationTime { get; private set; }

    /// <summary>
    /// Radii read from the two interaction colliders by CacheInteractColliderSizes; they are used
    /// only when scaleInteractColliderOnEnter is set.
    /// </summary>
    private float _activeColliderSize;
    private float _inactiveColliderSize;

    #region Pooling
    public void OnSpawn()
    { }

    public void OnReturn()
    {
        // A mount returned to the pool drops any rider first; Deactivate does nothing if the mount
        // is not active.
        Deactivate();
    }
    #endregion

    #region Data
    public override void OnEnable()
    {
        // Enabling before Initialize has run (for example on pool spawn) skips registration, since
        // Level is assigned only in Initialize.
        if (!Initialized)
            return;
        
        Level.AddLevelElement(this);
    }
    
    public override void OnDisable()
    {
        if (!Initialized)
            return;

        Level.RemoveLevelElement(this);
    }
    
    public void SetData(MountableData data)
    {
        mountableData = data;
    }
    #endregion

    #region Setup and Initializing
    public override void Initialize(Level level, Action onInitialized = null)
    {
        Level = level;
        
        name = mountableData.MountableName + "Body";
        
        // The controller is created only once, so a pooled mount that is initialized again keeps
        // its existing controller.
        if (billboard.Enabled && _mountableBillboardController == null)
        {
            billboard.Value.gameObject.SetActive(true);
            _mountableBillboardController = Instantiate(AssetManager.I.Assets.MountableBillboardController,
                billboard.Value != null ? billboard.Value : transform);

            _mountableBillboardController.Initialize(this, onInitialized, 
                                                             mountableUIOverride.Enabled ?  
                                                                mountableUIOverride.Value : 
                                                                null);
        }
        
        // The skin is spawned before the components run, and every component gets Initialize
        // before any gets Setup, so Setup can rely on all components already knowing the level and
        // the mount.
        SetSkin(mountableData.SkinPrefab);
        for (int i = components.Length - 1; i >= 0; i--)
            components[i].Initialize(level, this);

        for (int i = components.Length - 1; i >= 0; i--)
            components[i].Setup();

        // Either the colliders are prepared for radius scaling, or only the inactive collider
        // starts enabled.
        if (scaleInteractColliderOnEnter)
            CacheInteractColliderSizes();
        else
        {
            interactionInactiveCollider.enabled = true;
            interactionActiveCollider.enabled = false;
        }
        
        // Base initialization runs last, after the skin, components and colliders are ready.
        base.Initialize(level, onInitialized);
    }

    public void Setup(MountableSpawner mountableSpawner, int mountableIndex)
    {
        Spawner = mountableSpawner;
        Index = mountableIndex;
    }

    private void SetSkin(MountableSkin skinPrefab)
    {
        if (!skinPrefab)
        {
            Skin = null;
            return;
        }

        // Any previous skin goes back to the pool under the prefab it was spawned from before the
        // new one is spawned.
        if (SkinSet)
        {
            PoolManager.Return(Skin.SkinPrefab, Skin);
        }

        Skin = PoolManager.Spawn<MountableSkin>(skinPrefab);
        
        Skin.Initialize(this, skinPrefab);
    }
    #endregion
    
    #region Mountable Control
    public void Activate(Pawn pawn)
    {
        // A second Activate while the mount is ridden is ignored, so the first pawn stays the
        // rider.
        if (Active)
            return;

        Pawn = pawn;
        Active = true;
        ActivationTime = Time.time;

        // The body takes the rider's rotation, in both rigidbody and transform, before movement is
        // told it is active.
        rigidbody.rotation = transform.rotation = pawn.Rigidbody.rotation;
        
        movement.OnActivate();
        
        Pawn.Mount(this);
        
        // The rider's tool is hidden while mounted and shown again in Deactivate.
        if (Pawn.Inventory.ToolEquipped)
            Pawn.Inventory.Tool.Toggle(false);
        
        if (_mountableBillboardController)
        {
            var player = Pawn as Player;
            if (player != null)
            {
                // The billboard entity for this player is delivered through a callback; the text
                // is refreshed only if that entity is a MountableUI.
                _mountableBillboardController.GetEntity(player, billboardUI =>
                {
                    var mountableUI = billboardUI as MountableUI;
                    if (mountableUI == null)
                        return;
                    
                    mountableUI.UpdateText();
                });
            }
        }
        
        // An exception from a listener is logged with the level and object names instead of being
        // thrown, so activation still completes.
        try
        {
            onActivate.Invoke();
        }
        catch (Exception e)
        {
            Debug.LogError( $"Mountable's OnActivate event is broken ({(Level).gameObject.name} - {gameObject.name}). Exception: {e}", gameObject );
        }
    }
    
    public void Deactivate()
    {
        if (!Active)
            return;

        // Active is cleared first, so a nested call back into Deactivate returns at once.
        Active = false;
        
        ActivationTime = 0f;

        if (Pawn.Inventory.ToolEquipped)
            Pawn.Inventory.Tool.Toggle(true);

        if (Pawn)
        {
            if (_mountableBillboardController)
            {
                var player = Pawn as Player;
                // While the application is quitting, the billboard is left alone.
                if (player != null && !GameManager.QuittingApplication)
                {
                    _mountableBillboardController.GetEntity(player, billboardUI =>
                    {
                        var mountableUI = billboardUI as MountableUI;
                        if (mountableUI == null)
                            return;
                       
                        mountableUI.UpdateText();
                    });
                }
            }

            // The pawn is told to dismount before the reference to it is cleared.
            Pawn.Dismount();
            Pawn = null;
        }
        
        // Each dismount stores the mount's current pose under its Index in the current level's
        // save data.
        SaveManager.I.CurrentLevel.UpdateMountable(Index, transform.position, transform.rotation);

        try
        {
            onDeactivate.Invoke();
        }
        catch (Exception e)
        {
            Debug.LogError( $"Mountable's OnDeactivate event is broken ({(Level).gameObject.name} - {gameObject.name}). Exception: {e}", gameObject );
        }
    }
    
    public void Select(Pawn pawn)
    {
        Activate(pawn);
    }

    public void Deselect()
    {
        Deactivate();
    }

    public void OnInteractionEnter(Pawn pawn)
    {
        ToggleInteractionState(true);
            
        // The interaction state changes even without a billboard controller; only the UI work is
        // skipped.
        if (_mountableBillboardController == null)
            return;

        var player = pawn as Player;
        if (player == null)
            return;

        // The Contains check keeps the player's NearbyMounts list free of duplicates.
        if (!player.Actions.NearbyMounts.Contains(this))
            player.Actions.NearbyMounts.Add(this);

        _mountableBillboardController.GetEntity(player, billboardUI =>
        {
            var mountableUI = billboardUI as MountableUI;
            if (mountableUI == null)
                return;
                
            mountableUI.SetText(true);
        });
    }

    public void OnInteractionStay(Pawn pawn)
    {
    }

    public void OnInteractionExit(Pawn pawn)
    {
        ToggleInteractionState(false);
        
        var player = pawn as Player;
        if (player == null)
            return;

        player.Actions.NearbyMounts.Remove(this);

        // The billboard entity is released only when a controller exists and nobody is riding the
        // mount.
        if (!_mountableBillboardController ||
            Active) 
            return;

        _mountableBillboardController.ReleaseBillboardEntity(player);
    }
    #endregion

    #region Processing
    public void OnUpdate(float deltaTime, bool force)
    {
        if (!SkinSet)
            return;
        
        for (int i = components.Length - 1; i >= 0; i--)
            components[i].OnUpdate(deltaTime);

        // Components update whether or not the mount is ridden; idle tracking runs only while it
        // is active.
        if (!Active)
            return;

        // Example: the mount stops at Time.time 10.0, and the last moving frame had set
        // idleStartTime to 10.5, so Idle turns true on the first frame after 10.5 and the UI text
        // is shown; any movement flips Idle back and hides the text.
        if (movement.MoveVelocity.magnitude > 0)
        {
            if (Idle)
            {
                Idle = false;
                if (_mountableBillboardController)
                {
                    var player = Pawn as Player;
                    if (player != null)
                    {
                        _mountableBillboardController.GetEntity(player, billboardUI =>
                        {
                            var mountableUI = billboardUI as MountableUI;
                            if (mountableUI == null)
                                return;
                        
                            mountableUI.SetText(false);
                        });
                    }
                }
            }

            idleStartTime = Time.time + 0.5f;
        }
        else if (!Idle && Time.time > idleStartTime)
        {
            Idle = true;
            if (_mountableBillboardController)
            {
                var player = Pawn as Player;
                if (player != null)
                {
                    _mountableBillboardController.GetEntity(player, billboardUI =>
                    {
                        var mountableUI = billboardUI as MountableUI;
                        if (mountableUI == null)
                            return;

                        mountableUI.SetText(true);
                    });
                }
            }
        }
    }

    public void OnLateUpdate(float deltaTime, bool force)
    {
        if (!SkinSet)
            return;

        for (int i = components.Length - 1; i >= 0; i--)
            components[i].OnLateUpdate(deltaTime);

        // The skin's late update runs after the components', and the billboard then copies the
        // resulting billboard point.
        Skin.OnLateUpdate();

        if (!billboard.Enabled)
            return;
        
        billboard.Value.position = Skin.BillboardPoint.position;
    }

    public void OnFixedUpdate(float fixedDeltaTime, bool force)
    {
        if (!SkinSet)
            return;

        for (int i = components.Length - 1; i >= 0; i--)
            components[i].OnFixedUpdate(fixedDeltaTime);
    }
    #endregion

    #region Destruction
    public void Respawn(float delay = 0)
    {
        if (respawning)
            return;

        respawning = true;
        
        StartCoroutine(RespawnCoroutine());
        
        IEnumerator RespawnCoroutine()
        {
            // With a delay of 0 nothing is yielded, so the whole reset runs immediately inside
            // StartCoroutine.
            if (delay > 0)
            {
                yield return new WaitForSeconds(delay);
            }

            Deactivate();
            // force makes the collider state be applied again even if the flag already reads as
            // disabled.
            ToggleInteractionState(false, force: true);
            
            
            if (_mountableBillboardController)
                _mountableBillboardController.ReleaseAll(animate: false);

            // Transform and rigidbody are both set, for skin and for body, so both report the
            // spawn pose right away.
            Skin.Rigidbody.position = Skin.transform.position = Movement.SpawnPosition;
            transform.position = rigidbody.position = Movement.SpawnPosition;
            
            Skin.Rigidbody.rotation = Skin.transform.rotation = Movement.SpawnRotaton;
            transform.rotation = rigidbody.rotation = Movement.SpawnRotaton;

            respawning = false;
        }
    }

    public void Destroy()
    {
        // The spawner's setting decides between respawning through the spawner for the current
        // rider, cast to Player, and removing the mount for good.
        if (Spawner.RespawnOnPlayerRespawn)
            Spawner.Respawn((Player)Pawn);
        else
        {
            Kill();
        }
    }

    public void Kill(bool save = true)
    {
        // Kill does nothing once the spawner no longer tracks this Index, so repeated calls are
        // harmless.
        if (!Spawner.Contains(Index))
            return;

        PoolManager.Return(mountableData.Prefab, this);
        PoolManager.Return(mountableData.SkinPrefab, Skin);
        Skin = null;
        
        // With save false, only the live instance is removed and the saved entries stay.
        if (save)
        {
            SaveManager.I.CurrentLevel.RemoveMountable(Index);
            SaveManager.I.CurrentLevel.RemoveMountableSpawnerMountable(Spawner.ElementIndex, Index);
        }
        
        Spawner.RemoveMountable(Index);
    }
    #endregion

    #region Event Callbacks
    public void ToggleInteractionState(bool enable, bool force = false)
    {
        // Repeated calls with the same state do nothing unless force is set.
        if (interactionStateEnabled == enable && !force)
            return;

        interactionStateEnabled = enable;
        
        // In scale mode, only the active collider's radius changes; which colliders are enabled
        // stays the same.
        if (scaleInteractColliderOnEnter)
        {
            SetColliderSize(enable ? _activeColliderSize : _inactiveColliderSize);
            return;
        }

        interactionInactiveCollider.enabled = !enable;
        interactionActiveCollider.enabled = enable;
    }
    
    private void CacheInteractColliderSizes()
    {
        // Example: an inactive sphere of radius 1 and an active sphere of radius 2 leave only the
        // active collider enabled at radius 1; entering interaction sets it to 2 and exiting sets
        // it back to 1. A collider that is neither a sphere nor a capsule leaves its cached size
        // at 0.
        interactionActiveCollider.enabled = true;
        interactionInactiveCollider.enabled = false;

        switch (interactionInactiveCollider)
        {
            case SphereCollider sphere:
                _inactiveColliderSize = sphere.radius;
                break;

            case CapsuleCollider capsule:
                _inactiveColliderSize = capsule.radius;
                break;
        }

        switch (interactionActiveCollider)
        {
            case SphereCollider sphere:
                _activeColliderSize = sphere.radius;
                break;

            case CapsuleCollider capsule:
                _activeColliderSize = capsule.radius;
                break;
        }
        
        SetColliderSize(_inactiveColliderSize);
    }

    private void SetColliderSize(float radius)
    {
        // Only sphere and capsule colliders are resized; any other collider type is left
        // unchanged.
        switch (interactionActiveCollider)
        {
            case SphereCollider sphere:
                sphere.radius = radius;
                break;
            
            case CapsuleCollider capsule:
                capsule.radius = radius;
                break;
        }
    }
    #endregion

    #region Editor
    /// <summary>
    /// Gathers references from the hierarchy: movement and components are always overwritten, while
    /// collider and rigidbody are filled only when unset.
    /// </summary>
    public virtual void ForceSetup()
    {
        movement = GetComponentInChildren<MountableMovement>();

        if (!collider)
            collider = GetComponent<CapsuleCollider>();

        if (!rigidbody)
            rigidbody = GetComponent<Rigidbody>();

        components = GetComponentsInChildren<MountableComponent>();
    }
    #endregion
}
