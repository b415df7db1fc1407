/*
 * Drives a player-controlled pawn tied to an input user: Initialize finds the user, switches the
 * control scheme, caches typed views of the base components, and only calls the base Initialize
 * once the user's skin has loaded. Death picks a spawn point and usually schedules Respawn, a
 * coroutine that moves the body, resets the camera, reloads the skin and sets up the components
 * again. Teleport and Reward also run as coroutines. The _respawning flag blocks overlapping
 * respawns, and State.Teleporting blocks overlapping teleports. Each late update moves the audio
 * listener between the body and the camera.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using Cinemachine;
using DG.Tweening;
using InputManagement;
using Pawns.Attributes;
using Pawns.Player;
using Sirenix.Utilities;
using UI.PerPlayerUI;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.InputSystem;
using Object = UnityEngine.Object;
using Random = UnityEngine.Random;

public class Player : Pawn
{
    [Header("Player")]
    [SerializeField]
    private PlayerInput input;

    [SerializeField]
    private PlayerControls controls;

    [SerializeField]
    private PlayerCameraController cameraController;

    [SerializeField]
    private PlayerCanvas playerCanvas;

    [SerializeField]
    private PlayerZoneTracker zoneTracker;

    [SerializeField]
    private PlayerBoosters boosters;
    
    [SerializeField]
    [Space]
    private Light skylight;

    [SerializeField]
    private XRayManager xRay;

    [SerializeField]
    private AudioListener audioListener;

    [SerializeField]
    private AbilitySoundController abilitySoundControl;

    [SerializeField]
    private PlayerPetFollowPoint playerPetFollowPoint;

    /// <summary>
    /// Lerp factor between body (0) and camera (1) for the listener position; for example 0.25 puts
    /// the listener a quarter of the way from the body toward the camera.
    /// </summary>
    [SerializeField]
    [Range(0, 1)]
    private float listenerDistance = 1f;

    /// <summary>
    /// Typed copy that hides the base movement field; filled by casting in Initialize or by lookup
    /// in ForceSetup.
    /// </summary>
    [NonSerialized]
    protected PlayerMovement movement;

    [NonSerialized]
    protected PlayerInventory inventory;

    /// <summary>
    /// Set when a respawn starts and cleared only inside the respawn's Setup, which runs after the
    /// skin load calls back.
    /// </summary>
    private bool _respawning;
    /// <summary>
    /// Flips between deaths, so the second-life effect grants an in-place respawn at most every
    /// other death.
    /// </summary>
    private bool _secondLifeUsed;

    private Transform _transform;

    private Transform _audioListenerTransform;

    /// <summary>
    /// A 180° roll about Z, applied after the camera rotation.
    /// </summary>
    private static readonly Quaternion _listenerRotationOffset = Quaternion.Euler(0.0f, 0.0f, 180.0f);

    /// <summary>
    /// Held weakly, so Index falls back to -1 once the user is no longer reachable.
    /// </summary>
    public readonly WeakReference<InputUser> User = new WeakReference<InputUser>(null);

    public int Index => User.TryGetTarget(out InputUser user) ? user.Index : -1;

    public int PlayerLevel { get; private set; } = 1;

    [field: NonSerialized]
    public PlayerAttributes Attributes { get; private set; }

    [field: NonSerialized]
    public PlayerActions Actions { get; private set; }

    public PlayerInput Input => input;

    public PlayerControls Controls => controls;

    public PlayerCameraController CameraController => cameraController;

    public PlayerZoneTracker ZoneTracker => zoneTracker;

    public PlayerBoosters Boosters => boosters;

    public AbilitySoundController AbilitySound => abilitySoundControl;

    public bool IsMainPlayer { get; private set; }

    public PlayerRumble Rumble { get; private set; }

    public PlayerCanvas PlayerCanvas => playerCanvas;

    public PlayerMovement PlayerMovement => movement;

    public PlayerInventory Inventory => inventory;

    public Transform Transform => _transform;

    /// <summary>
    /// If this was the main player, the SoundManager listener is turned back on because this
    /// player's listener goes away with it; the camera controller's object is destroyed explicitly
    /// as well.
    /// </summary>
    protected override void OnDestroy()
    {
        base.OnDestroy();

        if (IsMainPlayer && SoundManager.I)
        {
            SoundManager.I.ToggleListener(true);
        }

        abilitySoundControl.Disconnect();

        EventManager.Events.OnPlayerDisconnected.Invoke(this);
        Destroy(CameraController.gameObject);
    }

    /// <summary>
    /// Throws when the input manager has no user for this input's player index. Casts the base
    /// attributes, actions, movement and inventory to their player types, and these throw if the
    /// base holds another type. Because the base Initialize runs inside the asset callback,
    /// onInitialized fires only after the skin has loaded.
    /// </summary>
    public override void Initialize(Level level, Action onInitialized = null)
    {
        if (!InputManager.I.TryGetUser(input.playerIndex, out InputUser user))
            throw new Exception($"Could not find user for player {input.playerIndex}");

        User.SetTarget(user);

        input.SwitchCurrentControlScheme(user.ControlScheme, user.Devices);

        Rumble = new PlayerRumble(this);

        _transform = transform;

        InitialParent = Transform.parent;

        Attributes = (PlayerAttributes)attributes;

        Actions = (PlayerActions)actions;

        movement = (PlayerMovement)base.movement;

        inventory = (PlayerInventory)base.inventory;

        AbilitySound.Initialize();

        _audioListenerTransform = audioListener.transform;

        ToggleSkylight(false);

        xRay.Initialize(this);

        AssetManager.LoadAsset(user.SkinAssetReference, (PawnSkin skinPrefab) =>
        {
            base.Initialize(level, onInitialized);

            SetSkin(skinPrefab);

            TogglePhysics(true);
        });
    }

    /// <summary>
    /// Returns early when the state is unchanged, so ReadyPlayerOne is called only on a switch to
    /// main player.
    /// </summary>
    public void ToggleMainPlayer(bool enable)
    {
        if (IsMainPlayer == enable) return;

        IsMainPlayer = enable;

        audioListener.enabled = IsMainPlayer;

        if (IsMainPlayer)
        {
            SoundManager.I.ReadyPlayerOne(this);
        }
    }

    /// <summary>
    /// Ignores the incoming force flag and always passes true to the base. The casting cooldown
    /// keeps dropping every frame, even below zero.
    /// </summary>
    public override void OnUpdate(float deltaTime, bool force)
    {
        if (!UpdateAvailable()) return;

        Combat.InitialCastingAbilitiesCooldown -= deltaTime;
        
        base.OnUpdate(deltaTime, true);
    }

    /// <summary>
    /// The base late update is skipped when unavailable, but the audio listener and camera still
    /// update every frame.
    /// </summary>
    public override void OnLateUpdate(float deltaTime, bool force)
    {
        if (UpdateAvailable())
        {
            base.OnLateUpdate(deltaTime, true);
        }

        AudioListenerOnUpdate();

        cameraController.UpdateCamera();
    }

    /// <summary>
    /// Spawn point choice, traced: with the second-life effect and the flag clear, the player comes
    /// back 2 units along its own up axis at its current rotation and the flag is set. On the next
    /// death the flag is cleared and the level's death spawn is used if it is active, else the
    /// original spawn. A Permanent attack still sets the spawn point but schedules no respawn; any
    /// other type respawns after 2 seconds.
    /// </summary>
    public override void Death(AttackType attackType, Pawn killer = null)
    {
        base.Death(attackType, killer);

        SoundManager.I.SoundManagerOnDeath();

        EventManager.Events.OnPlayerDeath.Invoke(this);

        playerPetFollowPoint.SetParent(transform);

        controls.Disable();

        if (Effects.Has("SecondLifeEffectRecord") && !_secondLifeUsed)
        {
            _secondLifeUsed = true;
            movement.SetSpawnPoint(transform.position + transform.up * 2.0f, transform.rotation);
        }
        else
        {
            _secondLifeUsed = false;

            if (Level.PlayerDeathSpawnTransform && Level.PlayerDeathSpawnTransform.gameObject.activeInHierarchy)
            {
                movement.SetSpawnPoint(Level.PlayerDeathSpawnTransform);
            }
            else
            {
                movement.SetOriginalRespawnPoint();
            }
        }

        if (attackType == AttackType.Permanent) return;

        Respawn(2.0f);
    }

    /// <summary>
    /// Skips the work when the same prefab is already set. The pet follow point is reparented to
    /// the new skin, and the texture is picked by the user's index when the user is still
    /// reachable.
    /// </summary>
    public override void SetSkin(PawnSkin skinPrefab, bool change = false)
    {
        if (SkinSet && Skin.SkinPrefab == skinPrefab) return;

        base.SetSkin(skinPrefab, change);

        playerPetFollowPoint.SetParent(Skin.transform);

        Skin.PawnParticles.LevelUpEffectController.Initialize(this);

        if (!User.TryGetTarget(out InputUser user)) return;

        if (Skin) Skin.SetTexture(AssetManager.I.Assets.GetPlayerSkinTexture(user.Index));
    }

    public void ToggleSkylight(bool enable)
    {
        if (!skylight || skylight.enabled == enable) return;

        skylight.enabled = enable;
    }

    /// <summary>
    /// Ignored while a respawn is already running.
    /// </summary>
    public void Respawn(float delay = 0f)
    {
        if (_respawning) return;

        _respawning = true;

        StartCoroutine(Tween());

        IEnumerator Tween()
        {
            if (delay > 0.0f) yield return new WaitForSeconds(delay);

            // Transform and rigidbody are set together, so physics does not pull the body back to
            // its old pose.
            transform.position = rigidbody.position = Movement.SpawnPosition;
            transform.rotation = rigidbody.rotation = Movement.SpawnRotaton;

            cameraController.AlignWithPlayerBody();

            // The Respawn camera is held for one frame before switching to FreeLook.
            cameraController.SetCamera(PlayerCameraType.Respawn);

            yield return null;
            
            cameraController.SetCamera(PlayerCameraType.FreeLook);

            // Uses the user's skin when the user is reachable, otherwise the pawn data's default
            // skin. Setup runs only in the load callback, so _respawning stays set until that load
            // finishes.
            if (User.TryGetTarget(out InputUser user))
            {
                AssetManager.LoadAsset(user.SkinAssetReference, (PawnSkin skinPrefab) =>
                {
                    SetSkin(skinPrefab);
                    Setup();
                });
            }
            else
            {
                pawnData.GetPawnSkinPrefab((PawnSkin skinPrefab) =>
                {
                    SetSkin(skinPrefab);
                    Setup();
                });
            }

            // Physics turns back on right away, possibly before the skin callback has run.
            TogglePhysics(true);
            yield break;

            void Setup()
            {
                // Components are set up in reverse array order, then the respawn event fires and
                // movement is forced to Grounded.
                for (var index = components.Length - 1; index >= 0; index--)
                {
                    components[index].Setup();
                }

                EventManager.Events.OnPlayerRespawn.Invoke(this);

                movement.SetMovementType(MovementType.Grounded, true);

                _respawning = false;
            }
        }
    }

    /// <summary>
    /// Ignored while a teleport is running. Controls and physics are switched off and Drop is
    /// called before the move; both coroutines turn them back on and then invoke onComplete.
    /// </summary>
    public void Teleport(Transform destinationPoint, bool instant = false, Action onComplete = null)
    {
        if (State.Teleporting) return;

        State.Teleporting = true;

        controls.Disable();

        TogglePhysics(false);

        Drop(true);

        if (instant) StartCoroutine(InstantTeleport());
        else StartCoroutine(SlowTeleport());

        return;

        // Moves rigidbody, transform and skin together, then waits 0.05 s before turning physics
        // and controls back on.
        IEnumerator InstantTeleport()
        {
            rigidbody.position = transform.position
                = Skin.transform.position
                    = destinationPoint.position;

            rigidbody.rotation = transform.rotation
                = Skin.transform.rotation
                    = destinationPoint.rotation;

            yield return new WaitForSeconds(0.05f);
            
            TogglePhysics(true);

            Controls.Enable();

            State.Teleporting = false;

            onComplete?.Invoke();
        }

        // Takes 2.05 s in all (0.05 + 0.5 + 1.0 + 0.5): the transition is shown before the move,
        // and controls come back only after it has been hidden.
        IEnumerator SlowTeleport()
        {
            yield return new WaitForSeconds(0.05f);

            playerCanvas.ShowTransition();

            yield return new WaitForSeconds(0.5f);

            rigidbody.position = transform.position
                = Skin.transform.position
                    = destinationPoint.position;

            rigidbody.rotation = transform.rotation
                = Skin.transform.rotation
                    = destinationPoint.rotation;

            TogglePhysics(true);

            yield return new WaitForSeconds(1.0f);

            playerCanvas.HideTransition();

            yield return new WaitForSeconds(0.5f);

            Controls.Enable();

            State.Teleporting = false;

            onComplete?.Invoke();
        }
    }

    /// <summary>
    /// Sums the resource amounts and passes the total to the private overload, which uses it to
    /// split the pickup count.
    /// </summary>
    public void Reward(ResourceInfo[] resources,
                       bool addResources = true,
                       float multiplier = 1.0f,
                       Vector3? position = null,
                       Vector3? direction = null,
                       Action callback = null,
                       bool showText = true)
    {
        var resourceAmountTotal = 0;

        for (int i = 0; i < resources.Length; i++)
        {
            resourceAmountTotal += resources[i].Amount;
        }

        Reward(resources, resourceAmountTotal, addResources, multiplier, position, direction, callback, showText);
    }
    
    private void Reward(ResourceInfo[] resources,
                       int resourceAmountTotal,
                       bool addResources = true,
                       float multiplier = 1.0f,
                       Vector3? position = null,
                       Vector3? direction = null,
                       Action callback = null, 
                       bool showText = true)
                       {
        StartCoroutine(Tween());

        IEnumerator Tween()
        {
            StringBuilder rewardsInfo = new StringBuilder();

            // These counters are raised by asset callbacks; the coroutine waits until each one
            // reaches the number of resources.
            int spriteAssetsLoaded = 0,
                gibsMax = Mathf.Min(resourceAmountTotal, 30),
                gibPrefabsLoaded = 0;

            List<PickupObject> pickupObjects = new List<PickupObject>();

            foreach (var resource in resources)
            {
                // Resources are added at once, before any asset has loaded, and saved once after
                // the loop.
                if (addResources)
                {
                    // AddResource shows no popup of its own; this method builds one combined popup
                    // below.
                    SaveManager.I.Resources.AddResource(resource.Type, resource.Amount);
                }

                AssetData.LoadResourceData(resource.Type, resourceData =>
                {
                    string amount = resource.Amount.FormatNumber(RoundingType.Up);

                    // Popup lines are appended when each sprite finishes loading, so their order
                    // follows load completion, not array order.
                    AssetManager.LoadSpriteAsset("SpriteAssets/LevelResources/" + resourceData.SpriteAsset + "Overlay.asset", () =>
                    {
                        rewardsInfo.Append("+");
                        rewardsInfo.Append(amount);
                        rewardsInfo.Append("<sprite=\"");
                        rewardsInfo.Append(resourceData.SpriteAsset);
                        rewardsInfo.Append("Overlay\" index=0><br>");

                        spriteAssetsLoaded++;
                    });

                    resourceData.GetPickupPrefab(pickupPrefab =>
                    {
                        // The pickup count is split by share. Example: amounts 40 and 10 give a
                        // total of 50 and a cap of min(50, 30) = 30; at multiplier 1 that is
                        // round(0.8·30) = 24 and round(0.2·30) = 6. A share that rounds below 1
                        // still gets one pickup.
                        int gibAmount = Mathf.RoundToInt(((float)resource.Amount / resourceAmountTotal) * gibsMax * multiplier);

                        if (gibAmount < 1)
                        {
                            pickupObjects.Add(pickupPrefab);
                        }
                        else for (int i = 0; i < gibAmount; i++)
                        {
                            pickupObjects.Add(pickupPrefab);
                        }

                        gibPrefabsLoaded++;
                    });
                });
            }

            if (addResources) SaveManager.I.Resources.Save();

            yield return new WaitUntil(() => spriteAssetsLoaded >= resources.Length);

            yield return new WaitUntil(() => gibPrefabsLoaded >= resources.Length);

            Transform target = this.Skin.CenterPoint;

            // Defaults: start 5 units past the target along the direction from the world origin to
            // the target, and throw along the target's local up scaled by 5 into world space.
            position ??= target.position + target.position.normalized * 5.0f;
            direction ??= target.TransformVector(new Vector3(0.0f, 5.0f, 0.0f));

            if (showText)
            {
                Level.SpawnWorldPopup(rewardsInfo.ToString(),
                                      position.Value,
                                      this.CameraController.Rotation,
                                      this.CameraController.gameObject.layer,
                                      this);
            }

            // Shuffled so the different resource types come out mixed.
            CollectionExt.Shuffle(pickupObjects);

            int pickupObjectsDone = 0,
                pickupObjectCount = pickupObjects.Count;

            Quaternion cameraRotation = cameraController.Rotation;

            for (int i = 0; i < pickupObjectCount; i++)
            {
                SoundManager.I.ThrowPickUpObjects();

                PickupObject pickupPrefab = pickupObjects[i];

                // Taken from the pool and handed back to it once collected.
                PickupObject pickupObject = PoolManager.Spawn(pickupPrefab, 3, 1);

                pickupObject.Initialize(Level, pickupPrefab, position.Value, cameraRotation, pickupPrefab.transform.localScale);

                // Tilts the throw 10–30° about X, then spins it a random angle around the base
                // direction, which spreads the pickups into a cone.
                Vector3 shootDirection = Quaternion.AngleAxis(Random.Range(0.0f, 360.0f), direction.Value) * (Quaternion.Euler(Random.Range(10.0f, 30f), 0.0f, 0.0f) * direction.Value);

                // Each pickup flies for 0.4 s, then moves to the target over 0.35 s before it
                // counts as done.
                pickupObject.Throw(shootDirection, Random.rotation.eulerAngles * 2, damping: 0f, gravity: 0f, duration: 0.4f, () =>
                {
                    pickupObject.Animate(target, Quaternion.identity, Vector3.zero, 0.35f, Curves.easeIn, AssetManager.I.Curves.RewardGibScaleCurve, () =>
                    {
                        SoundManager.I.GibCollect();

                        PoolManager.Return(pickupPrefab, pickupObject);

                        pickupObjectsDone++;

                    }, false);
                });

                // Throws one pickup per frame.
                yield return null;
            }

            // Without a callback the coroutine ends at once and does not wait for the pickups to
            // land.
            if (callback is null) yield break;

            yield return new WaitUntil(() => pickupObjectsDone == pickupObjectCount);

            callback.Invoke();
        }
    }

    /// <summary>
    /// Does nothing unless this player's listener is enabled, which is the case only for the main
    /// player.
    /// </summary>
    private void AudioListenerOnUpdate()
    {
        if (!audioListener.enabled) return;

        _audioListenerTransform.position = Vector3.Lerp(transform.position, cameraController.Position, listenerDistance);

        _audioListenerTransform.rotation = cameraController.Rotation * _listenerRotationOffset;
    }

    /// <summary>
    /// Fills the serialized references and typed views by searching child components, then runs the
    /// base setup.
    /// </summary>
    public override void ForceSetup()
    {
        input = GetComponentInChildren<PlayerInput>();

        controls = GetComponentInChildren<PlayerControls>();

        cameraController = GetComponentInChildren<PlayerCameraController>();

        playerCanvas = GetComponentInChildren<PlayerCanvas>();

        zoneTracker = GetComponentInChildren<PlayerZoneTracker>();

        boosters = GetComponentInChildren<PlayerBoosters>();

        Attributes = GetComponentInChildren<PlayerAttributes>();

        Actions = GetComponentInChildren<PlayerActions>();

        movement = GetComponentInChildren<PlayerMovement>();

        inventory = GetComponentInChildren<PlayerInventory>();
        
        base.ForceSetup();
    }
}
