/*
 * Turns Unity trigger-collider contacts into enter, exit and timed UnityEvents, filtered by pawn
 * type, liveness, layer and an optional list of colliders. OnTriggerEnter and OnTriggerExit pick
 * one of four routing cases. OnEnter and OnExit then apply the state and once-only guards, track
 * pawns in PawnsPresent, and run Enter or Exit either at once or after a delay coroutine. Enter
 * starts the stay timer and Exit stops it. When the timer completes, onTimerFinished fires and, if
 * repeats remain, a reset coroutine re-arms it. Tracked pawns are subscribed to death, despawn and
 * destroy so those count as exits, and ResetData unsubscribes them on disable or destroy.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;
using UnityEngine.Events;


public class GenericTrigger : MonoBehaviour, IMultipleConditionEventObject
{
    /// <summary>
    /// Maps each tracked pawn to the exact delegates subscribed to its events, so RemovePresentPawn
    /// can unsubscribe those same delegates later.
    /// </summary>
    protected readonly Dictionary<Pawn, Pawns.PawnCallbacks> PawnsPresent = new Dictionary<Pawn, Pawns.PawnCallbacks>();

    [Header("Pawns")]
    [SerializeField] private PawnType compatiblePawns = PawnType.Player;
    /// <summary>
    /// When true, a contact with no Pawn in its parents counts only if compatibleCollidersOnly is
    /// set and the collider is in compatibleColliders.
    /// </summary>
    [SerializeField] private bool pawnsOnly = true;

    [Header("Colliders")]
    [SerializeField] private List<Collider> compatibleColliders = new List<Collider>();

    [Space]
    [SerializeField] protected bool enterOnlyOnce;
    [SerializeField] protected bool exitOnlyOnce;
    [SerializeField] private bool mustBeAlive;
    [SerializeField] private bool compatibleCollidersOnly;
    /// <summary>
    /// Lets colliders marked isTrigger pass CantBeTriggered.
    /// </summary>
    [SerializeField] private bool allowTriggers;

    [Header("Timed Trigger")]
    [SerializeField] private bool useTimer;
    /// <summary>
    /// Seconds HandleTimer waits after Enter before onTimerFinished fires; an Exit before then
    /// stops the run.
    /// </summary>
    [SerializeField] private float requiredTimeToSpendInTrigger = 1;
    [SerializeField] private bool repeatableTimer;
    /// <summary>
    /// Caps how many times TimedTriggerFinished schedules a reset, compared against
    /// _timedTriggerRepeatedAmount.
    /// </summary>
    [SerializeField] private int amountOfTimesCanBeRepeated = 1;
    /// <summary>
    /// Wait before ResetTimer re-arms the timer, counted from the moment the timer finishes.
    /// </summary>
    [SerializeField] private float timerResetsAfterExit = 1;

    [Space]
    [SerializeField] protected Optional<float> onEnterDelay = new Optional<float>(0.5f, false);
    [SerializeField] protected Optional<float> onExitDelay = new Optional<float>(0.5f, false);

    [Header("Sound")]
    [SerializeField] private TriggerSoundType soundType;

    [SerializeField] private TriggerSoundHolder soundHolder;

    [Header("Events")]
    [SerializeField] private UnityEvent onEnter;
    [SerializeField] private UnityEvent onExit;
    [SerializeField] private UnityEvent onTimerFinished;
    [SerializeField] private UnityEvent onRepeatableTimerReset;

    /// <summary>
    /// Set by OnEnter and OnExit as opposites; each one blocks a repeat of its own event until the
    /// other event clears it.
    /// </summary>
    protected bool hasEntered;
    protected bool hasExited;

    /// <summary>
    /// Record whether an enter or exit has happened since the last ResetData, for the once-only
    /// options.
    /// </summary>
    protected bool _hadEntered;
    protected bool _hadExited;

    /// <summary>
    /// Set when the stay timer fires; while it is set, IsTimerEnabled is false.
    /// </summary>
    private bool _timedTriggerFinished;
    private int _timedTriggerRepeatedAmount;
    private Coroutine _resetTimerCoroutine;
    private Coroutine _timerCoroutine;

    private bool ShowAddSoundButton() => !soundHolder && soundType == TriggerSoundType.Custom;

    /// <summary>
    /// Adds a TriggerSoundHolder to this object and marks it for GenericTrigger display, only for a
    /// Custom sound type with no holder assigned.
    /// </summary>
    private void AddSoundHolder()
    {
        if (!ShowAddSoundButton())
            return;

        soundHolder = gameObject.AddComponent<TriggerSoundHolder>();
        soundHolder.displaySelect = SoundHolderViewType.GenericTrigger;
    }

    public UnityEvent OnEnterEvent => onEnter;
    public UnityEvent OnExitEvent => onExit;
    public UnityEvent OnTimerFinished => onTimerFinished;
    public UnityEvent OnRepeatableTimerReset => onRepeatableTimerReset;
    public bool Entered => hasEntered;
    public bool Exited => hasExited;
    public bool CompatibleCollidersOnly => compatibleCollidersOnly;
    public PawnType CompatiblePawns { get => compatiblePawns; set => compatiblePawns = value; }
    public List<Collider> CompatibleColliders { get => compatibleColliders; set => compatibleColliders = value; }

    //-------------------------------------------------------------------------
    // Unity Events
    //-------------------------------------------------------------------------

    protected virtual void Awake()
    {
        // Registration reads only persistent listeners set in the inspector, so listeners added at
        // runtime are not tracked.
        RegisterMultipleConditionEventObject();

        // Listening on its own event lets TimedTriggerFinished mark completion and schedule any
        // repeat reset.
        onTimerFinished.AddListener(TimedTriggerFinished);
    }

    protected virtual void OnDestroy() => ResetData();
    protected virtual void OnDisable() => ResetData();


    /// <summary>
    /// Runs on both disable and destroy. It clears every state flag and the repeat count and
    /// unsubscribes each tracked pawn.
    /// </summary>
    protected virtual void ResetData()
    {
        hasEntered = false;
        hasExited = false;

        _hadEntered = false;
        _hadExited = false;

        _timedTriggerFinished = false;
        _timedTriggerRepeatedAmount = 0;

        // Keys are copied to an array because RemovePresentPawn removes entries from the
        // dictionary inside this loop.
        foreach (var pawn in PawnsPresent.Keys.ToArray())
            if (PawnsPresent.TryGetValue(pawn, out var pawnCallbacks))
                RemovePresentPawn(pawn, pawnCallbacks);

        PawnsPresent.Clear();
    }

    //-------------------------------------------------------------------------
    // Main
    //-------------------------------------------------------------------------

    public virtual void OnTriggerEnter(Collider other)
    {
        // Routing: with pawnsOnly, a Pawn found in the parents wins, then a listed collider.
        // Without pawnsOnly, a listed collider is used when the list is on, else any collider
        // along with its Pawn if one exists. For example, with pawnsOnly and the list on, a listed
        // crate collider with no Pawn enters with a null pawn.
        if (CantBeTriggered(other))
            return;

        var pawn = other.GetComponentInParent<Pawn>();
        if (pawnsOnly)
        {
            // 1. Is a pawn
            if (pawn)
            {
                OnEnter(other, pawn);
                return;
            }

            // 2. Is a collider tied to a pawn
            if (CompatibleCollidersOnly && compatibleColliders.Contains(other))
            {
                OnEnter(other);
                return;
            }
        }
        else if (CompatibleCollidersOnly) // 3. Generic collider trigger
        {
            if (compatibleColliders.Contains(other))
                OnEnter(other);
        }
        else // 4. Generic trigger
        {
            OnEnter(other, pawn);
        }
    }

    public virtual void OnTriggerExit(Collider other)
    {
        if (CantBeTriggered(other))
            return;

        // Mirrors OnTriggerEnter's routing, so an exit takes the same path as its matching enter.
        var pawn = other.GetComponentInParent<Pawn>();
        if (pawnsOnly)
        {
            // 1. Is a pawn
            if (pawn)
            {
                OnExit(other, pawn);
                return;
            }

            // 2. Is a collider tied to a pawn
            if (CompatibleCollidersOnly && compatibleColliders.Contains(other))
            {
                OnExit(other);
                return;
            }
        }
        else if (CompatibleCollidersOnly) // 3. Generic collider trigger
        {
            if (compatibleColliders.Contains(other))
                OnExit(other);
        }
        else // 4. Generic trigger
        {
            OnExit(other, pawn);
        }
    }

    protected virtual void OnEnter(Collider other, Pawn pawn = null)
    {
        // Billboard-layer colliders get past CantBeTriggered but are dropped here.
        if (GameObjectExt.LayerMaskContainsLayer(AssetManager.I.Assets.Layers.billboard, other.gameObject.layer))
            return;

        // Only one enter stands at a time: a second pawn arriving while hasEntered is set is
        // neither counted nor tracked.
        if (hasEntered || (enterOnlyOnce && _hadEntered))
            return;

        if (pawn)
        {
            // An incompatible pawn, or one already tracked, stops the enter before any state
            // changes.
            if (!PawnCompatable(pawn) || PawnsPresent.ContainsKey(pawn))
                return;

            AddPresentPawn(pawn);
        }

        // State flips before the optional delay, so a pending delayed enter already blocks repeats
        // and allows an exit.
        hasEntered = _hadEntered = true;
        hasExited = false;

        // Enter onto activated
        if (onEnterDelay.Enabled)
            EnterWithDelay(pawn);
        else
            Enter(pawn);
    }

    protected virtual void OnExit(Collider other, Pawn pawn = null)
    {
        if (GameObjectExt.LayerMaskContainsLayer(AssetManager.I.Assets.Layers.billboard, other.gameObject.layer))
            return;

        // An exit needs the opposite state; hasExited blocks a second exit until another enter
        // clears it.
        if (hasExited || (exitOnlyOnce && _hadExited))
            return;

        if (pawn)
        {
            // A dead pawn may still exit after mustBeAlive makes it incompatible; a pawn missing
            // from PawnsPresent is ignored.
            if ((!PawnCompatable(pawn) && pawn.State.Alive) || !PawnsPresent.TryGetValue(pawn, out var pawnCallbacks))
                return;

            RemovePresentPawn(pawn, pawnCallbacks);
        }

        hasExited = _hadExited = true;
        hasEntered = false;

        // Exit onto activated
        if (onExitDelay.Enabled)
            ExitWithDelay(pawn);
        else
            Exit(pawn);
    }

    protected virtual void Enter(Pawn pawn)
    {
        // The timer starts before the sound and listeners, so a throwing listener does not keep it
        // from running.
        StartTimer();

        EnterSound();
        // Listener exceptions are logged with the level and object names instead of propagating
        // into the physics callback or coroutine.
        try
        {
            OnEnterEvent.Invoke();
        }
        catch (Exception e)
        {
            Debug.LogError($"GenericTrigger's OnEnter event is broken ({LevelManager.I.CurrentLevel.gameObject.name} - {gameObject.name}). Exception: {e}", gameObject);
        }
    }

    protected virtual void Exit(Pawn pawn)
    {
        // The timer stops before the sound and listeners, for the same reason that Enter starts it
        // first.
        StopTimer();

        ExitSound();
        try
        {
            OnExitEvent.Invoke();
        }
        catch (Exception e)
        {
            Debug.LogError($"GenericTrigger's OnExit event is broken ({LevelManager.I.CurrentLevel.gameObject.name} - {gameObject.name}). Exception: {e}", gameObject);
        }
    }

    /// <summary>
    /// Gives each MultipleConditionEvent reached through a persistent enter or exit listener a
    /// ConditionExecutedCheck for this trigger; a target listed twice is registered twice.
    /// </summary>
    public void RegisterMultipleConditionEventObject()
    {
        for (var i = 0; i < onEnter.GetPersistentEventCount(); i++)
        {
            if (onEnter.GetPersistentTarget(i) is MultipleConditionEvent event_)
                event_.AddTrackedEvent(new ConditionExecutedCheck(this));
        }

        for (var i = 0; i < onExit.GetPersistentEventCount(); i++)
        {
            if (onExit.GetPersistentTarget(i) is MultipleConditionEvent event_)
                event_.AddTrackedEvent(new ConditionExecutedCheck(this));
        }
    }

    /// <summary>
    /// Same scan as RegisterMultipleConditionEventObject, but it collects the targets, and
    /// duplicates stay in the list.
    /// </summary>
    public List<MultipleConditionEvent> GetMultipleConditionEvents()
    {
        var events = new List<MultipleConditionEvent>();
        for (var i = 0; i < onEnter.GetPersistentEventCount(); i++)
        {
            if (onEnter.GetPersistentTarget(i) is MultipleConditionEvent event_)
                events.Add(event_);
        }

        for (var i = 0; i < onExit.GetPersistentEventCount(); i++)
        {
            if (onExit.GetPersistentTarget(i) is MultipleConditionEvent event_)
                events.Add(event_);
        }

        return events;
    }

    /// <summary>
    /// HasFlag lets compatiblePawns combine types, so a mask of two types accepts a pawn of either.
    /// </summary>
    protected bool PawnCompatable(Pawn pawn)
    {
        if (compatiblePawns != PawnType.None && !compatiblePawns.HasFlag(pawn.Data.Type))
            return false;

        if (mustBeAlive && !pawn.State.Alive)
            return false;

        return true;
    }

    /// <summary>
    /// The coroutine handle is not kept, so an exit during the wait does not cancel the pending
    /// Enter.
    /// </summary>
    protected void EnterWithDelay(Pawn pawn)
    {
        IEnumerator Sequence(Pawn pawn)
        {
            // Wait
            if (onEnterDelay.Value > 0)
                yield return new WaitForSeconds(onEnterDelay.Value);

            // Enter
            Enter(pawn);
        }

        StartCoroutine(Sequence(pawn));
    }

    protected void ExitWithDelay(Pawn pawn)
    {
        IEnumerator Sequence(Pawn pawn)
        {
            // Wait
            if (onExitDelay.Value > 0)
                yield return new WaitForSeconds(onExitDelay.Value);

            // Exit
            Exit(pawn);
        }

        StartCoroutine(Sequence(pawn));
    }

    /// <summary>
    /// Each death, despawn and destroy callback calls OnExit with the pawn's own collider, so these
    /// count as exits and also remove the subscriptions.
    /// </summary>
    protected void AddPresentPawn(Pawn pawn)
    {
        void HandleDeath(AttackType _) => OnExit(pawn.Collider, pawn);
        void HandleDespawn() => OnExit(pawn.Collider, pawn);
        void HandleDestroying() => OnExit(pawn.Collider, pawn);

        // Add reference with callbacks for unsub
        PawnsPresent.Add(pawn, new Pawns.PawnCallbacks(
            new UnityAction<AttackType>(HandleDeath),
            new UnityAction(HandleDespawn),
            new Action(HandleDestroying)
        ));

        // Store for sub/unsub
        pawn.OnDeathEvent.AddListener(new UnityAction<AttackType>(HandleDeath));
        pawn.OnDespawn.AddListener(new UnityAction(HandleDespawn));
        pawn.OnDestroying += new Action(HandleDestroying);
    }


    /// <summary>
    /// Removes the map entry, then unsubscribes with the stored delegates that wrap the same local
    /// functions AddPresentPawn subscribed.
    /// </summary>
    protected void RemovePresentPawn(Pawn pawn, Pawns.PawnCallbacks callbacks)
    {
        PawnsPresent.Remove(pawn);
        pawn.OnDeathEvent.RemoveListener(callbacks.OnDeath);
        pawn.OnDespawn.RemoveListener(callbacks.OnDespawn);
        pawn.OnDestroying -= callbacks.OnDestroy;
    }

    /// <summary>
    /// Returns true to block trigger colliders when allowTriggers is off and anything on the
    /// pawnSkin layer. The billboard layer returns false here and is filtered later in OnEnter and
    /// OnExit.
    /// </summary>
    private bool CantBeTriggered(Collider other)
    {
        if (GameObjectExt.LayerMaskContainsLayer(AssetManager.I.Assets.Layers.billboard, other.gameObject.layer))
            return false;

        return (other.isTrigger && !allowTriggers)
            || GameObjectExt.LayerMaskContainsLayer(AssetManager.I.Assets.Layers.pawnSkin, other.gameObject.layer);
    }

    private void StartTimer()
    {
        // Starts a run while the plain timer is still armed or a repeat remains.
        if (!IsTimerEnabled() && !CanRepeatTimer())
            return;

        CoroutineExt.Start(ref _timerCoroutine, this, HandleTimer());
    }

    private bool IsTimerEnabled()
    {
        return useTimer && !_timedTriggerFinished;
    }

    private bool CanRepeatTimer()
    {
        // Example: with a limit of 1, the first finish moves the count from 0 to 1 and schedules a
        // reset. At the second finish, 1 < 1 fails and the timer stays finished.
        return repeatableTimer && _timedTriggerRepeatedAmount < amountOfTimesCanBeRepeated;
    }

    private IEnumerator HandleTimer()
    {
        yield return new WaitForSeconds(requiredTimeToSpendInTrigger);
        onTimerFinished.Invoke();
    }

    private void StopTimer()
    {
        // Does nothing when useTimer is off or the timer has already finished.
        if (!IsTimerEnabled())
            return;

        CoroutineExt.Stop(ref _timerCoroutine, this);
    }

    private void TimedTriggerFinished()
    {
        _timedTriggerFinished = true;

        if (CanRepeatTimer())
        {
            _timedTriggerRepeatedAmount++;
            CoroutineExt.Start(ref _resetTimerCoroutine, this, ResetTimer());
        }
    }

    /// <summary>
    /// After the wait, it re-arms the timer and fires onRepeatableTimerReset; the next run starts
    /// only on a later Enter.
    /// </summary>
    private IEnumerator ResetTimer()
    {
        yield return new WaitForSeconds(timerResetsAfterExit);
        _timedTriggerFinished = false;
        onRepeatableTimerReset.Invoke();
    }

    protected void EnterSound()
    {
        // A Custom sound with no holder only logs an error, and a Custom sound with a holder plays
        // through it. Any other type goes to SoundManager with this object.
        if (soundType == TriggerSoundType.Custom && soundHolder == null)
        {
            Debug.LogError("SoundHolder Missing. Please, set soundType to None or complete setup");
            return;
        }

        if (soundType == TriggerSoundType.Custom && soundHolder != null)
        {
            soundHolder.PlayOnEnter();

            return;
        }

        SoundManager.I.TriggerSound(soundType, gameObject);
    }

    protected void ExitSound()
    {
        // Same three-way choice as EnterSound, using the holder's exit sound.
        if (soundType == TriggerSoundType.Custom && soundHolder == null)
        {
            Debug.LogError("SoundHolder Missing. Please, set soundType to None or complete setup");
            return;
        }

        if (soundType == TriggerSoundType.Custom && soundHolder != null)
        {
            soundHolder.PlayOnExit();

            return;
        }

        SoundManager.I.TriggerSound(soundType, gameObject);
    }
}
