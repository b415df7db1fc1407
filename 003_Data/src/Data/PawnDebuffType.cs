/*
 * Names five pawn debuff kinds, valued zero through four in order.
 */
namespace Data
{
    public enum PawnDebuffType
    {
        Fire,
        Poison,
        Freeze,
        Universal,
        Curse
    }
}
