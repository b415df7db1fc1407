using System;

namespace Data.Repositories.EffectRepository.Effects.Records
{
    /// <summary>
    /// An enum that specifies the options, how the pawn should behave during the effect. <see cref="IInvincibilityEffectEntity"/>
    /// </summary>
    [Flags]
    public enum InvincibilityEffectOptions
    {
        /// <summary> This value is used when want no options specified.</summary>
        None = 0,
        /// <summary> The pawn will have its collider disabled.</summary>
        DisableCollider = 1 << 0,
        /// <summary> The pawn will not be able to move.</summary>
        DisableMovement = 1 << 1,
        /// <summary> The pawn can't be attacked.</summary>
        CantBeAttacked = 1 << 2,
    }
}
