/*
 * Runs one kraken tentacle: its health, its attacks on players, and being cut off and restored.
 * Kraken calls Initialize first, since it sets the owner and process manager that most other
 * members use. Activate and Deactivate turn the leg on and off, while StartAttack waits a random
 * delay and then starts the attack animation. During the attack, animation events registered by
 * name switch trails, hit detectors and attackable colliders, and they also end the attack. Damage
 * lowers health; at zero Cut swaps in the cut model and detaches the leg tip as a gib, and
 * Deactivate puts everything back.
 */
using System.Collections;
using System.Collections.Generic;
using Data.Kraken;
using Rennotra.ProcessManagement;
using Managers.Effect;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Events;

namespace World.Kraken
{
    public class KrakenLeg : MonoBehaviour, IAttackable
    {
        /// <summary>
        /// Becomes false when the leg is cut. Only Deactivate sets it back to true, so StartAttack
        /// and Damage do nothing on a cut leg until then.
        /// </summary>
        [SerializeField]
        private bool alive = true;
        [SerializeField]
        private float healthFull;
        [SerializeField]
        private float healthCurrent;

        [Space]
        [SerializeField]
        private KrakenLegData krakenLegData;

        [SerializeField]
        private Gib legTipGib;

        [Space]

        [SerializeField]
        private Transform billboard;
        [SerializeField]
        private Optional<AssetReference> krakenLegUIOverride;
        [SerializeField]
        private Transform billboardPoint;
        [SerializeField]
        private Transform tileDetector;

        [SerializeField]
        private GameObject krakenLegFull;
        [SerializeField]
        private GameObject krakenLegCut;

        [Space]
        [SerializeField]
        private Animator animator;
        [SerializeField]
        private AnimatorEventHandler animatorEventHandler;

        [Space]
        [SerializeField]
        private TrailRenderer[] trails;
        [SerializeField]
        private InteractionDetector[] interactionDetectors;

        [Space]
        [SerializeField]
        private RangeF delay;

        [Header("Colliders")]
        [SerializeField]
        private Collider baseCollider;
        [SerializeField]
        private Collider[] attackableColliders;

        [Header("Effects")]
        [SerializeField]
        private Transform attackEffectPoint;
        [SerializeField]
        private Optional<Effect[]> attackEffects;

        [Header("Events")]
        [SerializeField]
        private UnityEvent onActivate;
        [SerializeField]
        private UnityEvent onDeactivate;
        [SerializeField]
        private UnityEvent onCut;
        [SerializeField]
        private UnityEvent onDeath;

        private Kraken _kraken;

        /// <summary>
        /// These cached flags let the Toggle methods skip redundant work. They all start false, so
        /// the first real reset must pass force.
        /// </summary>
        private bool _trailsEnabled;
        private bool _interactionDetectorsEnabled;
        private bool _attackableCollidersEnabled;

        /// <summary>
        /// Colliders already handled during the current swing. A target touched by several detector
        /// colliders, or touched repeatedly, is hit only once until the ResetDetectedColliders
        /// animation event clears the list.
        /// </summary>
        private readonly List<Collider> _detectedColliders = new();

        /// <summary>
        /// The leg tip's original parent and local pose, recorded in Initialize. Deactivate uses
        /// them to reattach the gib after Cut has moved it to the kraken's parent.
        /// </summary>
        private Transform _legTipInitialParent;
        private Vector3 _legTipInitialPosition;
        private Quaternion _legTipInitialRotation;

        private KrakenLegBillboardController _krakenLegBillboardController;

        private ProcessManager _processManager;

        /// <summary>
        /// The single handle for the delayed attack routine. Cut and OnDestroy kill it, which stops
        /// a pending attack from firing.
        /// </summary>
        private readonly ProcessHandle _activeAttackProcess = new("KrakenLeg/Attack");

        #region Properties
        public bool Alive => alive;

        public float HealthFull => healthFull;
        public float HealthCurrent => healthCurrent;

        public Animator Animator => animator;
        public AnimatorEventHandler AnimatorEventHandler => animatorEventHandler;

        public Transform TileDetector => tileDetector;

