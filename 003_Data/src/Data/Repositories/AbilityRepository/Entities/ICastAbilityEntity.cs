using Data.Repositories.AbilityRepository.Abilities.Casting;

namespace Data.Repositories.AbilityRepository.Entities
{
    /// <summary> This interface specifies the casting options of the ability. <see cref="AbilityCastingOptions"/>.</summary>
    public interface ICastAbilityEntity
    {
        #region Properties

        /// <summary>
        /// Gets the casting record.
        /// </summary>
        /// <value>The casting.</value>
        AbilityCastingRecord Casting { get; }

        #endregion
    }
}
