/*
 * Smash ability asset. It adds impact effects, which SmashAbilityEntity loads once and applies to
 * the caster on the "SmashAttackImpact" animation event, and a casting record that the entity
 * exposes through ICastAbilityEntity.
 */
using System;
using Data.Repositories.AbilityRepository.Abilities.Casting;
using Data.Repositories.AbilityRepository.Entities;
using Data.Repositories.EffectRepository.Effects.Records;
using UnityEngine;

namespace Data.Repositories.AbilityRepository.Abilities
{
    [CreateAssetMenu(fileName = "SmashAbilityRecord", menuName = "Records/Abilities/Smash")]
    public class SmashAbilityRecord : AbilityRecord
    {
        [SerializeField]
        private EffectRecord[] effectsOnImpact = Array.Empty<EffectRecord>();
        [SerializeField]
        private AbilityCastingRecord casting;

        public EffectRecord[] EffectsOnImpact => effectsOnImpact;
        public AbilityCastingRecord Casting => casting;
        private string ImpactAnimationEvent => "SmashAttackImpact";

        /// <summary>
        /// Subclasses such as JumpSmashAbilityRecord override this to build their own entity.
        /// </summary>
        public override IAbilityEntity CreateEntity() => new SmashAbilityEntity(this);
    }
}
