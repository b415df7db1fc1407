/*
 * Makes the displayed value a random roll from the first attribute modifier's range of the linked
 * effect record, truncated to an int.
 */
using Data.Repositories.EffectRepository.Effects.Records;

using UnityEngine;

namespace Data.Repositories.EffectUIRepository
{
    [CreateAssetMenu(fileName = "AttributeEffectUIRecord", menuName = "Records/AttributeEffectUIRecord")]
    public class EffectAttributeUIRecord : EffectUIRecord
    {
        public override int GetValue()
        {
            // The linked record must be an AttributeModifiersEffectRecord with at least one
            // modifier, or the cast or the index throws. Each call rolls again.
            return (int)((AttributeModifiersEffectRecord)effectRecord).AttributeModifiers[0].Value.GetRandom();
        }
    }
}
