/*
 * Runtime additions to a damage zone: Radius is added to the record's radius, and these effects
 * are applied alongside the record's.
 */
using System.Collections.Generic;
using Data.Repositories.EffectRepository.Effects.Records;

namespace Data.Repositories.AbilityRepository.Abilities.DamageZone
{
    public class DamageZoneModifiers
    {
        public float Radius;

        public readonly List<EffectRecord> EffectsOnDamage = new List<EffectRecord>();
    }
}
