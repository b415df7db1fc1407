/*
 * Plays a spin attack for NPC casters as a coroutine. Before locks the NPC, picks a player in
 * aggro range to follow, applies the record's attribute modifiers under the ability id and shows
 * one hit marker parented to the caster. After the "SpinAttackStarted" animation event, Execute
 * deals sphere damage at once and then every DamageInterval seconds while steering toward the
 * target. This continues until the "IdleCycle" event has fired Cycles times. After removes the
 * modifiers, applies end effects and resets speed and trails, and Finally waits out any stun
 * before restoring idle.
 */
using System.Collections;
using System.Collections.Generic;
using Data.Repositories.AbilityRepository.Abilities;
using Data.Repositories.EffectRepository;
using Data.Repositories.EffectRepository.Effects.Entities;
using Pawns.Behaviours;
using UnityEngine;

namespace Data.Repositories.AbilityRepository.Entities
{
    public class SpinAbilityEntity : AbilityEntity
    {
        private readonly List<EffectEntity> _endEffects;
        /// <summary>
        /// Reused overlap buffer; when a sweep finds more than 50 colliders, only the first 50 are
        /// reported.
        /// </summary>
        private readonly Collider[] _hits = new Collider[50];
        /// <summary>
        /// Reset on every DealDamage call, so a target already hit is hit again on the next
        /// interval.
        /// </summary>
        private readonly HashSet<IAttackable> _hitTargets = new HashSet<IAttackable>();
        /// <summary>
        /// Counted up by the "IdleCycle" animation event; the damage loop ends when it reaches
        /// Record.Cycles.
        /// </summary>
        private int _cycles;
        private bool _anticipationFinished;
        private Transform _followTarget;

        private SpinAbilityRecord Record { get; }

        public SpinAbilityEntity(SpinAbilityRecord record) : base(record)
        {
            Record = record;
            _endEffects = LoadEffects(Record.EffectsOnEnd);
        }

        public override void Reset()
        {
            Caster.Movement.ResetMaxVelocityMultiplier();
            base.Reset();
        }

        protected override IEnumerator Before()
        {
            // Non-NPC casters get no setup at all, not even base.Before.
            if (Caster is not NPC npc)
            {
                yield break;
            }

            npc.SetBehaviour(new LockedBehaviour());
            _anticipationFinished = false;
            _cycles = 0;

            _followTarget = FindPlayerInAggroRange(npc);

            Caster.Actions.FinishCurrentAction();            

            if (Caster.Inventory.ToolEquipped)
            {
                Caster.Inventory.Tool.ToggleTrails(true);
            }

            // Keyed by Id so that After can remove exactly this ability's modifiers with
            // RemoveAll.
            Caster.Attributes.Add(Id, Record.AttributeModifiers);

            ShowHitMarkers();

            yield return base.Before();
        }

        public override IEnumerator Execute()
        {
            yield return Before();

            yield return new WaitUntil(() => _anticipationFinished);

            ClearHitMarkers();

            if (Caster is not NPC npc)
            {
                yield break;
            }

            var damagedTime = 0f;

            StartDamageZones();
            // The first hit lands immediately, before the interval timer starts.
            DealDamage();

            // There is no time limit: the loop ends only once the animation has raised enough
            // "IdleCycle" events.
            while(_cycles < Record.Cycles)
            {
                // Checked before deltaTime is added, and reset to 0 so any overshoot is dropped.
                // With 0.5 s at a steady 60 fps, the next hit comes roughly 30 frames later.
                if (damagedTime >= Record.DamageInterval)
                {
                    DealDamage();
                    damagedTime = 0f;
                }

                damagedTime += Time.deltaTime;

                if (_followTarget != null)
                {
                    // Same rule as the jump smash: within 1 unit horizontally the NPC stops,
                    // otherwise it moves toward the target with the boosted velocity cap.
                    Vector3 relativeTargetPosition = Caster.transform.InverseTransformPoint(_followTarget.position).SetY(0f);

                    if (relativeTargetPosition.sqrMagnitude < 1f)
                    {
                        npc.MoveSpeed = 0f;
                    }
                    else
                    {
                        npc.Movement.SetMaxVelocityMultiplier(Record.TargetFollowSpeedMultiplier);
                        npc.Movement.MoveToPoint(_followTarget.position, Record.TargetFollowSpeedMultiplier);
                    }
                }

                yield return null;
            }

            yield return After();
            yield return Finally();
        }

