/*
 * Configures a spin ability: damage radius and interval, cycle count, a target-follow speed
 * multiplier, attribute modifiers and effects for when it ends. CreateEntity hands this record to
 * a new SpinAbilityEntity.
 */
using System.Collections.Generic;
using Data.Repositories.AbilityRepository.Entities;
using Data.Repositories.EffectRepository.Effects.Records;
using Pawns.Attributes;
using UnityEngine;

namespace Data.Repositories.AbilityRepository.Abilities
{
    [CreateAssetMenu(fileName = nameof(SpinAbilityRecord), menuName = "Records/Abilities/Spin")]
    public class SpinAbilityRecord : AbilityRecord
    {
        [Tooltip("Radius in what damage will be dealt. If 0 radius will be used from AttackRadius. Default: 3f")]
        [SerializeField] private float damageRadius = 3f;
        
        [Tooltip("Interval each damage is applied. Default: 0.25f")]
        [SerializeField] private float damageInterval = 0.25f;
        
        [SerializeField] private float cycles;
        [SerializeField] private float targetFollowSpeedMultiplier = 1f;
        [SerializeField] private List<AttributeModifier> attributeModifiers;
        [SerializeField] private List<EffectRecord> effectsOnEnd;

        public float Cycles => cycles;
        public float DamageRadius => damageRadius;
        public float DamageInterval => damageInterval;
        public float TargetFollowSpeedMultiplier => targetFollowSpeedMultiplier;
        public List<AttributeModifier> AttributeModifiers => attributeModifiers;
        public List<EffectRecord> EffectsOnEnd => effectsOnEnd;

        /// <summary>
        /// These animation event names are fixed in code rather than set in the inspector.
        /// </summary>
        private string SpinStartedAnimationEvent => "SpinAttackStarted";
        private string IdleCycleAnimationEvent => "IdleCycle";

        /// <summary>
        /// Each call returns a new entity built from this same record instance.
        /// </summary>
        public override IAbilityEntity CreateEntity()
        {
            return new SpinAbilityEntity(this);
        }
    }
}
