/*
 * Charge ability that drives the caster along its initial facing until it hits something, nears
 * its maximum distance or runs out of time. Execute runs Before, which locks an NPC caster and
 * shows a ground marker. It then waits for the animator's "ChargeAttackStarted" event before
 * recording the start point and boosting max velocity. Each frame it measures the distance
 * travelled, checks for impact, moves with speed falling linearly toward zero, and attacks
 * colliders in the damage sphere at most once per damage interval. Impact or timeout adds impact
 * effects; every path then adds charge-end effects and runs After and Finally.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Data.Repositories.AbilityRepository.Abilities;
using Data.Repositories.EffectRepository.Effects.Entities;
using Pawns.Behaviours;
using UnityEngine;

namespace Data.Repositories.AbilityRepository.Entities
{
    public class ChargeAbilityEntity : AbilityEntity
    {
        /// <summary>
        /// Fraction of MaxDistance travelled before slowing down begins.
        /// </summary>
        private const float StartSlowingDownAfter = 0.7f;
        /// <summary>
        /// The charge counts as complete once it is within 0.5 units of MaxDistance.
        /// </summary>
        private const float MaxDistanceReachedThreshold = 0.5f;

        private readonly List<EffectEntity> _impactEffects;
        private readonly List<EffectEntity> _chargeEndEffects;
        /// <summary>
        /// Fixed buffer; overlaps beyond 50 in one frame are dropped.
        /// </summary>
        private readonly Collider[] _hits = new Collider[50];
        /// <summary>
        /// Colliders already handled in the current damage interval.
        /// </summary>
        private readonly List<Collider> _detectedColliders = new();

        private ChargeAbilityRecord Record { get; }

        private Transform _casterTransform, _casterCenterTransform;

        private Vector3 _startLocation, _currentLocation, _impactCenter;
        /// <summary>
        /// Charge time at which the current damage interval began.
        /// </summary>
        private float _previousImpactTime;

        private Vector3 _direction;
        private float _distanceTravelled;

        private float _chargingFor;

        private bool _isCharging;
        private bool _hasStartedSlowingDown;
        private float _startSlowingDownAtDistance;

        public ChargeAbilityEntity(ChargeAbilityRecord record) : base(record)
        {
            Record = record;

            _impactEffects = LoadEffects(Record.EffectsOnImpact);
            _chargeEndEffects = LoadEffects(Record.EffectsOnChargeEnd);
        }

        public override void Reset()
        {
            Caster.Movement.ResetMaxVelocityMultiplier();
            base.Reset();
        }

        protected override IEnumerator Before()
        {
            if (Caster is NPC npc)
            {
                npc.SetBehaviour(new LockedBehaviour(), false);
            }

            // Clears state left by a previous run of this entity.
            ResetCharge();
            Caster.Actions.FinishCurrentAction();

            // Cached before ShowHitMarkers, which reads it.
            _casterCenterTransform = Caster.Skin.CenterPoint;

            ShowHitMarkers();

            yield return base.Before();
        }

        public override IEnumerator Execute()
        {
            yield return Before();

            // Motion begins when the animation raises its start event, not when Execute is called.
            yield return new WaitUntil(() => _isCharging);

            ClearHitMarkers();

            _casterTransform = Caster.Skin.transform;

            _startLocation = _casterTransform.position;
            // Normally 0 after ResetCharge, so the first damage interval begins with the charge.
            _previousImpactTime = _chargingFor;

            // The direction is fixed here; turning the skin later does not change the charge path.
            _direction = _casterTransform.forward;

            // Example: MaxDistance 10 gives 10 - 7 = 3, so slowing begins once 3 units or fewer
            // remain.
            _startSlowingDownAtDistance = Record.MaxDistance - Record.MaxDistance * StartSlowingDownAfter;

            Caster.Movement.SetMaxVelocityMultiplier(Record.Speed);

            StartDamageZones();

            // Time is counted only while charging, so waiting for the start event does not use up
            // MaxDuration.
            while (_chargingFor < Record.MaxDuration)
            {
                _currentLocation = _casterTransform.position;
                // The damage zone offset is in the space of the caster's center point.
                _impactCenter = _casterCenterTransform.TransformPoint(Record.DamageZone.Offset);
                _distanceTravelled = Vector3.Distance(_startLocation, _currentLocation);

                if (!CanContinueCharging())
                {
                    break;
                }

                Movement();
                HandleHits();

                _chargingFor += Time.deltaTime;

                yield return null;
            }

            // A timeout adds impact effects and ends the ability without waiting for the animator.
            if (_chargingFor >= Record.MaxDuration)
            {
                Caster.Effects.Add(_impactEffects, default);
                HasAbilityEnded = true;
            }

            Caster.Effects.Add(_chargeEndEffects, default);

            yield return After();
            yield return Finally();
        }

        protected override IEnumerator After()
        {
            Caster.Movement.ResetMaxVelocityMultiplier();
            yield return base.After();
        }

        protected override IEnumerator Finally()
        {
            yield return base.Finally();

            // While the caster has the stun effect, the slowing flag and the NPC behaviour are
            // left as they are.
            yield return new WaitUntil(() => !Caster.Effects.Has("StunnedEffectRecord"));

            // Clears the slowing flag set in Movement.
            Caster.Skin.Animator.SetBool(AnimHash.SlowingDown, false);

            if (Caster is NPC npc)
            {
                npc.SetBehaviour(new IdleBehaviour(0.5f, true), false);
            }
        }

        protected override void AddCustomEvents()
        {
            Caster.Skin.AnimatorEventHandler.AddCustomEvent("ChargeAttackStarted", () => { _isCharging = true; });
            base.AddCustomEvents();
        }

        protected override void RemoveCustomEvents()
        {
            Caster.Skin.AnimatorEventHandler.RemoveCustomEvent("ChargeAttackStarted");
            base.RemoveCustomEvents();
        }

        private void ResetCharge()
        {
            _chargingFor = 0;

            _hasStartedSlowingDown = false;
            _isCharging = false;

            _detectedColliders.Clear();
            System.Array.Clear(_hits, 0, _hits.Length);
        }

        private void ShowHitMarkers()
        {
            if (Record.HitMarker == null)
            {
                return;
            }

            var direction = _casterCenterTransform.forward;

            // The marker sits ahead of the caster; for example, MaxDistance 12 gives 12 / 1.2 / 2
            // = 5 units forward.
            var position = _casterCenterTransform.position + direction / 1.2f * Record.MaxDistance / 2;

            // Looks along the charge with the caster's down vector as up, then rotates by -90
            // degrees about the local X axis.
            var rotation = Quaternion.LookRotation(direction, -_casterCenterTransform.up) * Quaternion.Euler(-90, 0, 0);

            var marker = PoolManager.Spawn(Record.HitMarker, 1, 1, 0, true, true);

            var markerTransform = marker.transform;
            markerTransform.position = position;
            markerTransform.rotation = rotation;

            var light = marker.GetComponent<UberLight>();
            if (light != null)
            {
                // The projected light is sized to the charge lane: width is the zone diameter,
                // range is MaxDistance.
                light.ProjectorOrthoSizeX = Record.DamageZone.Radius * 2;
                light.ProjectorOrthoSizeY = 15;
                light.Range = Record.MaxDistance;
                light.ProjectorTextureIndex = 1;
            }
            else
            {
                // Without a light, the marker is scaled to the same lane: diameter wide and
                // MaxDistance long.
                markerTransform.localScale = new Vector3(Record.DamageZone.Radius * 2, 15, Record.MaxDistance);
            }

            HitMarkers.Add(marker);
        }

        private bool CanContinueCharging()
        {
            // Impacts stop the charge only before slowing down; after that, contact adds no impact
            // effects.
            if (!_hasStartedSlowingDown && HasImpacted())
            {
                Caster.Effects.Add(_impactEffects, default);
                return false;
            }

            // Example: MaxDistance 10 with 9.6 travelled leaves 0.4, below the 0.5 threshold, so
            // the charge ends.
            if (Record.MaxDistance - _distanceTravelled >= MaxDistanceReachedThreshold)
            {
                return true;
            }

            // Reaching the distance ends the ability directly, without impact effects.
            HasAbilityEnded = true;

            return false;
        }

        private bool HasImpacted()
        {
            var localDirection = _casterTransform.InverseTransformDirection(_direction);
            // The side rays are the charge direction shifted one unit left or right in local
            // space, about 45 degrees off while the caster still faces the charge.
            var leftRaycastDirection = _casterTransform.TransformDirection((localDirection.AddX(-1)).normalized);
            var rightRaycastDirection = _casterTransform.TransformDirection((localDirection.AddX(1)).normalized);

            var leftRaycast = new Ray(_impactCenter, leftRaycastDirection);
            var centerRaycast = new Ray(_impactCenter, _direction);
            var rightRaycast = new Ray(_impactCenter, rightRaycastDirection);
            var casterFacingRaycast = new Ray(_casterCenterTransform.position, _direction);

            // The three rays from the impact center reach 1 unit; the ray from the caster's center
            // reaches 3.
            return Physics.Raycast(leftRaycast, out _, 1, Record.ImpactLayers) ||
                   Physics.Raycast(centerRaycast, out _, 1, Record.ImpactLayers) ||
                   Physics.Raycast(rightRaycast, out _, 1, Record.ImpactLayers) ||
                   Physics.Raycast(casterFacingRaycast, out _, 3, Record.ImpactLayers);
        }

        private void Movement()
        {
            var distanceLeft = Record.MaxDistance - _distanceTravelled;

            if (!_hasStartedSlowingDown && _startSlowingDownAtDistance >= distanceLeft)
            {
                Caster.Skin.Animator.SetBool(AnimHash.SlowingDown, true);
                _hasStartedSlowingDown = true;
            }

            // The local vertical component is dropped before moving.
            var localDirection = Caster.transform.InverseTransformDirection(_direction).SetY(0);

            // Linear falloff: the multiplier is 1 at the start and 0.5 at half of MaxDistance.
            var speedMultiplier = 1 - _distanceTravelled / Record.MaxDistance;
            Caster.Movement.MoveInDirection(localDirection, speedMultiplier, false);
        }

        private void HandleHits()
        {
            // No hits are processed once slowing down has begun.
            if (_hasStartedSlowingDown)
            {
                return;
            }

            // Only the slots filled this frame are processed; later slots can hold colliders
            // from earlier frames.
            var hitCount = Physics.OverlapSphereNonAlloc(_impactCenter, Record.DamageZone.Radius, _hits, AttackLayerMask);

            for (var i = 0; i < hitCount; i++)
            {
                var hit = _hits[i];
                // Skips the caster's own attackable colliders.
                if (hit == null || Caster.Skin.AttackableCollidersContains(hit))
                {
                    continue;
                }

                DetectInteraction(Caster, hit);
            }

            // Example: with DamageAfterTime 0.5, colliders stay marked until more than 0.5 s of
            // charging has passed since the interval began; then the set is cleared, and each can
            // be hit again.
            if (_chargingFor - _previousImpactTime <= Record.DamageAfterTime)
            {
                return;
            }

            _previousImpactTime = _chargingFor;
            _detectedColliders.Clear();
        }

        private void DetectInteraction(Pawn caster, Collider targetCollider)
        {
            // Deduplication is per collider, so a target with several colliders can be attacked
            // once for each of them.
            if (_detectedColliders.Contains(targetCollider))
            {
                return;
            }

            _detectedColliders.Add(targetCollider);

            // Colliders without an attackable parent stay recorded, so they are not looked up
            // again this interval.
            var attackable = targetCollider.GetComponentInParent<IAttackable>();
            if (attackable == null)
            {
                return;
            }

            caster.Combat.Attack(attackable, AttackType.Ability);
        }
    }
}
