/*
 * Runs a boss fight: a head that turns toward the nearest player, legs that strike chosen target
 * tiles in repeated attack rounds, and poison water on some tiles that stays on until the boss
 * dies. Initialize sets up the legs, listeners and poison, and Activate starts the fight. After
 * that, OnUpdate launches one attack coroutine at a time through the process manager, and each
 * attack reopens _attackAvailable once no leg is still attacking. Damage calls Death only when no
 * leg is alive; Death stops attacks, clears the poison and saves KrakenKilled, which later gates
 * reactivation and which events fire.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Data.Kraken;
using DG.Tweening;
using Rennotra.ProcessManagement;
using InputManagement;
using Managers.Effect;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Events;

namespace World.Kraken
{
    /// <summary>
    /// Frame work arrives through OnUpdate and OnLateUpdate with a delta time; both return at once
    /// unless the kraken is both Activated and Alive.
    /// </summary>
    public class Kraken : LevelElement, IUpdate, IExecutableElement, ILateUpdate, IMultipleConditionEventObject
    {
        [Space, SerializeField] private KrakenData krakenData;
        
        [Header("Sound"), SerializeField] private SoundData emerge;
        [SerializeField] private SoundData slamAttack;
        [SerializeField] private SoundData swipeAttack;
        [SerializeField] private SoundData takeDamage;
        [SerializeField] private SoundData death;

        [Header("Head"), SerializeField] private Transform krakenHead;
        [SerializeField] private float headSpeed = 5f;
        [SerializeField] private Collider headCollider;
        /// <summary>
        /// With this set and KrakenKilled saved for the level, Activate refuses to start and
        /// Initialize turns the poison off.
        /// </summary>
        [SerializeField] private bool activeOnce;

        /// <summary>
        /// When true, PlayerDeath deactivates the fight once every tracked player has died.
        /// </summary>
        [SerializeField] private bool deactivateOnPlayerDeath = true;
        
        [Space, SerializeField] private Animator headAnimator;
        [SerializeField] private AnimatorEventHandler headAnimatorEventHandler;

        [Header("Legs"), SerializeField] private Transform krakenLegPivot;
        [SerializeField] private KrakenLeg[] krakenLegs;
        [SerializeField] private TargetTile[] targetTiles;

        /// <summary>
        /// Sets how far AttackRotate turns the leg pivot: 180 * tileSkipAmount / leg count degrees,
        /// e.g. 1 with 6 legs turns 30 degrees per attack.
        /// </summary>
        [SerializeField] private int tileSkipAmount = 1;

        [Header("Poison"), SerializeField] private AssetReferenceT<BiomeData> _biomeDataReferenceSafe;
        [SerializeField] private AssetReferenceT<BiomeData> _biomeDataReferenceDangerous;
        
        [Space, SerializeField] private Color poisonWaterColorSafe;
        [SerializeField] private Color poisonWaterColorDangerous;
        
        [Space, SerializeField] private ParticleSystem poisonEffect;
        /// <summary>
        /// SlowlyColorSwitch reads its start colour from the first entry, so an empty array makes
        /// that read throw.
        /// </summary>
        [SerializeField] private GroundTile[] poisonTiles;

        [Serializable]
        public class TargetTile
        {
            [SerializeField] private GroundTile groundTile;
            public GroundTile GroundTile => groundTile;
            [SerializeField] private Effect telegraphingEffect;
            public Effect TelegraphingEffect => telegraphingEffect;
        }
        
        [Header("Events"), SerializeField] private UnityEvent onActivate;
        [SerializeField] private UnityEvent onDeactivate;
        [SerializeField] private UnityEvent onDeath;
        /// <summary>
        /// onDeath fires only from Death, while onDied fires from Death and also from Initialize
        /// when the save already records the kill.
        /// </summary>
        [SerializeField] private UnityEvent onDied;

        public KrakenData KrakenData => krakenData;
        
        public bool Activated { get; private set; }
        public bool Alive { get; private set; } = true;
        
        
        private HashSet<Player> _players;
        private Player _currentTarget;

        private Vector3 _normal;

        private KrakenAttackType _currentAttackType;

        /// <summary>
        /// Set by the first Activate; later activations skip ActivationDelay.
        /// </summary>
        private bool _wereActivated;
        
        /// <summary>
        /// Gate for starting an attack: OnUpdate clears it when it launches one and each attack
        /// coroutine sets it back at its end, so attacks never overlap.
        /// </summary>
        private bool _attackAvailable;
        /// <summary>
        /// Earliest Time.time at which the first attack after Activate may start.
        /// </summary>
        private float _attackAvailableTime;
        
        /// <summary>
        /// Named handle for the running attack coroutine, so Deactivate, Death and OnDestroy can
        /// kill it mid-attack.
        /// </summary>
        private readonly ProcessHandle _activeAttackProcess = new ProcessHandle("Kraken/Attack");

        /// <summary>
        /// Filled on Activate, shrunk by the OnLegCut listener, cleared on Deactivate; the attacks
        /// iterate it to decide which legs telegraph and strike.
        /// </summary>
        private readonly List<KrakenLeg> _aliveLegs = new List<KrakenLeg>();
        
        public readonly UnityEvent<KrakenLeg> OnLegCut = new UnityEvent<KrakenLeg>();

        /// <summary>
        /// The three leg-sound methods pass this one timestamp by ref with the same 0.2 s window,
        /// so they share a single retrigger limit.
        /// </summary>
        private float _attackSoundRetriggerTime;
        /// <summary>
        /// Set once per Activate as truncated leg count times SwipeAttackLegThresholdMultiplier;
        /// e.g. 8 legs and 0.5 give 4, so a swipe can be picked only at 4 or fewer alive legs.
        /// </summary>
        private int _swipeAttackLegThreshold;

        private MaterialPropertyBlock _poisonPropertyBlock;

        private ProcessManager _processManager;
        
        /// <summary>
        /// Undoes the subscriptions made in Initialize and Activate and kills any attack still
        /// running.
        /// </summary>
        private void OnDestroy()
        {
            _processManager.Kill(_activeAttackProcess);
            
            if (InputManager.I)
            {
                InputManager.I.OnSplitScreenUpdated -= UpdatePlayers;
            }
            EventManager.Events.OnPlayerDeath.RemoveListener(PlayerDeath);
            EventManager.Events.OnSurfaceTypeChanged.RemoveListener(OnSurfaceTypeChanged);
        }

        public override void Initialize(Level level, Action onInitialized = null)
        {
            _processManager = AssetManager.I.ProcessManager;
            
            if (InputManager.I)
            {
                InputManager.I.OnSplitScreenUpdated += UpdatePlayers;
            }

            SetSurfaceType(level.LevelSurfaceType);

            // Registration happens before the onDied replay below, so tracked condition events
            // already hold their checks when it fires.
            RegisterMultipleConditionEventObject();

            foreach (var leg in krakenLegs)
            {
                leg.Initialize(this);
            }

            // Each cut leg leaves _aliveLegs, which narrows later attacks and can bring the count
            // down to the swipe threshold.
            OnLegCut.AddListener((leg) => _aliveLegs.Remove(leg));
            
            _poisonPropertyBlock = new MaterialPropertyBlock();
            // Sets the target colour at once, so the fade started by TogglePoison below begins
            // from that colour, not from whatever the material held.
            var poisoned = !(SaveManager.I.CurrentLevel.KrakenKilled && activeOnce);
            SetPoisonWaterColor(poisoned ? poisonWaterColorDangerous : poisonWaterColorSafe);
            TogglePoison(poisoned);
            
            // The head cannot be hit until Activate enables this collider.
            headCollider.enabled = false;
            
            headAnimatorEventHandler.AddCustomEvent("EmergeSound", () => Sound.PlaySound(emerge));
            headAnimatorEventHandler.AddCustomEvent("GracefulDeparture", () => Sound.PlaySound(death));

            base.Initialize(level, onInitialized);
            
            EventManager.Events.OnSurfaceTypeChanged.AddListener(OnSurfaceTypeChanged);
        
            // Replays onDied on load when the kill is already saved; a listener exception is only
            // logged, so initialization still completes.
            if (SaveManager.I.CurrentLevel.KrakenKilled)
            {
                try
                {
                    onDied.Invoke();
                }
                catch (Exception e)
                {
                    Debug.LogError($"Kraken's OnDied event is broken ({Level.gameObject.name} - {gameObject.name}). Exception: {e}", gameObject);
                }
            }
        }
        
        /// <summary>
        /// Up vector for the head's look rotation: world up on flat levels, otherwise the direction
        /// from the world origin through the head.
        /// </summary>
        private void SetSurfaceType(LevelSurfaceType surfaceType)
        {
            _normal = surfaceType == LevelSurfaceType.Flat ? Vector3.up : krakenHead.position.normalized;
        }

        /// <summary>
        /// Ignores repeat calls, and with activeOnce a saved kill. The first activation waits
        /// ActivationDelay before attacking; later ones put the attack time one second in the past,
        /// so the next update can attack.
        /// </summary>
        public void Activate()
        {
            if (Activated) return;
            if (SaveManager.I.CurrentLevel.KrakenKilled && activeOnce) return;
            
            _attackAvailable = true;
            
            _players = Level.Players.ToHashSet();
            // The target is picked once here and changes only when that player dies.
            _currentTarget = GetClosestPlayer();

            _attackAvailableTime = _wereActivated ? Time.time - 1  : Time.time + KrakenData.ActivationDelay;

            foreach (var leg in krakenLegs)
            {
                leg.Activate();
            }
            
            // Deactivate clears this list, so across reactivations each leg is added once.
            _aliveLegs.AddRange(krakenLegs);
            _swipeAttackLegThreshold = (int) (_aliveLegs.Count * KrakenData.SwipeAttackLegThresholdMultiplier);

            headCollider.enabled = true;
            headAnimator.SetBool(AnimHash.Active, true);
            
            try
            {
                onActivate.Invoke();
            }
            catch (Exception e)
            {
                Debug.LogError($"Kraken's OnActivate event is broken ({Level.gameObject.name} - {gameObject.name}). Exception: {e}", gameObject);
            }
            
            EventManager.Events.OnPlayerDeath.AddListener(PlayerDeath);
            EventManager.Events.OnSpecialBossFightStarted.Invoke();

            _wereActivated = true;
            Activated = true;
        }

        /// <summary>
        /// Stops the fight without killing the kraken. onDeactivate is skipped while the kill is
        /// saved; ResetToInitialState clears that flag first, so its call does fire the event.
        /// </summary>
        public void Deactivate()
        {
            if (!Activated) return;
            
            _attackAvailable = false;
            _currentTarget = null;

            _processManager.Kill(_activeAttackProcess);
            
            foreach (var leg in krakenLegs)
            {
                leg.Deactivate(false);
            }
            
            _aliveLegs.Clear();

            headCollider.enabled = false;
            headAnimator.SetBool(AnimHash.Active, false);

            if (!SaveManager.I.CurrentLevel.KrakenKilled)
            {
                try
                {
                    onDeactivate.Invoke();
                }
                catch (Exception e)
                {
                    Debug.LogError($"Kraken's OnDeactivate event is broken ({Level.gameObject.name} - {gameObject.name}). Exception: {e}", gameObject);
                }
            }
            
            EventManager.Events.OnPlayerDeath.RemoveListener(PlayerDeath);
            EventManager.Events.OnSpecialBossFightEnded.Invoke();
            
            Activated = false;
        }

        /// <summary>
        /// Picks the next attack from the previous type, so none of the three repeats back to back.
        /// After Straight it is Swipe or StraightWave, after Swipe it is Straight or StraightWave,
        /// and after StraightWave it is Swipe or Straight. A swipe needs a coin flip above 0.5 and
        /// alive legs at or below the threshold, otherwise the other option runs. Any other value
        /// gives AttackStraight.
        /// </summary>
        private IEnumerator GetAttack()
        {
            switch (_currentAttackType)
            {
                case KrakenAttackType.Straight:
                    return UnityEngine.Random.value > 0.5f && _swipeAttackLegThreshold >= _aliveLegs.Count ? AttackSwipe() : AttackStraightWave();
                
                case KrakenAttackType.Swipe:
                    return UnityEngine.Random.value > 0.5f ? AttackStraight() : AttackStraightWave();
                
                case KrakenAttackType.StraightWave:
                    return UnityEngine.Random.value > 0.5f && _swipeAttackLegThreshold >= _aliveLegs.Count ? AttackSwipe() : AttackStraight();
                
                default:
                    return AttackStraight();
            }
        }

        /// <summary>
        /// Checks Alive on every entry of krakenLegs, so the head hit kills only when all legs are
        /// down; otherwise it just plays the hit animation.
        /// </summary>
        public void Damage()
        {
            if (krakenLegs.Any(leg => leg.Alive))
            {
                headAnimator.SetTrigger(AnimHash.Hit);
            }
            else
            {
                Death();
            }
        }

        /// <summary>
        /// Leaves Activated true; OnUpdate and OnLateUpdate stop through Alive instead. The kill is
        /// saved only after both death events have run.
        /// </summary>
        public void Death()
        {
            Alive = false;
            
            _attackAvailable = false;

            _processManager.Kill(_activeAttackProcess);
            
            foreach (var leg in krakenLegs)
            {
                leg.Death();
            }
            
            OnLegCut.RemoveListener((leg) => _aliveLegs.Remove(leg));
            
            headCollider.enabled = false;
            headAnimator.SetTrigger(AnimHash.Death);
            
            TogglePoison(false);

            try
            {
                onDeath.Invoke();
            }
            catch (Exception e)
            {
                Debug.LogError($"Kraken's OnDeath event is broken ({Level.gameObject.name} - {gameObject.name}). Exception: {e}", gameObject);
            }
            
            try
            {
                onDied.Invoke();
            }
            catch (Exception e)
            {
                Debug.LogError($"Kraken's OnDied event is broken ({Level.gameObject.name} - {gameObject.name}). Exception: {e}", gameObject);
            }

            SaveManager.I.CurrentLevel.KrakenKilled = true;
            SaveManager.I.CurrentLevel.Save();

            EventManager.Events.OnPlayerDeath.RemoveListener(PlayerDeath);
        }
        
        /// <summary>
        /// Acts only on an activated kraken, which includes a dead one because Death leaves
        /// Activated set. It restores Alive and clears the saved kill before Deactivate.
        /// </summary>
        public void ResetToInitialState()
        {
            if(!Activated) return;
            
            Alive = true;
            SaveManager.I.CurrentLevel.KrakenKilled = false;
            Deactivate();
        }

        /// <summary>
        /// The head turns by a fraction headSpeed * deltaTime of the remaining angle each frame,
        /// e.g. 5 * 0.02 = 0.1; Quaternion.Lerp clamps that to 1, so frames of 0.2 s or longer snap
        /// straight to the target.
        /// </summary>
        public void OnUpdate(float deltaTime, bool force)
        {
            if (!Activated || !Alive) return;

            if (_currentTarget != null)
            {
                var direction = _currentTarget.transform.position - krakenHead.position;
                krakenHead.rotation = Quaternion.Lerp(krakenHead.rotation, Quaternion.LookRotation(direction, _normal), headSpeed * deltaTime);
            }
            
            // Launches only after the previous attack has reopened the gate and the activation
            // delay has passed.
            if(!_attackAvailable || Time.time < _attackAvailableTime) return;
            
            _attackAvailable = false;

            _processManager.Run(_activeAttackProcess, GetAttack());
        }

        public void OnLateUpdate(float deltaTime, bool force)
        {
            if(!Activated || !Alive) return;

            foreach (var leg in krakenLegs)
            {
                leg.OnLateUpdate(deltaTime);
            }
        }

        /// <summary>
        /// If deactivateOnPlayerDeath is off and no players remain, GetClosestPlayer returns null
        /// and the head stops turning.
        /// </summary>
        private void PlayerDeath(Player player)
        {
            _players.Remove(player);
            
            if (deactivateOnPlayerDeath && _players.Count == 0)
            {
                Deactivate();
                return;
            }
            
            if (_currentTarget == player)
            {
                _currentTarget = GetClosestPlayer();
            }
        }

        /// <summary>
        /// Rebuilds the set after a split-screen change but keeps the current target.
        /// </summary>
        private void UpdatePlayers()
        {
            _players = Level.Players.ToHashSet();
        }
        
        /// <summary>
        /// Measures from the kraken's own transform, not the head. Players farther than 1000 units
        /// are ignored, ties go to the later one in iteration, and an empty set gives null.
        /// </summary>
        private Player GetClosestPlayer()
        {
            Player closestPlayer = null;
            var closestDistance = 1000f;
            
            foreach (var player in _players)
            {
                var distance = Vector3.Distance(player.transform.position, transform.position);

                if (distance > closestDistance) continue;
                
                closestDistance = distance;
                closestPlayer = player;
            }

            return closestPlayer;
        }

        /// <summary>
        /// Each call starts a new 0.2 s colour fade and swaps every poison tile's biome reference.
        /// </summary>
        private void TogglePoison(bool enable)
        {
            if (enable)
            {
                poisonEffect.Play();
                StartCoroutine(SlowlyColorSwitch(poisonWaterColorDangerous));
                foreach (var tile in poisonTiles)
                    tile.SetBiome(_biomeDataReferenceDangerous);
            }
            else
            {
                poisonEffect.Stop();
                StartCoroutine(SlowlyColorSwitch(poisonWaterColorSafe));
                foreach (var tile in poisonTiles)
                    tile.SetBiome(_biomeDataReferenceSafe);
            }
        }

        /// <summary>
        /// Writes per material index and reads the existing block first, so other properties set on
        /// that block are kept.
        /// </summary>
        private void SetPoisonWaterColor(Color color)
        {
            foreach (var tile in poisonTiles)
            {
                var renderer = tile.SurfaceMeshRenderer;
                for (var i = 0; i < renderer.sharedMaterials.Length; i++)
                {
                    renderer.GetPropertyBlock(_poisonPropertyBlock, i);
                    _poisonPropertyBlock.SetColor(ShaderHash.COLOR, color);
                    renderer.SetPropertyBlock(_poisonPropertyBlock, i);
                }
            }
        }

        /// <summary>
        /// Checks every leg, cut ones included, and is polled each frame to learn when an attack
        /// has finished.
        /// </summary>
        private bool LegsAttacking()
        {
            for (int i = 0; i < krakenLegs.Length; i++)
            {
                if(krakenLegs[i].Attacking) return true;
            }

            return false;
        }

        /// <summary>
        /// Telegraphs every alive leg's target at once, waits the start delay, then strikes with
        /// all alive legs together and waits until none is attacking before the end delay.
        /// </summary>
        private IEnumerator AttackStraight()
        {
            _currentAttackType = KrakenAttackType.Straight;
            
            yield return AttackRotate();
            

            // Each alive leg telegraphs its single nearest target tile; legs that share a nearest
            // tile play its effect once each.
            foreach (var leg in _aliveLegs)
            {
                var targetTilesLocal = GetClosestTargetTiles(leg.TileDetector.position);
                foreach (var tile in targetTilesLocal)
                {
                    EffectManager.Play(tile.TelegraphingEffect);
                }
            }
            
            if(KrakenData.StraightAttackStartDelay > 0f)
                yield return new WaitForSeconds(KrakenData.StraightAttackStartDelay);
            
            headAnimator.SetTrigger(AnimHash.Attack);
            
            foreach (var leg in _aliveLegs)
            {
                leg.StartAttack(_currentAttackType);
            }
            
            while (LegsAttacking())
            {
                yield return null;
            }
            
            if(KrakenData.StraightAttackEndDelay > 0f)
                yield return new WaitForSeconds(KrakenData.StraightAttackEndDelay);
                
            _attackAvailable = true;
        }
        
        /// <summary>
        /// Legs strike one after another: each leg telegraphs its tile, waits
        /// StraightWaveAttackLegDelay, then strikes. It reuses the straight attack's start and end
        /// delays.
        /// </summary>
        private IEnumerator AttackStraightWave()
        {
            _currentAttackType = KrakenAttackType.StraightWave;
            
            yield return AttackRotate();
            
            var tempDelay = KrakenData.StraightAttackStartDelay;
            
            if (tempDelay > 0f)
                yield return new WaitForSeconds(tempDelay);
            
            headAnimator.SetTrigger(AnimHash.Attack);
            
            var legAttackDelay = KrakenData.StraightWaveAttackLegDelay;
            // Iterates a copy because OnLegCut can remove legs from _aliveLegs during the yields
            // inside this loop, and changing a list during foreach throws.
            foreach (var leg in _aliveLegs.ToList())
            {
                var targetTilesLocal = GetClosestTargetTiles(leg.TileDetector.position);
                foreach (var tile in targetTilesLocal)
                {
                    EffectManager.Play(tile.TelegraphingEffect);
                }
                
                if(legAttackDelay > 0f)
                    yield return new WaitForSeconds(legAttackDelay);
                
                leg.StartAttack(_currentAttackType);
            }
            
            while (LegsAttacking())
            {
                yield return null;
            }
            
            if(KrakenData.StraightAttackEndDelay > 0f)
                yield return new WaitForSeconds(KrakenData.StraightAttackEndDelay);
                
            _attackAvailable = true;
        }

        /// <summary>
        /// Telegraphs up to three nearest tiles per alive leg, then starts the swipe on every leg
        /// after the start delay and reopens the gate after the swipe end delay.
        /// </summary>
        private IEnumerator AttackSwipe()
        {
            _currentAttackType = KrakenAttackType.Swipe;
            
            yield return AttackRotate();
            
            foreach (var leg in _aliveLegs)
            {
                // Caps the count at the array length, since GetRange throws past it; e.g. 2 target
                // tiles give 2.
                var amount = Mathf.Min(targetTiles.Length, 3);
                var targetTilesLocal = GetClosestTargetTiles(leg.TileDetector.position, amount);
                foreach (var tile in targetTilesLocal)
                {
                    EffectManager.Play(tile.TelegraphingEffect);
                }
            }
            
            if(KrakenData.SwipeAttackStartDelay > 0f)
                yield return new WaitForSeconds(KrakenData.SwipeAttackStartDelay);
            
            foreach (var leg in krakenLegs)
            {
                leg.StartAttack(_currentAttackType);
            }
            
            while (LegsAttacking())
            {
                yield return null;
            }
            
            if(KrakenData.SwipeAttackEndDelay > 0f)
                yield return new WaitForSeconds(KrakenData.SwipeAttackEndDelay);
                
            _attackAvailable = true;
        }
        
        /// <summary>
        /// Runs before every attack when RotateAfterAttack is on. The turn is relative to the
        /// pivot's current rotation, so turns accumulate over attacks, and t grows by deltaTime /
        /// LegRotationDuration until it reaches 1.
        /// </summary>
        private IEnumerator AttackRotate()
        {
            if(!KrakenData.RotateAfterAttack) yield break;
            
            var t = 0f;
            var startRotation = krakenLegPivot.rotation;
            var targetRotation = startRotation * Quaternion.Euler(0, 180f * tileSkipAmount / krakenLegs.Length, 0);
            while (t < 1f)
            {
                t += Time.deltaTime / KrakenData.LegRotationDuration;
                krakenLegPivot.rotation = Quaternion.Lerp(startRotation, targetRotation, Curves.smooth.Evaluate(t));
                yield return null;
            }
        }
        
        /// <summary>
        /// Orders all tiles by squared distance, which keeps the same order as distance without a
        /// square root, and takes the first count. A count above targetTiles.Length makes GetRange
        /// throw.
        /// </summary>
        private TargetTile[] GetClosestTargetTiles(Vector3 worldPoint, int count = 1)
        {
            return targetTiles.OrderBy(x => (x.GroundTile.transform.position - worldPoint).sqrMagnitude).ToList().GetRange(0, count).ToArray();
        }
        
        /// <summary>
        /// Every MultipleConditionEvent set as a persistent, inspector-wired target of any of the
        /// four events gets a ConditionExecutedCheck for this object. A target wired twice gets two
        /// checks; listeners added at runtime are not seen.
        /// </summary>
        public void RegisterMultipleConditionEventObject()
        {
            for (int i = 0; i < onActivate.GetPersistentEventCount(); i++)
            {
                if(onActivate.GetPersistentTarget(i) is MultipleConditionEvent multipleConditionEvent)
                    multipleConditionEvent.AddTrackedEvent(new ConditionExecutedCheck(this));
            }
            
            for (int i = 0; i < onDeactivate.GetPersistentEventCount(); i++)
            {
                if(onDeactivate.GetPersistentTarget(i) is MultipleConditionEvent multipleConditionEvent)
                    multipleConditionEvent.AddTrackedEvent(new ConditionExecutedCheck(this));
            }
            
            for (int i = 0; i < onDeath.GetPersistentEventCount(); i++)
            {
                if(onDeath.GetPersistentTarget(i) is MultipleConditionEvent multipleConditionEvent)
                    multipleConditionEvent.AddTrackedEvent(new ConditionExecutedCheck(this));
            }
            
            for (int i = 0; i < onDied.GetPersistentEventCount(); i++)
            {
                if(onDied.GetPersistentTarget(i) is MultipleConditionEvent multipleConditionEvent)
                    multipleConditionEvent.AddTrackedEvent(new ConditionExecutedCheck(this));
            }
        }
        
        /// <summary>
        /// Same scan as the registration above; a target wired to several events appears once per
        /// wiring.
        /// </summary>
        public List<MultipleConditionEvent> GetMultipleConditionEvents()
        {
            var multipleConditionEvents = new List<MultipleConditionEvent>();
            
            for (int i = 0; i < onActivate.GetPersistentEventCount(); i++)
            {
                if(onActivate.GetPersistentTarget(i) is MultipleConditionEvent multipleConditionEvent)
                    multipleConditionEvents.Add(multipleConditionEvent);
            }
            
            for (int i = 0; i < onDeactivate.GetPersistentEventCount(); i++)
            {
                if(onDeactivate.GetPersistentTarget(i) is MultipleConditionEvent multipleConditionEvent)
                    multipleConditionEvents.Add(multipleConditionEvent);
            }
            
            for (int i = 0; i < onDeath.GetPersistentEventCount(); i++)
            {
                if(onDeath.GetPersistentTarget(i) is MultipleConditionEvent multipleConditionEvent)
                    multipleConditionEvents.Add(multipleConditionEvent);
            }
            
            for (int i = 0; i < onDied.GetPersistentEventCount(); i++)
            {
                if(onDied.GetPersistentTarget(i) is MultipleConditionEvent multipleConditionEvent)
                    multipleConditionEvents.Add(multipleConditionEvent);
            }
            
            return multipleConditionEvents;
        }
        
        /// <summary>
        /// Keeps the head's up vector in step with surface changes made at runtime.
        /// </summary>
        [CalledByEvent]
        private void OnSurfaceTypeChanged(LevelSurfaceType surfaceType)
        {
            SetSurfaceType(surfaceType);
        }

        /// <summary>
        /// The leg object is passed through so the sound plays at that leg.
        /// </summary>
        public void SlamAttack(GameObject leg)
        {
            Sound.LimitedRetrigger(ref _attackSoundRetriggerTime, 0.2f, () => { Sound.PlaySound(slamAttack, leg); });
        }
        
        public void SwipeAttack(GameObject leg)
        {
            Sound.LimitedRetrigger(ref _attackSoundRetriggerTime, 0.2f, () => { Sound.PlaySound(swipeAttack, leg); });
        }
        
        public void TakeDamage(GameObject leg)
        {
            Sound.LimitedRetrigger(ref _attackSoundRetriggerTime, 0.2f, () => { Sound.PlaySound(takeDamage, leg); });
        }
        
        /// <summary>
        /// Fades every poison tile from the current colour to the target over 0.2 s along
        /// Curves.smooth.
        /// </summary>
        private IEnumerator SlowlyColorSwitch(Color targetColor)
        {
            // SetPoisonWaterColor writes one colour to every tile and material, so the first
            // tile's first material block stands for all of them.
            poisonTiles[0].SurfaceMeshRenderer.GetPropertyBlock(_poisonPropertyBlock, 0);
            var startColor = _poisonPropertyBlock.GetColor(ShaderHash.COLOR);
            var t = 0f;
            while (t < 1)
            {
                t += Time.deltaTime / 0.2f;
                SetPoisonWaterColor(Color.Lerp(startColor, targetColor, Curves.smooth.Evaluate(t)));
                yield return null;
            }
        }
    }
}
