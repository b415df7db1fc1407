using System.Collections.Generic;
using Data.Repositories.AbilityRepository.Abilities.DamageZone;
using Pawns.Attributes;

namespace Data.Repositories.AbilityRepository.Entities
{
    public class AbilityModifiers
    {
        public int Cooldown;
        public readonly List<AttributeModifier> InstantModifiers = new();
        public readonly DamageZoneModifiers DamageZones = new();
        public readonly AbilityCastingModifiers Casting = new();
    }
}
