/*
 * A per-pawn table of base attribute values. Defaults come from field initializers and can be
 * edited in the Unity inspector. Each property holds one BaseAttribute, and GetBaseAttribute maps
 * an AttributeModifierType to its property so PawnAttributes can rebind its runtime attributes to
 * new base data. Resistances start at 0, are clamped to 0–100 and accept only percentage
 * modifiers. Damage, health, range and timing values accept both flat and percentage modifiers.
 */
using System;
using UnityEngine;

namespace Pawns.Attributes
{
    [Serializable]
    public class BaseAttributes
    {
        /// <summary>
        /// Damage and AbilityDamage start at 0 with no clamp, so modifiers alone raise them.
        /// </summary>
        [field: SerializeField] public BaseAttribute Damage { get; set; } = new BaseAttribute(0f, allowedValueType: AttributeAllowedValueType.Both);
        [field: SerializeField] public BaseAttribute AbilityDamage { get; set; } = new BaseAttribute(0f, allowedValueType: AttributeAllowedValueType.Both);
        [field: SerializeField] public BaseAttribute Health { get; set; } = new BaseAttribute(10f, allowedValueType: AttributeAllowedValueType.Both);
        /// <summary>
        /// The movement multipliers start at 0 and allow only percentage-type modifiers. A runtime
        /// attribute's validity check can therefore turn away flat modifiers aimed at them.
        /// </summary>
        [field: SerializeField] public BaseAttribute GroundMovementSpeedMultiplier { get; set; } = new BaseAttribute(0f, allowedValueType: AttributeAllowedValueType.Percentage);
        [field: SerializeField] public BaseAttribute WaterMovementSpeedMultiplier { get; set; } = new BaseAttribute(0f, allowedValueType: AttributeAllowedValueType.Percentage);
        /// <summary>
        /// The 0–100 clamp bounds the resulting value however far modifiers push the sum.
        /// </summary>
        [field: SerializeField] public BaseAttribute KnockbackResistance { get; set; } = new BaseAttribute(0f, new RangeF(0f, 100f), AttributeAllowedValueType.Percentage);
        /// <summary>
        /// These two have no initializer, so they stay null unless serialized data or a caller sets
        /// them, and GetBaseAttribute then returns null for them.
        /// </summary>
        [field: SerializeField] public BaseAttribute KnockbackUp { get; set; }
        [field: SerializeField] public BaseAttribute KnockbackBack { get; set; }
        [field: Space]
        [field: SerializeField] public BaseAttribute FireResistance { get; set; } = new BaseAttribute(0f, new RangeF(0f, 100f), AttributeAllowedValueType.Percentage);
        [field: SerializeField] public BaseAttribute PoisonResistance { get; set; } = new BaseAttribute(0f, new RangeF(0f, 100f), AttributeAllowedValueType.Percentage);
        [field: SerializeField] public BaseAttribute FreezeResistance { get; set; } = new BaseAttribute(0f, new RangeF(0f, 100f), AttributeAllowedValueType.Percentage);
        [field: SerializeField] public BaseAttribute CurseResistance { get; set; } = new BaseAttribute(0f, new RangeF(0f, 100f), AttributeAllowedValueType.Percentage);
        [field: Space]
        [field: SerializeField] public BaseAttribute CombatStun { get; set; } = new BaseAttribute(0.1f, allowedValueType: AttributeAllowedValueType.Both);
        [field: SerializeField] public BaseAttribute AttackRange { get; set; } = new BaseAttribute(1f, allowedValueType: AttributeAllowedValueType.Both);
        [Tooltip("Time how long the attack animation takes to complete. Default: .5s")]
        [field: SerializeField] public BaseAttribute AttackDuration { get; set; } = new BaseAttribute(0.5f, allowedValueType: AttributeAllowedValueType.Both);
        [Tooltip("Attack speed is the number of actions per second.")] 
        [field: SerializeField] public BaseAttribute AttackSpeed { get; set; } = new BaseAttribute(2f, new RangeF(0.5f, 4f), AttributeAllowedValueType.Both);
        [Tooltip("Gather speed is the number of actions per second.")] 
        [field: SerializeField] public BaseAttribute GatherSpeed { get; set; } = new BaseAttribute(2f, new RangeF(0.5f, 4f), AttributeAllowedValueType.Both);

        /// <summary>
        /// PawnAttributes.UpdateAttributes calls this for each type that has a runtime attribute,
        /// so each such type needs an arm here; any other value throws ArgumentOutOfRangeException.
        /// The enum names for movement differ from the property names, for example
        /// MovementIncreaseOnGround maps to GroundMovementSpeedMultiplier.
        /// </summary>
        public BaseAttribute GetBaseAttribute(AttributeModifierType modifierType)
        {
            return modifierType switch
            {
                AttributeModifierType.GatherSpeed                  => GatherSpeed,
                AttributeModifierType.Damage                       => Damage,
                AttributeModifierType.AbilityDamage                => AbilityDamage,
                AttributeModifierType.Health                       => Health,
                AttributeModifierType.MovementIncreaseOnGround     => GroundMovementSpeedMultiplier,
                AttributeModifierType.MovementIncreaseInWater      => WaterMovementSpeedMultiplier,
                AttributeModifierType.AttackSpeed                  => AttackSpeed,
                AttributeModifierType.KnockbackResistance          => KnockbackResistance,
                AttributeModifierType.KnockbackUp                  => KnockbackUp,
                AttributeModifierType.KnockbackBack                => KnockbackBack,
                AttributeModifierType.AttackRange                  => AttackRange,
                AttributeModifierType.FireResistance              => FireResistance,
                AttributeModifierType.PoisonResistance            => PoisonResistance,
                AttributeModifierType.FreezeResistance            => FreezeResistance,
                AttributeModifierType.CurseResistance            => CurseResistance,
                AttributeModifierType.CombatStun                   => CombatStun,
                AttributeModifierType.AttackDuration               => AttackDuration,
                _ => throw new ArgumentOutOfRangeException(nameof(modifierType), modifierType, $"Base attributes are not able to handle {modifierType}")
            };
        }
    }
}