        public bool Activated { get; private set; }
        public bool Attacking { get; private set; }

        public Kraken Kraken => _kraken;
        #endregion

        /// <summary>
        /// _processManager is only assigned in Initialize.
        /// </summary>
        void OnDestroy()
        {
            if (InputManagement.InputManager.I) InputManagement.InputManager.I.OnSplitScreenUpdated -= UpdateFullHealth;
            _processManager.Kill(_activeAttackProcess);
        }

        /// <summary>
        /// _kraken must be assigned before GetFullHealth runs, because that method reads
        /// _kraken.Level.
        /// </summary>
        public void Initialize(Kraken kraken)
        {
            _kraken = kraken;
            _processManager = AssetManager.I.ProcessManager;

            alive = true;
            healthCurrent = healthFull = GetFullHealth();

            if (billboard)
            {
                _krakenLegBillboardController = Instantiate(AssetManager.I.Assets.KrakenLegBillboardController, billboard);
                _krakenLegBillboardController.Initialize(this, krakenLegUIOverride.Enabled ? krakenLegUIOverride.Value : null);
            }

            // Without a separate anchor the billboard follows itself, so OnLateUpdate leaves it
            // where it is.
            if (!billboardPoint) billboardPoint = billboard;

            var legTipTransform = legTipGib.transform;
            _legTipInitialParent = legTipTransform.parent;
            _legTipInitialPosition = legTipTransform.localPosition;
            _legTipInitialRotation = legTipTransform.localRotation;

            // force is needed because the cached flags already read false. Without it these calls
            // would return early and leave the prefab's trails and colliders as they were.
            ToggleTrails(false, true);
            ToggleInteractionDetectors(false, true);
            ToggleAttackableColliders(false, true);
            baseCollider.enabled = false;

            if (InputManagement.InputManager.I) InputManagement.InputManager.I.OnSplitScreenUpdated += UpdateFullHealth;

            AddCustomEvents();
            SetupInteractionDetectors();
        }

        /// <summary>
        /// Does nothing if the leg is already active. Otherwise it recomputes full health, and for
        /// each level player it asks the billboard controller for that player's UI and sets it to
        /// full health through a callback.
        /// </summary>
        public void Activate()
        {
            if (Activated) return;

            healthCurrent = healthFull = GetFullHealth();

            foreach (var player in _kraken.Level.Players)
            {
                _krakenLegBillboardController.GetEntity(player, billboardUI =>
                {
                    if (billboardUI is not KrakenLegUI legUI)
                    {
                        return;
                    }

                    legUI.SetHealth(healthFull);
                    legUI.ToggleHealthBar(false, true, false);
                });
            }

            baseCollider.enabled = true;

            Animator.SetBool(AnimHash.Active, true);

            // A failing listener is logged rather than thrown, so Activated still becomes true.
            try
            {
                onActivate.Invoke();
            }
            catch (System.Exception exception)
            {
                Debug.LogError($"KrakenLeg's OnActivate event is broken ({_kraken.Level.gameObject.name} - {gameObject.name}). Exception: {exception}", gameObject);
            }

            Activated = true;
        }

        /// <summary>
        /// force runs the full reset even when the leg was never activated. It restores the uncut
        /// model, alive state, health, every billboard UI and the leg tip pose, and it turns off
        /// trails, detectors and colliders. healthCurrent takes the stored healthFull; it is not
        /// recomputed here.
        /// </summary>
        public void Deactivate(bool force = false)
        {
            if (!Activated && !force) return;

            krakenLegFull.SetActive(true);
            krakenLegCut.SetActive(false);

            alive = true;
            healthCurrent = healthFull;

            if (_krakenLegBillboardController)
            {
                foreach (var billboardUI in _krakenLegBillboardController.GetAllEntities())
                {
                    if (billboardUI is not KrakenLegUI legUI) continue;

                    legUI.SetHealth(healthFull);
                    legUI.ToggleHealthBar(false, true, false);
                }
            }

            legTipGib.Deactivate();
            var legTipTransform = legTipGib.transform;
            legTipTransform.SetParent(_legTipInitialParent);
            legTipTransform.localPosition = _legTipInitialPosition;
            legTipTransform.localRotation = _legTipInitialRotation;

            ToggleTrails(false, true);
            ToggleInteractionDetectors(false, true);
            ToggleAttackableColliders(false, true);
            baseCollider.enabled = false;

            Animator.SetBool(AnimHash.Active, false);

            try
            {
                onDeactivate.Invoke();
            }
            catch (System.Exception exception)
            {
                Debug.LogError($"KrakenLeg's OnDeactivate event is broken ({_kraken.Level.gameObject.name} - {gameObject.name}). Exception: {exception}", gameObject);
            }

            Activated = false;
        }

