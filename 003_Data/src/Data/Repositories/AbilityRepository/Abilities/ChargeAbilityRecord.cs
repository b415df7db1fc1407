/*
 * Asset for a charge ability. On top of the shared record it adds movement limits (speed, maximum
 * duration and distance), a delay before damage, a single damage zone, the layers that count as
 * impact, and effect lists for impact and for the end of the charge. It hands itself to a new
 * ChargeAbilityEntity whenever an entity is requested.
 */
using System;
using Data.Repositories.AbilityRepository.Abilities.DamageZone;
using Data.Repositories.AbilityRepository.Entities;
using Data.Repositories.EffectRepository.Effects.Records;
using UnityEngine;

namespace Data.Repositories.AbilityRepository.Abilities
{
    [CreateAssetMenu(fileName = "ChargeAbilityRecord", menuName = "Records/Abilities/Charge")]
    public class ChargeAbilityRecord : AbilityRecord
    {
        [SerializeField]
        private float speed = 5f;
        [SerializeField]
        private float maxDuration = 5f;
        [SerializeField]
        private float maxDistance = 10f;
        [SerializeField]
        private float damageAfterTime = 0.2f;
        [Space]
        [SerializeField]
        private DamageZoneRecord damageZone;
        [SerializeField]
        private LayerMask impactLayers;
        /// <summary>
        /// Both effect arrays start empty, so a fresh asset lists no effects for impact or for
        /// charge end.
        /// </summary>
        [Space]
        [SerializeField]
        private EffectRecord[] effectsOnImpact = Array.Empty<EffectRecord>();
        [SerializeField]
        private EffectRecord[] effectsOnChargeEnd = Array.Empty<EffectRecord>();

        public float Speed => speed;
        public float MaxDuration => maxDuration;
        public float MaxDistance => maxDistance;
        public float DamageAfterTime => damageAfterTime;
        public DamageZoneRecord DamageZone => damageZone;
        public LayerMask ImpactLayers => impactLayers;

        public EffectRecord[] EffectsOnImpact => effectsOnImpact;
        public EffectRecord[] EffectsOnChargeEnd => effectsOnChargeEnd;
        private string ChargeStartedAnimationEvent => "ChargeAttackStarted";

        /// <summary>
        /// Each call builds a new ChargeAbilityEntity around this one shared asset.
        /// </summary>
        public override IAbilityEntity CreateEntity() => new ChargeAbilityEntity(this);
    }
}
