/*
 * While god mode is on, any health change instead pins current and full health to int.MaxValue;
 * otherwise the base PawnHealth logic applies.
 */
using UnityEngine;

[System.Serializable]
public class PlayerHealth : PawnHealth
{
    public override void SetHealth(int amount, AttackType attackType, Pawn attacker = null, bool updateFull = false)
    {
        if (DebugPanel.godModeEnabled)
        {
            healthCurrent = healthFull = int.MaxValue;
            return;
        }

        base.SetHealth(amount, attackType, attacker, updateFull);
    }
}
