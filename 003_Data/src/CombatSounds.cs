/*
 * Plays combat sounds at a given object. Hit, kill and death sounds go through a shared retrigger
 * limiter, while despawn plays directly.
 */
using System;
using UnityEngine;

[Serializable]
public class CombatSounds
{
    /// <summary>
    /// HitEnemy, KillEnemy and EnemyDeath all pass this one field with the same 0.1 window, so the
    /// limiting is shared across the three.
    /// </summary>
    float _enemyHitCooldown;

    [SerializeField] private SoundData enemyHit;
    [SerializeField] private SoundData enemyKill;
    [SerializeField] private SoundData swingTool;
    [SerializeField] private SoundData swingWeapon;
    [SerializeField] private SoundData despawn;
    
    public void HitEnemy(GameObject coords)
    {
        Sound.LimitedRetrigger(ref _enemyHitCooldown, 0.1f, () => { Sound.PlaySound(enemyHit,coords); });
    }
    
    public void KillEnemy(GameObject coords)
    {
        Sound.LimitedRetrigger(ref _enemyHitCooldown, 0.1f, () => { Sound.PlaySound(enemyKill,coords); });
    }
    
    public void Despawn(GameObject coords)
    {
        Sound.PlaySound(despawn,coords);
    }
    
    public void EnemyDeath(GameObject coords)
    {
        Sound.LimitedRetrigger(ref _enemyHitCooldown, 0.1f, () => { Sound.PlaySound(enemyKill,coords); });
    }
}
