namespace Pawns
{
    /// <summary> An enum that specifies <see cref="Pawn"/> protect type.</summary>
    public enum ProtectType
    {
        // This one wants to keep distance with protectees. 
        Protector,
        // This one needs to be stayed within the protect radius of protector's <see cref="PawnProtectController"/>.
        Protectee,
    }
}
