using Data.Repositories;

namespace Data.Repositories.EffectRepository.Effects.Entities
{
    /// <summary>
    /// Start and Stop are called with the pawn gaining or losing the effect, and CanBeApplied is
    /// the check to run before Start.
    /// </summary>
    public interface IEffectEntity : IEntity
    {
        /// <summary> Used to update the internal state of the effect. </summary>
        void Update(float deltaTime);

        /// <summary> Returns whether the effect can be applied. </summary>
        bool CanBeApplied(Pawn pawn);

        /// <summary> The action we call when we are adding the effect of the character. </summary>
        void Start(Pawn pawn);

        /// <summary> The action we call when we are removing the effect of the character. </summary>
        void Stop(Pawn pawn);
    }
}
