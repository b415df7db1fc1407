/*
 * Runs a resource-converting building whose production state lives in a RefineryCore created by
 * Initialize, while this class handles setup, player interaction, colliders and catch-up
 * production. Initialize prepares the data, billboard, select action and resource listeners, then
 * activates the refinery once base initialization calls back, either at once or when the connected
 * construction completes. A player entering range gets death, despawn and destroy callbacks, a
 * collider change and a "ButtonRight" binding; pressing it runs _selectAction, which opens a
 * screen chosen by refinery type or, for a free Raft or Ship, invokes OnRefined directly. Activate
 * wires animator events and, when the game is running, credits products refined while the game was
 * away from the saved timestamp. _playersInRange, _playerInteractionEvents, InteractingPlayer and
 * _refineryScreenOpened are shared across these paths, and OnDestroy removes the global listeners
 * that Initialize and Activate add.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using Rennotra.ProcessManagement;
using I2.Loc;
using Pathfinding;
using TMPro;
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Events;
using UnityEngine.InputSystem;
using Random = UnityEngine.Random;

public class Refinery : Building
{
    [Header("Refinery")]
    [SerializeField] private RefineryData refineryData;

    /// <summary>
    /// Applied to the animator only when independentSequence is false; otherwise the animator runs
    /// at speed 1.
    /// </summary>
    [SerializeField] private float animatorSpeed = 1;
    /// <summary>
    /// Caps the tier count used by MaxTierReached, which takes the smaller of this and the number
    /// of product tiers.
    /// </summary>
    [SerializeField] private int maxTier = 1;
    
    [SerializeField] private RefineryCore refineryCore;
    public RefineryCore Core => refineryCore;
    public RefineryData Data => refineryData;
    public int MaxTier => maxTier;
    
    [Space]
    [SerializeField] private bool independentSequence = false;
    /// <summary>
    /// When true, entering and leaving resize interactionInactiveCollider between two cached radii;
    /// when false, the two colliders are swapped by enabling one and disabling the other.
    /// </summary>
    [SerializeField, Space] private bool scaleInteractColliderOnEnter = true;
    
    /// <summary>
    /// Hidden while a connected construction is unfinished and shown again by Activate.
    /// </summary>
    [SerializeField] private GameObject interactable;
    /// <summary>
    /// When enabled, activation waits for this construction to complete, and its sound type is used
    /// for the "ActionSound" animator event.
    /// </summary>
    [SerializeField] private Optional<Construction> connectedConstruction;
    [SerializeField] private Collider interactionInactiveCollider;
    [SerializeField] private Collider interactionActiveCollider;
    [Space]
    [SerializeField] private Optional<AssetReference> refineryUIOverride;
    private RefineryBillboardController _refineryBillboardController;
    public bool Interacting { get; private set; }
    public Player InteractingPlayer { get; private set; }
    [Header("Events")]
    [SerializeField] private UnityEvent onRefined;
    public UnityEvent OnRefined => onRefined;
    /// <summary>
    /// Players currently interacting; a player is added on enter only while Active and removed on
    /// exit, and Interacting is true exactly while this set is non-empty.
    /// </summary>
    private readonly HashSet<Player> _playersInRange = new HashSet<Player>();
    /// <summary>
    /// Holds each in-range player's callbacks so they can be unsubscribed later;
    /// Add/RemoveSelectListener also use its keys to ignore players not in range.
    /// </summary>
    private readonly Dictionary<Player, Pawns.PawnCallbacks> _playerInteractionEvents = new();
    /// <summary>
    /// Set after the select button opens a screen and cleared by SetControlListeners; while set,
    /// OnInteractionEnter skips binding the select button for newcomers.
    /// </summary>
    private bool _refineryScreenOpened;

    public bool Active { get; private set; }

    private float _activeColliderSize;
    private float _inactiveColliderSize;

    private ProcessManager _processManager;

    /// <summary>
    /// Rebuilt by SetupSelectAction; its listeners read InteractingPlayer at invoke time, so that
    /// property must be set before invoking.
    /// </summary>
    private readonly UnityEvent _selectAction = new();

    private readonly ProcessHandle _buildProcess = new("Refinery/Build");
    public bool IndependentSequence => independentSequence;

    private void Start()
    {
        _processManager = AssetManager.I.ProcessManager;
    }

    private void OnDestroy()
    {
        EventManager.Events.OnAppUnPaused.RemoveListener(CollectIdleProducts);
        EventManager.Events.OnGameUnPaused.RemoveListener(CollectIdleProducts);
        EventManager.Events.StartGameSequenceFinished.RemoveListener(CollectIdleProducts);
        
        RemoveUIListeners();
        
        refineryCore.RemoveListeners();
        
        if (connectedConstruction.Enabled)
        {
            connectedConstruction.Value.OnCompleted.RemoveListener(Activate);
        }
        // Guards against a missing data asset or tier array so teardown does not throw when
        // Initialize never ran.
        if (refineryData && refineryData.RefineryTiers is {RequirementTiers: not null})
        {
            for (int i = 0; i < refineryData.RefineryTiers.RequirementTiers.Length; i++)
            {
                foreach (ResourceCollection resourceCollection in refineryData.RefineryTiers.RequirementTiers[i].resourceCollections)
                {
                    foreach (ResourceInfo resource in resourceCollection.resources)
                    {
                        int t = (int) resource.Type;
                        // This removes the UpdateUIButtonsAndProducts handlers that Initialize subscribed.
                        EventManager.Events.RefreshResources[t].RemoveListener(UpdateUIButtonsAndProducts);
                    }
                }
            }
        }
    }

    public override void OnDisable()
    {
        // _processManager is assigned in Start, so this relies on Start having run before the
        // component is disabled.
        _processManager.Kill(_buildProcess);
        base.OnDisable();
    }

    public override void Initialize(Level level, Action onInitialized = null) //Called when level is loaded
    {
        // The data is set up and speed-modified before RefreshAnimatorSpeed and the tier loops
        // below read it.
        refineryData.Setup();
        refineryData.ApplySpeedModifiers();

        RefreshAnimatorSpeed();

        if (billboard.Enabled) //We have a billboard
        {
            // The billboard's own transform is the parent when set, otherwise the refinery's
            // transform is used.
            _refineryBillboardController = Instantiate(
                AssetManager.I.Assets.RefineryBillboardController,
                billboard.Value != null ? billboard.Value : transform
            );
            _refineryBillboardController.Initialize(this,null,refineryUIOverride.Enabled ? refineryUIOverride.Value : null);
        }
        
        SetupSelectAction();

        List<ResourceType> listeningResources = new List<ResourceType>();

        for (int i = 0; i < refineryData.RefineryTiers.RequirementTiers.Length; i++)
        {
            foreach (ResourceCollection resourceCollection in refineryData.RefineryTiers.RequirementTiers[i].resourceCollections)
            {
                foreach (ResourceInfo resource in resourceCollection.resources)
                {
                    ResourceType t = resource.Type;
                    if (listeningResources.Contains(t))
                    {
                        continue;
                    }
                    listeningResources.Add(t);
                    // Subscribes the UI refresh handler once for each distinct resource type. The
                    // duplicate check above keeps one subscription per type.
                    EventManager.Events.RefreshResources[(int) t].AddListener(UpdateUIButtonsAndProducts);
                }
            }
        }
        
        // On re-initialization, the old core's listeners are removed before it is replaced, so two
        // cores never react to the same events.
        if (refineryCore != null)
        {
            refineryCore.RemoveListeners();
        }
        refineryCore = new RefineryCore(this);

        // Radii are corrected before they are cached, so the cached active and inactive sizes are
        // the corrected ones.
        CorrectColliderSize();
        if (scaleInteractColliderOnEnter)
        {
            CacheColliderSize();
        }

        // Starts in the not-interacting collider state; OnInteractionEnter switches it.
        interactionInactiveCollider.enabled = true;
        interactionActiveCollider.enabled = false;
        
        refineryCore.UpdateCurrentRequirementResourceTypes();
        refineryCore.UpdateCurrentProductResourceTypes();
        
        // Lets a Raft or Ship record itself as free the first time it refines.
        OnRefined.AddListener(TrySaveFreeRefinery);
        
        // Appended to the caller's callback and handed to base.Initialize, so activation and
        // sprite preloading run only when the base class invokes it.
        onInitialized += () =>
        {
            if (connectedConstruction.Enabled)
            {
                if (connectedConstruction.Value.Completed)
                {
                    Activate();
                }
                else
                {
                    // The refinery stays hidden and inactive until the construction reports
                    // completion.
                    interactable.SetActive(false);
                    connectedConstruction.Value.OnCompleted.AddListener(Activate);
                }
            }
            else
            {
                Activate();
            }

            PreloadProductSprite();
        };
        
        base.Initialize(level, onInitialized);
    }
    
    /// <summary>
    /// Clears the action, then adds at most one listener chosen by refinery type. None, Tailor,
    /// UniverseBuck and any type not listed leave it empty, so pressing select then does nothing.
    /// </summary>
    private void SetupSelectAction()
    {
        _selectAction.RemoveAllListeners();
        switch (refineryData.RefineryType)
        {
            case RefineryType.Wood:
            case RefineryType.Rock:
            case RefineryType.Wool:
            case RefineryType.Azurite:
            case RefineryType.Amethyst:
            case RefineryType.Ruby:
            case RefineryType.Sulphur:
            case RefineryType.Uranium:
            case RefineryType.Diamond:
            case RefineryType.Marble:
            case RefineryType.HardPlank:
            case RefineryType.HardRock:
            case RefineryType.Milk:
            case RefineryType.Cookie:
            case RefineryType.CopperIngot:
                _selectAction.AddListener(() =>
                {
                    InteractingPlayer.PlayerCanvas.Screens.Open(UI.PerPlayerUI.PlayerScreenType.RefineryResourceScreen, true, null, () =>
                    {
                        InteractingPlayer.PlayerCanvas.Screens.RefineryResourceScreen.Setup(this);
                    });
                });
                break;
            
            case RefineryType.Trader:
            case RefineryType.Coin:
            case RefineryType.TraderWood:
            case RefineryType.TraderRock:
            case RefineryType.TraderAzurite:
            case RefineryType.TraderMeat:
            case RefineryType.TraderDiamond:
                _selectAction.AddListener(() =>
                {
                    InteractingPlayer.PlayerCanvas.Screens.Open(UI.PerPlayerUI.PlayerScreenType.RefineryTraderScreen, true, null, () =>
                    {
                        InteractingPlayer.PlayerCanvas.Screens.RefineryTraderScreen.Setup(this);
                    });
                });
                break;
            
            case RefineryType.None:
                break;
            
            case RefineryType.Axe:
            case RefineryType.Pickaxe:
            case RefineryType.Sword:
                _selectAction.AddListener(() =>
                {
                    InteractingPlayer.PlayerCanvas.Screens.Open(UI.PerPlayerUI.PlayerScreenType.RefineryToolScreen, true, null, () =>
                    {
                        InteractingPlayer.PlayerCanvas.Screens.RefineryToolScreen.Setup(this);
                    });
                });
                break;
            case RefineryType.TailorChestplate:
            case RefineryType.TailorHelmet:
                _selectAction.AddListener(() =>
                {
                    InteractingPlayer.PlayerCanvas.Screens.Open(UI.PerPlayerUI.PlayerScreenType.RefineryArmorScreen, true, null, () =>
                    {
                        InteractingPlayer.PlayerCanvas.Screens.RefineryArmorScreen.Setup(this);
                    });
                });
                break;

            case RefineryType.Tailor:
            case RefineryType.UniverseBuck:
                break;
            
            case RefineryType.Raft:
            case RefineryType.Ship:
                SetupMountableSelectAction();
                break;
        }
    }

    /// <summary>
    /// Once this refinery is saved as free and OnRefined has a MountableSpawner target, selecting
    /// fires OnRefined directly; before that, it opens the mountable screen instead.
    /// </summary>
    private void SetupMountableSelectAction()
    {
        if (GetCompletedMountableSpawner() != null)
        {
            _selectAction.AddListener(OnRefined.Invoke);
        }
        else
        {
            _selectAction.AddListener(() =>
            {
                InteractingPlayer.PlayerCanvas.Screens.Open(UI.PerPlayerUI.PlayerScreenType.RefineryMountableScreen, true, null, () =>
                {
                    InteractingPlayer.PlayerCanvas.Screens.RefineryMountableScreen.Setup(this);
                });
            });
        }
    }

    /// <summary>
    /// Only Raft and Ship are recorded. AddIfNotContains succeeds only for a key not yet saved, so
    /// the save and the select-action rebuild happen just once per key.
    /// </summary>
    private void TrySaveFreeRefinery()
    {
        if (refineryData.RefineryType != RefineryType.Raft && refineryData.RefineryType != RefineryType.Ship) //Mountable refinery
        {
            return;
        }

        if (SaveManager.I.Game.FreeRefineries.AddIfNotContains(refineryData.Key))
        {
            SaveManager.I.Game.Save();
            // Selecting the free refinery now spawns directly.
            SetupSelectAction();
        }
    }

    /// <summary>
    /// Scans the inspector-assigned targets of OnRefined and returns the first MountableSpawner,
    /// but only if this refinery's key is already in FreeRefineries; otherwise it returns null. For
    /// example, with targets [AudioSource, MountableSpawner] and the key saved, the second target
    /// is returned.
    /// </summary>
    public MountableSpawner GetCompletedMountableSpawner()
    {
        for (int i = 0; i < OnRefined.GetPersistentEventCount(); i++)
        {
            if (OnRefined.GetPersistentTarget(i) is not MountableSpawner mountableSpawner)
            {
                continue;
            }
            if (!SaveManager.I.Game.FreeRefineries.Contains(refineryData.Key))
            {
                continue;
            }
            return mountableSpawner;
        }
        return null;
    }

    #region Interactions

    /// <summary>
    /// The pawn is cast directly to Player, so only player pawns may be passed here. Entering while
    /// inactive or already in range does nothing.
    /// </summary>
    public override void OnInteractionEnter(Pawn pawn)
    {
        if (!Active)
        {
            return;
        }
        
        Player player = (Player) pawn;
        if (_playersInRange.Contains(player))
        {
            return;
        }
        // Callbacks are registered before the player is added, so a death or despawn that follows
        // is routed to OnInteractionExit.
        AddPlayerInteractionEvents(player);
        
        _playersInRange.Add(player);
        Interacting = true;
        base.OnInteractionEnter(pawn);
        
        //Update collides
        if (scaleInteractColliderOnEnter)
        {
            // With scaling, only the inactive collider grows to the cached active radius, so the
            // zone widens while someone is inside.
            SetColliderSize(_activeColliderSize);
        }
        else
        {
            interactionInactiveCollider.enabled = false;
            interactionActiveCollider.enabled = true;
        }

        // Called on every accepted enter, not only the first; OnInteractionExit switches it off
        // only once the last player has left.
        refineryCore.ActiveResourcesEvent(true);
        EventManager.Events.OnRefineryInteractionEnter.Invoke(this);

        // No select binding is added while a refinery screen is open from an earlier press or when
        // there is no billboard.
        if (_refineryScreenOpened || _refineryBillboardController == null)
        {
            return;
        }
        
        if (MaxTierReached())
        {
            return;
        }

        // Rebuilt on each enter because TrySaveFreeRefinery may have changed which action a Raft
        // or Ship should run.
        SetupSelectAction();
        
        // Opening any screen unbinds the select button for this player and closing one rebinds it,
        // so the button cannot trigger a second screen.
        player.PlayerCanvas.Screens.OnScreenOpen += RemoveSelectListener;
        player.PlayerCanvas.Screens.OnScreenClosed += AddSelectListener;
        
        // The button is bound only inside this callback and only when the player's billboard
        // entity is a RefineryUI.
        _refineryBillboardController.GetEntity(player, (billboardUI) =>
        {
            if (billboardUI is not RefineryUI refineryUI)
            {
                return;
            }
            player.Controls.AddListener("ButtonRight", OnSelectButton);
            refineryUI.UpdateControlsText(player);
            refineryUI.ToggleControls(true);
        });
    }

    /// <summary>
    /// Removes before adding so repeated screen closes never leave the handler bound twice.
    /// </summary>
    private void AddSelectListener(Player player)
    {
        if (!_playerInteractionEvents.ContainsKey(player))
        {
            return;
        }
        player.Controls.RemoveListener("ButtonRight", OnSelectButton);
        player.Controls.AddListener("ButtonRight", OnSelectButton);
    }
    
    private void RemoveSelectListener(Player player)
    {
        if (!_playerInteractionEvents.ContainsKey(player))
        {
            return;
        }
        
        player.Controls.RemoveListener("ButtonRight", OnSelectButton);
    }

    /// <summary>
    /// Creates the death, despawn and destroy callbacks for one player and keeps them in
    /// _playerInteractionEvents so RemovePlayerInteractionEvents can unsubscribe the same
    /// delegates.
    /// </summary>
    private void AddPlayerInteractionEvents(Player player)
    {
        //Prevent double event assigns when out of refinery's scope with a reset action.
        if (_playerInteractionEvents.ContainsKey(player))
        {
            return;
        }

        // The attack type passed on death is ignored. All three callbacks exit the interaction for
        // this player, but a player destroyed by a restart or quit is not, as the managers that the
        // exit uses may already be destroyed.
        var playerEvents = new Pawns.PawnCallbacks(attackType => OnInteractionExit(player), () => OnInteractionExit(player), () =>
        {
            if (!GameManager.Restarting && !GameManager.QuittingApplication) OnInteractionExit(player);
        });
        _playerInteractionEvents.Add(player, playerEvents);
        
        player.OnDeathEvent.AddListener(playerEvents.OnDeath);
        player.OnDespawn.AddListener(playerEvents.OnDespawn);
        player.OnDestroying += playerEvents.OnDestroy;
    }

    /// <summary>
    /// The base exit runs for any pawn, but the per-player cleanup below runs only for a Player
    /// that is currently in range.
    /// </summary>
    public override void OnInteractionExit(Pawn pawn)
    {
        base.OnInteractionExit(pawn);
        if (pawn is not Player player)
        {
            return;
        }
        
        if (!_playersInRange.Contains(player))
        {
            return;
        }

        // Unsubscribed before removal from the set, so a later death or destroy of this player
        // does not call back into this refinery.
        RemovePlayerInteractionEvents(player);
        _playersInRange.Remove(player);
        // This stays set while other players are still in range.
        Interacting = _playersInRange.Count > 0;
        
        //Update collides
        if (!Interacting)
        {
            // Mirrors the enter path: back to the cached inactive radius, or back to the inactive
            // collider.
            if (scaleInteractColliderOnEnter)
            {
                SetColliderSize(_inactiveColliderSize);
            }
            else
            {
                interactionInactiveCollider.enabled = true;
                interactionActiveCollider.enabled = false;
            }
        }

        if (_refineryBillboardController)
        {
            // Products are shown again for the leaving player; controls are hidden only below max
            // tier, because at max tier HideControlsOnMaxTierReached has already hidden them.
            _refineryBillboardController.GetEntity(player, billboardUI =>
            {
                if (billboardUI is not RefineryUI refineryUI)
                {
                    return;
                }
                refineryUI.ToggleProducts(true, true, false);
                if (MaxTierReached())
                {
                    return;
                }
                refineryUI.ToggleControls(false);
            });
        }

        if (!Interacting)
        {
            refineryCore.ActiveResourcesEvent(false);
        }
        EventManager.Events.OnRefineryInteractionExit.Invoke(this);

        // Undoes the screen-event and button subscriptions made on enter, even if they were never
        // added because the early returns in OnInteractionEnter skipped them.
        player.PlayerCanvas.Screens.OnScreenOpen -= RemoveSelectListener;
        player.PlayerCanvas.Screens.OnScreenClosed -= AddSelectListener;
        player.Controls.RemoveListener("ButtonRight", OnSelectButton);
    }
    
    private void RemovePlayerInteractionEvents(Player player)
    {
        if (!_playerInteractionEvents.TryGetValue(player, out var playerEvents))
        {
            return;
        }
        
        _playerInteractionEvents.Remove(player);
        player.OnDeathEvent.RemoveListener(playerEvents.OnDeath);
        player.OnDespawn.RemoveListener(playerEvents.OnDespawn);
        player.OnDestroying -= playerEvents.OnDestroy;
    }

    #endregion

    #region Colliders
    
    /// <summary>
    /// Acts only when both colliders are spheres. Each radius becomes half of the largest side of
    /// its world bounds, and local scale is reset to one, moving the size from the transform into
    /// the radius; for example, bounds of (4, 2, 6) give a radius of 3.
    /// </summary>
    private void CorrectColliderSize()
    {
        SphereCollider inCollider = interactionInactiveCollider as SphereCollider;
        SphereCollider outCollider = interactionActiveCollider as SphereCollider;
        if (inCollider == null || outCollider == null)
        {
            return;
        }

        //Make colliders perfectly fit
        
        float inScale = inCollider.bounds.size.Max() * 0.5f;
        float outScale = outCollider.bounds.size.Max() * 0.5f;

        inCollider.radius = inScale;
        outCollider.radius = outScale;

        Transform inColliderTransform = inCollider.transform;
        Transform outColliderTransform = outCollider.transform;
        
        inColliderTransform.localScale = Vector3.one;
        outColliderTransform.localScale = Vector3.one;

        // When the inner sphere would be larger, the outer one is given the same radius, position
        // and center, so entering never shrinks the interaction zone.
        if (inScale <= outScale) //Stop when outer collider scale is larger
        {
            return;
        }
        
        inCollider.radius = inScale;
        outCollider.radius = inScale;

        outColliderTransform.position = inColliderTransform.position;
        
        outCollider.center = inCollider.center;
    }

    /// <summary>
    /// Reads radii from sphere or capsule colliders; any other collider type leaves the field
    /// unchanged, initially zero. The inactive radius is then applied at once.
    /// </summary>
    private void CacheColliderSize()
    {
        _inactiveColliderSize = interactionInactiveCollider switch
        {
            SphereCollider sphereCollider => sphereCollider.radius,
            CapsuleCollider capsuleCollider => capsuleCollider.radius,
            _ => _inactiveColliderSize
        };
        
        _activeColliderSize = interactionActiveCollider switch
        {
            SphereCollider sphereCollider => sphereCollider.radius,
            CapsuleCollider capsuleCollider => capsuleCollider.radius,
            _ => _activeColliderSize
        };

        SetColliderSize(_inactiveColliderSize);
    }

    /// <summary>
    /// Resizes only interactionInactiveCollider, which in scaling mode is the single collider
    /// toggled between the two cached radii; other collider types are left unchanged.
    /// </summary>
    private void SetColliderSize(float radius)
    {
        switch (interactionInactiveCollider)
        {
            case SphereCollider sphereCollider:
                sphereCollider.radius = radius;
                break;
            case CapsuleCollider capsuleCollider:
                capsuleCollider.radius = radius;
                break;
        }
    }
    #endregion

    private void RefreshAnimatorSpeed()
    {
        if (independentSequence)
        {
            animator.speed = 1;
            return;
        }
        animator.speed = animatorSpeed;
    }
    
    /// <summary>
    /// Resets the open-screen state and the interacting player, then rebinds the select button for
    /// everyone in range unless max tier is reached. A Raft or Ship whose core is still refining
    /// only rebuilds its select action and returns without rebinding the button.
    /// </summary>
    public void SetControlListeners()
    {
        _refineryScreenOpened = false;
        InteractingPlayer = null;

        if (MaxTierReached())
        {
            return;
        }

        switch (refineryData.RefineryType)
        {
            case RefineryType.Raft:
            case RefineryType.Ship:
                if (refineryCore.RefineryActive)
                {
                    SetupSelectAction();
                    return;
                }
                break;
        }
        
        // Remove-then-add keeps a single binding per player even if one was still present.
        foreach (Player player in _playersInRange)
        {
            player.Controls.RemoveListener("ButtonRight", OnSelectButton);
            player.Controls.AddListener("ButtonRight", OnSelectButton);
            if (_refineryBillboardController)
            {
                _refineryBillboardController.GetEntity(player, (billboardUI) =>
                {
                    if (billboardUI is not RefineryUI refineryUI)
                    {
                        return;
                    }
                    refineryUI.UpdateControlsText(player);
                    refineryUI.ToggleControls(true);
                });
            }
        }
    }
    
    /// <summary>
    /// Assumes a billboard controller exists, since it is dereferenced without a null check.
    /// </summary>
    public void RemoveInteractingPlayerGraphics()
    {
        var billboards = _refineryBillboardController.GetAllEntities();
        foreach (BillboardUI billboardUI in billboards)
        {
            if (billboardUI is RefineryUI refineryBillboard)
            {
                refineryBillboard.RemoveInteractingPlayer(true);
            }
        }
    }

    /// <summary>
    /// Acts only on the Performed phase and only for in-range players whose input devices include
    /// the pressing device, so in local multiplayer each press is attributed to its own player. The
    /// loop handles at most one player: busy, open screen, unavailable spawner and max tier each
    /// end it.
    /// </summary>
    private void OnSelectButton(InputAction.CallbackContext context)
    {
        if (context.phase != InputActionPhase.Performed)
        {
            return;
        }

        var players = _playersInRange.Where(player => 
            player.Input.devices.Any(device => 
                device.deviceId == context.control.device.deviceId));
        
        foreach (Player player in players)
        {
            // Tool and armor refineries refuse a new selection while the core is refining and show
            // a localized "busy" popup; the break skips the select action, and since no screen
            // opens, the method returns below.
            if (refineryData.RefineryType is RefineryType.TailorHelmet
                or RefineryType.TailorChestplate
                or RefineryType.Sword
                or RefineryType.Axe
                or RefineryType.Pickaxe)
            {
                if (refineryCore.RefineryActive)
                {
                    SpawnPopUp(LocalizationManager.GetTranslationOrDefault("busy", ""), player);
                    break;
                }
            }

            // The whole press is dropped if this player already has a screen open or loading.
            if (player.PlayerCanvas.Screens.IsAnyScreenOpened() || 
                player.PlayerCanvas.Screens.ScreenLoading)
            {
                return;
            }

            MountableSpawner mountableSpawner = GetCompletedMountableSpawner();
            if (mountableSpawner != null)
            {
                if (!mountableSpawner.SpawnerAvailable(true))
                {
                    SpawnPopUp(LocalizationManager.GetTranslationOrDefault("busy", ""), player);
                    break;
                }
            }

            if (MaxTierReached())
            {
                HideControlsOnMaxTierReached();
                return;
            }

            // For a mountable spawn the select action is OnRefined, so no interacting player is
            // recorded and no screen is marked open.
            if (mountableSpawner == null)
            {
                InteractingPlayer = player;
            }
            _selectAction?.Invoke();

            if (mountableSpawner != null)
            {
                break;
            }
            
            _refineryScreenOpened = true;
            break;
        }
        
        // Past this point a screen was opened: every billboard hides its controls and shows the
        // interacting player, and the button is unbound for all players in range until
        // SetControlListeners restores it.
        if (!_refineryScreenOpened)
        {
            return;
        }

        if (_refineryBillboardController)
        {
            foreach (BillboardUI billboardUI in _refineryBillboardController.GetAllEntities())
            {
                if (billboardUI is not RefineryUI refineryUI)
                {
                    continue;
                }
                refineryUI.ToggleControls(false);
                refineryUI.SetInteractingPlayer(InteractingPlayer, true);
            }
        }
        foreach (Player player in _playersInRange)
        {
            player.Controls.RemoveListener("ButtonRight", OnSelectButton);
        }
    }

    /// <summary>
    /// Hides the controls only when max tier is reached; below it, nothing changes.
    /// </summary>
    public void UpdateControls()
    {
        if (MaxTierReached())
        {
            HideControlsOnMaxTierReached();
        }
    }
    
    private void HideControlsOnMaxTierReached()
    {
        foreach (BillboardUI billboardUI in _refineryBillboardController.GetAllEntities())
        {
            if (billboardUI is not RefineryUI refineryUI)
            {
                continue;
            }
            refineryUI.ToggleControls(false);
        }
        foreach (Player player in _playersInRange)
        {
            player.Controls.RemoveListener("ButtonRight", OnSelectButton);
        }
    }

    /// <summary>
    /// Runs once; later calls return because Active stays true.
    /// </summary>
    private void Activate()
    {
        if (Active)
        {
            return;
        }

        Active = true;

        interactable.SetActive(true);

        if (_refineryBillboardController)
        {
            foreach (BillboardUI billboardUI in _refineryBillboardController.GetAllEntities())
            {
                if (billboardUI is not RefineryUI refineryUI)
                {
                    continue;
                }

                refineryUI.ToggleProducts(true, true, false);

                // A ToolType value above zero is treated as having tools. These subscriptions sit
                // inside the entity loop, so they are made once per RefineryUI entity found.
                if ((int) Data.ToolType > 0) //Has tools
                {
                    EventManager.Events.RefreshTools[(int) Data.ToolType].AddListener(UpdateUIButtonsAndProducts);
                }
                
                if (!Data.ArmorTypes.IsNullOrEmpty()) //Has armors
                {
                    foreach (var armorType in Data.ArmorTypes)
                    {
                        EventManager.Events.RefreshArmors[(int) armorType].AddListener(UpdateUIButtonsAndProducts);
                    }
                }
            }
        }
        
        if (animatorEventHandler)
        {
            animatorEventHandler.ResetEvents();
            if (!IndependentSequence) // Use event handler only when RefineryData is using manual sequence
            {
                // Used only with a manual sequence. Each "Refined" animation event dequeues one
                // saved product for this element index, saves both files, and credits one product
                // when the queue returned an index of zero or more.
                animatorEventHandler.AddCustomEvent("Refined", () =>
                {
                    int queueIndex = SaveManager.I.CurrentLevel.DequeueRefineryProduct(elementIndex);

                    SaveManager.I.CurrentLevel.Save();
                    SaveManager.I.Game.Save();

                    if (queueIndex >= 0)
                    {
                        refineryCore.Refined(refineryData.GetProducts(queueIndex), 1, true, true, false);
                    }
                });
            }

            animatorEventHandler.AddCustomEvent("TraderAction", () =>
            {
                SoundManager.I.TraderAction();
            });

            animatorEventHandler.AddCustomEvent("ActionSound", () =>
            {
                // The construction sound plays only while products are queued and a connected
                // construction is set.
                if (refineryCore.AmountQueued > 0 && connectedConstruction.Enabled)
                {
                    SoundManager.I.ConstructionAction(connectedConstruction.Value.SoundType, this.gameObject);
                }
            });
        }
        
        // Idle catch-up runs on every unpause; before the game has started, it waits for the start
        // sequence to finish instead.
        EventManager.Events.OnAppUnPaused.AddListener(CollectIdleProducts);
        EventManager.Events.OnGameUnPaused.AddListener(CollectIdleProducts);
        if (GameManager.I.GameStarted)
        {
            CollectIdleProducts();
        }
        else
        {
            EventManager.Events.StartGameSequenceFinished.AddListener(CollectIdleProducts);
        }
    }

    /// <summary>
    /// Credits products that would have finished while the game was away. The queued total is
    /// rebuilt from the saved queue, elapsed time is divided by RefiningDuration, and the smaller
    /// of the two is refined. For example, 95 seconds elapsed with a 30-second duration and 2
    /// queued gives min(2, 3) = 2 products, leaving 0 queued.
    /// </summary>
    private void CollectIdleProducts()
    {
        if (!GameManager.I.GameStarted)
        {
            return;
        }
        
        LevelSave.RefinerySaveData refinerySaveData = SaveManager.I.CurrentLevel.GetRefinerySaveData(elementIndex);
        if (refinerySaveData.ProductQueue.IsNullOrEmpty())
        {
            return;
        }

        // AmountQueued is recomputed from the save rather than trusted, summing every entry's
        // Amount.
        refineryCore.AmountQueued = 0;
        for (int i = refinerySaveData.ProductQueue.Count - 1; i >= 0; i--)
        {
            refineryCore.AmountQueued += refinerySaveData.ProductQueue[i].Amount;
        }

        // PreviousRefinedTime is subtracted as a tick count from the current local time.
        TimeSpan dif = new TimeSpan(DateTime.Now.Ticks - refinerySaveData.PreviousRefinedTime);
        int availableProductAmount = Mathf.FloorToInt((float)(dif.TotalSeconds / Data.RefiningDuration));
        int productsToUpdate = Mathf.Max(0, Mathf.Min(refineryCore.AmountQueued, availableProductAmount));
        
        // Returns only when nothing can be refined and nothing is queued; with items queued but no
        // time elapsed, it still falls through to restart the sequence and refresh the billboard.
        if (productsToUpdate < 1 && refineryCore.AmountQueued < 1)
        {
            return;
        }

        refineryCore.AmountQueued -= productsToUpdate;

        // Arrays are dictionary keys by reference, so products are grouped only when GetProducts
        // returns the same array instance, and each group is credited in a single Refined call.
        var refinedProducts = new Dictionary<ProductInfo[], int>();
        for (int i = 0; i < productsToUpdate; i++)
        {
            int queueIndex = SaveManager.I.CurrentLevel.DequeueRefineryProduct(refinerySaveData);
            if (queueIndex < 0)
            {
                continue;
            }
            ProductInfo[] productInfos = refineryData.GetProducts(queueIndex);
            if (productInfos.IsNullOrEmpty())
            {
                continue;
            }
            if (refinedProducts.ContainsKey(productInfos))
            {
                refinedProducts[productInfos]++;
            }
            else
            {
                refinedProducts.Add(productInfos, 1);
            }
        }
        
        foreach (var product in refinedProducts)
        {
            refineryCore.Refined(product.Key, product.Value, true, false, true);
        }
         
        // Restarts the refining coroutine for the remaining queue unless one is already running.
        if (refineryCore.AmountQueued > 0 && refineryCore.RefiningSequenceCoroutine == null)
        {
            refineryCore.RefiningSequenceCoroutine = refineryCore.StartRefiningSequence();
        }
        
        if (_refineryBillboardController)
        {
            foreach (BillboardUI billboardUI in _refineryBillboardController.GetAllEntities())
            {
                if (billboardUI is not RefineryUI refineryUI)
                {
                    continue;
                }

                // Shows the remaining queued count times the first current product's amount; for
                // example, 4 queued with an amount of 2 shows 8.
                refineryUI.SetAmount(refineryCore.AmountQueued * Data.GetProductsCurrent()[0].amount);
            }
        }

        SaveManager.I.CurrentLevel.Save();
        SaveManager.I.Game.Save();
    }

    /// <summary>
    /// Removes the tool and armor refresh handlers that Activate adds, by type rather than by
    /// entity.
    /// </summary>
    private void RemoveUIListeners()
    {
        if ((int) Data.ToolType > 0) //Has tools
        {
            EventManager.Events.RefreshTools[(int) Data.ToolType].RemoveListener(UpdateUIButtonsAndProducts);
        }
                
        if (!Data.ArmorTypes.IsNullOrEmpty()) //Has armors
        {
            for (var i = 0; i < Data.ArmorTypes.Length; i++)
            {
                EventManager.Events.RefreshArmors[(int)Data.ArmorTypes[i]].RemoveListener(UpdateUIButtonsAndProducts);
            }
        }
    }

    /// <summary>
    /// Refreshes the product display on every RefineryUI entity when a watched resource, tool or
    /// armor changes; it does nothing without a billboard.
    /// </summary>
    private void UpdateUIButtonsAndProducts()
    {
        if (_refineryBillboardController == null)
        {
            return;
        }

        foreach (BillboardUI billboardUI in _refineryBillboardController.GetAllEntities())
        {
            if (billboardUI is not RefineryUI refineryUI)
            {
                continue;
            }
            
            refineryUI.UpdateProducts(false);
        }
    }

    /// <summary>
    /// Returns an empty sequence instead of null when no billboard exists.
    /// </summary>
    public IEnumerable<BillboardUI> GetAllBillboardEntities()
    {
        return _refineryBillboardController == null ? Array.Empty<BillboardUI>() : _refineryBillboardController.GetAllEntities();
    }

    /// <summary>
    /// True only when the data limits max products and the saved current tier has reached the
    /// effective tier count. For example, with maxTier 1, three product tiers and TierCurrent 1,
    /// this gives min(1, 3) = 1 and 1 &gt;= 1, so it is reached if the limit flag is set.
    /// </summary>
    public bool MaxTierReached() 
    {
        int pIndex = SaveManager.I.Game.GetRefineryTierSaveData(Data.RefineryType).TierCurrent;
        int tierCount = Mathf.Min(MaxTier, Data.RefineryTiers.ProductTiers.Length);
    
        bool isMaxTierReached = pIndex >= tierCount;
        return Data.LimitMaxProductsReached && isMaxTierReached;
    }

    /// <summary>
    /// The popup is placed one unit along the popup point's up axis, rotated to the player's camera
    /// and put on the camera's layer.
    /// </summary>
    private void SpawnPopUp(string infoText, Player player)
    {
        _refineryBillboardController.GetEntity(player,(billboardUI) =>
        {
            if (billboardUI is not RefineryUI refineryUI)
            {
                return;
            }

            Transform popupPoint = refineryUI.InfoPopupPoint;
            Vector3 position = popupPoint.position + popupPoint.up;
                
            PlayerCameraController pCamera = player.CameraController;
            Level.SpawnWorldPopup(infoText, position, pCamera.Rotation, 
                pCamera.gameObject.layer, player, null);
        });
    }

    /// <summary>
    /// Clamps a tier past the end to the last product tier, then requests the first product's
    /// sprite with an empty callback, so it is loaded before the UI needs it.
    /// </summary>
    private void PreloadProductSprite()
    {
        int pIndex = SaveManager.I.Game.GetRefineryTierSaveData(Data.RefineryType).TierCurrent;
        int tierCount = Data.RefineryTiers.ProductTiers.Length;
        ProductInfo[] productCurrent = pIndex >= tierCount ?
            Data.GetProducts(tierCount - 1) : 
            Data.GetProducts(pIndex);

        if (productCurrent.IsNullOrEmpty())
        {
            return;
        }

        ProductInfo product = productCurrent[0];
        AssetData.GetProductData(product.productKey, AssetData.GetType(product.productKey),
            productData =>
            {
                productData.GetSprite(sprite => { });
            });
    }
}
