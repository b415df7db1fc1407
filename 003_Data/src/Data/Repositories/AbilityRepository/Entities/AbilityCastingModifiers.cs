/*
 * Mutable holder for a duration and a list of attribute modifiers.
 */
using System.Collections.Generic;
using Pawns.Attributes;

namespace Data.Repositories.AbilityRepository.Entities
{
    public class AbilityCastingModifiers
    {
        public float Duration;
        public readonly List<AttributeModifier> InstantModifiers = new();
    }
}
