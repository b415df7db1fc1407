/*
 * Runs a multi-stage building that the player funds by handing over resources. Initialize reads
 * this building's save record, works out the current stage and the unlocked and completed flags,
 * builds the CurrentResources tracker for that stage and fires whichever events the saved state
 * calls for. After that, each Construct call throws pickups at gibPoint. Each pickup confirms its
 * amount when it lands, and a stage passes only when every resource of the stage is confirmed.
 * Completing the last stage leads to CompleteConstruction, which fires the completion events after
 * onComplete's delay and writes the completed flag to the save. Each instance event is also
 * forwarded to a static event carrying elementIndex.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Rennotra.ProcessManagement;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Events;
using UnityEngine.Serialization;

/// <summary>
/// CurrentStage runs from 0 up to stageRequirements.Length, and the value equal to the length means
/// every stage is done.
/// </summary>
public class Construction : Building, ISetup, IExecutableElement, IMultipleConditionEventObject, Interfaces.ISelectable
{
    // --------------------------------------------------------------

    [Header("Construction")]
    [SerializeField] protected Interactable interactable;
    /// <summary>
    /// When set, Initialize adds a listener that turns the animator off as onCompleted fires.
    /// </summary>
    [SerializeField] private bool disableAnimatorOnCompleted;

    [Space]
    [SerializeField] private bool unlockedInitially = true;

    [Header("Construction Stages")]
    [SerializeField] private int stageInitial = 0;
    /// <summary>
    /// One ResourceCollection per stage, listing the resource types and amounts that stage needs.
    /// </summary>
    [SerializeField] private ResourceCollection[] stageRequirements;

    [Header("Construction Effects")]
    [SerializeField] private Optional<Managers.Effect.Effect[]> stageCompleteEffects;
    [SerializeField] private Optional<Managers.Effect.Effect[]> constructionCompleteEffects;

    [Header("Construction SFX")]
    [SerializeField] protected SoundManager.ConstructionSoundType soundType;

    [Space]
    [SerializeField] private Optional<AssetReference> constructionUIOverride;

    [Space]
    [SerializeField] private UnityEvent onUnlocked;
    [Header("Construction Events")]
    [SerializeField] private UnityEvent onUnlock;
    [SerializeField] private UnityEvent onConstructStart;
    /// <summary>
    /// Pairs an action with an eventDelay in seconds, which CallOnComplete waits out before
    /// invoking the action.
    /// </summary>
    [SerializeField] private UnityEventDelayed onComplete;
    [SerializeField] private UnityEvent onCompleted;
    /// <summary>
    /// Fired by Setup only when the construction is already completed at that point.
    /// </summary>
    [SerializeField] private UnityEvent onSetupAndCompleted;

    // --------------------------------------------------------------

    public UnityEvent OnInitialized { get; } = new UnityEvent();
    public UnityEvent OnStageCheck { get; } = new UnityEvent();
    public UnityEventInt OnStageComplete { get; } = new UnityEventInt();

    public UnityEvent OnCompletedAnalytic = new UnityEvent();
    public Interactable Interactable => interactable;
    public UnityEvent OnUnlock => onUnlock;
    public UnityEvent OnConstructStart => onConstructStart;
    public UnityEventDelayed OnComplete => onComplete;
    public UnityEvent OnCompleted => onCompleted;

    /// <summary>
    /// Filled in Initialize with the distinct resource types across all stages, in order of first
    /// appearance.
    /// </summary>
    public List<ResourceType> ResourceTypes { get; } = new List<ResourceType>();
    public ResourceCollection[] StageRequirements => stageRequirements;

    public SoundManager.ConstructionSoundType SoundType => soundType;
    public int StageInitial => stageInitial;

    public bool Unlocked { get; private set; }
    public bool Completed { get; private set; }
    public bool CompletedInitially { get; private set; }

    public int CurrentStage { get; private set; }
    public bool InteractionAvailable { get; set; } = true;
    /// <summary>
    /// Holds only the needs of the current stage, rebuilt by SetupCurrentResources and empty once
    /// CurrentStage reaches the stage count.
    /// </summary>
    public Dictionary<ResourceType, RequiredResource> CurrentResources { get; } = new Dictionary<ResourceType, RequiredResource>();

    /// <summary>
    /// The static events mirror the instance events and pass elementIndex, so a listener can serve
    /// every construction and tell them apart.
    /// </summary>
    public static UnityEvent<int> OnConstructionUnlocked { get; } = new UnityEvent<int>();
    public static UnityEvent<int> OnConstructionUnlockedInitially { get; } = new UnityEvent<int>();
    public static UnityEvent<int> OnConstructionUnlock { get; } = new UnityEvent<int>();
    public static UnityEvent<int> OnConstructionConstructStart { get; } = new UnityEvent<int>();
    public static UnityEvent<int> OnConstructionComplete { get; } = new UnityEvent<int>();
    public static UnityEvent<int> OnConstructionCompleted { get; } = new UnityEvent<int>();
    public static UnityEvent<int> OnConstructionSetupAndCompleted { get; } = new UnityEvent<int>();

    public static UnityEvent<int, bool> OnToggleInteractableVisibility { get; } = new UnityEvent<int, bool>();
    public static UnityEvent<int> OnUpdateRequirements { get; } = new UnityEvent<int>();

    // --------------------------------------------------------------
    public const float ConstructionDistanceError = 0.65f;

    /// <summary>
    /// Set by ForceDisable. CheckState then keeps the object inactive even when it is unlocked.
    /// </summary>
    private bool _forceDisabled;
    /// <summary>
    /// Set by each Construct call and cleared on exit or once a missing-resources event has been
    /// raised.
    /// </summary>
    private bool _checkForMissing;
    /// <summary>
    /// Grows by fixedDeltaTime on each Interact call made within a second of the previous one. It
    /// feeds the resource curve, so a longer hold hands over larger chunks.
    /// </summary>
    private float _interactionDuration;
    /// <summary>
    /// Time one second after the last Interact call. Past it, the hold duration restarts from zero.
    /// </summary>
    private float _interactionResetTime;

    private float _constructionSpeed;
    private float _constructionCooldown;
    /// <summary>
    /// Earliest time the next Interact may hand over resources. _constructionCooldown sets the
    /// spacing.
    /// </summary>
    private float _constructionAvailableTime;
    private AnimationCurve _constructionResourceCurve;

    /// <summary>
    /// These defaults are replaced in Initialize by dividing by DebugPanel.ResourceDumpSpeed. A
    /// speed of 2 gives 0.3 s of flight and 0.125 s of final animation.
    /// </summary>
    private float _throwDuration = 0.6f;
    private float _throwAnimationDuration = 0.25f;

    private Dictionary<MeshRenderer, Material> _meshRenderers;
    private Dictionary<Collider, bool> _colliders;
    private ConstructionBillboardController _constructionBillboardController;

    /// <summary>
    /// Remaining coin and token amounts noted on the first Interact that sees them. They are reset
    /// on exit and when a stage containing that type completes.
    /// </summary>
    private int _softCurrencyAmountWhenStarted = 0;
    private int _tokenAmountWhenStarted = 0;

    /// <summary>
    /// Runs the delayed onComplete call when Initialize loads an already completed construction.
    /// </summary>
    private readonly ProcessHandle _onCompleteProcess = new ProcessHandle("Construction/OnComplete");
    private readonly ProcessHandle _manualActionProcess = new ProcessHandle("Construction/ManualAction");
    private float _manualActiontimer;
    /// <summary>
    /// A Construct call must come within this many seconds of the previous one, or
    /// ManualInteractionCheck turns the interaction effect off.
    /// </summary>
    private const float _manualActionTime = 0.1f;

    /// <summary>
    /// Indices returned by EnqueueResource for the deductions taken from the player. They are
    /// applied and cleared on interaction exit and at each stage completion.
    /// </summary>
    private readonly List<int> _queuedResourceIndexes = new List<int>();

    /// <summary>
    /// Reused buffer mapping each needed type the player has none of to the amount still required.
    /// </summary>
    private readonly Dictionary<ResourceType, int> _missingResources = new Dictionary<ResourceType, int>();

    // --------------------------------------------------------------

    public override void OnEnable()
    {
        // Before Initialize has run there is no state to apply, so enabling does nothing.
        if (!Initialized)
            return;

        CheckState();
        UpdateInteractable();

        Level.AddLevelElement(this);
    }

    /// <summary>
    /// Undoes the listeners Initialize added and stops the manual-action process, so nothing calls
    /// into the destroyed object.
    /// </summary>
    private void OnDestroy()
    {
        if (disableAnimatorOnCompleted)
        {
            OnCompleted.RemoveListener(DisableAnimator);
        }

        ProcessManager.Kill(_manualActionProcess);
        RemoveConstructionEventListeners();
    }

    /// <summary>
    /// Order matters here. The flags must be known before the billboard is created. The resources
    /// must exist before the save amounts are copied in. The forwarding listeners must be attached
    /// before the load-time events fire, so the static events fire as well.
    /// </summary>
    public override void Initialize(Level level, Action onInitialized = null)
    {
        Level = level;

        // Register your UnityEvents and DOTween callbacks (when needed) for Multiple Condition Events.
        RegisterMultipleConditionEventObject();

        if (interactable)
            interactable.Initialize();

        // Collects each resource type once, whatever the number of stages that use it.
        foreach (var stage in stageRequirements)
        {
            foreach (var resourceInfo in stage.resources)
            {
                if (!ResourceTypes.Contains(resourceInfo.Type))
                    ResourceTypes.Add(resourceInfo.Type);
            }
        }

        _constructionSpeed = DebugPanel.ResourceDumpSpeed;
        _constructionCooldown = 0.05f;
        _throwDuration = 0.6f / DebugPanel.ResourceDumpSpeed;
        _throwAnimationDuration = 0.25f / DebugPanel.ResourceDumpSpeed;
        _constructionResourceCurve = AssetManager.I.Curves.ConstructionResource;

        // Load Save
        var save = SaveManager.I.CurrentLevel.GetConstructionSaveData(elementIndex);

        // Clamps a stageInitial set beyond the array. With 3 stages and stageInitial 5, it becomes
        // 3 and the construction counts as completed from the start.
        stageInitial = Mathf.Min(stageInitial, stageRequirements.Length);

        // A save can move the stage forward but never behind stageInitial.
        CurrentStage = Mathf.Max(save.Stage, stageInitial);
        Unlocked = save.Unlocked || unlockedInitially;
        CompletedInitially = stageInitial >= stageRequirements.Length;
        Completed = save.Completed || CompletedInitially;

        // Instantiate Construction UI
        if (billboard.Enabled && !Completed)
        {
            _constructionBillboardController =
                Instantiate(AssetManager.I.Assets.ConstructionBillboardController, billboard.Value ? billboard.Value : transform);
            _constructionBillboardController.Initialize( this, onInitialized, constructionUIOverride.Enabled ? constructionUIOverride.Value : null );
        }

        SetupCurrentResources();
        // Load Save
        foreach (var requiredResource in save.Resources)
        {
            if (CurrentResources.ContainsKey(requiredResource.Type))
                CurrentResources[requiredResource.Type].Set(requiredResource.Amount);
        }

        CheckState();

        // The billboard controller already received the delegate above, so only the call passed to
        // base.Initialize also raises OnInitialized.
        onInitialized += OnInitialized.Invoke;

        if (animator)
        {
            animatorEventHandler.ResetEvents();
            // This event hands interaction back after CompleteStage blocked it during the stage
            // animation.
            animatorEventHandler.AddCustomEvent("StageCompleted", () =>
            {
                InteractionAvailable = true;
            });
            // The final animation event completes the construction, which matters once the last
            // stage has left CurrentResources empty.
            animatorEventHandler.AddCustomEvent("ConstructionCompleted", () =>
            {
                CompleteConstruction();
                InteractionAvailable = true;
            });
            // if the setting is used, we listen to the OnCompleted event to deactivate the Animator
            if (disableAnimatorOnCompleted)
                OnCompleted.AddListener(DisableAnimator);

            animatorEventHandler.AddCustomEvent("Launch", () =>
            {
                SoundManager.I.ConstructionSpecial(soundType);
            });
            animatorEventHandler.AddCustomEvent("Doors", () =>
            {
                SoundManager.I.ConstructionSpecialAlt(soundType);
            });
            animatorEventHandler.AddCustomEvent("AssembleSound", () =>
            {
                SoundManager.I.ConstructionBuild(soundType, gameObject);
            });
            animatorEventHandler.AddCustomEvent("CageReleaseSound", () =>
            {
                SoundManager.I.CageDoor(gameObject);
            });
            animatorEventHandler.AddCustomEvent("TrophySound", () =>
            {
                SoundManager.I.TrophySound(gameObject);
            });
        }

        AddConstructionEventListeners();

        // A construction unlocked in the save replays onUnlocked. One unlocked only by its initial
        // setting raises the static initially-unlocked event instead.
        if (save.Unlocked)
        {
            try
            {
                onUnlocked.Invoke();
            }
            catch (Exception e)
            {
                Debug.LogError($"CustomPawnSpawner's OnUnlocked event is broken ({Level.gameObject.name} - {gameObject.name}). Exception: {e}", gameObject);
            }
        }
        else if (unlockedInitially)
            OnConstructionUnlockedInitially?.Invoke(elementIndex);

        if (Completed)
        {
            // A construction completed by its initial stage but never saved as completed gets its
            // onComplete action run at once, without the delay. It is then saved as completed, so
            // later loads take the other path.
            if (!save.Completed)
            {
                // This will be the first load.
                // They will call the OnComplete event and then the construction has to be saved as completed.

                // Start OnComplete event. Call the event right away.
                if (onComplete != null)
                {
                    try
                    {
                        onComplete.action.Invoke();
                        // RemoveAllListeners drops only the listeners added in code, including the
                        // static forwarder, so later invocations reach just the persistent
                        // targets.
                        onComplete.action.RemoveAllListeners();
                    }
                    catch (Exception e)
                    {
                        Debug.LogError($"Construction's OnComplete event is broken ({Level.gameObject.name} - {gameObject.name}). Exception: {e}", gameObject);
                    }
                }

                // Save the data.
                SaveManager.I.CurrentLevel.CompleteConstruction(elementIndex, true);
                SaveManager.I.Game.Save();
            }

            // After first load, it's OK that the event has a delay.
            if (onComplete.eventDelay != 0 && save.Completed)
                AssetManager.I.ProcessManager.Run(_onCompleteProcess, CallOnComplete());

            try
            {
                // Since the construction is completed, OnCompleted event is always called.
                onCompleted.Invoke();
                // Only after it's called, OnCompleted event's listeners are removed (This is different, since OnComplete is removed on load, but OnCompleted is removed after event is finished.).
                onCompleted.RemoveAllListeners();
            }
            catch (Exception e)
            {
                Debug.LogError($"Construction's OnCompleted event is broken ({Level.gameObject.name} - {gameObject.name}). Exception: {e}", gameObject);
            }
        }

        // Replays the per-stage completion events for stages passed before this load.
        InvokeStageInitEvents();

        base.Initialize(level, onInitialized);
    }

    /// <summary>
    /// Each instance event is relayed to its static counterpart with elementIndex.
    /// </summary>
    private void AddConstructionEventListeners()
    {
        onUnlocked.AddListener(InvokeOnConstructionUnlocked);
        onUnlock.AddListener(InvokeOnConstructionUnlock);
        onConstructStart.AddListener(InvokeOnConstructionConstructStart);
        onComplete.action.AddListener(InvokeOnConstructionComplete);
        onCompleted.AddListener(InvokeOnConstructionCompleted);
        onSetupAndCompleted.AddListener(InvokeOnConstructionSetupAndCompleted);
    }

    private void RemoveConstructionEventListeners()
    {
        onUnlocked.RemoveListener(InvokeOnConstructionUnlocked);
        onUnlock.RemoveListener(InvokeOnConstructionUnlock);
        onConstructStart.RemoveListener(InvokeOnConstructionConstructStart);
        onComplete.action.RemoveListener(InvokeOnConstructionComplete);
        onCompleted.RemoveListener(InvokeOnConstructionCompleted);
        onSetupAndCompleted.RemoveListener(InvokeOnConstructionSetupAndCompleted);
    }

    private void InvokeOnConstructionUnlocked()
    {
        OnConstructionUnlocked?.Invoke(elementIndex);
    }

    private void InvokeOnConstructionUnlock()
    {
        OnConstructionUnlock?.Invoke(elementIndex);
    }

    private void InvokeOnConstructionConstructStart()
    {
        OnConstructionConstructStart?.Invoke(elementIndex);
    }

    private void InvokeOnConstructionComplete()
    {
        OnConstructionComplete?.Invoke(elementIndex);
    }

    private void InvokeOnConstructionCompleted() 
    {
        OnConstructionCompleted?.Invoke(elementIndex);
    }

    private void InvokeOnConstructionSetupAndCompleted()
    {
        OnConstructionSetupAndCompleted?.Invoke(elementIndex);
    }

    /// <summary>
    /// Raises OnCompleted for each stage index from StageInitial up to CurrentStage minus one. With
    /// StageInitial 0 and CurrentStage 2, stages 0 and 1 fire and the loop returns at 2.
    /// </summary>
    private void InvokeStageInitEvents()
    {
        for (int i = StageInitial; i < StageRequirements.Length; i++)
        {
            if (i >= CurrentStage)
                return;
            var stage = StageRequirements[i];
            stage.OnCompleted?.Invoke();
        }
    }

    /// <summary>
    /// Meant to run after Initialize, because it relies on the flags and the save data already
    /// being loaded.
    /// </summary>
    public void Setup()
    {
        UpdateInteractable();
        ValidateCompletion();
        if (Completed)
        {
            try
            {
                // OnSetupAndCompleted event is only fired on loaded saves.
                onSetupAndCompleted.Invoke();
            }
            catch (Exception e)
            {
                Debug.LogError($"Construction's OnSetupAndCompleted event is broken ({Level.gameObject.name} - {gameObject.name}). Exception: {e}", gameObject);
            }
        }
    }

    #region Interaction

    public override void OnInteractionEnter(Pawn pawn)
    {
        // Only a Player gets the prompt text, and only while the billboard exists, which is until
        // completion.
        if (_constructionBillboardController == null)
            return;

        if (pawn is not Player player)
            return;

        _constructionBillboardController.GetEntity(player, billboardUI =>
        {
            if (billboardUI is not ConstructionUI constructionUI)
                return;

            constructionUI.ToggleInteractionText(true);
        });
    }

    /// <summary>
    /// Called repeatedly while the pawn keeps interacting. It returns early while a stage animation
    /// holds InteractionAvailable false.
    /// </summary>
    public void Construct(Pawn pawn)
    {
        if (!InteractionAvailable)
            return;

        // Re-checks the stage each call, so a stage whose pickups have all landed passes even if
        // no landing callback triggered it. Past the last stage, it completes instead and skips
        // the hand-over.
        if (CurrentStage < stageRequirements.Length)
        {
            // They are there purely to check if there is a miscalculation.
            CheckStage();
        }
        else if (!Completed)
        {
            // This shouldn't be entered
            CompleteConstruction();
            return;
        }

        // Each call pushes the 0.1 s deadline back, so the effect stays on for as long as calls
        // keep coming.
        if (ProcessManager.Running(_manualActionProcess))
        {
            _manualActiontimer = _manualActionTime;
        }
        else
        {
            ProcessManager.Run(_manualActionProcess, ManualInteractionCheck());
        }

        Interact(pawn);

        _checkForMissing = true;
        CheckMissingResources();

        interactable.Activate();

        EventManager.Events.OnBuildingInteractionChanged.Invoke(true);
        EventManager.Events.OnActiveResourcesChanged.Invoke(CurrentResources.Keys.ToArray());
    }

    /// <summary>
    /// Saves the stage progress and applies the queued deductions from the player's resources.
    /// Pickups still in flight have already been counted in the deductions.
    /// </summary>
    public override void OnInteractionExit(Pawn pawn)
    {
        _checkForMissing = false;

        base.OnInteractionExit(pawn);

        interactable.Deactivate();

        SaveManager.I.CurrentLevel.SetConstructionData(elementIndex, CurrentStage, CurrentResources);
        _tokenAmountWhenStarted = 0;
        _softCurrencyAmountWhenStarted = 0;

        SaveManager.I.Resources.ApplyQueuedResources(_queuedResourceIndexes.ToArray());
        _queuedResourceIndexes.Clear();


        if (_constructionBillboardController)
        {
            if (pawn is Player player)
            {
                _constructionBillboardController.GetEntity(player, billboardUI =>
                {
                    if (billboardUI is not ConstructionUI constructionUI)
                        return;

                    constructionUI.ToggleInteractionText(false);
                });
            }
        }

        EventManager.Events.OnBuildingInteractionChanged.Invoke(false);
        EventManager.Events.OnActiveResourcesChanged.Invoke(CurrentResources.Keys.ToArray());
        EventManager.Events.OnConstructionInteractionExit.Invoke();
    }

    /// <summary>
    /// Hands over one chunk per needed resource type. A chunk is the remaining amount times the
    /// curve at duration times speed, rounded, at least 1, and capped by what the player has and
    /// what is still needed. With 40 remaining and the curve at 0.1, the chunk is 4.
    /// </summary>
    private void Interact(Pawn pawn)
    {
        // The duration grows on every call within the reset window, including calls then stopped
        // by the cooldown below.
        _interactionDuration = Time.time > _interactionResetTime ? 0 : _interactionDuration + Time.fixedDeltaTime;
        var interactionSuccess = false;
        _interactionResetTime = Time.time + 1;

        if (Time.time < _constructionAvailableTime)
            return;

        _constructionAvailableTime = Time.time + _constructionCooldown;
        // A wider random spread when more than one resource type is being thrown at once.
        var throwAngle = CurrentResources.Count > 1 ? 45 : 25;
        var anyResourceUsed = false;

        foreach (var requiredResource in CurrentResources)
        {
            var remainingAmount = requiredResource.Value.RemainingAmountCurrent;
            if (_softCurrencyAmountWhenStarted <= 0 && requiredResource.Value.resourceData == ResourceType.Coin)
                _softCurrencyAmountWhenStarted = requiredResource.Value.RemainingAmountCurrent;
            if (_tokenAmountWhenStarted <= 0 && requiredResource.Value.resourceData == ResourceType.Token)
                _tokenAmountWhenStarted = requiredResource.Value.RemainingAmountCurrent;
            // Types whose pickups are all sent, though maybe not landed, are skipped.
            if (remainingAmount <= 0)
                continue;

            var playerResourceAmount = SaveManager.I.Resources.GetResourceAmount(requiredResource.Key);

            if (playerResourceAmount > 0)
            {
                anyResourceUsed = true;
                var amount = Mathf.Max(1, Mathf.RoundToInt(remainingAmount * _constructionResourceCurve.Evaluate(_interactionDuration * _constructionSpeed)));
                Construct(pawn, requiredResource.Key, Mathf.Min(amount, playerResourceAmount, remainingAmount), throwAngle);
            }
            else
                interactionSuccess = true;
        }

        if (_checkForMissing & interactionSuccess)
        {
            // There is no resource left of this type goes ahead and do a check.
            CheckMissingResources();
        }

        interactable.ActivateInteractionEffect(anyResourceUsed);
    }

    /// <summary>
    /// Deducts the amount from the player and counts it as current at once, but confirms it only
    /// when the thrown pickup reaches gibPoint. The stage therefore can't pass before the animation
    /// finishes.
    /// </summary>
    public void Construct(Pawn pawn, ResourceType resourceType, int resourceAmount, float throwAngle)
    {
        // Nothing happens for a completed construction, a zero or negative amount, a type this
        // stage doesn't need, or a type fully sent already.
        if (Completed || resourceAmount < 1)
            return;

        if (!CurrentResources.ContainsKey(resourceType))
            return;

        if (CurrentResources[resourceType].Completed)
            return;

        resourceAmount = Mathf.Min(resourceAmount, CurrentResources[resourceType].RemainingAmountConfirmed);

        // onConstructStart fires for each type whose current count is still zero, so a stage
        // needing two types can fire it twice.
        if (CurrentResources[resourceType].currentAmount == 0)
        {
            try
            {
                // Start OnConstruct event
                onConstructStart.Invoke();
            }
            catch (Exception e)
            {
                Debug.LogError($"Construction's OnConstruct event is broken ({Level.gameObject.name} - {gameObject.name}). Exception: {e}", gameObject);
            }
        }

        CurrentResources[resourceType].Add(resourceAmount);
        // The deduction is queued rather than applied, and its index is kept for
        // ApplyQueuedResources.
        _queuedResourceIndexes.Add(SaveManager.I.Resources.EnqueueResource(resourceType, -resourceAmount));

        AssetData.LoadResourceData(resourceType, resourceData =>
        {
            resourceData.GetPickupPrefab(pickupPrefab =>
            {
                var go = PoolManager.Spawn(pickupPrefab, 1, 1, destroyObjectsAfterDelay: true);
                var pos = pawn.SkinSet ? pawn.Skin.CenterPoint.position : pawn.transform.position;
                // On a non-flat level, up is taken as the direction from the world origin to the
                // pawn.
                var upDir = Level.LevelSurfaceType == LevelSurfaceType.Flat ? Vector3.up : pos.normalized;

                go.Initialize(Level, pickupPrefab, pos, UnityEngine.Random.rotation, pickupPrefab.transform.localScale);

                var localRotation = Quaternion.Euler(0, UnityEngine.Random.Range(-throwAngle, throwAngle), 0);
                var targetPos = localRotation * upDir + upDir * .7f;
                // The throw aims toward gibPoint but is lifted by the tilted up vector, which
                // gives an arc. The resulting direction is launched at speed 12.
                var attackDir = (gibPoint.position - pos).normalized + targetPos;
                var direction = attackDir.normalized;

                SoundManager.I.ResourceStream();
                go.Throw(
                    direction * 12, UnityEngine.Random.rotation.eulerAngles * 2, 0, 0,
                    _throwDuration, () =>
                    {
                        go.Animate(gibPoint, _throwAnimationDuration, Curves.easeIn, false, false, () =>
                        {
                            SoundManager.I.ConstructionTick();
                            PoolManager.Return(pickupPrefab, go);
                            // The stage may have changed while the pickup was in flight. Confirm
                            // is skipped if the new stage no longer needs this type, and Confirm
                            // caps itself at the current count.
                            if(CurrentResources.ContainsKey(resourceType))
                                CurrentResources[resourceType].Confirm(resourceAmount);

                            if (_constructionBillboardController)
                            {
                                foreach (var entity in _constructionBillboardController.GetAllEntities())
                                {
                                    if (entity is not ConstructionUI constructionUI)
                                        continue;

                                    constructionUI.UpdateRequirements();
                                }
                            }
                            OnUpdateRequirements?.Invoke(ElementIndex);

                            // The landing of the last needed pickup is what normally passes the
                            // stage.
                            CheckStage();
                        });

                    }, default);
            });
        });
    }

    public void Select(Pawn pawn)
    {
        Construct(pawn);
    }

    public void Deselect() { }

    /// <summary>
    /// Counts the timer down each frame. Construct resets the timer while the interaction goes on,
    /// so the effect turns off only 0.1 s after the last call.
    /// </summary>
    private IEnumerator ManualInteractionCheck()
    {
        _manualActiontimer = _manualActionTime;

        while (_manualActiontimer > 0)
        {
            _manualActiontimer -= Time.deltaTime;
            yield return null;
        }

        interactable.ActivateInteractionEffect(false);
    }

    #endregion Interaction

    #region Building

    /// <summary>
    /// Writes the completed flag to this element's save record only. The runtime state picks it up
    /// on the next Initialize.
    /// </summary>
    public void PreConstruct()
    {
        SaveManager.I.CurrentLevel.CompleteConstruction(elementIndex, true);
    }

    public void PreUnlock()
    {
        SaveManager.I.CurrentLevel.UnlockConstruction(elementIndex, true);
    }

    public void ForceDisable()
    {
        if (_forceDisabled)
            return;

        _forceDisabled = true;
        gameObject.SetActive(false);
    }

    /// <summary>
    /// Unlocks the construction.
    /// <br/>
    /// NOTES: In very rare and accidental cases, OnUnlock event might be called twice.
    /// </summary>
    [CalledByEvent]
    public void Unlock()
    {
        // Calls after the first are ignored. onUnlocked may also have fired already from
        // Initialize when the save marked it unlocked.
        if (Unlocked)
            return;

        Unlocked = true;
        SaveManager.I.CurrentLevel.UnlockConstruction(elementIndex, true);
        // Activates the object, since CheckState keeps locked constructions inactive.
        CheckState();

        try
        {
            onUnlock.Invoke();
        }
        catch (Exception e)
        {
            Debug.LogError($"Construction's OnUnlock event is broken ({Level.gameObject.name} - {gameObject.name}). Exception: {e}", gameObject);
        }

        if (onUnlocked != null)
        {
            try
            {
                onUnlocked.Invoke();
            }
            catch (Exception e)
            {
                Debug.LogError($"CustomPawnSpawner's OnUnlocked event is broken ({Level.gameObject.name} - {gameObject.name}). Exception: {e}", gameObject);
            }
        }
    }

    /// <summary>
    /// Sets the active state from the flags. A stage above 0 triggers Skip, so the animator goes to
    /// the saved stage without replaying earlier stages.
    /// </summary>
    private void CheckState()
    {
        if (Unlocked)
        {
            gameObject.SetActive(!_forceDisabled);

            // Animator parameters are set only while the animator object is active in the
            // hierarchy.
            if (animator && animator.gameObject.activeInHierarchy)
            {
                animator.SetInteger(AnimHash.Stage, CurrentStage);

                if (CurrentStage > 0)
                    animator.SetTrigger(AnimHash.Skip);
            }
        }
        else
            gameObject.SetActive(false);
    }

    private void CheckStage()
    {
        // check if all of the resources that need to be provided is completed
        // if so, go ahead and complete stage.

        var stagePassed = true;
        // Requires every type to be confirmed, meaning landed, not just sent. An empty
        // CurrentResources counts as passed.
        foreach (var requiredResource in CurrentResources)
        {
            if (!requiredResource.Value.Confirmed)
                stagePassed = false;
        }

        if (stagePassed)
        {
            CompleteStage();
        }
        OnStageCheck.Invoke();
    }

    /// <summary>
    /// Moves the construction forward by one stage, or completes it when no stage is left.
    /// Interaction stays blocked until the animator's StageCompleted event.
    /// </summary>
    public void CompleteStage()
    {
        if (_softCurrencyAmountWhenStarted > 0 && CurrentResources.ContainsKey(ResourceType.Coin))
            _softCurrencyAmountWhenStarted = 0;
        if (_tokenAmountWhenStarted > 0 && CurrentResources.ContainsKey(ResourceType.Token))
            _tokenAmountWhenStarted = 0;
        
        // Reached when CheckStage runs on an empty CurrentResources after the last stage.
        if (CurrentStage >= stageRequirements.Length)
        {
            if (!Completed)
            {
                CompleteConstruction();
            }
            return;
        }
        InteractionAvailable = false;
        _interactionDuration = 0;

        // The listeners receive the index of the stage just finished, before it is incremented.
        OnStageComplete.Invoke(CurrentStage);
        stageRequirements[CurrentStage].OnComplete?.Invoke();

        stageRequirements[CurrentStage].OnCompleted?.Invoke();

        CurrentStage++;
        if (animator)
            animator.SetInteger(AnimHash.Stage, CurrentStage);

        // When the final stage has just passed, CurrentResources is left empty. Completion then
        // comes from the ConstructionCompleted animation event or from the next Construct call.
        SetupCurrentResources();

        if (_constructionBillboardController)
        {
            foreach (var entity in _constructionBillboardController.GetAllEntities())
            {
                if (entity is not ConstructionUI constructionUI)
                    continue;

                constructionUI.UpdateRequirements();
            }
        }
        OnUpdateRequirements?.Invoke(ElementIndex);

        if (stageCompleteEffects.Enabled)
        {
            Managers.Effect.EffectManager.Spawn(new Managers.Effect.EffectBuilder(stageCompleteEffects.Value, new Managers.Effect.EffectSettings(
                transform.position, transform.rotation, default, null, default, true, true
            )));
        }

        // Saves the new stage and applies this stage's queued deductions right away, rather than
        // waiting for exit.
        SaveManager.I.CurrentLevel.SetConstructionData(elementIndex, CurrentStage, CurrentResources);
        SaveManager.I.Resources.ApplyQueuedResources(_queuedResourceIndexes.ToArray());
        _queuedResourceIndexes.Clear();
    }

    /// <summary>
    /// Guarded by Completed, so only one completion sequence starts. Clearing the billboard
    /// reference makes the UI refreshes elsewhere skip it from then on.
    /// </summary>
    public void CompleteConstruction()
    {
        if (Completed)
            return;

        OnCompletedAnalytic?.Invoke();

        Completed = true;
        if (_constructionBillboardController)
        {
            _constructionBillboardController.ReleaseAll(true);
            _constructionBillboardController.DisableCollider();
            _constructionBillboardController = null;
        }
        StartCoroutine(CompleteConstructionCallBack());
    }

    /// <summary>
    /// Waits out a positive eventDelay, then invokes the action. A failure in a listener is logged
    /// so the caller keeps running.
    /// </summary>
    private IEnumerator CallOnComplete()
    {
        if (onComplete == null)
            yield break;

        if (onComplete.eventDelay > 0)
            yield return new WaitForSeconds(onComplete.eventDelay);

        try
        {
            onComplete.action.Invoke();
        }
        catch (Exception e)
        {
            Debug.LogError($"Construction's OnComplete event is broken ({Level.gameObject.name} - {gameObject.name}). Exception: {e}", gameObject);
        }
    }

    #endregion Building

    /// <summary>
    /// Each stage starts with its counts at zero. Amounts handed over for earlier stages are not
    /// carried into it.
    /// </summary>
    private void SetupCurrentResources()
    {
        CurrentResources.Clear();
        if (CurrentStage >= stageRequirements.Length)
            return;

        foreach (var resource in stageRequirements[CurrentStage].resources)
        {
            CurrentResources.Add(resource.Type, new RequiredResource(resource.Type, resource.Amount));
        }
    }

    #region Multiple Condition Events

    /// <summary>
    /// For every persistent target that is a MultipleConditionEvent, registers a
    /// ConditionExecutedCheck bound to this construction on that target.
    /// </summary>
    public void RegisterMultipleConditionEventObject()
    {
        // --------------------------------------------------------------
        // UnityEvents

        for (int i = 0; i < onUnlock.GetPersistentEventCount(); i++)
        {
            if (onUnlock.GetPersistentTarget(i) is MultipleConditionEvent mce)
                mce.AddTrackedEvent(new ConditionExecutedCheck(this));
        }

        for (int i = 0; i < onUnlocked.GetPersistentEventCount(); i++)
        {
            if (onUnlocked.GetPersistentTarget(i) is MultipleConditionEvent mce)
                mce.AddTrackedEvent(new ConditionExecutedCheck(this));
        }

        for (int i = 0; i < onConstructStart.GetPersistentEventCount(); i++)
        {
            if (onConstructStart.GetPersistentTarget(i) is MultipleConditionEvent mce)
                mce.AddTrackedEvent(new ConditionExecutedCheck(this));
        }

        for (int i = 0; i < onCompleted.GetPersistentEventCount(); i++)
        {
            if (onCompleted.GetPersistentTarget(i) is MultipleConditionEvent mce)
                mce.AddTrackedEvent(new ConditionExecutedCheck(this));
        }

        for (int i = 0; i < onComplete.action.GetPersistentEventCount(); i++)
        {
            if (onComplete.action.GetPersistentTarget(i) is MultipleConditionEvent mce)
                mce.AddTrackedEvent(new ConditionExecutedCheck(this));
        }
    }

    /// <summary>
    /// Gathers the MultipleConditionEvent targets of onUnlock, onConstructStart, onCompleted and
    /// onComplete's action. A target used by several events appears once per use.
    /// </summary>
    public List<MultipleConditionEvent> GetMultipleConditionEvents()
    {
        List<MultipleConditionEvent> mlList = new List<MultipleConditionEvent>();

        // --------------------------------------------------------------
        // UnityEvents

        for (int i = 0; i < onUnlock.GetPersistentEventCount(); i++)
        {
            if (onUnlock.GetPersistentTarget(i) is MultipleConditionEvent mce)
                mlList.Add(mce);
        }

        for (int i = 0; i < onConstructStart.GetPersistentEventCount(); i++)
        {
            if (onConstructStart.GetPersistentTarget(i) is MultipleConditionEvent mce)
                mlList.Add(mce);
        }

        for (int i = 0; i < onCompleted.GetPersistentEventCount(); i++)
        {
            if (onCompleted.GetPersistentTarget(i) is MultipleConditionEvent mce)
                mlList.Add(mce);
        }

        for (int i = 0; i < onComplete.action.GetPersistentEventCount(); i++)
        {
            if (onComplete.action.GetPersistentTarget(i) is MultipleConditionEvent mce)
                mlList.Add(mce);
        }

        return mlList;
    }

    #endregion Multiple Condition Events

    private void UpdateInteractable()
    {
        // Visible only between unlocking and completion, with the visibility also announced
        // through the static event.
        if (Unlocked && !Completed)
        {
            interactable.Show(true);
            OnToggleInteractableVisibility?.Invoke(ElementIndex, true);
        }
        else
        {
            interactable.Disable();
        }
    }

    /// <summary>
    /// For an unlocked and completed construction, pins the stage to the end and saves it.
    /// </summary>
    private void ValidateCompletion()
    {
        if (!Unlocked || !Completed)
        {
            return;
        }
        CurrentStage = stageRequirements.Length;
        SaveManager.I.CurrentLevel.SetConstructionData(elementIndex, CurrentStage, CurrentResources);

        // If a level has been changed for some reason OR for an editor return could occur where the unlocking part is not saved but a side effect of this completion can occur.
        if (onComplete.action != null)
        {
            // Scans the persistent listeners for one calling Unlock on a Construction still
            // locked. If one is found, the whole onComplete action is invoked once.
            for (int i = onComplete.action.GetPersistentEventCount() - 1; i >= 0; i--)
            {
                if (onComplete.action.GetPersistentMethodName(i) == nameof(Unlock) &&
                    onComplete.action.GetPersistentTarget(i) is Construction construction &&
                    !construction.Unlocked)
                {
                    onComplete.action.Invoke();
                    return;
                }
            }
        }

    }

    /// <summary>
    /// onCompleted UnityEvent will be removed from listeners when init method is called. So, if you need to use it somewhere, use it in Initialize method.
    /// </summary>
    private void DisableAnimator() => animator.enabled = false;

    /// <summary>
    /// Tracks one resource type of a stage, keeping confirmed at or below current and current at or
    /// below total. With total 10, current 6 and confirmed 4, RemainingAmountCurrent is 4,
    /// RemainingAmountConfirmed is 6, and Confirmed becomes true only at 10.
    /// </summary>
    [Serializable]
    public class RequiredResource
    {
        public ResourceType resourceData;
        public int totalAmount;

        public int currentAmount;
        public int confirmedAmount;

        public int RemainingAmountCurrent => totalAmount - currentAmount;
        public int RemainingAmountConfirmed => totalAmount - confirmedAmount;

        public bool Completed => currentAmount >= totalAmount;
        public bool Confirmed => confirmedAmount >= totalAmount;

        public RequiredResource(ResourceType resourceType, int total, int current = 0)
        {
            resourceData = resourceType;
            totalAmount = total;
            currentAmount = confirmedAmount = current;
        }

        /// <summary>
        /// Used when loading, where no pickup is in flight, so both counts take the same clamped
        /// value.
        /// </summary>
        public void Set(int amount)
        {
            currentAmount = confirmedAmount = Mathf.Min(totalAmount, amount);
        }
        public void Add(int amount)
        {
            currentAmount = Mathf.Min(totalAmount, currentAmount + amount);
        }

        /// <summary>
        /// Never confirms more than has been sent.
        /// </summary>
        public void Confirm(int amount)
        {
            confirmedAmount = Mathf.Min(currentAmount, confirmedAmount + amount);
        }
    }

    /// <summary>
    /// Runs the completion in order: the delayed onComplete, then onCompleted, then hiding the
    /// interactable, the effects, and finally the progress and completed flag written to the save.
    /// </summary>
    private IEnumerator CompleteConstructionCallBack()
    {
        yield return CallOnComplete();
        try
        {
            onCompleted.Invoke();
        }
        catch (Exception e)
        {
            Debug.LogError($"Construction's OnCompleted event is broken ({Level.gameObject.name} - {gameObject.name}). Exception: {e}", gameObject);
        }

        interactable.Hide();
        OnToggleInteractableVisibility?.Invoke(ElementIndex, false);

        if (constructionCompleteEffects.Enabled)
        {
            Managers.Effect.EffectManager.Spawn(new Managers.Effect.EffectBuilder(constructionCompleteEffects.Value, new Managers.Effect.EffectSettings(
                transform.position, transform.rotation, default, null, default, true, true
            )));
        }

        if(Level != null)
            SaveManager.I.CurrentLevel.ProgressPercentage = Level.GetCurrentProgressPercentage();

        SaveManager.I.CurrentLevel.CompleteConstruction(elementIndex, true);
    }

    /// <summary>
    /// Lists the needed types the player holds none of and raises the event with them, then clears
    /// the flag. When nothing is missing and the flag was cleared, it sets the flag back and raises
    /// the interaction-exit event.
    /// </summary>
    private void CheckMissingResources()
    {
        bool missingResource = false;
        _missingResources.Clear();
        foreach (var requiredResource in CurrentResources)
        {
            var remainingAmount = requiredResource.Value.RemainingAmountCurrent;

            // Types already fully sent don't count as missing, even if the player holds none of
            // them.
            if (remainingAmount <= 0)
                continue;

            var playerResourceAmount = SaveManager.I.Resources.GetResourceAmount(requiredResource.Key);
            if (playerResourceAmount <= 0)
            {
                _missingResources.Add(requiredResource.Key, remainingAmount);
                missingResource = true;
            }
        }

        if (missingResource)
        {
            EventManager.Events.OnConstructionMissingResources.Invoke(_missingResources);
            _checkForMissing = false;
            return;
        }

        // If missing resource wasn't invoked yet, then we need to invoke it.
        if (!_checkForMissing)
        {
            _checkForMissing = true;
            EventManager.Events.OnConstructionInteractionExit.Invoke();
        }

    }
}
