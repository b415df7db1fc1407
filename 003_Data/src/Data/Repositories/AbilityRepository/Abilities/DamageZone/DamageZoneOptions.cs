using System;

namespace Data.Repositories.AbilityRepository.Abilities.DamageZone
{

    /// <summary>
    /// An enum that specifies the damage zone options.
    /// </summary>
    [Flags]
    public enum DamageZoneOptions
    {
        /// <summary> This value is used when want no options specified.</summary>
        None = 0,
        
        /// <summary> All damagezones instantiated with this option, will follow caster regardless of parenting.</summary>
        FollowCaster = 1 << 0,
        
        /// <summary> Instantiated damage zone will not deal any damage to targets.</summary>
        NoDamage = 1 << 1,

        /// <summary>
        /// Instantiate damage zone but don't stick to the ground.
        /// </summary>
        NotGrounded = 1 << 2
    }
}
