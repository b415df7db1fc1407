/*
 * Editor-created effect asset for an experience boost that holds a value and its type. Value gives
 * the number unchanged for Flat and divided by 100 otherwise, so 50 becomes 0.5. Entities come
 * from the base CreateEntity.
 */
using UnityEngine;

namespace Data.Repositories.EffectRepository.Effects.Records
{
    [CreateAssetMenu(fileName = nameof(ExperienceBoostEffectRecord), menuName = "Records/Effects/Experience Boost", order = 111)]
    public class ExperienceBoostEffectRecord : EffectRecord
    {
        [SerializeField] private Core.ValueType valueType;
        [SerializeField] private float value;

        public override string Type { get; } = nameof(ExperienceBoostEffectRecord);
        public override Core.ValueType ValueType => valueType;
        public override float Value
        {
            get
            {
                if (valueType == Core.ValueType.Flat)
                    return value;
                
                return value / 100.0f;
            }
        }
    }
}
