/*
 * Editor-created effect asset for a debuff: its kind, its options, how often damage is dealt and
 * how much. Value reports the damage scaled like the other records: Flat damage is returned
 * unchanged and any other type is divided by 100, so 10 becomes 0.1. The record builds a
 * DebuffEffectEntity.
 */
using Data.Repositories.EffectRepository.Effects.Entities;
using UnityEngine;

namespace Data.Repositories.EffectRepository.Effects.Records
{
    [CreateAssetMenu(fileName = "DebuffEffect", menuName = "Records/Effects/Debuff", order = 333)]
    public sealed class DebuffEffectRecord : EffectRecord
    {
        [SerializeField] private PawnDebuffType type;
        [SerializeField] private DebuffEffectOptions options;
        [SerializeField] private float damageInterval;
        [SerializeField] private Core.ValueType damageType;
        [SerializeField] private float damage;

        public override string Type { get; } = nameof(DebuffEffectRecord);
        /// <summary>
        /// PawnEffects filters on this when removing one kind of debuff, and immunity checks
        /// compare against the same enum.
        /// </summary>
        public PawnDebuffType DebuffType => type;
        public DebuffEffectOptions Options => options;
        public float DamageInterval => damageInterval;
        public override Core.ValueType ValueType => damageType;
        public override float Value
        {
            get
            {
                if (damageType == Core.ValueType.Flat)
                    return damage;

                return damage / 100.0f;
            }
        }

        public override EffectEntity CreateEntity() => new DebuffEffectEntity(this);
    }
}
