/*
 * Drives a pawn's visual body. Initialize binds the skin to a pawn: it reparents the skin next to
 * the pawn, wires named animator events to the pawn's actions, equipped tool and sounds, spawns
 * spawn or change effects, applies the movement type, measures ApproximateRadius, prepares
 * flashing and copies the health thresholds. After that, OnLateUpdate moves the skin toward the
 * pawn or its mount and feeds a speed value to the animator. Flash runs a ramp-up and ramp-down
 * coroutine through the shared process manager, writing shader opacity into one
 * MaterialPropertyBlock that every flashing renderer shares. Initialize must run before
 * OnLateUpdate, Flash, Setup or ExecuteHealthEvents, because they read _pawn, _processManager and
 * _flashPropertyBlock, and OnReturn undoes the binding when the skin goes back to its pool.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using AbilityRepository = Data.Repositories.AbilityRepository;
using Rennotra.ProcessManagement;
using Managers.Effect;
using Pawns.Player;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
///     A central class for <see cref="Pawn" />'s skin.
///     <para>
///         This class will control `Skin`'s <see cref="UnityEngine.GameObject" />
///         based on how <see cref="Pawn" /> is doing.
///     </para>
/// </summary>
public class PawnSkin : MonoBehaviour, IPoolable, IAttackable
{
    /// <summary>
    /// Not used inside this class; Setup hands the list to the pawn's combat component.
    /// </summary>
    [SerializeField]
    private List<AbilityRepository.AbilityRecordEvents> abilityEvents = new();

    /// <summary>
    /// One named handle per skin, so killing and re-running it through the process manager keeps at
    /// most one flash coroutine alive on this skin.
    /// </summary>
    private readonly ProcessHandle _flashProcess = new("PawnSkin/Flash");
    /// <summary>
    /// Up only while the flash ramps up; Flash ignores calls in that phase. InitializeFlash and
    /// OnDisable set it back to Down.
    /// </summary>
    private FlashDirection _flashDirection = FlashDirection.Down;

    #region Serialized
    #region Fields - Physics
    [Space, SerializeField]
    private new Rigidbody rigidbody;

    [SerializeField]
    private PawnParticles pawnParticles;

    [SerializeField]
    private SkinnedMeshRenderer skinnedMeshRenderer;
    #endregion Fields - Physic

    #region Fields - Damage Collision
    /// <summary>
    /// These colliders are switched on and off together, matched by AttackableCollidersContains,
    /// and scanned in Initialize for ApproximateRadius.
    /// </summary>
    [Space, SerializeField]
    private Collider[] attackableColliders;
    #endregion Fields - Repeat Collision

    #region Fields - Animation
    [Space, SerializeField]
    private Animator animator;

    [SerializeField]
    private AnimatorEventHandler animatorEventHandler;

    [SerializeField]
    private PawnSound sounds;
    #endregion Fields - Animation

    #region Fields - Points
    [Space, SerializeField]
    private Transform centerPoint;

    [SerializeField]
    private Transform billboardPoint;
    #endregion Fields - Points

    #region Fields - Bones
    [Space, SerializeField]
    private Transform headPoint;

    [SerializeField]
    private Transform chestPoint;

    [SerializeField]
    private Transform leftHandPoint;

    [SerializeField]
    private Transform rightHandPoint;
    #endregion Fields - Bones

    #region Fields - Accessories
    [Space, SerializeField]
    private Transform baseBone;

    [Space, SerializeField]
    private Optional<AccessorySpawner> accessorySpawner;
    #endregion Fields - Accessories

    #region Fields - Level Element
    [Space, SerializeField]
    protected LevelElement[] levelElements;
    #endregion Fields - Level Element

    #region Fields - Flash
    /// <summary>
    /// With Auto, InitializeFlash overwrites flashingRenderers with every SkinnedMeshRenderer in
    /// the children, inactive ones included; with Manual, the list set in the editor is kept.
    /// </summary>
    [Space, SerializeField, Tooltip(
         "Defines how flashing renderers would be assigned.\n" +
         " > Auto - finds all skinned mesh renderers in children on initialization.\n" +
         "> Manual - uses renderers assigned in editor.")]
    private FlashingRendererAssign flashingRendedrerAssign;

    /// <summary>
    /// InitializeFlash calls First() on this list, so it must hold at least one renderer when
    /// Initialize runs, or First throws.
    /// </summary>
    [SerializeField]
    private List<Renderer> flashingRenderers;

    private enum FlashingRendererAssign
    {
        Auto,
        Manual
    }
    #endregion Fields - Flash

    #region Fields - UnityEvent
    [SerializeField]
    private UnityEvent onInitialize;
    #endregion Fields - UnityEvent
        
    #region Fields - Health Related Events
    [SerializeField]
    private HealthEvent[] healthEvents;
    #endregion Fields - Health Related Events
    #endregion Serialized

    private Pawn _pawn;
    private Transform _pawnTransform;
    private PawnMovement _pawnMovement;
    /// <summary>
    /// Read only in the manual-movement branch of OnLateUpdate, where the distance from this point
    /// estimates speed.
    /// </summary>
    private Vector3 _previousPosition;
    /// <summary>
    /// Holds the offset, rotation and scale taken from the movement data's SkinOffsetOrientation in
    /// SetMovementType; OnLateUpdate uses it on every path except manual movement.
    /// </summary>
    private Orientation _orientation;
    /// <summary>
    /// Written to the animator's SpeedZ, and compared against the footstep threshold of 0.08 and
    /// the swim threshold of 0.04.
    /// </summary>
    private float _velocity;
    /// <summary>
    /// Set and cleared by the SoundsOff and SoundsOn animation events; while set, Footstep and Swim
    /// stay silent.
    /// </summary>
    private bool _skipSound;
    private MaterialPropertyBlock _flashPropertyBlock;
    /// <summary>
    /// The last opacity pushed to the renderers; the up and down curves start from it, so an
    /// interrupted flash carries on from where it stopped.
    /// </summary>
    private float _currentOpacity;
    private Transform _cachedTransform;
    private ProcessManager _processManager;

    #region Properties - Attack
    public Collider[] AttackableColliders
    {
        get => this.attackableColliders;
    }
    #endregion Properties - Attack

    #region Properties - Auto-generated
    #region Properties - Auto-generated Public Getters Only
    public Pawn Pawn
    {
        get => this._pawn;
    }

    /// <summary>
    /// Stays -1 when none of the attackable colliders is a Y-axis capsule.
    /// </summary>
    public float ApproximateRadius { get; private set; } = -1;
    #endregion Properties - Auto-generated Public Getters Only

    #region Properties - Auto-generated Private Auto
    private bool Initialized { get; set; }

    /// <summary>
    /// A working copy of healthEvents; entries are removed as they fire, so each threshold fires
    /// once per copy.
    /// </summary>
    private List<HealthEvent> HealthEvents { get; set; } = new();
    #endregion Properties - Auto-generated Private Auto
    #endregion Properties - Auto-generated

    #region Properties - Physics
    private Rigidbody Rigidbody
    {
        get => this.rigidbody;
    }

    public SkinnedMeshRenderer SkinnedMeshRenderer
    {
        get => this.skinnedMeshRenderer;
    }
    #endregion Properties - Physics

    #region Properties - Animation
    public Animator Animator
    {
        get => this.animator;
    }

    public AnimatorEventHandler AnimatorEventHandler
    {
        get => this.animatorEventHandler;
    }
    #endregion Properties - Animation

    #region Properties - Points
    public Transform CenterPoint
    {
        get => this.centerPoint;
    }

    /// <summary>
    /// Entire body of the <see cref="PawnSkin"/>. (Primarily interact point for key infos.)
    /// </summary>
    public Transform BillboardPoint
    { 
        get => this.billboardPoint;
    }
    #endregion Properties - Points

    #region Properties - Bones
    public Transform HeadPoint
    {
        get => this.headPoint;
    }

    public Transform ChestPoint
    {
        get => this.chestPoint;
    }

    public Transform LeftHandPoint
    {
        get => this.leftHandPoint;
    }

    public Transform RightHandPoint
    {
        get => this.rightHandPoint;
    }
    #endregion Properties - Bones

    #region Properties - Common
    public Transform BaseBone
    {
        get => this.baseBone;
    }

    public PawnParticles PawnParticles
    {
        get => this.pawnParticles;
    }

    /// <summary>
    /// When true, OnLateUpdate leaves the transform alone and only measures how far it moved.
    /// </summary>
    private bool ManualMovement { get; set; }
    #endregion Properties - Common
    #region Properties - Getters
    public PawnSkin SkinPrefab { get; private set; }
    #endregion Properties - Getters

    #region Properties - Flash
    /// <summary>
    /// These four flash getters return 0 when no pawn is bound, and otherwise read the pawn data's
    /// FlashData.
    /// </summary>
    private float FlashStartOpacity
    {
        get
        {
            if (!this._pawn)
            {
                return 0f;
            }

            return this._pawn.Data.FlashData.StartOpacity;
        }
    }

    private float FlashTargetOpacity
    {
        get
        {
            if (!this._pawn)
            {
                return 0f;
            }

            return this._pawn.Data.FlashData.TargetOpacity;
        }
    }

    private float FlashUpDuration
    {
        get
        {
            if (!this._pawn)
            {
                return 0f;
            }

            return this._pawn.Data.FlashData.UpDuration;
        }
    }

    private float FlashDownDuration
    {
        get
        {
            if (!this._pawn)
            {
                return 0f;
            }

            return this._pawn.Data.FlashData.DownDuration;
        }
    }
    #endregion Properties - Flash

    #region Methods - IPoolable
    /// <summary>
    /// Empty; the setup happens in Initialize, which the pawn side calls with its own arguments.
    /// </summary>
    public void OnSpawn()
    {
    }

    /// <summary>
    /// The Initialized guard means only the first return after an Initialize undoes the binding;
    /// later calls do nothing.
    /// </summary>
    public void OnReturn()
    {
        if (!this.Initialized)
        {
            return;
        }

        this.Initialized = false;

        if (this._pawn != null)
        {
            if (this._pawn is Player player)
            {
                // Removes the ability-sound listeners that Initialize added to this handler, so a
                // pooled skin does not carry them to its next pawn.
                player.AbilitySound.RemoveListeners(this.AnimatorEventHandler);
            }
        }

        // This line is outside the null check above, so a skin that was initialized always has a
        // pawn here, because Initialize returns early when it gets no pawn.
        this._pawn.Skin = null;
        this._pawn.Inventory.ClearTools();

        if (this.accessorySpawner.Enabled)
        {
            this.accessorySpawner.Value.Clear();
        }
    }
    #endregion Methods - IPoolable

    #region Methods - Initialize
    public void Initialize(Pawn pawn, PawnSkin skinPrefab, bool change)
    {
        if (!pawn)
        {
            return;
        }

        // Cached before InitializeFlash runs, because flashing kills and runs its process through
        // it.
        this._processManager = AssetManager.I.ProcessManager;

        this._pawn = pawn;
        this.SkinPrefab = skinPrefab;

        #region Settings - Caching
        this._cachedTransform = this.transform;
        #endregion Settings - Caching

        #region Settings - Level Elements
        if (!this.levelElements.IsNullOrEmpty())
        {
            foreach (var levelElement in this.levelElements)
            {
                levelElement.Initialize(pawn.Level, null);
            }
        }
        #endregion Settings - Level Elements
            
        this._velocity = 0;
        this._pawnMovement = pawn.Movement;
        this._pawnTransform = pawn.transform;
        // For example, a pawn named "Crab" gives a skin object named "CrabSkin".
        this.name = pawn.Data.PawnName + "Skin";
        var position = this._pawnTransform.position;
        var rotation = this._pawnTransform.rotation;
        // The skin becomes a sibling of the pawn rather than its child, so it is not dragged by
        // the pawn and OnLateUpdate can smooth its motion. The rigidbody is also placed at the
        // same spot, so physics starts where the transform is.
        this.transform.SetParent(this._pawnTransform.parent);
        this.transform.SetPositionAndRotation(position, rotation);
        this.Rigidbody.position = position;
        this.Rigidbody.rotation = rotation;

        #region Settings - Animation Events
        // Clears the handlers left over from the skin's last use before new ones are added, so a
        // reused skin does not stack them.
        this.AnimatorEventHandler.ResetEvents();
        // When a combo was queued during a tool swing, the ContinuousAction trigger plays in place
        // of finishing, and the current action stays open.
        this.AnimatorEventHandler.AddCustomEvent("FinishAction", () =>
        {
            if (pawn.Actions is PlayerActions playerActions)
            {
                playerActions.AcceptingCombo = false;

                if (playerActions.ComboAction)
                {
                    playerActions.ComboAction = false;
                    pawn.Skin.Animator.SetTrigger(AnimHash.ContinuousAction);
                    return;
                }
            }

            pawn.Actions.FinishCurrentAction();

            if (pawn.Inventory.ToolEquipped)
            {
                pawn.Inventory.Tool.FinishAction();
            }
        });
        this.AnimatorEventHandler.AddCustomEvent("SmashHit", () =>
        {
            if (pawn.Inventory.ToolEquipped)
            {
                pawn.Inventory.Tool.OnSmashHit();
            }
        });
        this.AnimatorEventHandler.AddCustomEvent("ShowToolTrails", () =>
        {
            if (pawn.Inventory.ToolEquipped)
            {
                pawn.Inventory.Tool.ShowToolTrails();
            }
        });
        this.AnimatorEventHandler.AddCustomEvent("HideToolTrails", () =>
        {
            if (pawn.Inventory.ToolEquipped)
            {
                pawn.Inventory.Tool.HideToolTrails();
            }
        });
        // During a tool swing this queues a combo for FinishAction to use; otherwise it opens the
        // combo window.
        this.AnimatorEventHandler.AddCustomEvent("AcceptCombo", () =>
        {
            if (pawn.Actions is not PlayerActions playerActions)
            {
                return;
            }

            if (playerActions.UsingTool)
            {
                playerActions.ComboAction = true;
                return;
            }

            playerActions.AcceptingCombo = true;
        });

        // The player's ability sounds listen on this same handler; OnReturn and OnDestroy remove
        // them again.
        if (pawn is Player player1)
        {
            player1.AbilitySound.AddListeners(this.AnimatorEventHandler);
        }

        this.AnimatorEventHandler.AddCustomEvent("SoundsOff", () => { this._skipSound = true; });
        this.AnimatorEventHandler.AddCustomEvent("SoundsOn", () => { this._skipSound = false; });
        this.AnimatorEventHandler.AddCustomEvent("Footstep", Footstep);
        this.AnimatorEventHandler.AddCustomEvent("WingFlap", Wings);
        this.AnimatorEventHandler.AddCustomEvent("Attack", Attack);
        // "Hurt" is bound to the same handler as "Attack", so both play the attack clip.
        this.AnimatorEventHandler.AddCustomEvent("Hurt", Attack);
        this.AnimatorEventHandler.AddCustomEvent("Swim", Swim);
        this.AnimatorEventHandler.AddCustomEvent("ParticleAttack", ParticleAttack);
        #endregion Settings - Animation Events

        #region Settings - Particles
        // With change set, as for a skin swap on a live pawn, change effects play; otherwise spawn
        // effects play, unless the coop screen exists and is open. Both kinds are parented to the
        // skin's parent.
        if (change)
        {
            if (this.pawnParticles.ChangeEffects.Enabled)
            {
                EffectManager.Spawn(new EffectBuilder(
                    this.pawnParticles.ChangeEffects.Value,
                    new EffectSettings(this.CenterPoint.position, this.CenterPoint.rotation, default(Vector3),
                        this.transform.parent, default(EffectModuleSettings), true, true)));
            }
        }
        else
        {
            if (this.pawnParticles.SpawnEffects.Enabled)
            {
                if (!GameUI.I.CoopScreen || !GameUI.I.CoopScreen.Opened)
                {
                    EffectManager.Spawn(new EffectBuilder(
                        this.pawnParticles.SpawnEffects.Value,
                        new EffectSettings(this.CenterPoint.position, this.CenterPoint.rotation, default(Vector3),
                            this.transform.parent, default(EffectModuleSettings), true, true)));
                }
            }
        }
        #endregion Settings - Particles

        // Only runs when movement data is assigned, because SetMovementType reads its
        // SkinOffsetOrientation; without it, _orientation keeps its previous value.
        if (this._pawnMovement.MovementData)
        {
            this.SetMovementType(this._pawnMovement.MovementType);
        }

        this.ToggleManualMovement(false);
        this.ToggleAttackableColliders(true);

        // Keeps the largest radius among capsules whose direction is 1, the Y axis. For example, a
        // Y capsule of radius 0.3 and an X capsule of radius 0.5 give 0.3. It is reset to -1 first
        // so that a value from the previous pawn does not survive.
        this.ApproximateRadius = -1;
        foreach (var attackableCollider in this.attackableColliders)
        {
            if (attackableCollider is not CapsuleCollider capsuleCollider)
            {
                continue;
            }

            if (capsuleCollider.direction != 1)
            {
                continue;
            }

            if (capsuleCollider.radius < this.ApproximateRadius)
            {
                continue;
            }

            this.ApproximateRadius = capsuleCollider.radius;
        }

        if (this.accessorySpawner.Enabled)
        {
            this.accessorySpawner.Value.Initialize(pawn.Level);
        }

        // Must follow the assignments of _processManager and _pawn, because InitializeFlash kills
        // the old process and reads FlashStartOpacity.
        this.InitializeFlash();
        this.SetupHealthEvents();

        this.onInitialize?.Invoke();

        // Set last, so OnReturn only undoes a binding that finished.
        this.Initialized = true;
    }

    /// <summary>
    /// Reads the Pawn property, so it only works after Initialize has bound a pawn.
    /// </summary>
    public void Setup()
    {
        Pawn.Combat.AddAbilityEvents(this.abilityEvents);
    }
    #endregion Methods - Initialize

    #region Methods - Transform
    public void OnLateUpdate()
    {
        if (this._pawn.State.Mounted)
        {
            var mount = this._pawn.CurrentMountable.Skin.PawnPoint;
            var position = mount.position + mount.TransformVector(this._orientation.Offset);
            var rotation = mount.rotation * this._orientation.Rotation;

            // t goes from 0 to 1 over the 0.2 seconds after the mount activates. Each call moves
            // the skin part of the way from where it is now, so it closes in faster than a
            // straight line would. For example, 0.1 s after activation t is 0.5, which covers half
            // the remaining gap on that call. After 0.2 s it snaps onto the mount point.
            var t = (Time.time - this._pawn.CurrentMountable.ActivationTime) / 0.2f;

            if (t < 1)
            {
                this._cachedTransform.SetPositionAndRotation(
                    Vector3.Slerp(this._cachedTransform.position, position, t),
                    Quaternion.Slerp(this._cachedTransform.rotation, rotation, t)
                );
            }
            else
            {
                this._cachedTransform.SetPositionAndRotation(position, rotation);
            }

            // Zero while mounted, so the animator's SpeedZ reads 0.
            this._velocity = 0;
        }
        else if (!this.ManualMovement)
        {
            // The target is the pawn position plus the orientation offset in pawn space. Slerp by
            // FollowSpeed times deltaTime smooths the motion; for example, a FollowSpeed of 10 at
            // a 0.016 s frame covers 16% of the gap.
            var pos = this._pawnTransform.position + this._pawnTransform.TransformVector(this._orientation.Offset);

            var position = Vector3.Slerp(
                this._cachedTransform.position,
                pos,
                this._pawnMovement.MovementData.FollowSpeed * Time.deltaTime);

            // Combines the pawn's rotation, a look along its local movement direction and the
            // skin's orientation offset, then turns toward the result at TurnSpeed.
            var rotation = this._pawnTransform.rotation *
                           Quaternion.LookRotation(this._pawnMovement.LocalDirection) *
                           this._orientation.Rotation;

            var finalRotation = Quaternion.Slerp(
                this._cachedTransform.rotation,
                rotation,
                this._pawnMovement.MovementData.TurnSpeed * Time.deltaTime);

            this._cachedTransform.SetPositionAndRotation(position, finalRotation);

            this._velocity = this._pawnMovement.LocalVelocity.magnitude;
        }
        else
        {
            // Without a movement source, speed is estimated as the distance moved since the last
            // call times 65, then smoothed at 5 times deltaTime. For example, a 0.01 move gives a
            // raw value of 0.65.
            var distance = Vector3.Distance(this._cachedTransform.position, this._previousPosition) * 65;

            this._velocity = Mathf.Lerp(this._velocity, distance, Time.deltaTime * 5f);
        }

        this._previousPosition = this._cachedTransform.position;

        // Players always send their velocity; other pawns send 0 while paused.
        if (this.Pawn is Player)
        {
            this.Animator.SetFloat(AnimHash.SpeedZ, this._velocity);
            return;
        }

        if (this._pawn.State.Paused)
        {
            this.Animator.SetFloat(AnimHash.SpeedZ, 0);
            return;
        }

        this.Animator.SetFloat(AnimHash.SpeedZ, this._velocity);
    }
    #endregion Methods - Transform

    #region Methods - Attack
    /// <summary>
    /// The IAttackable entry point; all damage logic lives in the pawn's combat component.
    /// </summary>
    public void Damage(float damage, AttackType attackType, Pawn attacker = null)
    {
        this._pawn.Combat.Damage(damage, attackType, attacker);
    }
    #endregion Methods - Attack

    #region Methods - Common
    public void SetTexture(Texture texture)
    {
        if (!this.SkinnedMeshRenderer)
        {
            return;
        }

        // Reading Renderer.material in Unity gives this renderer its own material instance, so the
        // texture change does not reach other skins that share the asset.
        this.SkinnedMeshRenderer.material.mainTexture = texture;
    }

    /// <summary>
    /// Sets the animator's movement type, plays or stops the swimming particles, and applies the
    /// new orientation, whose Scale becomes the skin's local scale.
    /// </summary>
    public void SetMovementType(MovementType movementType)
    {
        this.animator.SetInteger(AnimHash.MovementType, (int)movementType);

        if (movementType.Equals(MovementType.Swimming))
        {
            this.pawnParticles.SwimmingEffect.Value.Play();
        }
        else
        {
            this.pawnParticles.SwimmingEffect.Value.Stop();
        }

        this._orientation = this._pawnMovement.MovementData.SkinOffsetOrientation;
        this.transform.localScale = this._orientation.Scale;
    }

    public void ToggleManualMovement(bool enable)
    {
        this.ManualMovement = enable;
    }

    /// <summary>
    /// Shark deaths use the shark effect set and every other attack type uses the default set. The
    /// effects get a null parent, so they stay in the world after the skin is pooled.
    /// </summary>
    public void OnDeath(AttackType attackType)
    {
        this.Pawn.Attachment = null;
        this.Pawn.Combat.OnReturn();

        this.Animator.SetInteger(AnimHash.ActionType, 0);

        if (this.Pawn is Player player)
        {
            player.Actions.UsingTool = false;
        }

        if (attackType != AttackType.Shark)
        {
            if (this.pawnParticles.DeathDefaultEffects.Enabled)
            {
                EffectManager.Spawn(new EffectBuilder(
                    this.pawnParticles.DeathDefaultEffects.Value,
                    new EffectSettings(this.CenterPoint.position, this.CenterPoint.rotation, default(Vector3),
                        null, default(EffectModuleSettings), true, true)));
            }
        }
        else
        {
            if (this.pawnParticles.DeathSharkEffects.Enabled)
            {
                EffectManager.Spawn(new EffectBuilder(
                    this.pawnParticles.DeathSharkEffects.Value,
                    new EffectSettings(this.CenterPoint.position, this.CenterPoint.rotation, default(Vector3),
                        null, default(EffectModuleSettings), true, true)));
            }
        }

        if (this.accessorySpawner.Enabled)
        {
            this.accessorySpawner.Value.Clear();
        }
    }

    /// <summary>
    /// Unlike OnDeath, this always uses the default death effects and leaves the pawn's attachment
    /// and combat untouched.
    /// </summary>
    public void OnDespawn()
    {
        this.Animator.SetInteger(AnimHash.ActionType, 0);

        if (this.pawnParticles.DeathDefaultEffects.Enabled)
        {
            EffectManager.Spawn(new EffectBuilder(
                this.pawnParticles.DeathDefaultEffects.Value,
                new EffectSettings(this.CenterPoint.position, this.CenterPoint.rotation, default(Vector3),
                    null, default(EffectModuleSettings), true, true)));
        }

        if (this.accessorySpawner.Enabled)
        {
            this.accessorySpawner.Value.Clear();
        }
    }

    /// <summary>
    /// Plays the shield effects through EffectManager.Play and spawns nothing new, so
    /// DisableProtectionShield can stop the same effects.
    /// </summary>
    public void EnableProtectionShield()
    {
        if (!this.pawnParticles.ProtectionShieldEffects.Enabled)
        {
            return;
        }

        EffectManager.Play(this.pawnParticles.ProtectionShieldEffects.Value);
    }

    public void DisableProtectionShield()
    {
        if (!this.pawnParticles.ProtectionShieldEffects.Enabled)
        {
            return;
        }

        EffectManager.Stop(this.pawnParticles.ProtectionShieldEffects.Value);
    }

    public void ToggleAttackableColliders(bool enable)
    {
        for (int i = 0; i < this.AttackableColliders.Length; i++)
        {
            this.AttackableColliders[i].enabled = enable;
        }
    }

    /// <summary>
    /// Compares by Unity object equality against each attackable collider; it gives false for a
    /// collider that belongs to another skin.
    /// </summary>
    public bool AttackableCollidersContains(Collider targetCollider)
    {
        return this.attackableColliders.Any(attackableCollider => attackableCollider == targetCollider);
    }

    /// <summary>
    /// Uses the same 0.08 threshold that Footstep uses to drop its sound.
    /// </summary>
    public bool SkipFootstep()
    {
        return this._velocity <= 0.08f;
    }

    private void Footstep()
    {
        if (Time.timeScale == 0)
        {
            return;
        }

        if (!this.sounds || !this.sounds.footsteps)
        {
            return;
        }

        if (this._skipSound || this._velocity <= 0.08f)
        {
            return;
        }

        // Player footsteps play without a source object; other pawns play on this game object.
        if (this.Pawn is Player)
        {
            Sound.PlaySound(this.sounds.footsteps);
        }
        else
        {
            Sound.PlaySound(this.sounds.footsteps, this.gameObject);
        }
    }

    /// <summary>
    /// Plays the footsteps clip for wing flaps, with the same player and non-player split, but
    /// without the velocity or SoundsOff checks.
    /// </summary>
    private void Wings()
    {
        if (Time.timeScale == 0)
        {
            return;
        }

        if (!this.sounds || !this.sounds.footsteps)
        {
            return;
        }

        if (this.Pawn is Player)
        {
            Sound.PlaySound(this.sounds.footsteps);
        }
        else
        {
            Sound.PlaySound(this.sounds.footsteps, this.gameObject);
        }
    }

    /// <summary>
    /// Does not check PawnSound; SoundManager plays the swim sound, and the speed threshold is
    /// lower than for footsteps.
    /// </summary>
    private void Swim()
    {
        if (Time.timeScale == 0)
        {
            return;
        }

        if (this._skipSound || this._velocity <= 0.04f)
        {
            return;
        }

        SoundManager.I.Swim(this._pawn);
    }

    private void Attack()
    {
        if (Time.timeScale == 0)
        {
            return;
        }

        if (!this.sounds || !this.sounds.attack)
        {
            return;
        }

        Sound.PlaySound(this.sounds.attack, this.gameObject);
    }

    private void ParticleAttack()
    {
        if (Time.timeScale == 0)
        {
            return;
        }

        if (!this.sounds || !this.sounds.particleAttack)
        {
            return;
        }

        // Plays the clip at the skin's current position, not on the game object, so it does not
        // follow the skin.
        Sound.PlayClip(this.sounds.particleAttack, this.transform.position);
    }
    #endregion Methods - Common
    
    #region Methods - Flash
    /// <summary>
    /// Prepares the shared property block for a fresh flash: it gathers the renderers, stops any
    /// flash left from this skin's last use, and sets the solid toggle off with the start opacity.
    /// </summary>
    private void InitializeFlash()
    {
        this._flashPropertyBlock = new MaterialPropertyBlock();

        switch (this.flashingRendedrerAssign)
        {
            case FlashingRendererAssign.Auto:
                this.CacheFlashingRenderers();
                break;
            case FlashingRendererAssign.Manual:
                break;
        }

        //Ensures we are not running a coroutine from the previous skin.
        if (this._processManager != null)
        {
            this._processManager.Kill(this._flashProcess);
        }
        this._flashDirection = FlashDirection.Down;

        // Reads the first renderer's block, so values already set on it are kept before the flash
        // properties are changed.
        var firstRenderer = this.flashingRenderers.First();
        firstRenderer.GetPropertyBlock(this._flashPropertyBlock);
        this._flashPropertyBlock.SetFloat(ShaderHash.SOLID_TOGGLE, 0f);
        this.UpdateOpacity(this.FlashStartOpacity);
    }

    private void CacheFlashingRenderers()
    {
        this.flashingRenderers = gameObject.transform.GetComponentsInChildren<SkinnedMeshRenderer>(true).Cast<Renderer>().ToList();
    }
    /// <summary>
    ///     Flash from bottom to top then back to bottom (to mimic a flame.)
    /// </summary>
    public void Flash()
    {
        // Does nothing while the flash ramps up. During the ramp-down it kills the running flash
        // and starts a new one from the current opacity. For example, at 0.6 on the way down, a
        // new up-curve runs from 0.6 to the target.
        if (this.flashingRenderers.IsNullOrEmpty())
        {
            return;
        }

        if (this._flashDirection == FlashDirection.Up)
        {
            return;
        }

        if (this._processManager.Running(this._flashProcess))
        {
            this._processManager.Kill(this._flashProcess);
        }
        else
        {
            // With no flash running, it starts from the configured start opacity and not from the
            // last value written.
            this._currentOpacity = this.FlashStartOpacity;
        }

        this._processManager.Run(this._flashProcess, this.PlayFlash());
    }

    /// <summary>
    /// The steps run in order: the solid toggle on, ramp up, ramp down, then the toggle off. A kill
    /// part-way through skips TearDownFlash.
    /// </summary>
    private IEnumerator PlayFlash()
    {
        this.SetupFlash();

        yield return this.PlayFlashUp();
        yield return this.PlayFlashDown();

        this.TearDownFlash();
    }

    private void SetupFlash()
    {
        // Reads the block from the first renderer again before turning the solid toggle on, so any
        // block values set on it since InitializeFlash are kept.
        this.flashingRenderers.First().GetPropertyBlock(this._flashPropertyBlock);
        this._flashPropertyBlock.SetFloat(ShaderHash.SOLID_TOGGLE, 1f);
        this.SetPropertyBlockOfFlashingRenderers();
    }

    private void TearDownFlash()
    {
        this._flashPropertyBlock.SetFloat(ShaderHash.SOLID_TOGGLE, 0f);
        this.SetPropertyBlockOfFlashingRenderers();
    }

    private IEnumerator PlayFlashUp()
    {
        this._flashDirection = FlashDirection.Up;
        var t = 0f;

        // The curve starts at the current opacity, which is where an interrupted ramp-down left
        // it.
        var upCurve = CreateEaseInCurve(this._currentOpacity, this.FlashTargetOpacity);

        while (t < 1)
        {
            // Each frame adds deltaTime over the duration. For example, a 0.25 s duration at 0.05
            // s frames takes five steps, and the last step can evaluate just past 1.
            t += Time.deltaTime / this.FlashUpDuration;
            this.UpdateOpacity(upCurve.Evaluate(t));
            yield return null;
        }
    }

    private IEnumerator PlayFlashDown()
    {
        this._flashDirection = FlashDirection.Down;
        var t = 1f;

        // Built from the opacity reached at the top of the ramp-up, and walked backward from t = 1
        // to 0.
        var downCurve = Curves.CreateEaseOutCurve(this._currentOpacity);

        while (t > 0f)
        {
            t -= Time.deltaTime / this.FlashDownDuration;
            this.UpdateOpacity(downCurve.Evaluate(t));
            yield return null;
        }
    }

    /// <summary>
    /// Every opacity change goes through here, so _currentOpacity always matches what the renderers
    /// last received.
    /// </summary>
    private void UpdateOpacity(float opacity)
    {
        this._currentOpacity = opacity;
        this._flashPropertyBlock.SetFloat(ShaderHash.SOLID_OPACITY, this._currentOpacity);
        this.SetPropertyBlockOfFlashingRenderers();
    }

    /// <summary>
    /// The same block goes to every renderer, so they all flash in step.
    /// </summary>
    private void SetPropertyBlockOfFlashingRenderers()
    {
        foreach (var flashingRenderer in this.flashingRenderers)
        {
            flashingRenderer.SetPropertyBlock(this._flashPropertyBlock);
        }
    }

    private enum FlashDirection
    {
        Up,
        Down
    }

    /// <summary>
    /// The first key sits at startValue with flat tangents; the end key reaches height with a slope
    /// of tan 45° = 1. For example, startValue 0.2 and height 0.8 starts flat at 0.2 and rises to
    /// 0.8.
    /// </summary>
    private AnimationCurve CreateEaseInCurve(float startValue = 0f, float height = 1f)
    {
        var slope = Mathf.Tan(45 * Mathf.Deg2Rad);
        var curve = new AnimationCurve();
        curve.AddKey(new Keyframe(0f, startValue, 0f, 0f));
        curve.AddKey(new Keyframe(1f, height, slope, slope));
        return curve;
    }
    #endregion Methods - Flash

    #region Methods - Health Events
    /// <summary>
    /// Copies the serialized array into a list, so the removals in ExecuteHealthEvents leave the
    /// inspector data intact.
    /// </summary>
    private void SetupHealthEvents()
    {
        if (this.healthEvents.Length == 0)
        {
            return;
        }
        this.HealthEvents = this.healthEvents.ToList(this.healthEvents.Length);
    }

    public void ExecuteHealthEvents(float newHealth)
    {
        // InverseLerp clamps to 0–1. For example, with HealthFull 200 and newHealth 50 the value
        // is 0.25, and every pending event with a HealthPercent of 0.25 or more fires.
        var percent = Mathf.InverseLerp(0f, this._pawn.Health.HealthFull, newHealth);
        
        for (var i = 0; i < this.HealthEvents.Count; i++)
        {
            if (percent > this.HealthEvents[i].HealthPercent) 
                continue;

            this.HealthEvents[i].OnHealthChanged.Invoke();
            this.HealthEvents.RemoveAt(i);
            // Steps back after RemoveAt, so the element that shifts into slot i is still checked.
            i--;
        }
    }
    #endregion Methods - Health Events

    #region Methods - Tear Down
    /// <summary>
    /// Stops any running flash when the object is disabled. The process manager may not be cached
    /// yet if Initialize never ran.
    /// </summary>
    private void OnDisable()
    {
        if (this._processManager == null)
        {
            return;
        }
        this._processManager.Kill(this._flashProcess);
        this._flashDirection = FlashDirection.Down;
    }

    /// <summary>
    /// Removes the player's ability-sound listeners on destroy as well, because a destroyed skin
    /// never reaches OnReturn.
    /// </summary>
    private void OnDestroy()
    {
        if (this._pawn != null)
        {
            if (this._pawn is Player player)
            {
                player.AbilitySound.RemoveListeners(this.AnimatorEventHandler);
            }
        }

        if (this._processManager == null)
        {
            return;
        }

        this._processManager.Kill(this._flashProcess);
    }
    #endregion Methods - Tear Down
}
