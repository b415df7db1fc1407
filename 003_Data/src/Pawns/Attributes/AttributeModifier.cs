/*
 * Serializable data for one modifier: the attribute type it targets, whether it is flat or
 * percentage, and the range it contributes. The public properties only read the serialized fields.
 * Both public constructors chain to the private one to set the type and value type, and then set
 * the range; the float overload wraps a single number in a RangeF.
 */
using System;
using UnityEngine;

namespace Pawns.Attributes
{
    [Serializable]
    public class AttributeModifier
    {
        public AttributeModifierType Type => type;
        public Core.ValueType ValueType => valueType;
        public RangeF Value => valueRange;

        [SerializeField]
        private AttributeModifierType type;
        [SerializeField]
        private Core.ValueType valueType;
        [SerializeField]
        private RangeF valueRange;

        public AttributeModifier(AttributeModifierType type, Core.ValueType valueType, float value) : this(type, valueType)
        {
            valueRange = new RangeF(value);
        }
        
        public AttributeModifier(AttributeModifierType type, Core.ValueType valueType, RangeF valueRange) : this(type, valueType)
        {
            this.valueRange = valueRange;
        }

        private AttributeModifier(AttributeModifierType type, Core.ValueType valueType)
        {
            this.type = type;
            this.valueType = valueType;
        }

        /// <summary>
        /// Lists the same three types that UpdateFields forces to Percentage.
        /// </summary>
        private bool AttributeAllowsOnlyPercentage => type is AttributeModifierType.MovementIncreaseOnGround or AttributeModifierType.MovementIncreaseInWater or AttributeModifierType.KnockbackResistance;

        /// <summary>
        /// Overwrites valueType from type. The three movement and knockback types become Percentage
        /// and every other type becomes Flat, discarding whatever value type was passed in.
        /// </summary>
        private void UpdateFields()
        {
            switch (type)
            {
                case AttributeModifierType.MovementIncreaseOnGround:
                case AttributeModifierType.MovementIncreaseInWater:
                case AttributeModifierType.KnockbackResistance:
                    valueType = Core.ValueType.Percentage;
                    break;
                default:
                    valueType = Core.ValueType.Flat;
                    break;
            }
        }
    }
}
