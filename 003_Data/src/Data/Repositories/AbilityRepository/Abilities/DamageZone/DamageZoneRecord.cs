/*
 * Serializable settings for one damage zone, read by DamageZoneEntity to place, time and apply the
 * zone.
 */
using System.Collections.Generic;
using Data.Repositories.EffectRepository.Effects.Records;
using Managers.Effect;
using UnityEngine;

namespace Data.Repositories.AbilityRepository.Abilities.DamageZone
{
    [System.Serializable]
    public class DamageZoneRecord
    {
        [SerializeField] private float radius;
        /// <summary>
        /// Local offset from the caster's skin, converted to world space whenever the center is
        /// set.
        /// </summary>
        [SerializeField] private Vector3 offset;
        /// <summary>
        /// Seconds to wait after start before the first damage tick.
        /// </summary>
        [SerializeField] private float delay;
        /// <summary>
        /// Zero means a single damage tick after the delay.
        /// </summary>
        [SerializeField] private float duration;
        /// <summary>
        /// Seconds between ticks; zero ticks every frame.
        /// </summary>
        [SerializeField] private float damageInterval;
        [SerializeField] private DamageZoneOptions options;
        [SerializeField] private List<Effect> vfxOnStart;
        [SerializeField] private List<Effect> vfxOnDamage;
        [SerializeField] private List<EffectRecord> effectsOnDamage;

        public float Radius => radius;
        public Vector3 Offset => offset;
        public float Delay => delay;
        public float Duration => duration;
        public float DamageInterval => damageInterval;
        public DamageZoneOptions Options => options;
        public List<Effect> VFXOnStart => vfxOnStart;
        public List<Effect> VFXOnDamage => vfxOnDamage;
        public List<EffectRecord> EffectsOnDamage => effectsOnDamage;
    }
}
