/*
 * Spawns pawns in waves near a level position once its spawn conditions hold. The serialized
 * WaveData array serves as templates. SetWave keeps previous, current and next runtime copies made
 * with the copy constructor, which shares references to arrays and events. Each OnUpdate spawns at
 * most one pawn from the current copy, and only when SpawnAvailable passes: the object is active,
 * every parent Construction is completed, the ground tile is built, a player is in range, the
 * previous wave is completed and the cooldown has elapsed. WaveData.SpawnPawn advances waves and
 * sets cooldowns. Pawn deaths complete waves and raise the all-waves events, while a despawn that
 * empties a wave restarts the spawner at wave 0.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Pawns;
using Rennotra.ProcessManagement;
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.Events;
using Random = UnityEngine.Random;

public class PawnSpawner : LevelElement, IUpdate, IExecutableElement, IMultipleConditionEventObject
{
    #region INSPECTOR PROPERTIES

    [SerializeField, Tooltip("Start first wave again after last one has finished"), Space]
    private bool looping = true;

    [SerializeField]
    private float activationRange = 100f;

    [SerializeField]
    private GroundTile groundTile;

    [Space]
    [SerializeField]
    private bool sharkEnabled;

    [SerializeField]
    private bool instantShark;

    /// <summary>
    /// Passed to each spawned pawn's movement together with the two shark flags.
    /// </summary>
    [SerializeField]
    private float sharkActivationDelay = 4f;

    [Space]
    [SerializeField]
    private WaveData[] waves;
    
    [Space]
    [SerializeField]
    private UnityEvent onAllWavesComplete;

    [SerializeField]
    private UnityEvent onAllWavesCompleted;

    [SerializeField]
    private UnityEvent onResetToInitialState;

    #endregion


    #region PRIVATE PROPERTIES

    /// <summary>
    /// Absolute Time.time value after which spawning is allowed.
    /// </summary>
    private float spawnAvailableTime;
    private bool constructionsCompleted;

    /// <summary>
    /// Copied from the level data at Initialize and used to filter both whole waves and individual
    /// pawn entries.
    /// </summary>
    public Gang[] DisabledGangs { get; private set; } = new Gang[0];
    private Construction[] constructions = new Construction[0];

    private WaveData nextWaveData;

    private WaveData currentWaveData;
    /// <summary>
    /// The current wave is held back until this copy reports Completed.
    /// </summary>
    private WaveData previousWaveData;

    public bool Completed { get; private set; }
    public int CurrentWave { get; private set; }
    public WaveData[] Waves => waves;

    private Transform _transform;
    private GameObject _gameObject;

    #endregion


    public override void OnEnable()
    {
        // Before Initialize there is nothing to resume; after it, re-enabling restarts the delay
        // using the next wave's delay range.
        if (!Initialized)
            return;

        if ( nextWaveData != null )
            SetAvailabilityCooldown(nextWaveData.Delay.GetRandom());

        Level.AddLevelElement(this);
    }

    public override void OnDisable()
    {
        base.OnDisable();

        //Applicable on level restart
        if (GameManager.Restarting || GameManager.QuittingApplication)
            return;

        //Called in order to reset the PawnSpawner state
        KillAllPawns();
    }

    private void OnDestroy()
    {
        // Unsubscribes the completion listeners that Initialize added to each Construction.
        for (var i = 0; i < constructions.Length; i++)
            constructions[i].OnCompleted.RemoveListener(CheckConstructions);
    }

    /// <summary>
    /// Order matters: constructions are checked before the first wave is built. If the disabled
    /// gangs filter any wave out, the first wave is rebuilt from the filtered array.
    /// </summary>
    public override void Initialize(Level level, Action onInitialized = null)
    {
        Level = level;

        _transform = transform;
        _gameObject = gameObject;

        RegisterMultipleConditionEventObject();

        // ToArray takes a snapshot, so later changes to the level data are not seen.
        DisabledGangs = level.Data.DisabledGangs.ToArray();

        constructions = GetComponentsInParent<Construction>(true);

        for (var i = 0; i < constructions.Length; i++)
            constructions[i].OnCompleted.AddListener(CheckConstructions);

        // Sets the initial state, because constructions may already be complete and would then
        // raise no event.
        CheckConstructions();

        // In non-looping mode, pawn totals are rolled once on the templates and carried into
        // copies by the copy constructor. In looping mode, WaveData.Initialize rerolls them each
        // time a wave starts.
        if (!looping)
            foreach (var wave in waves)
                wave.SetPawnAmount();

        var firstWaveData = nextWaveData = new WaveData(GetWaveData(0));
        SetWave(0);

        // The lambda captures the variable firstWaveData, so the reassignment below changes which
        // delay is used.
        EventManager.Events.StartGameSequenceFinished.AddListener(() =>
            SetAvailabilityCooldown(firstWaveData.Delay.GetRandom()));

        var _waves = new List<WaveData>();

        foreach (WaveData wave in waves)
            if ( wave.IsSuitable(DisabledGangs) )
                _waves.Add(wave);

        // If any wave was removed, the first wave built above may have come from a wave that is no
        // longer in the array.
        var filtered = _waves.Count != waves.Length;
        waves = _waves.ToArray();

        if ( waves.Length != 0 )
        {
            if ( filtered )
            {
                // Cleared so SetWave moves null into previousWaveData instead of the discarded
                // first wave.
                currentWaveData = null;
                firstWaveData = nextWaveData = new WaveData(GetWaveData(0));
                SetWave(0);
            }

            base.Initialize(level, onInitialized);
            return;
        }

        // With every wave filtered out, base.Initialize is skipped and the spawner switches itself
        // off.
        Disable();
    }

    public void OnUpdate(float deltaTime, bool force)
    {
        if (!SpawnAvailable())
            return;
        
        // One pawn per passing update; SpawnPawn sets the next cooldown that throttles the
        // following spawns.
        currentWaveData.SpawnPawn();
    }

    public void Disable()
    {
        // OnDisable kills the live pawns unless a restart or quit is in progress, and clearing
        // Initialized makes later OnEnable calls return early.
        OnDisable();
        gameObject.SetActive(false);
        Initialized = false;
    }

    public void ResetToInitialState()
    {
        KillAllPawns();
        ResetWaves();
        
        onResetToInitialState.Invoke();
    }

    public void ResetSpawnerCurrentWave()
    {
        KillAllPawns();
        // A zero cooldown allows the next spawn on the next passing update.
        SetAvailabilityCooldown(0f);
    }

    public WaveData GetWaveData(int index)
    {
        // Looping wraps the index: with 3 waves, index 4 gives waves[1]. Without looping, an index
        // past the end gives null, which SetWave treats as completion.
        if ( looping )
            return waves[index % waves.Length];

        return index < waves.Length ? waves[index] : null;
    }

    public void SetWave(int index)
    {
        // Shifts the window of runtime copies: previous takes current, current takes next, and a
        // fresh copy of index + 1 becomes next.
        previousWaveData = currentWaveData;
        currentWaveData = nextWaveData;

        if ( currentWaveData == null )
        {
            // CurrentWave is left unchanged, and Completed stops all further spawning in
            // SpawnAvailable.
            Completed = true;
            return;
        }

        CurrentWave = index;

        WaveData nextWavesData = GetWaveData(index + 1);

        nextWaveData = nextWavesData == null ? null : new WaveData(nextWavesData);

        // The current wave keeps the next copy so CompleteWave can read its delay.
        currentWaveData.Initialize(this, nextWaveData, looping);
    }

    public void SetAvailabilityCooldown(float cooldown) => spawnAvailableTime = Time.time + cooldown;

    private void ResetWaves()
    {
        nextWaveData = new WaveData(GetWaveData(0));
        Completed = false;
        SetWave(0);
    }

    private void KillAllPawns()
    {
        // Covers the template entries as well as the three runtime copies.
        foreach (WaveData wave in waves)
            wave.KillActivePawns();
        currentWaveData?.KillActivePawns();
        nextWaveData?.KillActivePawns();
        previousWaveData?.KillActivePawns();
    }

    private void CheckConstructions()
    {
        // True only if every construction is completed, including when there are none.
        for (var i = 0; i < constructions.Length; i++)
        {
            if (!constructions[i].Completed)
            {
                constructionsCompleted = false;
                return;
            }
        }

        constructionsCompleted = true;
    }

    private bool SpawnAvailable()
    {
        if (!_gameObject.activeInHierarchy)
            return false;

        if (!constructionsCompleted)
            return false;

        if (Completed)
            return false;

        if (groundTile && !groundTile.Built)
            return false;

        bool playerInActivationRange = false;

        foreach (Player player in Level.Players)
        {
            if ((player.transform.position - _transform.position).sqrMagnitude <= activationRange)
            {
                playerInActivationRange = true;
                break;
            }
        }

        if (!playerInActivationRange)
            return false;

        // With waitForCurrentWave the previous wave completes only after all its pawns have died;
        // without it, the wave completes as soon as its last pawn spawns.
        if (CurrentWave > 0 && !previousWaveData.Completed)
            return false;

        return Time.time >= spawnAvailableTime;
    }

    #region IMultipleCondition Interface

    public void RegisterMultipleConditionEventObject()
    {
        // Each MultipleConditionEvent target gets a check for this spawner, and a target listed on
        // both events is registered twice.
        for (var i = 0; i < onAllWavesComplete.GetPersistentEventCount(); i++)
            if (onAllWavesComplete.GetPersistentTarget(i) is MultipleConditionEvent mce)
                mce.AddTrackedEvent(new ConditionExecutedCheck(this));

        for (var i = 0; i < onAllWavesCompleted.GetPersistentEventCount(); i++)
            if (onAllWavesCompleted.GetPersistentTarget(i) is MultipleConditionEvent mce)
                mce.AddTrackedEvent(new ConditionExecutedCheck(this));
    }

    public List<MultipleConditionEvent> GetMultipleConditionEvents()
    {
        var mceList = new List<MultipleConditionEvent>();

        // Uses the same scan as registration, so a target on both events appears twice in the
        // list.
        for ( var i = 0; i < onAllWavesComplete.GetPersistentEventCount(); i++ )
            if ( onAllWavesComplete.GetPersistentTarget(i) is MultipleConditionEvent mce )
                mceList.Add(mce);

        for ( var i = 0; i < onAllWavesCompleted.GetPersistentEventCount(); i++ )
            if ( onAllWavesCompleted.GetPersistentTarget(i) is MultipleConditionEvent mce )
                mceList.Add(mce);

        return mceList;
    }

    #endregion

    #region Nested type: WaveData

    [Serializable]
    public class WaveData
    {
        #region INSPECTOR PROPERTIES

        [SerializeField, Tooltip("Wait till current wave is finished"), Space]
        private bool waitForCurrentWave = true;
        [SerializeField, Space]
        private PawnData[] pawnDatas;

        [SerializeField]
        private bool randomizeSpawnPoints = true;
        [SerializeField]
        private Transform[] spawnPoints;

        [SerializeField]
        private PawnProtectSettings protection;

        [SerializeField, Tooltip("Total pawns spawned"), Space]
        private RangeI pawns;
        [SerializeField, Tooltip("Delay before spawning first pawn")]
        private RangeF delay;
        [SerializeField, Tooltip("Cooldown between spawning pawns")]
        private RangeF cooldown;

        [SerializeField, Space]
        private UnityEvent onAllSpawned;

        [SerializeField, Space]
        private UnityEvent onWaveStarted;

        #endregion 


        #region PUBLIC PROPERTIES

        public Transform[] SpawnPoints => spawnPoints;

        /// <summary>
        /// Finished means every pawn has been spawned. Completed means the wave no longer blocks
        /// the next wave; CompleteWave sets it only once.
        /// </summary>
        public bool Finished { get; private set; }
        public bool Completed { get; private set; }

        public bool WaitForCurrentWave => waitForCurrentWave;

        public RangeF Delay => delay;
        public RangeI Pawns => pawns;
        public RangeF Cooldown => cooldown;
        public int PawnsTotal => pawnsTotal;

        public PawnData PawnData => pawnDatas[0];

        #endregion 


        #region PRIVATE PROPERTIES

        private PawnSpawner pawnSpawner;
        private WaveData nextWaveData;

        private readonly List<Pawn> activePawns = new List<Pawn>();

        private bool lastWave;

        /// <summary>
        /// Number of pawns this wave spawns, rolled from pawns with a minimum of 1.
        /// </summary>
        private int pawnsTotal;
        private int pawnsSpawned;
        /// <summary>
        /// Round-robin counter used when spawn points are not randomized.
        /// </summary>
        private int currentSpawnPoint;

        private List<Transform> availableSpawnPoints = new List<Transform>();

        #endregion 


        /// <summary>
        /// Copies only the configuration, so activePawns, spawn counters, Finished and Completed
        /// start fresh. pawnsTotal is copied so that totals rolled once in non-looping mode are
        /// kept. A null source leaves every field at its default.
        /// </summary>
        public WaveData(WaveData waveData)
        {
            if ( waveData == null )
                return;

            pawnDatas = waveData.pawnDatas;

            waitForCurrentWave = waveData.waitForCurrentWave;
            randomizeSpawnPoints = waveData.randomizeSpawnPoints;

            pawns = waveData.pawns;
            delay = waveData.delay;
            cooldown = waveData.cooldown;

            spawnPoints = waveData.spawnPoints;

            onAllSpawned = waveData.onAllSpawned;
            onWaveStarted = waveData.onWaveStarted;
            pawnsTotal = waveData.pawnsTotal;
            protection = waveData.protection;
        }

        public void Initialize(PawnSpawner pawnSpawner, WaveData nextWaveData, bool looping)
        {
            this.pawnSpawner = pawnSpawner;
            this.nextWaveData = nextWaveData;
            lastWave = nextWaveData == null;

            // In looping mode every new wave instance rolls its own total, with a minimum of 1.
            if ( looping )
                pawnsTotal = Mathf.Max(pawns.GetRandom(), 1);

            // Fresh pool for drawing random spawn points without repeats.
            availableSpawnPoints = new List<Transform>(spawnPoints);

            if (protection.Enabled)
                protection.Controller.SetupProtectorObjects();
        }

        public void SetPawnAmount() => pawnsTotal = Mathf.Max(pawns.GetRandom(), 1);

        public void SpawnPawn()
        {
            if ( pawnsSpawned <= 0 )
                onWaveStarted?.Invoke();

            PawnData pawnData = GetPawnToSpawn();

            // No usable entry, because entries are null or belong to disabled gangs. If any wave
            // still has a non-null entry, the spawner retries in 2 seconds; otherwise it disables
            // itself.
            if ( !pawnData )
            {
                var minePawnDataFound = false;

                for ( var i = 0; i < pawnSpawner.waves.Length; i++ )
                    if ( pawnSpawner.waves[i].pawnDatas.Any(x => x != null) )
                    {
                        minePawnDataFound = true;
                        break;
                    }

                if ( minePawnDataFound )
                    pawnSpawner.SetAvailabilityCooldown(2f);
                else
                    pawnSpawner.Disable();

                return;
            }

            var pawnCountToSpawn = GetPawnCountToSpawn();

            // With pawnsTotal 3, the first two spawns set a cooldown between pawns and the third
            // marks the wave Finished.
            Finished = ++pawnsSpawned >= pawnCountToSpawn;

            if ( Finished )
            {
                onAllSpawned?.Invoke();

                // A wave that waits for its pawns is completed later, in RemovePawn.
                if ( lastWave || !waitForCurrentWave )
                    CompleteWave();

                // The spawner advances right away, and SpawnAvailable holds the new current wave
                // until this one completes. For the last non-looping wave, next is null, so the
                // spawner becomes Completed.
                pawnSpawner.SetWave(pawnSpawner.CurrentWave + 1);
            }
            else
                pawnSpawner.SetAvailabilityCooldown(cooldown.GetRandom());

            // Counters and wave state are updated before the prefab is fetched, so they do not
            // depend on when this callback runs.
            pawnData.GetPawnPrefab(prefab =>
            {
                Pawn pawn = PoolManager.Spawn(prefab, pawnCountToSpawn);

                activePawns.Add(pawn);

                // A death counts toward wave completion. A despawn goes through RemoveActivePawn,
                // which can restart the spawner.
                pawn.OnDeathEvent.AddListener(attackType =>
                {
                    RemovePawn(pawn);
                    PoolManager.Return(prefab, pawn);
                });
                pawn.OnDespawn.AddListener(() =>
                {
                    RemoveActivePawn(pawn);
                    PoolManager.Return(prefab, pawn);
                });

                Transform spawnPoint = GetSpawnPoint();

                Transform pawnTransform = pawn.transform;
                pawnTransform.SetParent(pawnSpawner.Level.transform);
                pawnTransform.SetPositionAndRotation(spawnPoint.position, spawnPoint.rotation);

                pawn.SetData(pawnData);
                pawn.Initialize(pawnSpawner.Level);

                pawn.Movement.ToggleShark(pawnSpawner.sharkEnabled);
                pawn.Movement.ToggleInstantShark(pawnSpawner.instantShark);
                pawn.Movement.SetSharkActivationDelay(pawnSpawner.sharkActivationDelay);

                if (!protection.Enabled)
                    return;

                // Any ProtectType other than the two handled values throws.
                switch (protection.Type)
                {
                    case ProtectType.Protector:
                        protection.Controller.AddProtector(pawn);
                        break;
                    case ProtectType.Protectee:
                        protection.Controller.AddProtectee(pawn);
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            });
        }

        private PawnData GetPawnToSpawn()
        {
            // Entries whose gang is disabled are removed before GetRandomOrValue chooses from the
            // rest.
            return pawnSpawner.DisabledGangs.IsNullOrEmpty()
                       ? pawnDatas.GetRandomOrValue()
                       : pawnDatas.Where(x => !pawnSpawner.DisabledGangs.Contains(x.Gang)).GetRandomOrValue();
        }

        private int GetPawnCountToSpawn()
        {
            return pawnsTotal;
        }

        public void KillActivePawns()
        {
            if ( activePawns.IsNullOrEmpty() )
                return;

            // Iterating from the end keeps the loop valid if a kill removes the pawn from
            // activePawns through its death listener. Entries that are already destroyed are
            // skipped.
            for ( var i = activePawns.Count - 1; i >= 0; i-- )
            {
                if ( activePawns[i] )
                    activePawns[i].Kill(AttackType.None);
            }
        }

        public void RemoveActivePawn(Pawn pawn)
        {
            // When the last active pawn of this wave despawns instead of dying, the spawner goes
            // back to wave 0 and may spawn again at once.
            activePawns.Remove(pawn);

            if ( activePawns.Count > 0 )
                return;

            pawnSpawner.nextWaveData = new WaveData(pawnSpawner.GetWaveData(0));
            pawnSpawner.SetWave(0);
            // Cleared after SetWave, which had just moved the old current wave into
            // previousWaveData.
            pawnSpawner.previousWaveData = null;
            pawnSpawner.SetAvailabilityCooldown(0f);
        }

        public void RemovePawn(Pawn pawn)
        {
            activePawns.Remove(pawn);

            // Only a wave that has spawned everything and has no live pawns left counts as
            // cleared.
            if ( Finished && activePawns.Count == 0 )
            {
                if ( lastWave )
                {
                    pawnSpawner.onAllWavesComplete?.Invoke();
                    pawnSpawner.onAllWavesCompleted?.Invoke();
                }

                if ( lastWave || waitForCurrentWave )
                    CompleteWave();
            }
        }

        public bool IsSuitable(Gang[] disabledGangs)
        {
            // A wave is unsuitable only when every one of its entries belongs to a disabled gang.
            // With gang A disabled and entries A and B, the wave stays. An empty pawnDatas array
            // is always unsuitable.
            return !pawnDatas.All(x => disabledGangs.Contains(x.Gang));
        }

        /// <summary>
        /// Runs once per wave. It starts the next wave's delay before its first pawn, and after the
        /// last wave nothing is scheduled.
        /// </summary>
        private void CompleteWave()
        {
            if ( Completed )
                return;

            Completed = true;

            if ( lastWave )
                return;

            // The delay comes from the next wave's range because it schedules that wave's first
            // pawn.
            var cooldown = nextWaveData.delay.GetRandom();
            pawnSpawner.SetAvailabilityCooldown(cooldown);
        }

        private Transform GetSpawnPoint()
        {
            if ( !spawnPoints.IsNullOrEmpty() )
            {
                if ( randomizeSpawnPoints )
                {
                    // Draws without repeats and refills the pool once it is empty, so with 3
                    // points each is used once per cycle.
                    if ( availableSpawnPoints.IsNullOrEmpty() )
                        availableSpawnPoints = new List<Transform>(spawnPoints);

                    Transform availableSpawnPoint = availableSpawnPoints[Random.Range(0, availableSpawnPoints.Count)];

                    availableSpawnPoints.Remove(availableSpawnPoint);

                    // A null spawn point entry falls through to the spawner's own transform.
                    if ( availableSpawnPoint )
                        return availableSpawnPoint;
                }
                else
                {
                    Transform spawnPoint = spawnPoints[currentSpawnPoint++ % spawnPoints.Length];

                    if ( spawnPoint )
                        return spawnPoint;
                }
            }

            return pawnSpawner.transform;
        }
    }

    #endregion
}