        /// <summary>
        /// Attacking stays true until the FinishAttack animation event or Cut clears it.
        /// </summary>
        public void StartAttack(KrakenAttackType attackType)
        {
            if (!alive) return;

            Attacking = true;
            _processManager.Run(_activeAttackProcess, AttackSequence(attackType, delay.GetRandom()));
        }

        #region UI
        /// <summary>
        /// Only the maximum changes when the split-screen setup updates. healthCurrent keeps its
        /// value.
        /// </summary>
        private void UpdateFullHealth()
        {
            healthFull = GetFullHealth();
        }

        /// <summary>
        /// Adds a player-count bonus to the base health. For example, base 100 with a modifier of
        /// 0.5 gives 100 + 100 × 0.5 = 150. With no level the base value is returned unchanged.
        /// </summary>
        private float GetFullHealth()
        {
            var fullHealth = krakenLegData.Health;

            if (_kraken.Level != null)
            {
                fullHealth += fullHealth * krakenLegData.GetModifiers(_kraken.Level.PlayerCount);
            }

            return fullHealth;
        }
        #endregion

        #region Interactions
        private void SetupInteractionDetectors()
        {
            foreach (var iDetector in interactionDetectors)
            {
                // The collider is recorded before the layer check, so colliders on other layers
                // are also ignored for the rest of the swing. Only colliders whose parent chain
                // has an IAttackable that is a PawnSkin lead to an Attack.
                iDetector.redirector.Event.AddListener(targetCollider =>
                {
                    if (_detectedColliders.Contains(targetCollider)) return;

                    _detectedColliders.Add(targetCollider);

                    if (!GameObjectExt.LayerMaskContainsLayer(AssetManager.I.Assets.Layers.attackable, targetCollider.gameObject.layer)) return;

                    if (targetCollider.GetComponentInParent<IAttackable>() is not PawnSkin targetSkin) return;

                    Attack(targetSkin.Pawn);
                });
            }
        }
        #endregion

        #region Custom events
        /// <summary>
        /// Each name must match an animation event in the leg's clips. The callbacks run on the
        /// animation timeline, not on a timer.
        /// </summary>
        private void AddCustomEvents()
        {
            AnimatorEventHandler.AddCustomEvent("TrailsEnable", () => { ToggleTrails(true); });
            AnimatorEventHandler.AddCustomEvent("TrailsDisable", () => { ToggleTrails(false); });

            AnimatorEventHandler.AddCustomEvent("InteractionsEnable", () => { ToggleInteractionDetectors(true); });
            AnimatorEventHandler.AddCustomEvent("InteractionsDisable", () => { ToggleInteractionDetectors(false); });

            AnimatorEventHandler.AddCustomEvent("AttackableEnable", () => { ToggleAttackableColliders(true); });
            AnimatorEventHandler.AddCustomEvent("AttackableDisable", () => { ToggleAttackableColliders(false); });

            AnimatorEventHandler.AddCustomEvent("ResetDetectedColliders", ResetDetectedColliders);

            AnimatorEventHandler.AddCustomEvent("FinishAttack", FinishAttack);

            AnimatorEventHandler.AddCustomEvent("AttackEffect", AttackEffect);

            AnimatorEventHandler.AddCustomEvent("SlamAttack", SlamSound);
            AnimatorEventHandler.AddCustomEvent("SwipeAttack", SwipeSound);
        }
        #endregion

