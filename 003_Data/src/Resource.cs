/*
 * Models a level object that players and other pawns whittle down by attacking it, and that pays
 * out resources and experience as it breaks. Damage lowers health; the remaining health chooses
 * which stage model is shown; and when health reaches zero the collider is switched off and
 * onGathered fires. The first hit on a full resource starts a regeneration countdown. The
 * countdown is kept as a wall-clock end time in the level save, so time spent outside the level
 * still counts. A coroutine on the Level polls that countdown and restores the resource when it
 * runs out. Separately, an idle animation is started and stopped as players enter or leave a
 * squared toggle distance.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using Data;
using Data.Repositories.EffectRepository.Effects;
using Data.Repositories.EffectRepository.Effects.Records;
using Rennotra.ProcessManagement;
using Interfaces;
using Managers.Effect;
using Pawns;
using UnityEngine;
using UnityEngine.Events;
using static I2.Loc.LocalizationManager;
using static SaveManager;
using Object = UnityEngine.Object;
using Random = UnityEngine.Random;
using Debug = UnityEngine.Debug;
using ValueType = Core.ValueType;

// note a resource cannot die, and all damage to it is done in units
// damage to resources provide health, which is the same as gather progress
// when health reaches zero, the resource is gathered

public class Resource : LevelElement, IAttackable, ISavableElement, IPoolable, IMultipleConditionEventObject, IPawnProtector, IUpdate, IExecutableElement
{
    public enum AnimationType
    {
        Default,
        Wood
    }

    /// <summary>
    /// Key into the level save; every save read and write for this resource uses it.
    /// </summary>
    [SerializeField] protected int elementIndex;
    /// <summary>
    /// Gather progress runs in the opposite direction: it starts at the rolled total and reaches
    /// zero when the resource is gathered.
    /// </summary>
    [SerializeField] protected float healthCurrent;
    /// <summary>
    /// Seconds until regeneration, recomputed from the wall-clock end time rather than counted down
    /// frame by frame.
    /// </summary>
    [SerializeField] protected double timeRemaining;

    [Space]
    [SerializeField] protected Transform content;
    [SerializeField] protected Collider collider;

    [Space]
    [SerializeField] protected ResourceData resourceData;
    [SerializeField] protected Optional<ResourceUI> resourceUI;

    [Header("Animations")]
    [SerializeField] protected AnimationType animationType;
    [SerializeField] protected bool idleAnimation;

    [Header("Stages")]
    [SerializeField] protected bool timer;
    [SerializeField] protected bool savable;
    [SerializeField] protected GameObject resourceStageStatic;
    /// <summary>
    /// Ordered from intact to most broken; RefreshStage moves forward through them as health falls.
    /// </summary>
    [SerializeField] protected GameObject[] resourceStages;

    [Header("Effects")]
    [SerializeField] protected Optional<Effect[]> gatherStageEffects;
    [SerializeField] protected Optional<Effect[]> gatherCompleteEffects;
    [SerializeField] protected Optional<Effect[]> fullResourcesEffects;

    [Header("Events")]
    [SerializeField] protected UnityEvent onGathered;
    [SerializeField] protected UnityEvent onComplete;
    [SerializeField] protected UnityEvent onRegenerated;
    [SerializeField] private UnityEvent onResetToInitialState;

    private int _currentStage;
    /// <summary>
    /// Fractional resources still owed from earlier hits, so small hits add up to whole drops
    /// instead of rounding to nothing.
    /// </summary>
    private float _currentDrop;
    /// <summary>
    /// Rolled once per Initialize from the data's health range; the denominator for stage progress
    /// and the value health is restored to.
    /// </summary>
    private float _healthTotal;

    private bool _regenerating;
    private float _regenerationRateCurrent;
    /// <summary>
    /// Absolute time in seconds, on the same clock as GetTimeRemaining, at which regeneration
    /// finishes; 0 means no countdown.
    /// </summary>
    private double _regenerationEndTime;
    /// <summary>
    /// Set while the regrow animation may be playing, so PlayerOutOfRange does not kill it part way
    /// through.
    /// </summary>
    private bool _regeneratingAnimation;
    private Coroutine _regenerationSequenceCoroutine;

    private Transform _transform;
    private GameObject _gameObject;

    /// <summary>
    /// Starts true so the first check with nobody near calls PlayerOutOfRange and stops any idle
    /// animation.
    /// </summary>
    private bool _playerInRange = true;
    private float _idleToggleDistance;
    private bool _setupDone;

    private readonly ProcessHandle _animationProcess = new("Resource/Animation");
    public UnityEvent<IPawnProtector> OnStopProtect { get; } = new();
    public UnityEvent<IPawnProtector> OnStartProtect { get; } = new();

    public int ElementIndex => elementIndex;
    public ResourceData ResourceData => resourceData;
    public bool Savable => savable;
    public float HealthCurrent => healthCurrent;
    public UnityEvent OnGathered => onGathered;
    public UnityEvent OnRegenerated => onRegenerated;

    private bool Gathered { get; set; }
    public double RegenerationDuration { get; private set; }
    public PawnProtectController ProtectController { get; private set; }

    public void OnSpawn() { }

    /// <summary>
    /// The regeneration coroutine runs on the Level, not on this object, so pooling or disabling
    /// the resource does not stop it; it has to be stopped here by hand.
    /// </summary>
    public void OnReturn()
    {
        if (!Initialized)
        {
            return;
        }

        Initialized = false;

        if (_regenerationSequenceCoroutine == null)
        {
            return;
        }

        Level.StopCoroutine(_regenerationSequenceCoroutine);
        _regenerationSequenceCoroutine = null;
    }

    public override void OnEnable()
    {
        if (!Initialized)
        {
            return;
        }

        // Idle animation is only wanted on an untouched resource; the tolerance absorbs float
        // error after health was reset to the total.
        if (Math.Abs(healthCurrent - _healthTotal) < 0.01f)
        {
            IdleAnimation();
        }

        // A gathered resource stays out of the protector set until it regenerates.
        if (healthCurrent > 0 && ProtectController != null)
        {
            OnStartProtect.Invoke(this);
        }

        Level.AddLevelElement(this);
    }

    public override void OnDisable()
    {
        if (!Initialized)
        {
            return;
        }

        //the object has been disabled, there is no need to animate
        ProcessManager.Kill(_animationProcess);

        if (ProtectController != null)
        {
            OnStopProtect.Invoke(this);
        }

        base.OnDisable();
    }

    public void OnUpdate(float deltaTime, bool force)
    {
        CheckIdleAnimation();
    }

    private void CheckIdleAnimation()
    {
        if (!idleAnimation)
        {
            return;
        }

        bool anyPlayerIsInRange = false;

        foreach (Player player in Level.Players)
        {
            // Squared distance is compared with the squared toggle distance from the level, so no
            // square root is needed.
            Vector3 directionToPlayer = player.Transform.position - _transform.position;

            float squaredDistance = directionToPlayer.sqrMagnitude;

            if (squaredDistance > _idleToggleDistance)
            {
                continue;
            }

            anyPlayerIsInRange = true;
            break;
        }

        // Acts only when the in-range state changes, so the animation is not restarted on every
        // update.
        if (!_playerInRange && anyPlayerIsInRange)
        {
            PlayerInRange();
        }
        else if (_playerInRange && !anyPlayerIsInRange)
        {
            PlayerOutOfRange();
        }
    }

    private void PlayerInRange()
    {
        _playerInRange = true;

        // Does not restart idle if another animation, for example a hit or regrow, is still
        // running on the shared process.
        if (_gameObject.activeInHierarchy && idleAnimation && Math.Abs(healthCurrent - _healthTotal) < 0.01f && !ProcessManager.Running(_animationProcess))
        {
            IdleAnimation();
        }
    }

    private void PlayerOutOfRange()
    {
        _playerInRange = false;

        if (ProcessManager != null && !_regeneratingAnimation)
        {
            ProcessManager.Kill(_animationProcess);
        }
    }

    public void SetElementIndex(int index) => elementIndex = index;

    public override void Initialize(Level level, Action onInitialized = null)
    {
        // The level setting is already squared, which matches the sqrMagnitude comparison in
        // CheckIdleAnimation.
        _idleToggleDistance = level.PawnToggleDistanceSqr.Value;
        _transform = transform;
        _gameObject = gameObject;

        // Must run before any onGathered invoke below, so that multiple-condition listeners are
        // already tracking this resource.
        RegisterMultipleConditionEventObject();

        Gathered = false;
        _regenerating = false;
        _currentStage = 0;

        // A fresh random roll each time, so a pooled resource may come back with a different
        // total.
        _healthTotal = resourceData.Health.GetRandom();

        healthCurrent = _healthTotal;
        _regenerationRateCurrent = resourceData.RegenerationRate.GetRandom();

        ToggleColliders(true);
        // Shows stage 0 and hides the static gathered model before any saved state moves the stage
        // forward.
        ResetResourceStages();

        if (resourceUI.Enabled)
        {
            resourceUI.Value.Initialize(this);
        }

        // The level save is the source of truth for health and timers; the rolled total is passed
        // along with the index.
        if (savable)
        {
            LevelSave.LevelResourceSaveData currentResource = SaveManager.I.CurrentLevel.GetLevelResourceSaveData(elementIndex, _healthTotal);

            RegenerationDuration = currentResource.RegenerationDuration;
            _regenerationEndTime = currentResource.RegenerationEndTime;
            timeRemaining = GetTimeRemaining();

            //it the resource does not regenerate we still need to set it's health
            if (resourceData.RegenerationRate.max <= 0f)
            {
                healthCurrent = currentResource.Health;

                Gathered = healthCurrent <= 0f;
                //we do not need to invoke the OnGathered event because it has been already done
            }
            //if resource is waiting for regeneration
            else if (timeRemaining > 0)
            {
                healthCurrent = currentResource.Health;

                Gathered = healthCurrent <= 0f;
                //we do not need to invoke the OnGathered event because it has been already done

                if (_regenerationSequenceCoroutine != null)
                {
                    level.StopCoroutine(_regenerationSequenceCoroutine);
                }

                _regenerationSequenceCoroutine = level.StartCoroutine(RegenerationSequence());

                //only if the resource has been gathered but has not regenerated yet, show the timer
                if (healthCurrent <= 0f)
                {
                    EnableTimer();
                }
            }
            //the resource is gathered, but it has been forgotten probably because it hasn't been initialized
            else
            {
                // The end time has already passed, so the save is reset to full health with no
                // timer; healthCurrent already holds the rolled total.
                SaveManager.I.CurrentLevel.SetLevelResourceSaveData(elementIndex, 0, 0, _healthTotal);
            }

            // Replays onGathered for a resource loaded as gathered, so listeners can put their
            // side of the level back into the gathered state; exceptions are logged so a broken
            // listener cannot stop initialization.
            if (Gathered)
            {
                try
                {
                    onGathered.Invoke();
                }
                catch (Exception e)
                {
                    Debug.LogError($"Resource's OnGathered event is broken ({Level.gameObject.name} - {gameObject.name}). Exception: {e}", gameObject);
                }
            }

            // Moves the stage model forward to match the loaded health; at zero health this also
            // switches off the collider and shows the static model.
            RefreshStage();
        }
        else
        {
            RegenerationDuration = 0;
            _regenerationEndTime = 0;
            timeRemaining = 0;
            healthCurrent = _healthTotal;
        }

        // Base initialization runs after the state is restored; OnEnable returns early until then.
        base.Initialize(level, onInitialized);

        if (_gameObject.activeInHierarchy && idleAnimation && Math.Abs(healthCurrent - _healthTotal) < 0.01f)
        {
            IdleAnimation();
        }
    }

    /// <summary>
    /// Only players are checked against the required tool level. Other pawns always reach Gather,
    /// but their hits yield no pickups because Gather drops only to players.
    /// </summary>
    public void Damage(float damage, AttackType attackType, Pawn attacker)
    {
        ToolData attackerToolData = attacker.Inventory.Tool.ToolData;
        if (attacker is Player player)
        {
            // An under-levelled tool plays the hit feedback and a hint popup, but health is left
            // unchanged.
            if (attackerToolData.Level < resourceData.RequiredToolLevel)
            {
                HitAnimation(IdleAnimation);
                HandleToolInfo(player);
                return;
            }
        }
        Gather(damage, attacker, attackType, attackerToolData);

    }

    private void HandleToolInfo(Player player)
    {
        // Checks whether the player already owns a tool of the right type that is strong enough.
        // If so, the popup suggests switching to it; if not, it asks for an upgrade.
        if (player.Inventory.Tools.ContainsKey(resourceData.ToolType) &&
            player.Inventory.Tools[resourceData.ToolType].ToolData.Level >= resourceData.RequiredToolLevel)
        {
            AssetManager.I.Assets.ToolRepository.LoadToolData(ResourceData.ToolType, resourceData.RequiredToolLevel, requiredToolData =>
            {
                requiredToolData.GetToolSpriteAsset(spriteAsset =>
                {
                    // The rich-text markup puts the required tool's sprite, rotated, above a
                    // second line of popup text.
                    string rotate = "<rotate=\"-45\"><line-height=80%><size=200%><sprite=\"" + spriteAsset.name + "\" index=0></size></rotate><br><cspace=-0.025><line-height=60%>";
                    player.User.TryGetTarget(out InputManagement.InputUser user);
                    string switchInfo = InputSpriteHandler.GetSpriteString(
                                user,
                                "SwitchTool") + " " + GetTranslationOrDefault("switch", "").ToUpper() + "</cspace>";

                    //spawn info popup switch tool only in this specific case

                    InfoPopup infoPopup = AssetManager.I.Assets.InfoPopupWorldOutline;
                    Vector3 popupPosition = transform.position + transform.up;
                    Level.SpawnWorldPopup(prefab: infoPopup,
                        text: rotate + switchInfo,
                        position: popupPosition,
                        rotation: player.CameraController.Rotation,
                        scale: Vector3.one,
                        parent: transform,
                        layer: player.CameraController.gameObject.layer,
                        player: player,
                        null);
                });
            });
        }
        else
        {
            AssetManager.I.Assets.ToolRepository.LoadToolData(ResourceData.ToolType, resourceData.RequiredToolLevel, requiredToolData =>
            {
                requiredToolData.GetToolSpriteAsset(spriteAsset =>
                {
                    string rotate = "<rotate=\"-45\"><line-height=80%><size=200%><sprite=\"" + spriteAsset.name + "\" index=0></size></rotate><br><cspace=-0.025><line-height=60%>";
                    // The level shown is RequiredToolLevel + 1, so a requirement of 2 appears as
                    // lvl3.
                    string toolIncreaseInfo = $"{GetTranslationOrDefault("need", "")} {GetTranslationOrDefault("lvl", "")}{resourceData.RequiredToolLevel + 1}</cspace>";

                    //spawn info popup tool increase this specific case
                    InfoPopup infoPopup = AssetManager.I.Assets.InfoPopupWorldOutline;
                    Vector3 popupPosition = transform.position + transform.up;
                    Level.SpawnWorldPopup(prefab: infoPopup,
                        text: rotate + toolIncreaseInfo.ToUpper(),
                        position: popupPosition,
                        rotation: player.CameraController.Rotation,
                        scale: Vector3.one,
                        parent: transform,
                        layer: player.CameraController.gameObject.layer,
                        player: player,
                        null);
                });

                // Fired only on the upgrade branch, after the tool data has loaded, not when the
                // player just needs to switch tools.
                EventManager.Events.OnToolUpgradeNeeded.Invoke();
            });
        }
    }

    public void InitializeProtector(PawnProtectController controller)
    {
        ProtectController = controller;

        // Tells the controller right away whether this resource currently counts as a protector,
        // based on whether it is active.
        if (_gameObject.activeInHierarchy)
        {
            OnStartProtect.Invoke(this);
        }
        else
        {
            OnStopProtect.Invoke(this);
        }
    }

    private void Gather(float damage, Pawn pawn, AttackType attackType, ToolData toolData, bool instantGather = false)
    {
        // Recorded before damage is applied; only a hit that starts from full health starts a new
        // regeneration countdown.
        bool startedFull = Math.Abs(healthCurrent - _healthTotal) < 0.00001f;
        Player player = pawn as Player;
        bool isPlayer = player != null;

        if (isPlayer)
        {
            // A player using the wrong tool type, and not a Universal tool, deals a tenth of the
            // damage: 20 becomes 2.
            if (!toolData.Type.Equals(ToolType.Universal) && resourceData.ToolType != toolData.Type)
            {
                damage *= 0.1f;
            }
        }

        // An instant gather takes all remaining health and skips damage effects; either way, the
        // clamp below keeps health at or above zero.
        damage = instantGather ? healthCurrent : ApplyDamageEffects(pawn, damage);

        damage = Mathf.Clamp(damage, 0, healthCurrent);
        healthCurrent -= damage;

        //logic to"round" the health of the resource
        _currentDrop += resourceData.ResourcesPerDamage.GetRandom() * damage;
        int dropAmount = Mathf.FloorToInt(_currentDrop);
        // The final hit always yields at least one resource. In that case the leftover fraction is
        // dropped rather than carried over.
        if (healthCurrent <= 0 && dropAmount < 1)
        {
            dropAmount = 1;
            _currentDrop = 0;
        }
        else
        {
            _currentDrop -= dropAmount;
        }

        // The stage refresh comes before effects and events, so listeners see the collider and
        // models already in the gathered state.
        RefreshStage();
        HitAnimation(IdleAnimation);

        if (healthCurrent > 0)
        {
            SoundManager.I.BreakResource(resourceData, gameObject);

            if (gatherStageEffects.Enabled)
            {
                EffectManager.Spawn(new EffectBuilder(gatherStageEffects.Value, new EffectSettings(transform)));
            }
        }
        else
        {
            SoundManager.I.BreakResource(resourceData, gameObject, true);

            if (isPlayer)
            {
                // Experience is only awarded on the gathering hit and only to players.
                HandleEXP(player);
            }

            try
            {
                onGathered.Invoke();
            }
            catch (Exception e)
            {
                Debug.LogError($"Resource's OnGathered event is broken ({Level.gameObject.name} - {gameObject.name}). Exception: {e}", gameObject);
            }

            onComplete?.Invoke();
        }

        if (startedFull)
        {
            // Uses the regeneration time rolled at Initialize. A rate of 0 or less leaves the end
            // time at 0, which GetTimeRemaining then reports as already passed.
            timeRemaining = RegenerationDuration = _regenerationRateCurrent;
            _regenerationEndTime = timeRemaining > 0
                ? new TimeSpan(DateTime.Now.Ticks).TotalSeconds + RegenerationDuration
                : 0;

            // The full save entry is written only when a countdown starts; later hits update only
            // the saved health.
            if (Savable)
            {
                SaveManager.I.CurrentLevel.SetLevelResourceSaveData(elementIndex, RegenerationDuration, _regenerationEndTime, healthCurrent);
            }
        }
        else if (Savable)
        {
            SaveManager.I.CurrentLevel.SetLevelResourceHealth(elementIndex, healthCurrent);
        }

        //if the resource is not currently regenerating, regenerate it
        if (!_regenerating && _regenerationRateCurrent > 0)
        {
            if (_regenerationSequenceCoroutine != null)
            {
                Level.StopCoroutine(_regenerationSequenceCoroutine);
            }

            _regenerationSequenceCoroutine = Level.StartCoroutine(RegenerationSequence());
        }

        if (healthCurrent <= 0)
        {
            EnableTimer();
        }

        if (!instantGather)
        {
            dropAmount = Mathf.CeilToInt(dropAmount);
        }

        // Gather effects run for any pawn, but the result is only kept for players.
        dropAmount = ApplyGatherEffects(pawn, dropAmount, isPlayer);

        if (dropAmount <= 0 || !isPlayer)
        {
            return;
        }

        // The full drop amount is added to the save, while at most five pickup objects are spawned
        // as visual feedback.
        SaveManager.I.Resources.AddResource(ResourceData.Type, dropAmount);

        if (attackType == AttackType.Ability)
        {
            EventManager.Events.OnResourceGatheredWithAbility?.Invoke(ResourceData.Type, dropAmount);
        }

        resourceData.GetPickupPrefab(pickupPrefab =>
        {
            // The prefab loads asynchronously, so the attacker may have been destroyed or lost its
            // skin by the time it is ready.
            if (!pawn || !pawn.SkinSet)
            {
                return;
            }

            Transform targetPoint = pawn.Skin.CenterPoint;

            Vector3 pickupScale = pickupPrefab.transform.localScale;
            Vector3 spawnPosition = transform.position + transform.up * 0.5f;

            for (int i = 0; i < Mathf.Min(dropAmount, 5); i++)
            {
                PickupObject pickupObject = PoolManager.Spawn<PickupObject>(pickupPrefab, 3, 1, 0, true);
                pickupObject.Initialize(Level, pickupPrefab, spawnPosition, Random.rotation, pickupScale, 0.3f, false);

                // The direction is mostly along the resource's local up (y = 3) with random
                // sideways spread, then turned into world space.
                Vector3 randomDirection = transform.
                    TransformVector(new Vector3(
                        Random.Range(-1f, 1f),
                        3f,
                        Random.Range(-1f, 1f))).normalized;

                pickupObject.Throw(randomDirection * 12, Random.rotation.eulerAngles * 2, 0, 0, 0.6f, () =>
                {
                    pickupObject.Animate(targetPoint, 0.25f, Curves.easeIn, callback: () =>
                    {
                        // The resource may be gone by the time the pickup lands, so the sound is
                        // skipped in that case.
                        if (gameObject)
                        {
                            SoundManager.I.GibDrop(gameObject, ResourceData.Type, dropAmount);
                        }

                        PoolManager.Return(pickupPrefab, pickupObject);
                    });
                });
            }

            // The overlay sprite asset has to be loaded before the popup text that refers to it by
            // name can render it.
            AssetManager.LoadSpriteAsset("SpriteAssets/LevelResources/" + resourceData.SpriteAsset + "Overlay.asset", () =>
            {
                string spriteContent = $"+{dropAmount}<sprite=\"{resourceData.SpriteAsset}Overlay\" index=0>";

                PlayerCameraController camera = player.CameraController;
                Level.SpawnWorldPopup(text: spriteContent, position: spawnPosition, rotation: camera.Rotation, layer: camera.gameObject.layer, player: player);
            });
        });
    }

    private void HandleEXP(Player player)
    {
        // Percentage boosts scale the base roll and flat boosts add to it. With base 20 and one
        // 0.25 percentage boost the player gains 25; the bonus is truncated to an int.
        List<ExperienceBoostEffectRecord> record = player.Effects.Get<ExperienceBoostEffectRecord>();
        int baseValue = resourceData.ExperienceForGathering.GetRandom();
        float modifiedValue = 0;
        record.ForEach(effect =>
        {
            ValueType valueType = effect.ValueType;
            float value = effect.Value;

            if (valueType == ValueType.Percentage)
            {
                modifiedValue += baseValue * value;
            }
            else
            {
                modifiedValue += value;
            }
        });
        player.Attributes.Experience += (int)modifiedValue + baseValue;
    }

    public void ResetToInitialState()
    {
        // The regrow animation plays only if the resource had left its first stage; a resource
        // that was hit but did not advance a stage just snaps back.
        if (_currentStage != 0)
        {
            _currentStage = 0;

            RegenerateAnimation(() =>
            {
                // The regrow callback hands over to idle only if a player is near; either way it
                // clears the flag that was protecting the regrow from PlayerOutOfRange.
                if (_playerInRange)
                {
                    IdleAnimation();
                }

                _regeneratingAnimation = false;
            });
        }

        healthCurrent = _healthTotal;

        ResetResourceStages();
        ResetFullResourceEffects();
        ToggleColliders(true);

        Gathered = false;

        //we do not need to invoke the OnGathered event because it has already been done
        //we do not need to invoke the OnRegenerated event because this method is not called from anywhere outside OnRegenerated

        onResetToInitialState.Invoke();

        // Rejoins the protect controller directly, which balances the OnStopProtect raised when
        // the resource was gathered.
        if (ProtectController != null)
        {
            ProtectController.AddProtector(this);
        }
    }

    private void ResetResourceStages()
    {
        for (int i = 0; i < resourceStages.Length; i++)
        {
            // Only the stage at _currentStage is left visible; all the others are hidden.
            resourceStages[i].SetActive(i == _currentStage);
        }

        if (resourceStageStatic)
        {
            resourceStageStatic.SetActive(false);
        }
    }

    private void ResetFullResourceEffects()
    {
        if (!fullResourcesEffects.Enabled)
        {
            return;
        }

        // Turns the full-resource effects back on after RefreshStage switched them off at zero
        // health.
        for (int i = 0; i < fullResourcesEffects.Value.Length; i++)
        {
            if (fullResourcesEffects.Value == null || fullResourcesEffects.Value[i].effect == null)
            {
                Debug.LogWarning("Effect resource has been set to null. Please remove it");
                continue;
            }

            fullResourcesEffects.Value[i].effect.SetActive(true);
        }
    }

    /// <summary>
    /// Each record adds to the incoming damage: a percentage record adds damage times its value and
    /// a flat record adds its value. Damage 10 with a 0.5 percentage record and a flat 3 gives 18,
    /// which Gather then clamps to the remaining health.
    /// </summary>
    private float ApplyDamageEffects(Pawn pawn, float currentDamage)
    {
        List<ResourceDamageIncreaseEffectRecord> damageIncreaseEffectRecords = pawn.Effects.Get<ResourceDamageIncreaseEffectRecord>();
        float newDamage = 0;
        damageIncreaseEffectRecords.ForEach(effect =>
        {
            ValueType valueType = effect.ValueType;
            float value = effect.Value;

            if (valueType == ValueType.Percentage)
            {
                newDamage += currentDamage * value;
            }
            else
            {
                newDamage += value;
            }
        });
        return newDamage + currentDamage;
    }

    /// <summary>
    /// Combines gather-increase records for this resource type with, for players on rainbow
    /// resources, rainbow-farmer records. Each percentage is applied to the original drop, and the
    /// summed bonus is rounded once at the end: a drop of 3 with a 0.4 percentage bonus gives 3 +
    /// round(1.2) = 4.
    /// </summary>
    private int ApplyGatherEffects(Pawn pawn, int currentDropAmount, bool isPlayer)
    {
        List<GatherIncreaseEffectRecord> gatherIncreaseEffectRecords = pawn.Effects.GetGatherIncrease(resourceData.Type);
        float additionalDropAmount = 0;
        gatherIncreaseEffectRecords.ForEach(effect =>
        {
            ValueType valueType = effect.ValueType;
            float value = effect.Value;

            if (valueType == ValueType.Percentage)
            {
                additionalDropAmount += currentDropAmount * value;
            }
            else
            {
                additionalDropAmount += value;
            }
        });

        if (isPlayer && resourceData.IsRainbowResource)
        {
            pawn.Effects.Get<RainbowFarmerEffectRecord>().ForEach(effect =>
            {
                ValueType valueType = effect.ValueType;
                float value = effect.Value;

                if (valueType == ValueType.Percentage)
                {
                    additionalDropAmount += currentDropAmount * value;
                }
                else
                {
                    additionalDropAmount += value;
                }
            });
        }

        return currentDropAmount + Mathf.RoundToInt(additionalDropAmount);
    }

    /// <summary>
    /// Virtual so that subclasses with more than the one collider can switch all of them.
    /// </summary>
    protected virtual void ToggleColliders(bool enable)
    {
        collider.enabled = enable;
    }

    private void RefreshStage()
    {
        // The stage index is the fraction of health lost times the stage count. With 4 stages,
        // total 100 and current 40 it is floor(4 × 0.6) = 2; at zero health it is 4, so every
        // stage is hidden.
        int resourceIndexTarget = Mathf.FloorToInt(resourceStages.Length * (1f - (healthCurrent / _healthTotal)));

        // Only moves forward from the current stage. Stages are never re-shown here, because
        // health only rises again through ResetToInitialState, which resets the stage itself.
        for (int i = _currentStage; i < resourceIndexTarget; i++)
        {
            resourceStages[i].SetActive(false);
            _currentStage++;
        }

        // Shows the new current stage unless the index has run past the last one, which happens at
        // zero health.
        if (_currentStage < resourceStages.Length)
        {
            resourceStages[_currentStage].SetActive(true);
        }

        if (healthCurrent <= 0)
        {
            Gathered = false;

            OnStopProtect.Invoke(this);

            ToggleColliders(false);

            if (resourceStageStatic)
            {
                resourceStageStatic.SetActive(true);
            }

            if (gatherCompleteEffects.Enabled)
            {
                foreach (Effect t in gatherCompleteEffects.Value)
                {
                    // Completion effects whose source object is inactive in the hierarchy are not
                    // spawned.
                    if (!t.effect.gameObject.activeInHierarchy)
                    {
                        continue;
                    }

                    EffectManager.Spawn(new EffectBuilder(t, new EffectSettings(transform)));
                }
            }

            if (fullResourcesEffects.Enabled && fullResourcesEffects.Value != null)
            {
                foreach (Effect t in fullResourcesEffects.Value)
                {
                    if (t.effect != null)
                    {
                        t.effect.SetActive(false);
                    }
                }
            }
        }
    }

    private IEnumerator RegenerationSequence()
    {
        // _regenerating blocks Gather from starting a second coroutine while this one runs.
        _regenerating = true;
        _regeneratingAnimation = true;

        // The timer is shown right away only for a fully gathered resource; a partly damaged one
        // counts down with no timer.
        if (timer && resourceUI.Enabled && healthCurrent <= 0)
        {
            resourceUI.Value.UpdateTimer((float)timeRemaining);
        }

        WaitForSeconds waitForSecond = new(1);

        // Polls once a second against the wall clock, so a long frame or a pause cannot make the
        // countdown drift.
        while (timeRemaining > 0)
        {
            yield return waitForSecond;
            timeRemaining = GetTimeRemaining();

            if (!timer || !resourceUI.Enabled || !resourceUI.Value.TimerEnabled)
            {
                continue;
            }

            resourceUI.Value.UpdateTimer((float)timeRemaining);
        }

        if (timer && resourceUI.Enabled)
        {
            resourceUI.Value.ToggleTimer(false, false);
        }

        // The save is reset to full health and no timer before the in-memory reset, so a save
        // taken in between matches the regenerated state.
        if (Savable)
        {
            SaveManager.I.CurrentLevel.SetLevelResourceSaveData(elementIndex, 0, 0, _healthTotal);
        }

        ResetToInitialState();

        try
        {
            OnRegenerated.Invoke();
        }
        catch (Exception e)
        {
            Debug.LogError($"Resource's OnRegenerated event is broken ({Level.gameObject.name} - {gameObject.name}). Exception: {e}", gameObject);
        }

        _regenerating = false;
        Gathered = false;
    }

    /// <summary>
    /// Seconds from now until _regenerationEndTime, using the same tick-based clock that Gather
    /// used to set it; a negative value means the time has passed.
    /// </summary>
    private double GetTimeRemaining()
    {
        return _regenerationEndTime - new TimeSpan(DateTime.Now.Ticks).TotalSeconds;
    }

    private void EnableTimer()
    {
        if (timer && resourceUI.Enabled)
        {
            resourceUI.Value.UpdateTimer((float)timeRemaining);
            resourceUI.Value.ToggleTimer(true, false);
        }
    }

    public void HitAnimation(Action callback = null)
    {
        // Wood hits animate scale and Y rotation; the default hit animates rotation on all three
        // axes.
        if (animationType == AnimationType.Wood)
        {
            var hitAnimation = new IEnumerator[]
            {
                new TransitionLocalScale(content, AssetManager.I.Curves.ResourceWoodHitScale).GetTransition(false),
                new TransitionLocalRotation(content, CustomTransition.Axis.Y, AssetManager.I.Curves.ResourceWoodHitRotationY).GetTransition(false),
            };

            ProcessManager.Run(_animationProcess, hitAnimation, callback);
        }
        else
        {
            var hitAnimation = new IEnumerator[]
            {
                new TransitionLocalRotation(content, CustomTransition.Axis.X, AssetManager.I.Curves.ResourceDefaultHitRotationX).GetTransition(false),
                new TransitionLocalRotation(content, CustomTransition.Axis.Y, AssetManager.I.Curves.ResourceDefaultHitRotationY).GetTransition(false),
                new TransitionLocalRotation(content, CustomTransition.Axis.Z, AssetManager.I.Curves.ResourceDefaultHitRotationZ).GetTransition(false),
            };

            // The default hit touches only rotation, so a scale left part way by an interrupted
            // animation on the same process is reset to one first.
            if (ProcessManager.Running(_animationProcess))
            {
                content.localScale = Vector3.one;
            }

            ProcessManager.Run(_animationProcess, hitAnimation, callback);
        }
    }

    private void IdleAnimation()
    {
        if (!idleAnimation)
        {
            return;
        }

        // Once idle takes over, a player leaving range may stop the animation again.
        _regeneratingAnimation = false;

        if (animationType == AnimationType.Wood)
        {
            IEnumerator idleAnimation = new TransitionLocalRotation(content, CustomTransition.Axis.Z, AssetManager.I.Curves.ResourceWoodIdleRotationZ, null, CustomTransition.Type.Looping).GetTransition(false);
            ProcessManager.Run(_animationProcess, idleAnimation);
        }
        else
        {
            // The default type has no idle motion; starting idle just stops whatever was running
            // on the shared process.
            ProcessManager.Kill(_animationProcess);
        }
    }

    private void RegenerateAnimation(Action callback = null)
    {
        if (animationType == AnimationType.Wood)
        {
            // Every regrow animation runs on the same process handle as the hit and idle
            // animations, which is how they replace one another.
            var regenerateAnimation = new IEnumerator[]
            {
        new TransitionLocalScale(content, CustomTransition.Axis.X, AssetManager.I.Curves.ResourceWoodRegenerateScaleX).GetTransition(false),
        new TransitionLocalScale(content, CustomTransition.Axis.Y, AssetManager.I.Curves.ResourceWoodRegenerateScaleY).GetTransition(false),
        new TransitionLocalScale(content, CustomTransition.Axis.Z, AssetManager.I.Curves.ResourceWoodRegenerateScaleZ).GetTransition(false),
        new TransitionLocalRotation(content, CustomTransition.Axis.Y, AssetManager.I.Curves.ResourceWoodRegenerateRotationY).GetTransition(false)
            };

            ProcessManager.Run(_animationProcess, regenerateAnimation, callback);
        }
        else
        {
            var regenerateAnimation = new IEnumerator[]
            {
        new TransitionLocalScale(content, CustomTransition.Axis.X, AssetManager.I.Curves.ResourceDefaultRegenerateScaleX).GetTransition(false),
        new TransitionLocalScale(content, CustomTransition.Axis.Y, AssetManager.I.Curves.ResourceDefaultRegenerateScaleY).GetTransition(false),
        new TransitionLocalScale(content, CustomTransition.Axis.Z, AssetManager.I.Curves.ResourceDefaultRegenerateScaleZ).GetTransition(false)
            };

            ProcessManager.Run(_animationProcess, regenerateAnimation, callback);
        }
    }


    /// <summary>
    /// Walks only the inspector-assigned listeners of onGathered and registers this resource with
    /// each multiple-condition event among them, so that event can track when the resource has been
    /// gathered.
    /// </summary>
    public void RegisterMultipleConditionEventObject()
    {
        for (int i = 0; i < onGathered.GetPersistentEventCount(); i++)
        {
            if (onGathered.GetPersistentTarget(i) is MultipleConditionEvent target)
            {
                target.AddTrackedEvent(new ConditionExecutedCheck(this));
            }
        }
    }

    /// <summary>
    /// Uses the same scan over persistent onGathered listeners; returns an empty list when none of
    /// them is a multiple-condition event.
    /// </summary>
    public List<MultipleConditionEvent> GetMultipleConditionEvents()
    {
        List<MultipleConditionEvent> multipleConditionEvents = new List<MultipleConditionEvent>();
        for (int i = 0; i < onGathered.GetPersistentEventCount(); i++)
        {
            if (onGathered.GetPersistentTarget(i) is MultipleConditionEvent target)
            {
                multipleConditionEvents.Add(target);
            }
        }

        return multipleConditionEvents;
    }
}
