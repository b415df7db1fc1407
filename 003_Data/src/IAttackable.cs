/// <summary>
/// Anything a pawn, tool or ability can hit. Hit detection looks it up on the collider's parents.
/// </summary>
public interface IAttackable
{
    /// <summary>
    /// attacker is null for damage that no pawn dealt.
    /// </summary>
    void Damage(float damage, AttackType attackType, Pawn attacker = null);
}
