using System;

namespace Data.Repositories.EffectRepository.Effects.Records
{
    /// <summary>
    /// An enum that specifies the duration behaviour.<see cref="IEffectRecord"/>
    /// </summary>
    [Flags]
    public enum DebuffEffectOptions
    {
        /// <summary> This value is used when want no options specified.</summary>
        None = 0,
        /// <summary> The pawn will not be able to move.</summary>
        DisableMovement = 1 << 0,
        /// <summary> The pawn will not be able to pickup, talk or open chests.</summary>
        DisableInteractions = 1 << 1,
        /// <summary> The pawn will not be able to regenerate its health.</summary>
        DisableHealthRegeneration = 1 << 2,
    }
}
