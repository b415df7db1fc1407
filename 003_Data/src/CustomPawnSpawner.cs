/*
 * Keeps at most one pooled pawn in the level for this spawner, built from PawnData. It ties that
 * pawn to a locked or unlocked state and a death count, both saved per element index. Initialize
 * restores that saved state, watches the parent Construction components, and may hold spawning
 * back until the start sequence ends. After that, OnUpdate calls SpawnPawn each frame once
 * SpawnAvailable passes every gate. While locked, a spawned pawn has its colliders off and NPCs
 * get a LockedBehaviour; Unlock reverses this and may start a patrol. Death or an outside despawn
 * clears _spawned and sets the next spawn time.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Cinemachine;
using AbilityRepository = Data.Repositories.AbilityRepository;
using Pawns;
using Pawns.Behaviours;
using Rennotra.ProcessManagement;
using Shapes;
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.Events;

public class CustomPawnSpawner : LevelElement, ISetup, IExecutableElement, IUpdate, ISavableElement, IMultipleConditionEventObject
{
    /// <summary>
    /// Key into the current level's save data for this spawner's unlock flag and death count, so it
    /// must be unique per spawner in a level.
    /// </summary>
    [SerializeField] private int elementIndex;
    [Space]
    [SerializeField] private PawnData pawnData;
    /// <summary>
    /// Rolled for the first spawn once constructions are complete, and again when the start
    /// sequence ends. A positive minimum keeps the spawner unavailable until
    /// StartGameSequenceFinished fires.
    /// </summary>
    [SerializeField] private RangeF spawnDelay;
    [SerializeField] private Transform[] spawnPoints;
    /// <summary>
    /// Compared against sqrMagnitude, so this is a squared distance: the default 100 lets a player
    /// within 10 units trigger the spawn.
    /// </summary>
    [SerializeField] private Optional<float> activationRange = new Optional<float>(100);
    [SerializeField] private PawnProtectSettings protection;
    [SerializeField] private GroundTile groundTile;
    [SerializeField] private List<AbilityRepository.AbilityRecordEvents> abilityEvents = new List<AbilityRepository.AbilityRecordEvents>();
    
    [Space]
    [Header("Respawning")]
    [SerializeField] private bool respawn = true;
    
    [Header("Toggle Distance")]
    [SerializeField] private Optional<float> toggleDistanceSqr = new Optional<float>(300, false);
    
    [Space]
    [Header("Boss")]
    [SerializeField] private bool bossSpawner;
    /// <summary>
    /// Rolled after every death, whether or not bossSpawner is set.
    /// </summary>
    [SerializeField] private RangeF respawnDelay;
    /// <summary>
    /// Used only while locked; spawn points fall back from here to spawnPoints, then to this
    /// transform.
    /// </summary>
    [SerializeField] private Transform[] lockedSpawnPoints;
    
    [Header("Locked state")]
    [SerializeField] private bool lockedInitially = true;

    [Header("Destination")]
    [SerializeField] private PatrolType patrolBehaviourType;
    [SerializeField] private float patrolPathPointWaitTime;
    [SerializeField] private Transform[] destinationPath;
    
    /// <summary>
    /// Fires only from the unlock sequence after its own delay. Unlike onUnlocked, it is not
    /// replayed from saved state in Initialize.
    /// </summary>
    [Header("Events")] [SerializeField] private UnityEventDelayed onUnlock;
    [SerializeField] private UnityEvent onUnlocked;
    [SerializeField] private UnityEvent onSpawn;
    [SerializeField] private UnityEvent onDestinationReached;
    [SerializeField] private UnityEvent onDeath;
    /// <summary>
    /// Also replayed in Initialize when the save holds at least one death, while onDeath fires only
    /// on an actual death.
    /// </summary>
    [SerializeField] private UnityEvent onDied;
    [SerializeField] private UnityEvent onResetToInitialState;
    [SerializeField] private HealthEvent[] healthEvents;

    /// <summary>
    /// Starts empty so the loop in OnDestroy has nothing to unhook when Initialize returned early.
    /// </summary>
    private Construction[] _constructions = new Construction[]{};
    private Pawn _pawn;
    private Pawn _pawnPrefab;
    private int _deaths;
    /// <summary>
    /// Absolute Time.time value; SpawnAvailable allows a spawn only once the clock reaches it.
    /// </summary>
    private float _spawnAvailableTime;
    private bool _spawned;
    private bool _unlocked;
    private bool _respawning;
    /// <summary>
    /// Set while spawning waits for the start sequence to finish.
    /// </summary>
    private bool _unavailable;
    /// <summary>
    /// True only when every Construction found in the parents reports Completed, or when there are
    /// none.
    /// </summary>
    private bool _constructionsCompleted;

    public int ElementIndex => elementIndex;
    
    public PatrolType PatrolBehaviourType => patrolBehaviourType;
    public float PatrolPathPointWaitTime => patrolPathPointWaitTime;
    public Transform[] DestinationPath => destinationPath;
    public UnityEvent OnDestinationReached => onDestinationReached;

    /// <summary>
    /// Unhooks from constructions and the start-sequence event, then gives the current pawn back to
    /// the pool.
    /// </summary>
    private void OnDestroy()
    {
        foreach (Construction construction in _constructions)
        {
            construction.OnCompleted.RemoveListener(CheckConstructions);
        }
        
        PoolManager.Return(_pawnPrefab, _pawn);
        EventManager.Events.StartGameSequenceFinished.RemoveListener(SetAvailability);
    }

    public void SetElementIndex(int index)
    {
        elementIndex = index;
    }
    
    public override void Initialize(Level level, Action onInitialized = null)
    {
        Level = level;

        // Runs before the pawnData check, so condition events are registered even for a spawner
        // that disables itself.
        RegisterMultipleConditionEventObject();

        if (!pawnData)
        {
            gameObject.SetActive(false);
            return;
        }
        
        // Includes inactive objects and this object itself; any incomplete one blocks spawning.
        _constructions = GetComponentsInParent<Construction>(true);

        foreach (Construction construction in _constructions)
        {
            construction.OnCompleted.AddListener(CheckConstructions);
        }
        
        // Evaluates once now; with no constructions this marks them complete and rolls the first
        // spawnDelay.
        CheckConstructions();
        
        LevelSave.SpawnerSaveData spawnerData = SaveManager.I.CurrentLevel.GetSpawnerSaveData(elementIndex);
        // Unlocked if the save says so or if the spawner never starts locked.
        _unlocked = spawnerData.Unlocked || !lockedInitially;
        _deaths = spawnerData.Deaths;

        // Replays onUnlocked so the scene matches a saved unlock. A throwing listener is only
        // logged and does not stop initialization.
        if (_unlocked)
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

        if (_deaths > 0)
        {
            try
            {
                onDied.Invoke();
            }
            catch (Exception e)
            {
                Debug.LogError($"CustomPawnSpawner's OnDied event is broken ({Level.gameObject.name} - {gameObject.name}). Exception: {e}", gameObject);
            }
        }

        // Example: spawnDelay 2–5 blocks spawning until the start sequence finishes, then
        // SetAvailability rolls a fresh 2–5 second delay from that moment.
        if (spawnDelay.min > 0)
        {
            _unavailable = true;
            EventManager.Events.StartGameSequenceFinished.AddListener(SetAvailability);
        }
        
        if (protection.Enabled)
        {
            protection.Controller.SetupProtectorObjects();
        }
        
        base.Initialize(level, onInitialized);
    }

    /// <summary>
    /// Removes OnPawnDespawn first, so this despawn neither clears _spawned nor schedules a
    /// respawn. _spawned stays true, and OnUpdate does not spawn again until Respawn is called or a
    /// death clears it.
    /// </summary>
    public void Despawn()
    {
        if (!_pawn)
        {
            Debug.LogWarning("Trying to despawn pawn, but custom pawn spawner: " + name + " hasn't spawned a pawn");
            return;
        }

        _pawn.OnDespawn.RemoveListener(OnPawnDespawn);
        _pawn.Despawn();
    }

    /// <summary>
    /// Clears _spawned with a zero cooldown, so the next OnUpdate spawns as soon as the other gates
    /// pass.
    /// </summary>
    public void Respawn()
    {
        _spawned = false;
        SetAvailabilityCooldown(0f);
    }
    
    /// <summary>
    /// Does nothing unless a pawn was spawned. Otherwise it reapplies the health events, refills
    /// health and fires onResetToInitialState.
    /// </summary>
    public void ResetToInitialState()
    {
        if (!_spawned)
        {
            return;
        }
        
        ResetHealthEvents();
        _pawn.Health.SetFullHealth();
        
        onResetToInitialState.Invoke();
    }
    
    public void Setup()
    {
    }

    private void SetAvailability()
    {
        _unavailable = false;
        SetAvailabilityCooldown(spawnDelay.GetRandom());
    }
    
    /// <summary>
    /// _spawned is set before the asynchronous prefab request, so repeated OnUpdate calls during
    /// loading do not start a second spawn.
    /// </summary>
    public void SpawnPawn(Action onPawnInitialized = null)
    {
        if (_spawned)
        {
            return;
        }
        
        _spawned = true;
        
        pawnData.GetPawnPrefab(prefab =>
        {
            _pawnPrefab = prefab;
            _pawn = PoolManager.Spawn(prefab);
            // Captured so the death handler returns exactly this instance to the pool. It clears
            // _pawn only if no newer pawn has replaced it.
            Pawn spawnedPawn = _pawn;
            
            _pawn.CustomSpawner = this;
            ResetHealthEvents();
            
            _pawn.OnDeathEvent.AddListener(attackType =>
            {
                OnDeath();

                PoolManager.Return(prefab, spawnedPawn);
                if (_pawn == spawnedPawn)
                {
                    _pawn = null;
                }
            });
            _pawn.OnDespawn.AddListener(OnPawnDespawn);

            // Parented to the level, not to the spawner.
            _pawn.transform.SetParent(Level.transform);
            
            ResetToSpawnPosition();
            
            _pawn.SetData(pawnData);
            
            if (toggleDistanceSqr.Enabled && _pawn is NPC npc)
            {
                npc.SetToggleDistance(toggleDistanceSqr.Value);
            }
            
            _pawn.Initialize(Level, () =>
            {
                // A locked pawn starts with its main and attackable colliders off, and an NPC gets
                // a LockedBehaviour. Unlock later turns the colliders back on.
                if (!_unlocked)
                {
                    _pawn.Collider.enabled = false;
                    
                    if (_pawn.SkinSet)
                    {
                        _pawn.Skin.ToggleAttackableColliders(false);
                    }
                    
                    if (_pawn is NPC locNpc)
                    {
                        locNpc.SetBehaviour(new LockedBehaviour(), false);
                    }
                }
                _pawn.Combat.AddAbilityEvents(abilityEvents);
                
                try
                {
                    onSpawn.Invoke();
                }
                catch (Exception e)
                {
                    Debug.LogError($"CustomPawnSpawner's OnSpawn event is broken ({Level.gameObject.name} - {gameObject.name}). Exception: {e}", gameObject);
                }
                
                // Unlock passes its sequence in here, so the sequence runs only after the pawn has
                // finished initializing.
                onPawnInitialized?.Invoke();
            });
            
            if (!protection.Enabled)
            {
                return;
            }
            
            // Registers the pawn with the protection controller by role. Any other ProtectType
            // throws inside this prefab callback.
            switch (protection.Type) 
            {
                case ProtectType.Protector:
                    protection.Controller.AddProtector(_pawn);
                    return; 
                case ProtectType.Protectee: 
                    protection.Controller.AddProtectee(_pawn); 
                    return;
            }
            
            throw new ArgumentOutOfRangeException(); 
        });
    }

    /// <summary>
    /// Does nothing on an inactive object. The coroutine also dies if the object is deactivated
    /// before the delay ends, so no unlock happens.
    /// </summary>
    public void UnlockAfterDelay(float delay)
    {
        if (gameObject.activeInHierarchy)
        {
            StartCoroutine(UnlockDelayed());
            
            IEnumerator UnlockDelayed()
            {
                yield return new WaitForSeconds(delay);
                Unlock();
            }
        }
    }
    
    [CalledByEvent]
    public void Unlock()
    {
        if (_unlocked)
        {
            return;
        }
        
        _unlocked = true;
        SaveManager.I.CurrentLevel.UnlockSpawner(elementIndex);
        
        if (_spawned)
        {
            if (gameObject.activeInHierarchy)
            {
                StartCoroutine(UnlockSequence());
            }
        }
        else
        {
            SpawnPawn(FinishUnlock);    
        }
        
        IEnumerator UnlockSequence()
        {
            // Waits the optional delay, fires onUnlock then onUnlocked, and logs any listener
            // exception instead of stopping the sequence.
            if (onUnlock != null)
            {
                if (onUnlock.eventDelay > 0)
                {
                    yield return new WaitForSeconds(onUnlock.eventDelay);
                }

                try
                {
                    onUnlock.action.Invoke();
                }
                catch (Exception e)
                {
                    Debug.LogError($"CustomPawnSpawner's OnUnlock event is broken ({Level.gameObject.name} - {gameObject.name}). Exception: {e}", gameObject);
                }
            }
            
            try
            {
                onUnlocked.Invoke();
            }
            catch (Exception e)
            {
                Debug.LogError($"CustomPawnSpawner's OnUnlocked event is broken ({Level.gameObject.name} - {gameObject.name}). Exception: {e}", gameObject);
            }

            // Checked again because the pawn may have died or despawned during the delay.
            if (_pawn)
            {
                _pawn.Collider.enabled = true;
                
                if (_pawn.SkinSet)
                {
                    _pawn.Skin.ToggleAttackableColliders(true);
                }
                
                // A patrol starts only for NPCs with a non-empty destination path; its callback
                // fires onDestinationReached.
                if (_pawn is NPC npc && !destinationPath.IsNullOrEmpty())
                {
                    npc.SetBehaviour(new PatrolBehaviour(destinationPath, patrolBehaviourType, patrolPathPointWaitTime, 
                    () =>
                    {
                        try
                        {
                            onDestinationReached.Invoke();
                        }
                        catch (Exception e)
                        {
                            Debug.LogError($"CustomPawnSpawner's OnDestinationReached event is broken ({Level.gameObject.name} - {gameObject.name}). Exception: {e}", gameObject);
                        }
                    }), false);
                }
            }
        }
        
        void FinishUnlock()
        {
            if (gameObject.activeInHierarchy)
            {
                StartCoroutine(UnlockSequence());
            }
        }
    }

    public void Kill()
    {
        if (!_pawn)
        {
            return;
        }
        
        _pawn.Kill(AttackType.None);
    }

    /// <summary>
    /// Ignores both parameters and just polls the spawn gates each frame.
    /// </summary>
    public void OnUpdate(float deltaTime, bool force)
    {
        if (SpawnAvailable())
        {
            SpawnPawn();
        }
    }

    /// <summary>
    /// Example: at Time.time 12 a cooldown of 3 allows spawning from time 15 on.
    /// </summary>
    public void SetAvailabilityCooldown(float cooldown)
    {
        _spawnAvailableTime = Time.time + cooldown;
    }

    private void OnDeath()
    {
        // Guards against counting one pawn's death twice.
        if (!_spawned)
        {
            return;
        }
        
        _spawned = false;
        _deaths++;
        // The death is counted in memory and in the save, so a spawner with respawn off stays
        // empty after a reload.
        SaveManager.I.CurrentLevel.IncreaseSpawnerDeaths(elementIndex);
        SetAvailabilityCooldown(respawnDelay.GetRandom());
        
        try
        {
            onDeath.Invoke();
        }
        catch (Exception e)
        {
            Debug.LogError($"CustomPawnSpawner's OnDeath event is broken ({Level.gameObject.name} - {gameObject.name}). Exception: {e}", gameObject);
        }
        
        try
        {
            onDied.Invoke();
        }
        catch (Exception e)
        {
            Debug.LogError($"CustomPawnSpawner's OnDied event is broken ({Level.gameObject.name} - {gameObject.name}). Exception: {e}", gameObject);
        }
    }

    /// <summary>
    /// Reached only when the pawn despawns through some path other than Despawn. It schedules an
    /// immediate respawn and gives the pawn back to the pool.
    /// </summary>
    private void OnPawnDespawn()
    {
        if (_spawned)
        {
            _spawned = false;
            SetAvailabilityCooldown(0f);
        }

        PoolManager.Return(_pawnPrefab, _pawn);
        _pawn = null;
    }

    /// <summary>
    /// Checks run from cheap flags to the player distance scan, and the time check comes last. With
    /// respawn off, one death blocks spawning for good.
    /// </summary>
    private bool SpawnAvailable()
    {
        if (!gameObject.activeInHierarchy)
        {
            return false;
        }
        
        if (!_constructionsCompleted)
        {
            return false;
        }
        
        if (_unavailable)
        {
            return false;
        }
        
        if (!respawn && _deaths > 0)
        {
            return false;
        }
        
        if (_spawned)
        {
            return false;
        }

        if (groundTile && !groundTile.Built)
        {
            return false;
        }

        if (activationRange.Enabled)
        {
            bool playerInRange = false;
            // Any single player in range is enough. An empty player list blocks spawning whenever
            // the range is enabled.
            foreach (Player player in Level.Players)
            {
                if ((player.transform.position - transform.position).sqrMagnitude <= activationRange.Value)
                {
                    playerInRange = true;
                    break;
                }
            }

            if (!playerInRange)
            {
                return false;
            }
        }
        
        return Time.time >= _spawnAvailableTime;
    }

    private Transform GetSpawnPoint()
    {
        // The random pick only considers non-null entries of the array.
        if (!_unlocked && !lockedSpawnPoints.WithoutNulls().IsNullOrEmpty())
        {
            return lockedSpawnPoints.WithoutNulls().GetRandomElement();
        }
        
        if (!spawnPoints.WithoutNulls().IsNullOrEmpty())
        {
            return spawnPoints.WithoutNulls().GetRandomElement();
        }
        
        return transform;
    }
    
    /// <summary>
    /// Runs once at initialization and again whenever a construction completes. Each time all are
    /// complete, the spawn delay is rolled again.
    /// </summary>
    private void CheckConstructions()
    {
        foreach (Construction construction in _constructions)
        {
            if (!construction.Completed)
            {
                _constructionsCompleted = false;
                return;
            }  
        }

        _constructionsCompleted = true;
        SetAvailabilityCooldown(spawnDelay.GetRandom());
    }
    
    private void ResetToSpawnPosition()
    {
        var spawnPoint = GetSpawnPoint();
        _pawn.transform.SetPositionAndRotation(spawnPoint.position, spawnPoint.rotation);
    }

    private void ResetHealthEvents()
    {
        // With no health events configured, the pawn's own list is left as it is.
        if (healthEvents.Length > 0)
        {
            _pawn.Health.HealthEvens = healthEvents.ToList(healthEvents.Length);
        }
    }

    /// <summary>
    /// Gives each MultipleConditionEvent set as a persistent target of these events a
    /// ConditionExecutedCheck for this spawner. onResetToInitialState is not included.
    /// </summary>
    public void RegisterMultipleConditionEventObject()
    {
        RegisterMultipleConditionEvents(onUnlock.action);
        RegisterMultipleConditionEvents(onUnlocked);
        RegisterMultipleConditionEvents(onSpawn);
        RegisterMultipleConditionEvents(onDestinationReached);
        RegisterMultipleConditionEvents(onDeath);
        RegisterMultipleConditionEvents(onDied);
        healthEvents.ForEach(healthEvent => RegisterMultipleConditionEvents(healthEvent.OnHealthChanged));
    }

    public List<MultipleConditionEvent> GetMultipleConditionEvents()
    {
        // Collects the same targets that RegisterMultipleConditionEventObject registers. A
        // condition event used by several events is added once for each use.
        List<MultipleConditionEvent> usages = new List<MultipleConditionEvent>();
        AddMultipleConditionEventUsages(onUnlock.action, ref usages);
        AddMultipleConditionEventUsages(onUnlocked, ref usages);
        AddMultipleConditionEventUsages(onSpawn, ref usages);
        AddMultipleConditionEventUsages(onDestinationReached, ref usages);
        AddMultipleConditionEventUsages(onDeath, ref usages);
        AddMultipleConditionEventUsages(onDied, ref usages);
        healthEvents.ForEach(healthEvent => AddMultipleConditionEventUsages(healthEvent.OnHealthChanged, ref usages));
        
        return usages;
    }
    
    private void RegisterMultipleConditionEvents(UnityEvent unityEvent)
    {
        for (int i = 0; i < unityEvent.GetPersistentEventCount(); i++)
        {
            if (unityEvent.GetPersistentTarget(i) is MultipleConditionEvent conditionEvent)
            {
                conditionEvent.AddTrackedEvent(new ConditionExecutedCheck(this));
            }
        }
    }
    
    private void AddMultipleConditionEventUsages(UnityEvent unityEvent, ref List<MultipleConditionEvent> usages)
    {
        for (int i = 0; i < unityEvent.GetPersistentEventCount(); i++)
        {
            if (unityEvent.GetPersistentTarget(i) is MultipleConditionEvent conditionEvent)
            {
                usages.Add(conditionEvent);
            }
        }
    }

    /// <summary>
    /// Kills the current pawn when the spawner is disabled, except while the game is restarting or
    /// quitting.
    /// </summary>
    public override void OnDisable()
    {
        base.OnDisable();
        
        if(GameManager.Restarting || GameManager.QuittingApplication)
        {
            return;
        }
        
        Kill();
    }
}

/// <summary>
/// Pairs a health fraction, limited to 0–1 in the inspector, with an event. Spawned pawns get a
/// fresh list of these.
/// </summary>
[Serializable]
public class HealthEvent
{
    public float HealthPercent => healthPercent;
    public UnityEvent OnHealthChanged => onHealthChanged;
    
    [Range(0f, 1f)]
    [SerializeField] private float healthPercent = 1;
    [SerializeField] private UnityEvent onHealthChanged;
}
