/*
 * Runs a jump smash for NPC casters as a coroutine. After the shared smash setup, it waits for the
 * jump pause animation event and freezes the animator for the in-air time, optionally steering
 * toward a player in aggro range. It then resumes the animator and waits for the impact event
 * before starting damage zones. Animator events drive each phase through _reachedPausePoint and
 * HasImpacted, which Before clears on every use. Markers for zones flagged FollowCaster are kept
 * in their own list so they can track the caster, and both Reset and the impact path return them
 * to the pool.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Data.Repositories.AbilityRepository.Abilities;
using Data.Repositories.AbilityRepository.Abilities.DamageZone;
using Data.Repositories.EffectRepository;
using Data.Repositories.EffectRepository.Effects.Entities;
using Managers.Effect;
using UnityEngine;

namespace Data.Repositories.AbilityRepository.Entities
{
    public class JumpSmashAbilityEntity : SmashAbilityEntity
    {
        /// <summary>
        /// Loaded once from the record; added to the caster on "SmashJumped" and removed again on
        /// impact.
        /// </summary>
        private readonly List<EffectEntity> _jumpEffects;
        /// <summary>
        /// Each marker is paired with its zone so UpdateFollowTargetHitMarkers can recompute the
        /// position from the zone offset every frame.
        /// </summary>
        private readonly List<KeyValuePair<GameObject, DamageZoneRecord>> _followTargetHitMarkers = new();
        private bool _reachedPausePoint;
        private Transform _target;

        private JumpSmashAbilityRecord Record { get; }

        public JumpSmashAbilityEntity(JumpSmashAbilityRecord record) : base(record)
        {
            Record = record;
            _jumpEffects = LoadEffects(Record.JumpEffects);
        }

        public override void Reset()
        {
            // Undoes the chase speed multiplier and returns follow markers, which live outside
            // HitMarkers. Calling it twice is harmless because that list is emptied.
            Caster.Movement.ResetMaxVelocityMultiplier();
            ClearFollowTargetHitMarkers();
            base.Reset();
        }

        protected override IEnumerator Before()
        {
            // Cleared before base.Before because this Execute, unlike the base one, does not reset
            // HasImpacted itself. A flag left from the last use would otherwise skip the impact
            // wait.
            HasImpacted = false;
            _reachedPausePoint = false;
            yield return base.Before();
        }

        public override IEnumerator Execute()
        {
            if (Caster is not NPC npc)
            {
                yield break;
            }

            yield return Before();

            if (Record.JumpVfx.Any())
            {
                EffectManager.Spawn(new EffectBuilder(Record.JumpVfx.ToArray(), new EffectSettings(position: Caster.Skin.CenterPoint.position, rotation: Caster.Skin.CenterPoint.rotation)));
            }

            yield return new WaitUntil(() => _reachedPausePoint);

            // Freezing the animator holds the pose mid-jump. Speed goes back to 1 after the loop
            // so the impact event can still fire.
            Caster.Skin.Animator.speed = 0f;

            if (Record.FollowTarget)
            {
                _target = FindPlayerInAggroRange(npc);
            }

            var inAirTime = 0f;

            // Uses <=, so the loop runs at least one frame even when InAirDuration is 0; 0.5 s at
            // a steady 60 fps takes about 31 frames.
            while (inAirTime <= Record.InAirDuration)
            {
                if (Record.FollowTarget && _target != null)
                {
                    Vector3 relativeTargetPosition = Caster.transform.InverseTransformPoint(_target.position).SetY(0f);

                    // When the target is within 1 unit horizontally in the caster's local space,
                    // the NPC stops moving instead of steering further.
                    if (relativeTargetPosition.sqrMagnitude < 1f)
                    {
                        npc.MoveSpeed = 0f;
                    }
                    else
                    {
                        npc.Movement.SetMaxVelocityMultiplier(Record.TargetFollowSpeedMultiplier);
                        npc.Movement.MoveToPoint(_target.position, Record.TargetFollowSpeedMultiplier);
                    }
                    
                    UpdateFollowTargetHitMarkers();

                }

                inAirTime += Time.deltaTime;
                yield return null;
            }

            Caster.Skin.Animator.speed = 1f;

            yield return new WaitUntil(() => HasImpacted);

            ClearFollowTargetHitMarkers();
            ClearHitMarkers();
            StartDamageZones();

            yield return After();
            yield return Finally();
        }

        protected override IEnumerator After()
        {
            Caster.Movement.ResetMaxVelocityMultiplier();
            
            yield return base.After();
        }

        /// <summary>
        /// Same grounded placement and sizing as the base, except that zones flagged FollowCaster
        /// go to the follow list instead of HitMarkers, so UpdateFollowTargetHitMarkers can move
        /// them during the chase.
        /// </summary>
        protected override void ShowHitMarkers()
        {
            if(Record.HitMarker == null)
            {
                return;
            }

            foreach (DamageZoneRecord damageZone in Record.DamageZones)
            {
                Vector3 position = CasterTransform.TransformPoint(damageZone.Offset);
                Vector3 down = -CasterTransform.up;
            
                var hitMarkerGrounded = EnvironmentManager.TransformFloatingPositionToGrounded(CasterTransform, position, down);
            
                var hitMarker = PoolManager.Spawn(Record.HitMarker);
                var hitMarkerTransform = hitMarker.transform;
                SetHitMarkerPosition(hitMarkerTransform, hitMarkerGrounded);

                var uberLight = hitMarker.GetComponent<UberLight>();
                var scale = damageZone.Radius * 2f;

                if(uberLight)
                {
                    uberLight.ProjectorOrthoSizeX = scale;
                    uberLight.ProjectorOrthoSizeY = scale;
                    uberLight.Range = scale;
                    uberLight.ProjectorTextureIndex = 0;
                }
                else
                {
                    hitMarkerTransform.localScale = Vector3.one * scale;
                }

                if (damageZone.Options.HasFlag(DamageZoneOptions.FollowCaster))
                {
                    _followTargetHitMarkers.Add(new KeyValuePair<GameObject, DamageZoneRecord>(hitMarker, damageZone));
                }
                else
                {
                    HitMarkers.Add(hitMarker);
                }
            }
        }

        /// <summary>
        /// Does not call base.AddCustomEvents, so this impact handler replaces SmashAbilityEntity's
        /// instead of running beside it. This handler also ends the jump effects before applying
        /// the impact effects.
        /// </summary>
        protected override void AddCustomEvents()
        {
            Caster.Skin.AnimatorEventHandler.AddCustomEvent("SmashJumpPausePoint", () => _reachedPausePoint = true);
            Caster.Skin.AnimatorEventHandler.AddCustomEvent("SmashJumped", () => Caster.Effects.Add(_jumpEffects));
            Caster.Skin.AnimatorEventHandler.AddCustomEvent("SmashAttackImpact", () =>
            {
                Caster.Effects.Remove(_jumpEffects);
                Caster.Effects.Add(ImpactEffects);
                HasImpacted = true;
            });
            Caster.Skin.AnimatorEventHandler.AddCustomEvent("AbilityEnded", () => HasAbilityEnded = true);
        }

        protected override void RemoveCustomEvents()
        {
            Caster.Skin.AnimatorEventHandler.RemoveCustomEvent("SmashJumpPausePoint");
            Caster.Skin.AnimatorEventHandler.RemoveCustomEvent("SmashJumped");
            base.RemoveCustomEvents();
        }

        private void UpdateFollowTargetHitMarkers()
        {
            foreach (var (hitMarker, damageZone) in _followTargetHitMarkers)
            {
                // Repositions from the skin transform without the ground projection that
                // ShowHitMarkers uses.
                hitMarker.transform.position = Caster.Skin.transform.TransformPoint(damageZone.Offset);
            }
        }

        private void ClearFollowTargetHitMarkers()
        {
            foreach (GameObject hitMarker in _followTargetHitMarkers.Select(hitMarker => hitMarker.Key))
            {
                PoolManager.Return(Record.HitMarker, hitMarker);
            }

            // Emptying the list means the calls from Execute and from Reset together return each
            // marker to the pool only once.
            _followTargetHitMarkers.Clear();
        }
    }
}
