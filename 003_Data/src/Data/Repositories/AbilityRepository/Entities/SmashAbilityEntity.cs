/*
 * Plays a smash ability as a coroutine. Before locks an NPC caster, ends its current action, turns
 * on tool trails and spawns grounded hit markers for every damage zone. Execute then waits for the
 * "SmashAttackImpact" animation event, which applies impact effects and sets HasImpacted, and
 * afterwards clears the markers and starts damage zones. After turns the trails off, and Finally
 * waits until the caster is no longer stunned before returning an NPC to idle. Subclasses reuse
 * the markers, the flags and SetHitMarkerPosition.
 */
using System.Collections;
using System.Collections.Generic;
using Data.Repositories.AbilityRepository.Abilities;
using Data.Repositories.AbilityRepository.Abilities.Casting;
using Data.Repositories.AbilityRepository.Abilities.DamageZone;
using Data.Repositories.EffectRepository.Effects.Entities;
using Pawns.Behaviours;
using UnityEngine;

namespace Data.Repositories.AbilityRepository.Entities
{
    public class SmashAbilityEntity : AbilityEntity, ICastAbilityEntity
    {
        protected readonly List<EffectEntity> ImpactEffects;
        protected bool HasImpacted;
        protected Transform CasterTransform;

        /// <summary>
        /// Exposes the record's casting settings for ICastAbilityEntity.
        /// </summary>
        public AbilityCastingRecord Casting => Record.Casting;

        private SmashAbilityRecord Record { get; }

        public SmashAbilityEntity(SmashAbilityRecord record) : base(record)
        {
            Record = record;
            ImpactEffects = LoadEffects(record.EffectsOnImpact);
        }

        protected override IEnumerator Before()
        {
            if (Caster is NPC npc)
            {
                npc.SetBehaviour(new LockedBehaviour());
            }

            Caster.Actions.FinishCurrentAction();

            if (Caster.Inventory.ToolEquipped)
            {
                Caster.Inventory.Tool.ToggleTrails(true);
            }

            // Must be set before ShowHitMarkers, which places markers relative to this transform.
            CasterTransform = Caster.Skin.transform;
            ShowHitMarkers();

            yield return base.Before();
        }

        public override IEnumerator Execute()
        {
            yield return Before();

            // Cleared after Before so that a flag left over from the previous use does not end the
            // wait at once.
            HasImpacted = false;
            yield return new WaitUntil(() => HasImpacted);

            ClearHitMarkers();
            StartDamageZones();
            yield return After();
            yield return Finally();
        }

        protected override IEnumerator After()
        {
            if (Caster.Inventory.ToolEquipped)
            {
                Caster.Inventory.Tool.ToggleTrails(false);
            }

            yield return base.After();
        }

        protected override IEnumerator Finally()
        {
            yield return base.Finally();
            
            // Keeps the NPC in LockedBehaviour until the "StunnedEffectRecord" effect is gone, and
            // only then restores idle.
            yield return new WaitUntil(() => !Caster.Effects.Has("StunnedEffectRecord"));
            
            if (Caster is NPC npc)
            {
                npc.SetBehaviour(new IdleBehaviour(0.5f, true));
            }
        }

        protected override void AddCustomEvents()
        {
            Caster.Skin.AnimatorEventHandler.AddCustomEvent("SmashAttackImpact", () =>
            {
                Caster.Effects.Add(ImpactEffects);
                HasImpacted = true;
            });
            
            base.AddCustomEvents();
        }

        protected override void RemoveCustomEvents()
        {
            Caster.Skin.AnimatorEventHandler.RemoveCustomEvent("SmashAttackImpact");
            base.RemoveCustomEvents();
        }

        /// <summary>
        /// For each zone, the offset is moved from the skin's space into world space and projected
        /// to the ground along the caster's down axis. The pooled marker is then sized to the
        /// zone's diameter, so radius 1.5 gives 3.
        /// </summary>
        protected virtual void ShowHitMarkers()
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

                if(uberLight)
                {
                    uberLight.ProjectorOrthoSizeX = damageZone.Radius * 2f;
                    uberLight.ProjectorOrthoSizeY = damageZone.Radius * 2f;
                    uberLight.Range = damageZone.Radius * 2f;
                    uberLight.ProjectorTextureIndex = 0;
                }
                else
                {
                    hitMarkerTransform.localScale = Vector3.one * (damageZone.Radius * 2f);
                }

                HitMarkers.Add(hitMarker);
            }
        }

        protected void SetHitMarkerPosition(Transform hitMarkerTransform, (Collider Collider, Vector3 Position) hitMarkerGrounded)
        {
            hitMarkerTransform.position = hitMarkerGrounded.Position;
            // On default surfaces the marker faces along the line from the world origin to itself,
            // tilted 90° about X. On other surface types it keeps world orientation.
            hitMarkerTransform.rotation = Caster.Level.LevelSurfaceType == LevelSurfaceType.Default
                ? Quaternion.LookRotation(hitMarkerTransform.position) * Quaternion.Euler(90, 0, 0)
                : Quaternion.identity;

            // A ground hit lifts the marker 0.1 units so it sits just above the surface. With no
            // collider, the marker stays at the projected point.
            if (hitMarkerGrounded.Collider != null)
            {
                hitMarkerTransform.position = hitMarkerTransform.position.AddY(0.1f);
            }
        }
    }
}
