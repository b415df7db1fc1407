/*
 * Each modifier has a hand-set integer. Zero, 6 to 14 and 20 are unassigned, so a default value of
 * this enum matches no member, and a new member needs a number that is still free.
 */
namespace Pawns.Attributes
{
    /// <summary> This enum specifies which attribute a modifier affects.</summary>
    public enum AttributeModifierType
    {
        GatherSpeed = 1,
        Damage = 2,
        Health = 3,
        MovementIncreaseOnGround = 4,
        MovementIncreaseInWater = 5,

        AttackSpeed = 15,
        KnockbackResistance = 16,
        KnockbackUp = 17,
        KnockbackBack = 18,
        CombatStun = 19,
        AttackDuration = 21,
        AbilityDamage = 22,
        AttackRange = 23,
        FireResistance = 24,
        PoisonResistance = 25,
        FreezeResistance = 26,
        CurseResistance = 27
    }
}