        #region Attack
        /// <summary>
        /// Casts the enum to the animator's ActionType integer before firing the Attack trigger, so
        /// the enum values must match the animator's transitions.
        /// </summary>
        private IEnumerator AttackSequence(KrakenAttackType attackType, float attackDelay)
        {
            yield return new WaitForSeconds(attackDelay);

            Animator.SetInteger(AnimHash.ActionType, (int)attackType);
            Animator.SetTrigger(AnimHash.Attack);
        }

        /// <summary>
        /// Each knockback part is scaled by (1 − resistance). For example, a back roll of 10 with
        /// resistance 0.25 gives 10 − 2.5 = 7.5 along the direction from the leg to the target. At
        /// resistance 1 or more there is no push, but the damage below still applies.
        /// </summary>
        private void Attack(Pawn target)
        {
            var targetKbR = target.Attributes.KnockbackResistance.Value;
            if (target && targetKbR < 1)
            {
                var direction = (target.transform.position - transform.position).normalized;
                var backKB = krakenLegData.KnockbackBack.GetRandom();
                var upKB = krakenLegData.KnockbackUp.GetRandom();

                var backKBVector = direction * (backKB - targetKbR * backKB);
                var upKBVector = transform.up * (upKB - targetKbR * upKB);

                target.Movement.AddForce(backKBVector + upKBVector);
            }

            target.Skin.Damage(krakenLegData.Damage.GetRandom(), AttackType.Kraken);
        }
        #endregion

        #region Damage
        public void Damage()
        {
            Damage(25, AttackType.Melee, LevelManager.I.CurrentLevel.MainPlayer);
        }

        /// <summary>
        /// Ignored for a cut leg or for non-positive damage.
        /// </summary>
        public void Damage(float damage, AttackType attackType, Pawn attacker = null)
        {
            if (!alive || damage <= 0) return;

            if (attackableColliders[0] != null) _kraken.TakeDamage(attackableColliders[0].gameObject);

            // Min keeps health from dropping below zero: 30 health hit for 50 ends at 0. The popup
            // still shows the full 50.
            healthCurrent -= Mathf.Min(damage, healthCurrent);

            if (billboard != null)
            {
                var popup = AssetManager.I.Assets.InfoPopupWorldDamageDefault;
                var popupText = $"-{Mathf.RoundToInt(damage).FormatNumber(RoundingType.Down)}";
                var popupPosition = billboard.position - billboard.up * 1.25f;

                // Popups appear only for Player attackers, on that player's camera layer.
                if (attacker is Player player)
                {
                    _kraken.Level.SpawnWorldPopup(popup, popupText, popupPosition, player.CameraController.Rotation, Vector3.one, billboard, player.CameraController.gameObject.layer, player);
                }
            }

            if (healthCurrent <= 0)
            {
                alive = false;
                Cut();
            }

            // Runs on every accepted hit, including the one that cuts the leg, after Cut has run.
            _kraken.Damage();
        }
        #endregion

        #region State change
        /// <summary>
        /// Killing the attack process first stops a delayed attack from triggering on a cut leg.
        /// The leg tip is reparented to the kraken's parent before the gib is started. Kraken's
        /// OnLegCut fires before the serialized onCut event, and any exception from onCut is
        /// logged.
        /// </summary>
        public void Cut()
        {
            _processManager.Kill(_activeAttackProcess);

            krakenLegFull.SetActive(false);
            krakenLegCut.SetActive(true);

            Attacking = false;

            legTipGib.transform.SetParent(_kraken.transform.parent);
            legTipGib.Initialize(_kraken.Level);
            legTipGib.Activate(3, 0.5f, false);

            ToggleTrails(false, true);
            ToggleInteractionDetectors(false, true);
            ToggleAttackableColliders(false, true);

            if (_krakenLegBillboardController)
            {
                foreach (var billboardUI in _krakenLegBillboardController.GetAllEntities())
                {
                    if (billboardUI is not KrakenLegUI legUI) continue;

                    legUI.OnCut();
                }
            }

            _kraken.OnLegCut.Invoke(this);

            try
            {
                onCut.Invoke();
            }
            catch (System.Exception exception)
            {
                Debug.LogError($"KrakenLeg's OnCut event is broken ({_kraken.Level.gameObject.name} - {gameObject.name}). Exception: {exception}", gameObject);
            }
        }

