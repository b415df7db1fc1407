using System;

namespace Data.Repositories.AbilityRepository.Abilities.Casting
{
    /// <summary>
    /// An enum that specifies what can happen while the ability is casting.<see cref="IAbilityTypeEntity"/>
    /// </summary>
    [Flags]
    public enum AbilityCastingOptions
    {
        /// <summary> This value is used when want no options specified.</summary>
        None = 0,
        /// <summary> If the cooldown finished and this option is specified, the ability will automatically executed without requiring user input..</summary>
        AutoExecute = 1 << 0,
        /// <summary> If the ability is casting and the pawn moves, the cast will be cancelled..</summary>
        CancelOnMove = 1 << 1,
        /// <summary> If the ability is casting, and the pawn receives damage, the cast will be cancelled.</summary>
        CancelOnDamageReceived = 1 << 2,
    }
}
