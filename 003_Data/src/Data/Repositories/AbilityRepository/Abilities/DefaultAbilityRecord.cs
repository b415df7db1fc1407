/*
 * Asset for the default ability. It adds an idle-cycle count and effects for the ability's end to
 * the shared record, and builds a DefaultAbilityEntity from itself.
 */
using System;
using Data.Repositories.AbilityRepository.Entities;
using Data.Repositories.EffectRepository.Effects.Records;
using UnityEngine;

namespace Data.Repositories.AbilityRepository.Abilities
{
    [CreateAssetMenu(fileName = "DefaultAbilityRecord", menuName = "Records/Abilities/Default")]
    public class DefaultAbilityRecord : AbilityRecord
    {
        [SerializeField]
        private int idleCycles;
        [SerializeField]
        private EffectRecord[] effectsOnAbilityEnd = Array.Empty<EffectRecord>();

        public int IdleCycles => idleCycles;
        public EffectRecord[] EffectsOnAbilityEnd => effectsOnAbilityEnd;
        private string IdleCycleAnimationEvent => "IdleCycle";

        /// <summary>
        /// Each call builds a new entity, and every such entity reads this shared asset.
        /// </summary>
        public override IAbilityEntity CreateEntity() => new DefaultAbilityEntity(this);
    }
}