        /// <summary>
        /// Only a leg that still has health is zeroed and cut; a leg already at zero just gets the
        /// death trigger. The check uses healthCurrent, not alive.
        /// </summary>
        public void Death()
        {
            baseCollider.enabled = false;

            if (healthCurrent > 0)
            {
                healthCurrent = 0;
                alive = false;
                Cut();
            }

            Animator.SetTrigger(AnimHash.Death);

            try
            {
                onDeath.Invoke();
            }
            catch (System.Exception exception)
            {
                Debug.LogError($"KrakenLeg's OnDeath event is broken ({_kraken.Level.gameObject.name} - {gameObject.name}). Exception: {exception}", gameObject);
            }
        }
        #endregion

        public void OnLateUpdate(float deltaTime)
        {
            if (_krakenLegBillboardController)
            {
                foreach (var billboardUI in _krakenLegBillboardController.GetAllEntities())
                {
                    if (billboardUI is not KrakenLegUI legUI) continue;

                    legUI.OnLateUpdate(deltaTime);
                }
            }

            // Moves the billboard only after the per-player UIs have updated; skipped when no
            // billboard is assigned.
            if (billboard) billboard.position = billboardPoint.position;
        }

        #region Animation Events
        /// <summary>
        /// Skips the change when the cached state already matches, unless force is set. The
        /// detector and collider toggles below follow the same rule.
        /// </summary>
        private void ToggleTrails(bool enable, bool force = false)
        {
            if (_trailsEnabled == enable && !force) return;

            _trailsEnabled = enable;

            foreach (var trail in trails)
            {
                trail.emitting = enable;
            }
        }

        private void ToggleInteractionDetectors(bool enable, bool force = false)
        {
            if (_interactionDetectorsEnabled == enable && !force) return;

            _interactionDetectorsEnabled = enable;

            // Every collider of every detector is switched, so hit detection is only active
            // between the InteractionsEnable and InteractionsDisable animation events.
            for (var i = 0; i < interactionDetectors.Length; i++)
            {
                var iDetector = interactionDetectors[i];
                for (var j = 0; j < iDetector.colliders.Length; j++)
                {
                    iDetector.colliders[j].enabled = enable;
                }
            }
        }

        private void ToggleAttackableColliders(bool enable, bool force = false)
        {
            if (_attackableCollidersEnabled == enable && !force) return;

            _attackableCollidersEnabled = enable;

            for (var i = 0; i < attackableColliders.Length; i++)
            {
                attackableColliders[i].enabled = enable;
            }
        }

        private void ResetDetectedColliders()
        {
            _detectedColliders.Clear();
        }

        /// <summary>
        /// Called by the FinishAttack animation event. This is the usual way Attacking becomes
        /// false; Cut also clears it.
        /// </summary>
        private void FinishAttack()
        {
            Attacking = false;
        }

        private void SlamSound()
        {
            if (attackableColliders[0] != null) _kraken.SlamAttack(attackableColliders[0].gameObject);
        }

        private void SwipeSound()
        {
            if (attackableColliders[0] != null) _kraken.SwipeAttack(attackableColliders[0].gameObject);
        }
        
        /// <summary>
        /// Does nothing unless attack effects are enabled. The effects spawn at the effect point's
        /// pose but are parented to the leg's parent, so they do not follow the leg.
        /// </summary>
        private void AttackEffect()
        {
            if (!attackEffects.Enabled) return;
            
            var effects = attackEffects.Value;
            var position = attackEffectPoint.position;
            var rotation = attackEffectPoint.rotation;
            var parentTransform = transform.parent;

            EffectManager.Spawn(new EffectBuilder(effects, new EffectSettings(position, rotation, parent: parentTransform, playOnAwake: true, autoRelease: true)));

            if (attackableColliders[0] != null) _kraken.TakeDamage(attackableColliders[0].gameObject);
        }
        #endregion
    }
}