        protected override IEnumerator After()
        {
            if (Caster is not NPC npc)
            {
                yield break;
            }

            npc.Movement.ResetMaxVelocityMultiplier();

            if (npc.Inventory.ToolEquipped)
            {
                npc.Inventory.Tool.ToggleTrails(false);
            }

            // Drops every modifier that Before added under this Id.
            npc.Attributes.RemoveAll(Id);
            npc.Effects.Add(_endEffects);

            yield return base.After();
        }

        protected override IEnumerator Finally()
        {
            yield return base.Finally();
            
            yield return new WaitUntil(() => !Caster.Effects.Has("StunnedEffectRecord"));
            
            if (Caster is NPC npc)
            {
                npc.SetBehaviour(new IdleBehaviour(0.5f, true));
            }
        }

        protected override void AddCustomEvents()
        {
            Caster.Skin.AnimatorEventHandler.AddCustomEvent("SpinAttackStarted", () => _anticipationFinished = true);
            Caster.Skin.AnimatorEventHandler.AddCustomEvent("IdleCycle", () => _cycles++);
            base.AddCustomEvents();
        }

        protected override void RemoveCustomEvents()
        {
            Caster.Skin.AnimatorEventHandler.RemoveCustomEvent("SpinAttackStarted");
            Caster.Skin.AnimatorEventHandler.RemoveCustomEvent("IdleCycle");
            base.RemoveCustomEvents();
        }

        private void DetectInteraction(Collider targetCollider)
        {
            // Skips colliders with no IAttackable parent and skins of pawns typed Friend; anything
            // else is attacked as an ability hit.
            if(targetCollider.GetComponentInParent<IAttackable>() is not { } attackable || attackable is PawnSkin { Pawn: { Data.Type: PawnType.Friend } })
            {
                return;
            }

            Caster.Combat.Attack(attackable, AttackType.Ability);
        }
        
        private void DealDamage()
        {
            // The radius falls back to the caster's attack range when DamageRadius is 0 or less,
            // so DamageRadius 0 with AttackRange 2.5 gives a 2.5 sphere.
            var hitsCount = Physics.OverlapSphereNonAlloc(Caster.Skin.CenterPoint.position, Record.DamageRadius > 0 ? Record.DamageRadius : Caster.Attributes.AttackRange.Value, _hits, AttackLayerMask);
        
            _hitTargets.Clear();
            
            for (var i = 0; i < hitsCount; i++)
            {
                Collider targetCollider = _hits[i];

                // Skips colliders that the caster's skin reports as its own.
                if (targetCollider == null || Caster.Skin.AttackableCollidersContains(targetCollider))
                {
                    continue;
                }

                // Each attackable target is handled at most once per tick.
                var attackable = targetCollider.GetComponentInParent<IAttackable>();
                // Colliders with no IAttackable are not recorded and fall through to
                // DetectInteraction, which ignores them.
                if (attackable != null && !_hitTargets.Add(attackable))
                {
                    continue;
                }

                DetectInteraction(targetCollider);
            }
        }
        
        private void ShowHitMarkers()
        {
            if(Record.HitMarker == null)
            {
                return;
            }

            var hitMarker = PoolManager.Spawn(Record.HitMarker);
            var hitMarkerTransform = hitMarker.transform;
            
            hitMarkerTransform.position = Caster.Skin.transform.position;
            
            hitMarkerTransform.rotation = Caster.Level.LevelSurfaceType == LevelSurfaceType.Default
                ? Quaternion.LookRotation(hitMarkerTransform.position) * Quaternion.Euler(90, 0, 0)
                : Quaternion.identity;

            // Parenting after setting the world pose keeps that pose while the marker follows the
            // caster through the anticipation.
            hitMarkerTransform.SetParent(Caster.Skin.transform);

            var uberLight = hitMarker.GetComponent<UberLight>();

            if(uberLight)
            {
                uberLight.ProjectorOrthoSizeX = Record.DamageRadius * 2f;
                uberLight.ProjectorOrthoSizeY = Record.DamageRadius * 2f;
                // Projector sizes follow DamageRadius while the light range is fixed at 5; a
                // radius of 2 gives a 4-unit projector.
                uberLight.Range = 5f;
                uberLight.ProjectorTextureIndex = 0;
            }
            else
            {
                hitMarkerTransform.localScale = Vector3.one * (Record.DamageRadius * 2f);
            }

            HitMarkers.Add(hitMarker);
        }
    }
}
