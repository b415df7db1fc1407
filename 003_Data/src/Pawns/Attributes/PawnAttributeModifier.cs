/*
 * An immutable record that pairs a modifier's value type and range with the key of the source that
 * applied it, so the modifier can later be found by key.
 */
namespace Pawns.Attributes
{
    public readonly struct PawnAttributeModifier
    {
        public readonly string         Key;

        public readonly     Core.ValueType ValueType;
        public readonly RangeF Value;

        public PawnAttributeModifier(string key, AttributeModifier modifier)
        {
            Key = key;
            
            ValueType = modifier.ValueType;
            Value = modifier.Value;
        }
    }
}
