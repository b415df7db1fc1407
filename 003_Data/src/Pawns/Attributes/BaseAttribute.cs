/*
 * A serializable description of one attribute's starting value as a range, with an optional clamp
 * and the kind of modifiers it accepts. The public constructors set the range, and clamping is
 * switched on only when a non-default clamp is passed. Runtime attributes subscribe to OnChanged
 * to recompute.
 */
using System;
using UnityEngine;

namespace Pawns.Attributes
{
    [Serializable]
    public class BaseAttribute
    {
        [SerializeField] private RangeF valueRange;
        [SerializeField] private bool   clampValue;
        [SerializeField] private RangeF valueClamp;

        /// <summary>
        /// Not marked for serialization, so only the constructors set it.
        /// </summary>
        private AttributeAllowedValueType _allowedValueType;

        public AttributeAllowedValueType AllowedValueType => _allowedValueType;
        public RangeF                    Value            => valueRange;

        /// <summary>
        /// When clamping is off this yields default, which IntAttribute.Clamp treats as "no clamp"
        /// through IsDefault.
        /// </summary>
        public RangeF ValueClamp => clampValue ? valueClamp : default;
        
        public event Action OnChanged;
        
        public BaseAttribute(float value, RangeF valueClamp = default, AttributeAllowedValueType allowedValueType = AttributeAllowedValueType.Both) : this(valueClamp, allowedValueType)
        {
            valueRange = new RangeF(value);
        }

        public BaseAttribute(RangeF valueRange, RangeF valueClamp = default, AttributeAllowedValueType allowedValueType = AttributeAllowedValueType.Both) : this(valueClamp, allowedValueType)
        {
            this.valueRange = valueRange;
        }

        private BaseAttribute(RangeF valueClamp, AttributeAllowedValueType allowedValueType)
        {
            _allowedValueType = allowedValueType;

            // A default clamp means no clamping: clampValue stays false and valueClamp keeps its
            // default.
            if (valueClamp.IsDefault())
            {
                return;
            }
            
            this.valueClamp = valueClamp;
            clampValue = true;
        }

        private void FieldChanged()
        {
            OnChanged?.Invoke();
        }
    }
}
