using System;

namespace Pawns.Attributes
{
    /// <summary>
    /// An attribute modifier a tool gives its holder while equipped (PawnInventory adds a tool's
    /// modifiers under one key); the refinery tool screen shows the health and damage ones.
    /// </summary>
    [Serializable]
    public class ToolAttributeModifier : AttributeModifier
    {
        public ToolAttributeModifier(AttributeModifierType type, Core.ValueType valueType, float value) : base(type, valueType, value)
        {
        }

        public ToolAttributeModifier(AttributeModifierType type, Core.ValueType valueType, RangeF valueRange) : base(type, valueType, valueRange)
        {
        }
    }
}
