/*
 * Runs one damage zone for a caster as a managed process: Setup binds the caster and places the
 * zone center, Start launches ZoneBehaviour, and Reset stops it. ZoneBehaviour waits for the
 * record's delay, then calls DamageSequence either once or repeatedly until the duration has
 * elapsed. Each tick can move the center with the caster, then overlap-tests a sphere and attacks
 * the targets it finds. The radius is the record's radius plus the runtime modifier, and hit pawns
 * get effects from both. Setup must run before Start, because the coroutine reads the caster and
 * the center that Setup sets.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Data.Repositories.EffectRepository;
using Rennotra.ProcessManagement;
using Managers.Effect;
using UnityEngine;
using UnityEngine.Events;

namespace Data.Repositories.AbilityRepository.Abilities.DamageZone
{
    public class DamageZoneEntity
    {
        private readonly DamageZoneRecord _record;
        private readonly DamageZoneModifiers _modifiers;
        
        /// <summary>
        /// Reused buffer for the sphere overlap. At most 30 colliders are examined per tick, and
        /// any beyond that are not returned.
        /// </summary>
        private readonly Collider[] _damageHits = new Collider[30];
        /// <summary>
        /// Reused across ticks and cleared in DealDamage, so it holds only the current tick's
        /// targets.
        /// </summary>
        private readonly HashSet<IAttackable> _hitTargets = new HashSet<IAttackable>();
        private readonly bool _isDealingDamage;
        private readonly bool _isFollowingCaster;
        
        private float Radius => _record.Radius + _modifiers.Radius;
        /// <summary>
        /// Scale for spawned VFX, relative to the record's authored radius. For example, a record
        /// radius of 2 with a modifier of 1 gives Radius 3 and a scale of 1.5.
        /// </summary>
        private float RadiusScale => Radius / _record.Radius;

//----------------------------------| Pawn |--------------------------------//
        private Pawn _caster;
        private Transform _casterSkinTransform;
        
//-----------------------------| Damage Center |----------------------------//
        private Vector3 _damageCenterPosition;
        private Quaternion _damageCenterRotation;
        private Vector3 _damageCenterScale;
        
//---------------------------------| Zone |---------------------------------//
        private float _currentDuration;
        
//---------------------------| Process manager |--------------------------//
        private readonly ProcessManager _processManager;
        
//-------------------------------| Process |------------------------------//
        private readonly ProcessHandle _activeZoneProcessHandle = new ProcessHandle("DamageZoneEntity/Active Zone");

        public DamageZoneEntity(DamageZoneRecord record,DamageZoneModifiers modifiers)
        {
            _record = record;
            _modifiers = modifiers;

            _processManager = AssetManager.I.ProcessManager;

            _isDealingDamage = !_record.Options.HasFlag(DamageZoneOptions.NoDamage);
            _isFollowingCaster = _record.Options.HasFlag(DamageZoneOptions.FollowCaster);
        }

        public void Setup(Pawn caster)
        {
            _caster = caster;
            _casterSkinTransform = _caster.Skin.transform;
            
            // Reset is subscribed so the zone stops if the caster dies or despawns, and Reset
            // removes these listeners again.
            _caster.OnDeathEvent.AddListener(Reset);
            _caster.OnDespawn.AddListener(Reset);
            
            // The elapsed duration is zeroed only here, so Setup has to run again before a zone is
            // restarted.
            _currentDuration = 0f;
            
            SetDamageCenter();
        }

        public void Start()
        {
            _processManager.Run(_activeZoneProcessHandle, ZoneBehaviour());
        }

        public void Reset()
        {
            _processManager.Kill(_activeZoneProcessHandle);

            if (!_caster)
            {
                return;
            }
            
            _caster.OnDeathEvent.RemoveListener(Reset);
            _caster.OnDespawn.RemoveListener(Reset);
        }
        
        /// <summary>
        /// This overload takes an AttackType so that Reset can be added as a listener to an event
        /// that passes one.
        /// </summary>
        private void Reset(AttackType attackType)
        {
            Reset();
        }

        private IEnumerator ZoneBehaviour()
        {
            // The scale is fixed once per run for the VFX, while DealDamage reads Radius afresh on
            // each tick.
            _damageCenterScale = new Vector3(RadiusScale,RadiusScale,RadiusScale);
            
            if (_record.VFXOnStart.Any())
            {
                EffectManager.Spawn(new EffectBuilder(
                    _record.VFXOnStart.ToArray(),
                    new EffectSettings(_damageCenterPosition,_damageCenterRotation,_damageCenterScale)));
            }
            
            yield return new WaitForSeconds(_record.Delay);

            // A zero duration means a single tick after the delay.
            if (_record.Duration == 0f)
            {
                DamageSequence();
                yield break;
            }
            
            var damageInterval = _record.DamageInterval;
            
            var damageIntervalDelay = new WaitForSeconds(damageInterval);
            
            // Ticks at elapsed 0, then after each interval while elapsed stays within Duration.
            // For example, Duration 1 with interval 0.25 ticks at 0, 0.25, 0.5, 0.75 and 1, five
            // times in all.
            while (_currentDuration <= _record.Duration)
            {
                DamageSequence();

                // A zero interval ticks every frame and counts frame time instead of the interval.
                if (damageInterval == 0) 
                {
                    _currentDuration += Time.deltaTime;
                    yield return null;
                    continue;
                }
                
                _currentDuration += damageInterval;
                yield return damageIntervalDelay;
            }
        }

        private void DamageSequence()
        {
            // A zone that follows the caster re-places its center on each tick; otherwise the
            // position from Setup is kept.
            if (_isFollowingCaster)
            {
                SetDamageCenter();
            }
            
            if (_isDealingDamage)
            {
                DealDamage();
            }
        }

        private void SetDamageCenter()
        {
            var offset = _casterSkinTransform.TransformPoint(_record.Offset);
            
            if (_record.Options.HasFlag(DamageZoneOptions.NotGrounded))
            {
                _damageCenterPosition = offset;
                _damageCenterRotation = _casterSkinTransform.rotation;
                
                return;
            }

            // Otherwise the point is projected down to the ground along the skin's negative up
            // axis, then raised by 0.1 on Y.
            var (_,groundedPosition) = EnvironmentManager.TransformFloatingPositionToGrounded(
                _casterSkinTransform,
                offset,
                -_casterSkinTransform.up);

            _damageCenterPosition = groundedPosition.AddY(0.1f);

            // On ground-type levels, the rotation looks along the center's position vector and is
            // tilted 90 degrees about X. Other surface types use no rotation.
            _damageCenterRotation = _caster.Level.LevelSurfaceType == LevelSurfaceType.Ground
                ? Quaternion.LookRotation(_damageCenterPosition) * Quaternion.Euler(90,0,0)
                : Quaternion.identity;
        }

        private void DealDamage()
        {
            // Both the attackable and interactable layers are tested, and hitsAmount counts only
            // the filled slots of the buffer.
            var hitsAmount = Physics.OverlapSphereNonAlloc(
                _damageCenterPosition,
                Radius,
                _damageHits,
                AssetManager.I.Assets.Layers.attackable | AssetManager.I.Assets.Layers.interactable);

            // Damage VFX spawn on every damaging tick, even when nothing is hit.
            if (_record.VFXOnDamage.Any())
            {
                EffectManager.Spawn(new EffectBuilder(
                    _record.VFXOnDamage.ToArray(),
                    new EffectSettings(_damageCenterPosition,_damageCenterRotation,_damageCenterScale)));
            }
            
            _hitTargets.Clear();
            
            for (var i = 0; i < hitsAmount; i++)
            {
                if (!_damageHits[i].TryGetComponent(out Collider targetCollider))
                {
                    continue;
                }

                // Colliders that belong to the caster's own skin are skipped.
                if(_caster.Skin.AttackableCollidersContains(targetCollider))
                {
                    continue;
                }
                
                // Each attackable target is handled at most once per tick.
                var attackable = targetCollider.GetComponentInParent<IAttackable>();
                // Colliders with no IAttackable pass through here and are discarded by
                // DetectInteraction.
                if (attackable != null && !_hitTargets.Add(attackable))
                {
                    continue;
                }
                
                DetectInteraction(targetCollider);
            }
        }

        private void DetectInteraction(Collider targetCollider)
        {
            var target = targetCollider.GetComponentInParent<IAttackable>();

            if (target == null)
            {
                return;
            }

            var skin = target as PawnSkin;

            // Only living pawns that are not friends receive the record's and the modifiers'
            // effects, with the caster as the source. Dead or friendly pawns are neither affected
            // nor attacked.
            if (skin && skin.Pawn)
            {
                if (!skin.Pawn.State.Alive || skin.Pawn.Data.Type == PawnType.Friend)
                {
                    return;
                }

                var effectApplicationContext = new EffectApplicationContext()
                {
                    source = _caster,
                };

                skin.Pawn.Effects.Add(_record.EffectsOnDamage,effectApplicationContext);
                skin.Pawn.Effects.Add(_modifiers.EffectsOnDamage,effectApplicationContext);
            }
            
            // Attackables that are not pawn skins are attacked without any effects.
            _caster.Combat.Attack(target,AttackType.Ability);
        }
    }
}
