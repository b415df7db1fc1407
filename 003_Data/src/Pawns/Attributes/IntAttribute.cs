/*
 * A runtime integer attribute built from a BaseAttribute plus a list of keyed modifiers. Every
 * change reruns SetValue: a new base, an added or removed modifier, or the base's OnChanged.
 * SetValue folds the modifiers into a float range, then clamps and rounds it into an integer range
 * and raises OnAttributeUpdated. Value is drawn from that range with GetRandom on each read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Pawns.Attributes
{
    [Serializable]
    public class IntAttribute : IAttribute
    {
        /// <summary>
        /// A plain delegate field rather than an event, invoked at the end of every SetValue.
        /// </summary>
        public Action OnAttributeUpdated;

        private List<PawnAttributeModifier> _modifiers = new List<PawnAttributeModifier>();
        private BaseAttribute               _baseAttribute;

        private RangeI _value;

        public AttributeModifierType Type { get; }

        public int Value => _value.GetRandom();

        public IntAttribute(BaseAttribute baseAttribute, AttributeModifierType type)
        {
            Type = type;
            UpdateBaseAttribute(baseAttribute);
        }
        
        /// <summary>
        /// Binds to a base attribute and recomputes at once. The subscription lasts until Reset
        /// removes it.
        /// </summary>
        public void UpdateBaseAttribute(BaseAttribute baseAttribute)
        {
            _baseAttribute = baseAttribute;
            _baseAttribute.OnChanged += SetValue;
            SetValue();
        }

        /// <summary>
        /// Drops the base subscription and all modifiers without recomputing, so _value keeps its
        /// last result until the next SetValue.
        /// </summary>
        public void Reset()
        {
            _baseAttribute.OnChanged -= SetValue;
            _modifiers.Clear();
        }

        public void Add(PawnAttributeModifier modifier)
        {
            if (!IsValidModifier(modifier))
            {
                return;
            }

            _modifiers.Add(modifier);
            SetValue();
        }

        public void Remove(PawnAttributeModifier modifier)
        {
            // List.Remove uses struct equality on PawnAttributeModifier (key, value type and
            // range) and removes only the first match. A miss still triggers a recompute.
            _modifiers.Remove(modifier);
            SetValue();
        }

        public void RemoveAll(string key)
        {
            _modifiers.RemoveAll(modifier => modifier.Key == key);
            SetValue();
        }
        
        private bool IsValidModifier(PawnAttributeModifier modifier)
        {
            // Modifiers whose range reports IsDefault are rejected, so they never enter the list.
            if (modifier.Value.IsDefault())
            {
                return false;
            }

            var allowedValueType = _baseAttribute.AllowedValueType;
            
            if (allowedValueType is AttributeAllowedValueType.Both)
            {
                return true;
            }

            // With a single allowed type, the modifier's ValueType must match it; Both accepts
            // either type.
            return modifier.ValueType switch
            {
                Core.ValueType.Flat when allowedValueType is AttributeAllowedValueType.Flat             => true,
                Core.ValueType.Percentage when allowedValueType is AttributeAllowedValueType.Percentage => true,
                _                                                                                  => false
            };
        }

        private void SetValue()
        {
            var value = new RangeF();

            switch (_baseAttribute.AllowedValueType)
            {
                case AttributeAllowedValueType.Both:
                {
                    value = _baseAttribute.Value;

                    var percent = new RangeF();
                    
                    // Flat modifiers add to the base range directly. Percentage modifiers are
                    // summed separately and applied once afterwards.
                    foreach (var modifier in _modifiers)
                    {
                        if (modifier.ValueType == Core.ValueType.Percentage)
                        {
                            percent += modifier.Value;
                            continue;
                        }

                        value += modifier.Value;
                    }

                    // For example, a base of 10 and a single +20 percentage modifier give p = 0.2,
                    // and both ends become 12.
                    var p = percent.GetRandom() / 100f;
                    
                    value.min += value.min * p;
                    value.max += value.max * p;
                }
                    break;
                case AttributeAllowedValueType.Flat:
                case AttributeAllowedValueType.Percentage:
                    // Flat-only and percentage-only attributes simply add every modifier range to
                    // the base range.
                    value = _modifiers.Aggregate(_baseAttribute.Value, (current, modifier) => current + modifier.Value);
                    break;
            }

            _value = Clamp(value);

            // Percentage-only attributes are stored divided by 100, after clamping and rounding.
            if (_baseAttribute.AllowedValueType is AttributeAllowedValueType.Percentage)
            {
                _value.min /= 100;
                _value.max /= 100;
            }
            
            OnAttributeUpdated?.Invoke();
        }
        
        /// <summary>
        /// Clamps each end only when the base has a clamp, then rounds with Mathf.RoundToInt. For
        /// example, a clamp of 0–100 and a sum of 130.4 give 100.
        /// </summary>
        private RangeI Clamp(RangeF baseRange)
        {
            var valueClamp = _baseAttribute.ValueClamp;

            if (valueClamp.IsDefault())
            {
                return new RangeI(Mathf.RoundToInt(baseRange.min), Mathf.RoundToInt(baseRange.max));
            }

            return new RangeI(Mathf.RoundToInt(Mathf.Clamp(baseRange.min, valueClamp.min, valueClamp.max)), Mathf.RoundToInt(Mathf.Clamp(baseRange.max, valueClamp.min, valueClamp.max)));
        }
    }
}
