/*
 * Editor-created effect asset for a bounty bonus tied to a product resource key. Value returns the
 * stored number unchanged when the type is Flat and otherwise treats it as a percentage, so a
 * stored 25 reads as 0.25. Entities come from the base CreateEntity.
 */
using UnityEngine;

namespace Data.Repositories.EffectRepository.Effects.Records
{
    [CreateAssetMenu(fileName = "BountyEffect", menuName = "Records/Effects/Bounty", order = 111)]
    public sealed class BountyEffectRecord : EffectRecord
    {
        [SerializeField] private string productDataResourceKey;
        [SerializeField] private Core.ValueType valueType;
        [SerializeField] private float value;

        public override string Type { get; } = nameof(BountyEffectRecord);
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

        public string ProductDataResourceKey => productDataResourceKey;
    }
}
