/*
 * Editor-created effect asset that holds an array of attribute modifiers, which defaults to an
 * empty array rather than null. It builds an AttributeModifiersEffectEntity from itself, so each
 * entity it creates reads its modifiers from this record.
 */
using Data.Repositories.EffectRepository.Effects.Entities;
using Pawns.Attributes;
using UnityEngine;

namespace Data.Repositories.EffectRepository.Effects.Records
{
    [CreateAssetMenu(fileName = "AttributeModifiersEffect", menuName = "Records/Effects/Attribute Modifiers", order = 222)]
    public class AttributeModifiersEffectRecord : EffectRecord
    {
        [SerializeField] private AttributeModifier[] attributeModifiers = System.Array.Empty<AttributeModifier>();

        public override string Type { get; } = nameof(AttributeModifiersEffectRecord);
        public AttributeModifier[] AttributeModifiers => attributeModifiers;

        public override EffectEntity CreateEntity() => new AttributeModifiersEffectEntity(this);
    }
}
