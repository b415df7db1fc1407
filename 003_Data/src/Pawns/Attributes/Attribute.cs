/*
 * Holds one pawn stat as a range built from a BaseAttribute plus a list of modifiers. The range is
 * rebuilt whenever the base raises OnChanged or a modifier is added or removed. Each rebuild runs
 * SetValue, which combines the modifiers according to the base's AllowedValueType, clamps to the
 * base's ValueClamp, divides percentage-only attributes by 100 and then raises OnAttributeUpdated.
 * Value calls GetRandom on the stored range on every read rather than caching a number, so
 * ValueSqr squares a fresh read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Pawns.Attributes
{
    [Serializable]
    public class Attribute : IAttribute
    {
        private BaseAttribute _baseAttribute;
        private RangeF _value;
        private readonly List<PawnAttributeModifier> _modifiers = new List<PawnAttributeModifier>();

        public AttributeModifierType Type { get; private set; }
        public float Value => _value.GetRandom();
        public float ValueSqr => Mathf.Pow(Value, 2);
        public event Action OnAttributeUpdated;

        public Attribute(BaseAttribute baseAttribute, AttributeModifierType type)
        {
            Type = type;
            UpdateBaseAttribute(baseAttribute);
        }

        /// <summary>
        /// Subscribes to the base and recomputes straight away, so _value is filled in as soon as
        /// the constructor returns.
        /// </summary>
        public void UpdateBaseAttribute(BaseAttribute baseAttribute)
        {
            _baseAttribute = baseAttribute;
            _baseAttribute.OnChanged += BaseChanged;
            SetValue();
        }

        /// <summary>
        /// Unhooks from the base and drops every modifier but does not call SetValue, so _value
        /// keeps its last computed range until the next Add, Remove or UpdateBaseAttribute.
        /// </summary>
        public void Reset()
        {
            _baseAttribute.OnChanged -= BaseChanged;
            _modifiers.Clear();
        }
        
        public void Add(PawnAttributeModifier modifier)
        {
            // A modifier with a default value, or of a value type the base does not allow, is
            // dropped silently and causes no recompute.
            if (!IsValidModifier(modifier))
                return;
            
            _modifiers.Add(modifier);
            SetValue();
        }

        public void Remove(PawnAttributeModifier modifier)
        {
            _modifiers.Remove(modifier);
            SetValue();
        }
        
        public void RemoveAll(string key)
        {
            // Removes every modifier whose Key matches and recomputes even when nothing matched.
            _modifiers.RemoveAll(modifier => modifier.Key == key);
            SetValue();
        }

        private bool IsValidModifier(PawnAttributeModifier modifier)
        {
            if (modifier.Value.IsDefault())
                return false;
            
            // Both accepts either kind, while Flat and Percentage accept only the matching kind;
            // any other AllowedValueType falls through to false.
            switch (_baseAttribute.AllowedValueType)
            {
                case AttributeAllowedValueType.Both:
                    return true;
                case AttributeAllowedValueType.Flat when modifier.ValueType == Core.ValueType.Flat:
                    return true;
                case AttributeAllowedValueType.Percentage when modifier.ValueType == Core.ValueType.Percentage:
                    return true;
            }

            return false;
        }
        
        private void SetValue()
        {
            RangeF modifiedValue = default;
            
            switch (_baseAttribute.AllowedValueType)
            {
                // Flat modifiers add to the base range, while percentage modifiers are summed
                // separately and applied once as a factor. For example, with base 10..20, a flat 2
                // and a summed percentage whose GetRandom returns 50: 12..22 times 1.5 gives
                // 18..33.
                case AttributeAllowedValueType.Both:
                    modifiedValue = _baseAttribute.Value;
                    var percentageModifier  = default(RangeF);
                    
                    foreach (var modifier in _modifiers)
                    {
                        if (modifier.ValueType == Core.ValueType.Percentage)
                        {
                            percentageModifier += modifier.Value;
                            continue;
                        }

                        modifiedValue += modifier.Value;
                    }

                    // A single draw from the summed percentage range scales both ends, so min and
                    // max move by the same factor.
                    var percentage = percentageModifier.GetRandom() / 100;
                    modifiedValue.min += modifiedValue.min * percentage;
                    modifiedValue.max += modifiedValue.max * percentage; 
                    break;
                // Both modes just add every modifier range to the base. This relies on
                // IsValidModifier having let in only the matching kind. An unlisted
                // AllowedValueType leaves modifiedValue at default.
                case AttributeAllowedValueType.Flat:
                case AttributeAllowedValueType.Percentage:
                    modifiedValue = _modifiers.Aggregate(_baseAttribute.Value,
                                                         (current,
                                                          modifier) => current + modifier.Value);
                    break;
            }
            
            _value = Clamp(modifiedValue);

            // Percentage attributes are stored as fractions, so a summed 25 becomes 0.25. Clamping
            // runs before this division, so ValueClamp is in the undivided units.
            if (_baseAttribute.AllowedValueType == AttributeAllowedValueType.Percentage)
            {
                _value.min /= 100;
                _value.max /= 100;
            }
            
            OnAttributeUpdated?.Invoke();
        }
        
        private RangeF Clamp(RangeF baseRange)
        {
            var clamp = _baseAttribute.ValueClamp;

            // A default ValueClamp means no clamping. Otherwise each end is clamped on its own, so
            // a range can collapse to a single point at a bound.
            if (clamp.IsDefault())
                return baseRange;

            baseRange.min = Mathf.Clamp(baseRange.min, clamp.min, clamp.max);
            baseRange.max = Mathf.Clamp(baseRange.max, clamp.min, clamp.max);
            
            return baseRange;
        }
        
        private void BaseChanged()
        {
            SetValue();
        }
    }
}
