using System;
using System.Collections;
using Data.Repositories.AbilityRepository.Abilities.Casting;

namespace Data.Repositories.AbilityRepository.Entities
{
    /// <summary>
    /// This interface specifies what kind of ability's there are, this is also the default interface for basic attacks.
    /// </summary>
    public interface IAbilityEntity : IEntity
    {
        #region Properties

        /// <summary>
        /// Gets or sets the caster.
        /// </summary>
        /// <value>The caster.</value>
        Pawn Caster { get; set; }
        
        /// <summary>
        /// Gets the cooldown in seconds of the ability, an ability inside a hotkey holder will not execute during this time.
        /// </summary>
        int Cooldown { get; }

        /// <summary>
        /// Gets the priority, the lower the number the higher the priority.
        /// </summary>
        int Priority { get; }

        /// <summary>
        /// Gets the modifiers.
        /// </summary>
        /// <value>The ability modifiers.</value>
        AbilityModifiers Modifiers { get; }

        /// <summary> Called whenever the ability can be executed again, mostly called after the cooldown. </summary>
        event Action OnAbilityReset;

        #endregion

        #region API

        /// <summary>
        /// Resets the ability to default, mostly used for invoking the <see cref="OnAbilityReset"/> event.
        /// </summary>
        void Reset();
        
        /// <summary>
        /// Updates the ability.
        /// </summary>
        /// <param name="deltaTime">The delta Time.</param>
        void Update(float deltaTime);
        
        /// <summary>
        /// Determines whether this instance is available.
        /// </summary>
        bool Available();

        /// <summary>
        /// Execute's this instance.
        /// </summary>
        IEnumerator Execute();

        #endregion
    }
}
